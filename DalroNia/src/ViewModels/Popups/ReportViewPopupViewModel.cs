/*
 * Popup that shows report text read from the "reportText" navigation parameter when it is
 * navigated to, and closes by navigating back without returning any parameters.
 */
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
namespace DalroNia.ViewModels.Popups
{
	public class ReportViewPopupViewModel : ViewModelBase
	{
		private string _reportText;
		public string ReportText
		{
			get => _reportText;
			set => SetProperty(ref _reportText, value);
		}
		public ICommand CloseCommand { get; }
		public ReportViewPopupViewModel(INavigationService navigationService)
			: base(navigationService)
		{
			CloseCommand = new DelegateCommand(Close);
		}
		public override void OnNavigatedTo(INavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);
			ReportText = (string)parameters["reportText"];
		}
		private void Close()
		{
			NavigationService.GoBackAsync();
		}
	}
}
