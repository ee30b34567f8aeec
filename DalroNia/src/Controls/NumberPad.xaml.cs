/*
 * Wraps a number keypad whose state lives in one NumberPadViewModel, shared by the phone and
 * tablet grids. Entries in the view model raise ValueChanged, which writes the bindable Value. A
 * Value change from a binding flows back into the view model's Display. IsEditing, and IsEnabled
 * turning true, set the view model's InitialState, and its EnterTapped event runs the bound
 * EnterTappedCommand.
 */
using Prism.Commands;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace DalroNia.Controls
{
    public partial class NumberPad : ContentView
    {
        /// <summary>
        /// Two-way by default, so numbers typed on the pad reach the bound source.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            nameof(Value),
            typeof(double),
            typeof(NumberPad),
            defaultValue: default(double),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnValueChanged);

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (NumberPad)bindable;
            var newDoubleValue = (double)newValue;

            // A change to Value, bound or typed, rewrites the display text, so what the view model
            // shows follows the property; text that already reads as the value, such as "1." for
            // 1, is kept so the entry can go on.
            if (double.TryParse(control.Display, out var shown) && shown == newDoubleValue) return;
            // Reached when the text does not parse or reads as another number, e.g. Display "2"
            // with a new Value of 5 becomes "5".
            control.Display = newDoubleValue.ToString();
        }

        /// <summary>
        /// Only flows into the view model; nothing here writes IsEditing back from the pad despite
        /// the two-way mode.
        /// </summary>
        public static readonly BindableProperty IsEditingProperty = BindableProperty.Create(
            nameof(IsEditing),
            typeof(bool),
            typeof(NumberPad),
            defaultValue: default(bool),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnIsEditingChanged);

        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }

        private static void OnIsEditingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (NumberPad)bindable;
            var newBoolValue = (bool)newValue;

            control._vm.InitialState = newBoolValue;
        }

        private NumberPadViewModel _vm;
        public static readonly BindableProperty EnterTappedCommandProperty = BindableProperty.Create(
            nameof(EnterTappedCommand),
            typeof(DelegateCommand),
            typeof(NumberPad),
            defaultValue: default(DelegateCommand),
            defaultBindingMode: BindingMode.OneWay);

        public DelegateCommand EnterTappedCommand
        {
            get { return (DelegateCommand)GetValue(EnterTappedCommandProperty); }
            set { SetValue(EnterTappedCommandProperty, value); }
        }

        /// <summary>
        /// Not bindable; it passes straight through to the view model that both grids bind to.
        /// </summary>
        public string Display
        {
            get
            {
                return _vm.Display;
            }
            set
            {
                _vm.Display = value;
            }
        }

        public NumberPad()
        {
            InitializeComponent();

            _vm = new NumberPadViewModel();

            _vm.EnterTapped += (sender, e) =>
            {
                OnEnterTapped();
            };

            _vm.ValueChanged += (sender, e) =>
            {
                // Setting Value runs OnValueChanged, whose parse check keeps the text just typed
                // instead of rewriting it.
                this.Value = e;
            };

            InnerPhoneGrid.BindingContext = _vm;
            InnerTabletGrid.BindingContext = _vm;
        }

        private void OnEnterTapped()
        {
            // A null command, or one whose CanExecute is false, makes the enter tap do nothing.
            if (EnterTappedCommand?.CanExecute() ?? false)
            {
                EnterTappedCommand.Execute();
            }
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Only a change to enabled resets the view model; disabling leaves its state as is.
            if (propertyName == IsEnabledProperty.PropertyName)
            {
                if (this.IsEnabled)
                {
                    _vm.InitialState = true;
                }
            }

            base.OnPropertyChanged(propertyName);
        }
    }
}
