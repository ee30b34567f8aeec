using System;
using System.Globalization;
using Prism.Commands;
using Prism.Mvvm;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace DalroNia.Controls
{
    /// <summary>
    /// Backs a number pad. Keys edit the Display text, and only text that parses as a double is
    /// kept.
    /// </summary>
    public class NumberPadViewModel : BindableBase
    {
        private string _display = "0";
        private double _value;
        public event EventHandler<double> EnterTapped;
        public event EventHandler<double> ValueChanged;
        /// <summary>
        /// When true, the next key first resets the display to "0".
        /// </summary>
        public bool InitialState { get; set; }
        public string Display
        {
            get => _display;
            set
            {
                if(_display == value)   return;

                // Text that fails to parse, such as an empty string, is dropped and leaves display
                // and value unchanged. Parsing uses the current culture.
                if (!(Parse(value) is double val))
                {
                    return;
                }
                _display = value;
                _value = val;
                RaisePropertyChanged(nameof(Display));
                OnValueChanged();
            }
        }

        /// <summary>
        /// Each read of these properties builds a new command instance.
        /// </summary>
        public DelegateCommand ClearCommand => new DelegateCommand(Clear);
        public DelegateCommand PositiveNegativeCommand => new DelegateCommand(PositiveNegative);
        public DelegateCommand DecimalPlaceCommand => new DelegateCommand(DecimalPlace);
        public DelegateCommand BackCommand => new DelegateCommand(Back);
        public DelegateCommand EnterCommand => new DelegateCommand(Enter);
        public DelegateCommand<string> NumberCommand => new DelegateCommand<string>(Number);
        
        private double? Parse(string value)
        {
            if (!double.TryParse(value, out var v))
            {
                return null;
            }
            return v;
        }

        // These handle all the clicks

        private void Clear()
        {// This resets the backing value and triggers notify via Display property
            Display = "0";// this will go through all the validations in the custom get/set...
            Display = string.Empty;
        }

        private void PreDisplay()
        {// default zero display setup
            if(!InitialState)   return;

            Display = "0";
            InitialState = false;
        }

        // add entered number
        private void Number(string number)
        {
            PreDisplay();
            
            // A lone "0" is replaced, so "0" then "7" gives "7", not "07".
            if(string.IsNullOrWhiteSpace(_display) || _display == "0")
            {
                Display = number;
                return;
            }
            Display += number;
        }

        // + and -
        private void PositiveNegative()
        {
            PreDisplay();
            // The setter never accepts empty text, so the display always has a first character.
            if (_display[0] == '-')
            {
                Display = _display.Substring(1);
                return;
            }
            Display = "-" + _display;
        }

        // DecimalPlace
        private void DecimalPlace()
        {
            PreDisplay();
            // The culture's separator, so that Parse reads it as the decimal point.
            var separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            if (_display.Contains(separator))
                return;

            Display += separator;
        }

        // Back Space - aka delete
        private void Back()
        {
            PreDisplay();
            // One digit, or a minus and one digit such as "-5", clears to zero rather than leaving
            // "-".
            if (string.IsNullOrWhiteSpace(_display) || _display == "0" || _display.Length == 1 || (_display[0] == '-' && _display.Length == 2))
            {
                Clear();
                return;
            }
            Display = _display.Substring(0, _display.Length - 1);
        }

        // Enter means the user is done and they hit the OK button (or Calculate button) on the UI. Notify the UI.
        private void Enter()
        {
            // Sends the last accepted value, not the raw text.
            EnterTapped?.Invoke(this, _value);
        }

        // fires every key press so user sees updated value live
        private void OnValueChanged()
        {
            ValueChanged?.Invoke(this, _value);
        }
    }
}
