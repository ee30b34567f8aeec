/*
 * Carries, with no logic of its own, a device's info, auto-cal, calibration certificate and
 * settings together with a file name, a sample interval and a list of numeric samples.
 */
using System.Collections.Generic;
using DalroNia.Models.Bluetooth;
using DalroNia.Models;
using System;
using static DalroNia.Models.Bluetooth.Enums;

namespace DalroNia.Common.Reports
{
    public class DeviceDataReportData
    {
        public string FileName { get; set; }

        public int Interval { get; set; }

        public DeviceInfo DeviceInfo { get; set; }

        public AutoCal AutoCal { get; set; }

        public CalCert CalCert { get; set; }

        public Settings Settings { get; set; }

		public List<double> Data { get; set; }

        /// <summary>
        /// Nullable, so a report can have no start time; nothing here sets a default.
        /// </summary>
        public DateTime? ReportStartTime { get; set; }
    }
}
