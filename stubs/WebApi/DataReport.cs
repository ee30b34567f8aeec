// Stand-in for the maker's web service: turns a posted device-data XML log into an .xlsx workbook.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ClosedXML.Excel;

namespace WebApi
{
    /// <summary>
    /// Reads &lt;Log&gt;&lt;Header&gt;…&lt;/Header&gt;&lt;Data&gt;&lt;LogData&gt;&lt;Value&gt;…&lt;/Value&gt;… and writes one sheet:
    /// the header fields as name/value rows, then the logged values numbered in a column.
    /// </summary>
    public static class DataReport
    {
        public const string ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

        public static byte[] ToXlsx(string body, out string fileName, out string error)
        {
            fileName = "DeviceDataReport.xlsx";
            error = null;
            XDocument doc;
            try
            {
                using var reader = XmlReader.Create(new StringReader(body ?? ""),
                    new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                doc = XDocument.Load(reader);
            }
            catch (XmlException e)
            {
                error = "Body is not XML: " + e.Message;
                return null;
            }
            var log = doc.Root;
            var header = log?.Element("Header");
            var data = log?.Element("Data");
            if (log == null || log.Name.LocalName != "Log" || header == null || data == null)
            {
                error = "Expected a <Log> root with <Header> and <Data>.";
                return null;
            }

            var values = data.Elements("LogData").Select(e => e.Element("Value")).ToList();
            var numbers = new double[values.Count];
            for (int i = 0; i < values.Count; i++)
            {
                if (values[i] == null || !TryValue(values[i].Value, out numbers[i]))
                {
                    error = "LogData " + (i + 1) + " has no numeric <Value>.";
                    return null;
                }
            }

            using var workbook = new XLWorkbook();
            var sheet = workbook.Worksheets.Add("Log");
            int row = 1;
            sheet.Cell(row, 1).Value = "Device Data Report";
            sheet.Cell(row, 1).Style.Font.Bold = true;
            row += 2;
            foreach (var field in header.Elements())
            {
                sheet.Cell(row, 1).Value = field.Name.LocalName;
                string text = field.Value.Trim();
                // Numbers as numbers; everything else (serial, file name, dates, flags) as text. Versions stay text
                // ("2.10" is not 2.1).
                bool textField = field.Name.LocalName.EndsWith("Version", StringComparison.Ordinal) || field.Name.LocalName == "SerialNumber";
                if (!textField && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                    sheet.Cell(row, 2).Value = number;
                else
                    sheet.Cell(row, 2).Value = text;
                row++;
            }
            row++;
            sheet.Cell(row, 1).Value = "Point";
            sheet.Cell(row, 2).Value = "Value";
            sheet.Range(row, 1, row, 2).Style.Font.Bold = true;
            int firstValueRow = ++row;
            for (int i = 0; i < numbers.Length; i++, row++)
            {
                sheet.Cell(row, 1).Value = i + 1;
                sheet.Cell(row, 2).Value = numbers[i];
            }
            if (numbers.Length > 0) sheet.Range(firstValueRow, 2, row - 1, 2).Style.NumberFormat.Format = "0.000";
            sheet.Columns(1, 2).AdjustToContents();

            string name = header.Element("FileName")?.Value.Trim();
            if (!string.IsNullOrEmpty(name))
            {
                name = Path.GetFileNameWithoutExtension(Path.GetFileName(name.Replace('\\', '/')));
                if (name.Length > 0 && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0) fileName = name + ".xlsx";
            }

            using var stream = new MemoryStream();
            workbook.SaveAs(stream);
            return stream.ToArray();
        }

        /// <summary>Values such as "-45.200"; reports written with a decimal comma ("-45,200") are read too.</summary>
        private static bool TryValue(string text, out double value)
        {
            text = text.Trim();
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) return true;
            return text.Count(c => c == ',') == 1 && !text.Contains('.')
                && double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
