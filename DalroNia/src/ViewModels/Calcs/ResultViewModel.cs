/*
 * A bindable row for one calculation result. It shows text for a unit code, highlighted while
 * IsPrimary, and can be tapped through a callback that receives the command parameter.
 */
using System;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Xamarin.Forms;

namespace DalroNia.ViewModels.Calcs
{
    public class ResultViewModel : BindableBase
    {
        private string _text;
        private bool _isPrimary;

        public ICommand ResultTappedCommand { get; }

        public string UnitCode { get; set; }

        public bool CanTap { get; set; }

        public Action<string> OnResultTapped { get; }

        public bool IsPrimary
        {
            get => _isPrimary;
            // TextColor is derived from IsPrimary, so both notifications are raised, and only on a
            // real change.
            set
            {
                if(_isPrimary == value)
                    return;
                _isPrimary = value;
                RaisePropertyChanged(nameof(IsPrimary));
                RaisePropertyChanged(nameof(TextColor));
            }
        }

        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }

        public Color TextColor
        {
            get
            {
                if(!IsPrimary)
                    return Color.Black;
                // Primary rows use the application-level MenuHighlightColor resource; all other
                // rows are black.
                return (Color)Application.Current.Resources["MenuHighlightColor"];
            }
        }

        public ResultViewModel(string unitCode, string text, Action<string> onResultTapped = null)
        {
            UnitCode = unitCode;
            Text = text;
            OnResultTapped = onResultTapped;
            // OnResultTapped is get-only, so CanTap, computed once here, stays consistent with it.
            CanTap = onResultTapped != null;
            ResultTappedCommand = new DelegateCommand<string>(s =>
            {
                // Without a callback, a tap does nothing.
                var action = OnResultTapped;
                if(action == null)
                    return;
                action(s);
            });
        }
    }
}
