/*
 * Popup that offers export actions for a report passed in under the "report" navigation key. Excel
 * export is shown only for data reports and PDF export only for device-details reports. The chosen
 * action string goes back to the previous page together with the same report, under "report" and
 * "action".
 */
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using DalroNia.ViewModels.Device;
namespace DalroNia.ViewModels.Popups
{
	public class ReportPopupViewModel : ViewModelBase
	{
		private ReportViewModel _report;
		private bool _hasExcelExport;
		private bool _hasPdfExport;
		public bool HasExcelExport
		{
			get => _hasExcelExport;
			set => SetProperty(ref _hasExcelExport, value);
		}
		public bool HasPdfExport
		{
			get => _hasPdfExport;
			set => SetProperty(ref _hasPdfExport, value);
		}
		public ICommand ActionCommand { get; }
		public ReportPopupViewModel(INavigationService navigationService)
			: base(navigationService)
		{
			ActionCommand = new DelegateCommand<string>(OnAction);
		}
		public override void OnNavigatedTo(INavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);
			_report = (ReportViewModel)parameters["report"];
			HasExcelExport = _report.ReportType == Models.ReportType.Data;
			HasPdfExport = _report.ReportType == Models.ReportType.DeviceDetails;
		}
		private void OnAction(string action)
		{
			var parameters = new NavigationParameters();
			parameters.Add("report", _report);
			parameters.Add("action", action);
			// The result travels as GoBackAsync parameters; the returned task is not awaited.
			NavigationService.GoBackAsync(parameters);
		}
	}
}
