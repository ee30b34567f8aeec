/*
 * A plain record of a report's device, file name, date and type; ReportsKey is a fixed key string.
 */
using System;

namespace DalroNia.Models
{
    public class Report
    {
        public const string ReportsKey = "ReportsKey";
        public string DeviceName { get; set; }
        public string FileName { get; set; }
        public DateTime Date { get; set; }
        public ReportType ReportType { get; set; }
    }
}
