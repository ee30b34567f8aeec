using Prism.Mvvm;
using DalroNia.Models;
using DalroNia.Resources;

namespace DalroNia.ViewModels.Device
{
    public class ReportViewModel : BindableBase
    {
        public string DeviceName { get; set; }
        public string FileName { get; set; }
        public System.DateTime Date { get; set; }
        public ReportType ReportType { get; set; }

        public bool IsExcel => ReportType == ReportType.DataExcel;
        public bool IsPdf => ReportType == ReportType.DeviceDetailsPdf;

        public string GroupName
        {
            get
            {
                switch (ReportType)
                {
                    case ReportType.DeviceDetails: return AppResources.DeviceInfoLabel;
                    case ReportType.Data: return AppResources.DeviceDataLabel;
                    // Only the text and XML types have group labels. The Excel and PDF types fall
                    // through to "Unknown".
                    default: return "Unknown";
                }
            }
        }

        public static ReportViewModel FromModel(Report report)
        {
            return new ReportViewModel
            {
                DeviceName = report.DeviceName,
                Date = report.Date.ToLocalTime(),
                FileName = report.FileName,
                ReportType = report.ReportType,
            };
        }
    }
}
