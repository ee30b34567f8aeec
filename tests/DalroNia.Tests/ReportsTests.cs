/*
 * Drives the app through scripted phone runs and checks the printed screen output, the files
 * written to the app's Download folder and the XML that reports contain. Each script is
 * newline-separated steps, and the shared Register, ConnectMeter and OpenReports scripts are
 * joined in that order to register, connect the meter and reach the report lists. The first two
 * tests run their scripts inside PhoneScript.WithWebApi, and the third calls DeviceDataReport
 * directly under a German culture. The xUnit collection attribute keeps these tests from running
 * in parallel with other tests in the same "WebApi" collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using DalroNia.Common.Reports;
using DalroNia.Models.Bluetooth;
using DalroNia.Reports;
using Xunit;

namespace DalroNia.Tests
{
    /// <summary>Reports through the phone, with the ppm(V) meter and the web service stand-in on the app's port 5080.</summary>
    [Collection("WebApi")]
    public class ReportsTests
    {
        /// <summary>
        /// Extra arguments for every run that needs the meter; the JSON path is resolved next to
        /// the test binaries, so the file must be copied to the output folder.
        /// </summary>
        private static readonly string[] Meter = { "--meter", Path.Combine(AppContext.BaseDirectory, "meter-ppmv.json") };

        private const string Register = "type First Name Ann\ntype Last Name Lee\ntype Email ann@example.com\ntype Company Acme\n"
            + "pick Country United Kingdom\ntoggle Read Privacy Policy\ntap Register\nwait 2\ntap OK\n";

        private const string ConnectMeter = "tap Instrument\ntap Connect\ntap Yes\ntap Allow\ntap 0117\ntap Connect\nwait 3\n";

        private const string OpenReports = "tap Menu\ntap Instrument\ntap Instrument data\n";

        [Fact]
        public void LoggedDataIsSavedAsXmlListedViewedAndExportedToExcel()
        {
            var data = PhoneScript.NewDataDir();
            // The service gets its own fresh data directory, separate from the phone's, and the
            // whole script runs inside the lambda so the service is up for logging and upload.
            var output = PhoneScript.WithWebApi("dalronia-register", PhoneScript.NewDataDir(), () => PhoneScript.Run(data, Register + ConnectMeter
                + "tap Start logging\ntap Yes\ntap Allow\nwait 5\ntap Stop logging\ntap OK\n" + OpenReports
                + "tap Device data\ntap .xml\ntap View\ntap Close\ntap .xml\ntap Export to Excel\nwait 2\ntap .xlsx\ntap View", Meter));

            var reading = PhoneScript.After(output, "wait 3");
            Assert.Contains("[Label] ppm(V)", reading);
            Assert.Contains("[Label] -24.1 °C", reading);
            Assert.Contains("The device report was successfully uploaded", PhoneScript.After(output, "tap Stop logging"));
            // Each saved XML report must be listed as the serial, a date-time label, then a path
            // ending in SN00117 plus an 8-digit and a 6-digit group.
            Assert.Matches(@"SN00117\n  \[Label\] \d+/\d+/\d{4} \d\d:\d\d\n  \[Label\] .*/SN00117_\d{8}_\d{6}\.xml", PhoneScript.After(output, "tap Device data"));
            Assert.Contains("[Label] <?xml version=\"1.0\" encoding=\"utf-8\"?> / <Log", output);
            // Single fails the test if the export wrote no workbook or more than one.
            var xlsx = Directory.GetFiles(Downloads(data), "*.xlsx").Single();
            Assert.Contains($"(notice) {xlsx}: open {xlsx} (application/vnd.openxmlformats", PhoneScript.After(output, "tap View"));

            using var workbook = new XLWorkbook(xlsx);
            var sheet = workbook.Worksheet(1);
            Assert.Equal("Device Data Report", sheet.Cell("A1").GetString());
            Assert.Equal("NoOfDataPoints", sheet.Cell("A3").GetString());
            var points = (int)sheet.Cell("B3").GetDouble();
            Assert.True(points >= 3, $"{points} points logged");
            // Column A below row 20 must hold exactly 1 to points in order, so 3 points gives 1,
            // 2, 3 with no gaps or extras.
            Assert.Equal(Enumerable.Range(1, points).Select(i => (double)i), sheet.Column(1).CellsUsed().Where(c => c.Address.RowNumber > 20).Select(c => c.GetDouble()));
            // The first logged value sits at row 21, column B.
            Assert.InRange(sheet.Cell(21, 2).GetDouble(), 98, 103);
        }

        [Fact]
        public void DeviceDetailsAskToRegisterFirstThenAreSavedListedSharedDeletedAndExportedToTheDocument()
        {
            var data = PhoneScript.NewDataDir();
            var output = PhoneScript.WithWebApi("dalronia-register", PhoneScript.NewDataDir(), () => PhoneScript.Run(data, "tap Skip\n" + ConnectMeter + "tap New device info report\ntap Yes\n" + Register
                + "tap New device info report\ntap Yes\ntap Allow\nwait 2\ntap OK\ntap New device info report\nwait 2\ntap OK\n" + OpenReports
                + "tap Device info\ntap .txt\ntap View\ntap Close\ntap .txt\ntap Share\n"
                + "tap .txt\ntap Delete\ntap Cancel\ntap .txt\ntap Delete\ntap OK\n"
                + "tap .txt\ntap Export to PDF\nwait 2\ntap .html\ntap View", Meter));
            var stopped = PhoneScript.Run(data, OpenReports + "tap Device info\ntap .txt\ntap Export to PDF\nwait 3");

            Assert.Contains("(prompt) : Select Reports and enter the Connect screen to enable this item. [No] [Yes]", output);
            Assert.Contains("[Page] SADP+ Registration", PhoneScript.After(output, "type First Name"));
            // Two successful report requests must yield exactly two listed .txt reports.
            Assert.Equal(2, Regex.Matches(PhoneScript.After(output, "tap Device info"), @"\d+/\d+/\d{4} \d\d:\d\d\n  \[Label\] .*/SN00117_\d{8}_\d{6}\.txt").Count);
            Assert.Contains("[Label] Device Details / ============== / DalroNia:        SN00117", output);
            Assert.Matches(@"\(notice\) .*\.txt: share .*/SN00117_\d{8}_\d{6}\.txt \(text/plain\)", PhoneScript.After(output, "tap Share"));
            Assert.Equal(2, Regex.Matches(PhoneScript.After(output, "tap Cancel"), @"\.txt$", RegexOptions.Multiline).Count);
            Assert.Single(Regex.Matches(PhoneScript.After(output, "tap OK"), @"\.txt$", RegexOptions.Multiline));

            var html = Directory.GetFiles(Downloads(data), "*.html").Single();
            Assert.Contains($"(notice) {html}: open {html} (text/html)", PhoneScript.After(output, "tap View"));
            var document = File.ReadAllText(html);
            Assert.Contains("<h1>Device Details Report</h1>", document);
            Assert.Contains("<td>Instrument Number</td><td>IN10117</td>", document);

            Assert.Contains("(prompt) : Unfortunately the device details could not be uploaded. [OK]", PhoneScript.After(stopped, "wait 3"));
        }

        // A phone set to a language with a decimal comma still writes points into the report's XML.
        [Fact]
        public void DataReportValuesHaveADecimalPointWhateverTheLanguage()
        {
            var culture = CultureInfo.CurrentCulture;
            // The culture is set process-wide for this thread, so it is restored in finally even
            // if the assertion fails.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using var stream = new MemoryStream();
                DeviceDataReport.WriteDeviceDataAsync(stream, new DeviceDataReportData { DeviceInfo = new DeviceInfo(), AutoCal = new AutoCal(), CalCert = new CalCert(),
                    Settings = new Settings(), Data = new List<double> { 101.8 }, ReportStartTime = DateTime.UtcNow }).Wait();

                // The value must keep a decimal point and three decimals; under de-DE a
                // culture-dependent format would give a comma instead.
                Assert.Contains("<Value>101.800</Value>", Encoding.UTF8.GetString(stream.ToArray()));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Exports land in the app-specific external Download folder inside the emulated phone's
        /// data directory.
        /// </summary>
        private static string Downloads(string data) =>
            Path.Combine(data, "storage", "emulated", "0", "Android", "data", "com.pelrano.dalronia", "files", "Download");
    }
}
