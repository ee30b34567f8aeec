/*
 * Turns a device data report into an XML log and writes it to a caller's stream. The single static
 * method builds a Header of metadata from the data's device info, calibration and settings, then a
 * Data element with one LogData/Value per reading, and writes the whole document indented. It
 * keeps no state between calls, and the caller owns the stream before and after.
 */
using DalroNia.Common.Reports;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace DalroNia.Reports
{
    public class DeviceDataReport
    {
        /// <summary>
        /// Writes the data log XML to the stream and flushes it. The stream is left open for the
        /// caller.
        /// </summary>
        public static async Task WriteDeviceDataAsync(Stream stream, DeviceDataReportData data)
        {
            // Both are declared only as xmlns prefixes on the root; no element or attribute is
            // placed in either namespace.
            var xsd = (XNamespace)"http://www.w3.org/2001/XMLSchema";
            var xsi = (XNamespace)"http://www.w3.org/2001/XMLSchema-instance";

            var logDataElement = new XElement("Data");

            // Readings are written in the order data.Data yields them, and an empty collection
            // gives an empty Data element with NoOfDataPoints 0.
            foreach (var value in data.Data)
            {
                var dataElement = new XElement("LogData");

                // Rounds each value to 3 decimals, away from zero, e.g. 1.2345 becomes "1.235".
                // ToString uses the invariant culture, so the decimal separator is always a point.
                dataElement.Add(new XElement("Value", System.Math.Round(value, 3, System.MidpointRounding.AwayFromZero).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture)));
                logDataElement.Add(dataElement);
            }

            // Header values are taken as they stand, except TimeDate, which is the start time
            // converted to local time in the sortable "s" pattern yyyy-MM-ddTHH:mm:ss, with no
            // offset.
            var xDoc = new XDocument(
                    new XElement("Log",
                        new XAttribute(XNamespace.Xmlns + "xsd", xsd),
                        new XAttribute(XNamespace.Xmlns + "xsi", xsi),
                        new XElement("Header",
                            new XElement("NoOfDataPoints", data.Data.Count),
                            new XElement("FileType", "LOG_TYPE_DATA"),
                            new XElement("TimeDate", string.Format("{0:s}", data.ReportStartTime.Value.ToLocalTime())),
                            new XElement("FileName", data.FileName),
                            new XElement("SerialNumber", data.DeviceInfo.FormattedSerialNumber()),
                            new XElement("DacHigh", data.AutoCal.DacHigh),
                            new XElement("Interval", data.Interval),
                            new XElement("SoftwareVersion", data.DeviceInfo.Version),
                            new XElement("SensorType", data.CalCert.SensorType),
                            new XElement("Units", data.Settings.Units1),
                            new XElement("AtmosPressure", data.Settings.SetAtmosPressure1.ToString().ToLower()),
                            new XElement("PressureUnits", data.Settings.SetPressureUnits1),
                            new XElement("Pressure", data.Settings.GetPressure1()),
                            new XElement("GasWeight", data.Settings.GasWeight),
                            new XElement("GasType", data.Settings.GasType),
                            new XElement("GasMolWeightType", data.Settings.GasMolWeightType)),
                        logDataElement));

            // Disposing the writer flushes the XML into the stream before the async flush.
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true }))
            {
                // CloseOutput is false by default in XmlWriterSettings, so disposing the writer
                // leaves the caller's stream open.
                xDoc.WriteTo(writer);
            }

            await stream.FlushAsync();
        }
    }
}
