/*
 * Writes collected device details to a caller-supplied stream, either as a plain-text report of
 * titled sections or as one JSON document serialized with Newtonsoft.Json. Each writer wraps the
 * stream in a UTF-8 StreamWriter that is disposed at the end. Disposing it also closes the
 * caller's stream, so each stream takes only one report.
 */
using System;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using DalroNia.Common.Reports;
using Newtonsoft.Json;
using Enums = DalroNia.Models.Bluetooth.Enums;

namespace DalroNia.Reports
{
    public class DeviceDetailsReport
    {
        /// <summary>
        /// Sections appear in a fixed order: device info and battery, an optional memory line, up
        /// time, then status flags, auto calibration and config settings. Each section's body comes
        /// from that object's own ToString.
        /// </summary>
        public static async Task WriteDeviceInfoAsync(Stream stream, DeviceDetailsReportData data)
        {
            using (StreamWriter stw = new StreamWriter(stream, Encoding.UTF8))
            {
                await stw.WriteLineAsync("Device Details");
                await stw.WriteLineAsync("==============");
                await stw.WriteLineAsync(data.DeviceInfo.ToString());

                await stw.WriteLineAsync(data.Readings.BatteryStatustoString());
                // check for memory presents
                if((data.DeviceInfo.FeatureFlags & Enums.FEATURES.IS_LOGGER) != 0)         // memory information available  
                {
                    await stw.WriteLineAsync($"Memory Available: {data.Readings.MemoryPercentage}%");
                }

                // The label is padded to 18 characters plus a space so the value starts in a fixed
                // column.
                await stw.WriteLineAsync("Up Time:".PadRight(18) + " " + data.Readings.UpTimeToString());

                await stw.WriteLineAsync(" ");
                await stw.WriteLineAsync("Status Flags");
                await stw.WriteLineAsync("============");

                await stw.WriteLineAsync(data.StatusRegisters.ToString());

                await stw.WriteLineAsync(" ");
                await stw.WriteLineAsync("Auto Calibration");
                await stw.WriteLineAsync("================");

                await stw.WriteLineAsync(data.AutoCal.ToString());
 
                await stw.WriteLineAsync(" ");
                await stw.WriteLineAsync("Config Settings");
                await stw.WriteLineAsync("================");

                await stw.WriteLineAsync(data.Settings.ToString());
 
                await stw.WriteLineAsync(" ");
                await stw.WriteLineAsync(" ");
                await stw.WriteLineAsync("=============");
                await stw.WriteLineAsync("End of Report");
            }
        }
        public static async  Task WriteDeviceInfoJsonAsync(Stream stream, DeviceDetailsReportData data)
        {
            using (StreamWriter stw = new StreamWriter(stream, Encoding.UTF8))
            {
                // Serializes the whole data object with default settings and writes it with no
                // trailing newline.
                string json = JsonConvert.SerializeObject(data);

                await stw.WriteAsync(json);
            }
        }

        public static async Task ExportToPdf(Stream inStream, Stream outStream)
        {
            // Disposing the reader at the end of the block also closes inStream; the text read is
            // discarded.
            using (StreamReader str = new StreamReader(inStream, Encoding.UTF8))
            {
                await str.ReadToEndAsync();
            }
        }
    }
}
