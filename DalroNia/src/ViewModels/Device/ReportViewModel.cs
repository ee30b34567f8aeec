/*
 * Turns a stored Report into a list item: FromModel copies its fields and shows the date in local
 * time, IsExcel and IsPdf flag the two converted types, and GroupName folds the four known types
 * into two group labels.
 */
using Prism.Mvvm;
using DalroNia.Models;
using DalroNia.Resources;

namespace DalroNia.ViewModels.Device
{
    public class ReportViewModel : BindableBase
    {
        /// <summary>
        /// These plain auto-properties raise no change notifications, so later edits are not seen
        /// by bindings.
        /// </summary>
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
                    case ReportType.DeviceDetails:
                    case ReportType.DeviceDetailsPdf: return AppResources.DeviceInfoLabel;
                    case ReportType.Data:
                    case ReportType.DataExcel: return AppResources.DeviceDataLabel;
                    // Any other report type falls back to this fixed, unlocalized text.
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
