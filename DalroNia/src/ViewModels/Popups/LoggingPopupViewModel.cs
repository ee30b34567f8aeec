/*
 * Drives a popup that shows whether logging is running and sends the user's chosen action back to
 * the page that opened it. The logging state arrives as the "isLogging" navigation parameter, and
 * ActionCommand closes the popup, returning its string argument under the "action" key.
 */
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;

namespace DalroNia.ViewModels.Popups
{
    public class LoggingPopupViewModel : ViewModelBase
    {
        private bool _isLogging;

        public ICommand ActionCommand { get; }

        public bool IsNotLogging => !_isLogging;
        
        public bool IsLogging
        {
            get => _isLogging;
            set
            {
                _isLogging = value;
                RaisePropertyChanged();
                // IsNotLogging has no setter of its own, so bindings to it refresh only because of
                // this second notification.
                RaisePropertyChanged(nameof(IsNotLogging));
            }
        }

        public LoggingPopupViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            ActionCommand = new DelegateCommand<string>(OnAction);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (parameters.ContainsKey("isLogging"))
            {
                IsLogging = (bool)parameters["isLogging"];
            }
        }

        private void OnAction(string action)
        {
            var parameters = new NavigationParameters
            {
                { "action", action }
            };
            _ = NavigationService.GoBackAsync(parameters);
        }
    }
}
