/*
 * Shows the saved reports and carries out the action picked for one of them in a popup. The first
 * arrival runs LoadData, which splits the stored list newest first into the data and
 * device-details collections. Later arrivals bring back a report and an action, which
 * OnNavigatedTo sends to viewing, sharing, deleting or one of two online conversions. A conversion
 * reads the source file, sends it to the reports service on a background task, writes the reply to
 * an external file, appends a new Report to the stored list and inserts it at the top of its
 * collection.
 */
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using DalroNia.Common.Reports;
using DalroNia.Device.Services;
using DalroNia.Models;
using DalroNia.Resources;
using DalroNia.Services;
using DalroNia.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace DalroNia.ViewModels.Device
{
    /// <summary>
    /// Lists saved reports in two groups, data and device details. It runs popup menu actions and
    /// online conversions.
    /// </summary>
    public class ReportsPageViewModel : BaseViewModel
    {
        private readonly IStorageService _storageService;
        private readonly IPageDialogService _dialogService;
        private readonly IFileService _fileService;
        private readonly IReportsService _reportsService;
        /// <summary>
        /// Set at the end of LoadData and checked by OnNavigatedTo, so storage is read into the
        /// collections on the first arrival only.
        /// </summary>
        private bool _dataLoaded;
        /// <summary>
        /// Backs IsBusy, which is true while a conversion's background task runs.
        /// </summary>
        private bool _isBusy;

        public DelegateCommand<ReportViewModel> MenuCommand { get; }
        public ObservableCollection<ReportViewModel> DataReports { get; } = new ObservableCollection<ReportViewModel>();
        public ObservableCollection<ReportViewModel> DeviceDetailsReports { get; } = new ObservableCollection<ReportViewModel>();
        public bool NoDataReports => !DataReports.Any();
        public bool NoDeviceDetailsReports => !DeviceDetailsReports.Any();

        /// <summary>
        /// Raised before each action so the page can close any open swipe item.
        /// </summary>
        public event EventHandler ResetSwipe;

        /// <summary>
        /// SetProperty raises a change only when the value differs, so setting false twice notifies
        /// once.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public ReportsPageViewModel(INavigationService navigationService,
            IEventAggregator eventAggregator,
            IStorageService storageService,
            IPageDialogService dialogService,
            IFileService fileService,
            IDeviceBannerService deviceBannerService,
            IOrientationService orientationService,
            IReportsService reportsService) : base(navigationService, deviceBannerService, eventAggregator, orientationService)
        {
            _storageService = storageService;
            _dialogService = dialogService;
            _fileService = fileService;
            _reportsService = reportsService;

            // The command parameter is the tapped ReportViewModel, which ShowMenu passes on to the
            // popup.
            MenuCommand = new DelegateCommand<ReportViewModel>(ShowMenu);

            Title = AppResources.ReportsPageTitle;

            BackToMenu = true;
        }

        private void ShowMenu(ReportViewModel report)
        {
            // The item itself is passed, not a copy; Delete removes it from its collection by
            // reference, so the popup must hand back this same instance.
            var parms = new NavigationParameters
            {
                { "report", report }
            };

            // The popup returns to this page with "report" and "action" parameters, and
            // OnNavigatedTo handles them.
            _ = NavigationService.NavigateAsync("ReportPopup", parms);
        }

        private async Task View(ReportViewModel report)
        {
            OnResetSwipe();

            // Converted Excel and PDF files open in an external app. Other types are read as text
            // and shown in a popup.
            if (report.ReportType == ReportType.DataExcel)
            {
                // ReadOnlyFile gets the stored file name as its path, so the launcher depends on
                // FileName being a location it can open.
                await Launcher.OpenAsync(new OpenFileRequest
                {
                    File = new ReadOnlyFile(report.FileName),
                    Title = report.FileName,
                });
                return;
            }

            if (report.ReportType == ReportType.DeviceDetailsPdf)
            {
                await Launcher.OpenAsync(new OpenFileRequest
                {
                    File = new ReadOnlyFile(report.FileName),
                    Title = report.FileName,
                });
                return;
            }

            // Not disposed directly: disposing the StreamReader below also disposes this stream,
            // as StreamReader does by default.
            var stream = _storageService.OpenReadStream(report.FileName);
            using var str = new StreamReader(stream);

            // The whole file is read into one string and passed to the popup as a navigation
            // parameter.
            var text = await str.ReadToEndAsync();

            var parms = new NavigationParameters
            {
                { "reportText", text }
            };

            await NavigationService.NavigateAsync("ReportViewPopup", parms);
        }

        private async Task ExportToExcel(ReportViewModel report)
        {
            // Only XML data reports can be converted to Excel.
            if (report.ReportType != ReportType.Data)
            {
                return;
            }

            // Conversion needs the online report service, so it stops early when there is no
            // internet access.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await _dialogService.DisplayAlertAsync(AppResources.NoInternetTitle, AppResources.NoInternetWarning, AppResources.OkLabel);
                return;
            }

            // Stays true unless the catch inside the task clears it; excelReport is left null on
            // failure and read only when success is true.
            var success = true;
            ReportViewModel excelReport = null;

            // Set on the calling thread before the work starts, and cleared after the task
            // whatever the outcome, since exceptions do not escape the task.
            IsBusy = true;

            // File and network work runs off the UI thread. Collections are changed only after it
            // returns.
            await Task.Run(async () =>
            {
                try
                {
                    using var inStream = _storageService.OpenReadStream(report.FileName);
                    using var str = new StreamReader(inStream, System.Text.Encoding.UTF8);

                    var text = await str.ReadToEndAsync();

                    // Closing before the upload releases the source file during the network call;
                    // the using declarations dispose these again at the end of the lambda.
                    str.Close();
                    inStream.Close();

                    // The output name is the source name with ".xml" replaced, e.g. "log1.xml"
                    // becomes "log1.xlsx".
                    var fileName = report.FileName.Replace(".xml", ".xlsx");

                    // Posts the XML text with no authentication, no retries and a 60-second
                    // timeout, as ReportsService sets them, and any exception from it goes to the
                    // catch below. The output name has every ".xml" replaced, e.g. "a.xml.xml"
                    // gives "a.xlsx.xlsx".
                    using var xlsxStream = await _reportsService.CreateDeviceDataReport(text);
                    // Opened only after the service returned, so a failed conversion call creates
                    // no output file.
                    using var outStream = _fileService.GetExternalFileStream(fileName);

                    // Copies in 2048-byte chunks until Read returns 0, which marks the end of the
                    // response stream.
                    var buffer = new byte[2048];
                    int read;
                    while ((read = xlsxStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        outStream.Write(buffer, 0, read);
                    }

                    // Closing the output before recording the report flushes its buffered bytes to
                    // the file first.
                    outStream.Close();
                    xlsxStream.Close();

                    // Reloads the stored list before adding, so the stored list stays whole.
                    var reports = await _storageService.Load(Report.ReportsKey, new List<Report>());

                    // Stamped in UTC; FromModel converts it to local time for display, and
                    // LoadData sorts on this stored value.
                    var excel = new Report
                    {
                        Date = DateTime.UtcNow,
                        DeviceName = report.DeviceName,
                        FileName = fileName,
                        ReportType = ReportType.DataExcel,
                    };

                    reports.Add(excel);
                    await _storageService.Save(Report.ReportsKey, reports);

                    // Only built here; the collection is changed after the await, back on the
                    // caller's context.
                    excelReport = ReportViewModel.FromModel(excel);
                }
                catch (Exception)
                {
                    // Any exception from reading, the service call, writing or saving lands here,
                    // and the caller then shows the failure alert instead of inserting.
                    success = false;
                }
            });

            IsBusy = false;

            OnResetSwipe();

            if (success)
            {
                // Inserted at the top to match the newest-first order of LoadData.
                DataReports.Insert(0, excelReport);
            }
            else
            {
                // Empty title; only the localized failure message is shown.
                await _dialogService.DisplayAlertAsync(string.Empty, AppResources.DeviceDataReportFailed, AppResources.OkLabel);
            }
        }

        private async Task ExportToPdf(ReportViewModel report)
        {
            // Only device-info text reports convert. Their data is read from a ".json" file with
            // the same name.
            if (report.ReportType != ReportType.DeviceDetails)
            {
                return;
            }

            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await _dialogService.DisplayAlertAsync(AppResources.NoInternetTitle, AppResources.NoInternetWarning, AppResources.OkLabel);
                return;
            }

            var success = true;
            ReportViewModel pdfReport = null;

            IsBusy = true;

            await Task.Run(async () =>
            {
                try
                {
                    // For example a report named "info.txt" is read from "info.json", which must
                    // hold DeviceDetailsReportData as JSON.
                    using var inStream = _storageService.OpenReadStream(report.FileName.Replace(".txt", ".json"));
                    using var str = new StreamReader(inStream, System.Text.Encoding.UTF8);

                    var reportData = JsonConvert.DeserializeObject<DeviceDetailsReportData>(await str.ReadToEndAsync());

                    str.Close();
                    inStream.Close();

                    // The saved file gets an ".html" extension, but it is recorded as DeviceDetailsPdf.
                    var fileName = report.FileName.Replace(".txt", ".html");

                    // Posts the deserialized object with the same no-authentication, no-retry,
                    // 60-second settings as the Excel path.
                    using var pdfStream = await _reportsService.CreateDeviceDetailsReport(reportData);
                    using var outStream = _fileService.GetExternalFileStream(fileName);

                    var buffer = new byte[2048];
                    int read;
                    while ((read = pdfStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        outStream.Write(buffer, 0, read);
                    }

                    outStream.Close();
                    pdfStream.Close();

                    var reports = await _storageService.Load(Report.ReportsKey, new List<Report>());

                    var pdf = new Report
                    {
                        Date = DateTime.UtcNow,
                        DeviceName = report.DeviceName,
                        FileName = fileName,
                        ReportType = ReportType.DeviceDetailsPdf,
                    };

                    reports.Add(pdf);
                    await _storageService.Save(Report.ReportsKey, reports);

                    pdfReport = ReportViewModel.FromModel(pdf);
                }
                catch (Exception)
                {
                    success = false;
                }
            });

            IsBusy = false;

            OnResetSwipe();

            if (success)
            {
                // Newest first, like the Excel insert, so the new file appears at the top of the
                // device-details group.
                DeviceDetailsReports.Insert(0, pdfReport);
            }
            else
            {
                await _dialogService.DisplayAlertAsync(string.Empty, AppResources.DeviceDetailsReportFailed, AppResources.OkLabel);
            }
        }

        /// <summary>
        /// async void because the navigation switch calls it without awaiting, so its exceptions
        /// are not caught there.
        /// </summary>
        private async void Share(ReportViewModel report)
        {
            OnResetSwipe();
            // Opens the platform share sheet with the file; OnNavigatedTo continues without
            // waiting for it.
            await Xamarin.Essentials.Share.RequestAsync(new ShareFileRequest
            {
                File = new ShareFile(report.FileName),
                Title = report.FileName,
            });
        }

        private async Task Delete(ReportViewModel report)
        {
            // The swipe is reset before the confirmation, so it closes even when the user cancels.
            OnResetSwipe();

            // Nothing is deleted unless the user confirms.
            if (!await _dialogService.DisplayAlertAsync(string.Empty, AppResources.DeleteReportWarning, AppResources.OkLabel, AppResources.CancelLabel))
            {
                return;
            }

            // The file is deleted before the stored list is updated, so the list is changed only
            // after DeleteFile returns.
            _fileService.DeleteFile(report.FileName);

            var reports = await _storageService.Load(Report.ReportsKey, new List<Report>());

            // Removes every stored entry with this file name, including any duplicates.
            reports.RemoveAll(x => x.FileName == report.FileName);

            await _storageService.Save(Report.ReportsKey, reports);

            // Picks the collection from the report's type, matching how LoadData grouped it.
            if (report.ReportType == ReportType.Data || report.ReportType == ReportType.DataExcel)
            {
                DataReports.Remove(report);
            }
            else if (report.ReportType == ReportType.DeviceDetails || report.ReportType == ReportType.DeviceDetailsPdf)
            {
                DeviceDetailsReports.Remove(report);
            }

            // Both flags are raised, since either group may have lost its last item.
            RaisePropertyChanged(nameof(NoDataReports));
            RaisePropertyChanged(nameof(NoDeviceDetailsReports));
        }

        /// <summary>
        /// async void: the navigation service does not wait for the actions or the load to finish.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // A "report" parameter means a popup action is returning, so the report list is not
            // reloaded.
            if (parameters.ContainsKey("report"))
            {
                var report = (ReportViewModel)parameters["report"];

                // An action that matches no case does nothing, and the method still returns
                // without loading.
                switch ((string)parameters["action"])
                {
                    case "view":
                        await View(report);
                        break;
                    case "share":
                        // Not awaited, since Share is async void.
                        Share(report);
                        break;
                    case "delete":
                        await Delete(report);
                        break;
                    case "excel":
                        await ExportToExcel(report);
                        break;
                    case "pdf":
                        await ExportToPdf(report);
                        break;
                }

                return;
            }

            // Loads only once, so returning from popups does not duplicate the list items.
            if (_dataLoaded)
            {
                return;
            }

            await LoadData();
        }

        private async Task LoadData()
        {
            var reports = await _storageService.Load(Report.ReportsKey, new List<Report>());

            // Newest first. Types other than the four listed are skipped.
            foreach (var report in reports.OrderByDescending(r => r.Date).ToList())
            {
                // Excel conversions sit with the XML data reports, and the PDF type with the
                // device-details text reports.
                if (report.ReportType == ReportType.Data || report.ReportType == ReportType.DataExcel)
                {
                    DataReports.Add(ReportViewModel.FromModel(report));
                }
                else if (report.ReportType == ReportType.DeviceDetails || report.ReportType == ReportType.DeviceDetailsPdf)
                {
                    DeviceDetailsReports.Add(ReportViewModel.FromModel(report));
                }
            }

            // The No... flags are raised here and after a delete.
            RaisePropertyChanged(nameof(NoDataReports));
            RaisePropertyChanged(nameof(NoDeviceDetailsReports));

            // Set last, after the collections are filled and the flags raised.
            _dataLoaded = true;
        }

        /// <summary>
        /// Adds nothing to the base cleanup.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
        }

        private void OnResetSwipe()
        {
            // The null-conditional call skips raising when the page has not subscribed.
            ResetSwipe?.Invoke(this, new EventArgs());
        }
    }
}
