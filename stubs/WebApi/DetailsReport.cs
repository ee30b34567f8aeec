// Stand-in for the maker's web service: turns a posted device-details JSON into an HTML report document.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebApi
{
    /// <summary>
    /// Renders whatever object was posted: its scalar fields as one table, each nested object as its own section
    /// (recursively), arrays of objects as tables with a row per element.
    /// </summary>
    public static class DetailsReport
    {
        public const string Title = "Device Details Report";

        public static string ToHtml(string body, out string error)
        {
            error = null;
            JObject data;
            try
            {
                using var reader = new JsonTextReader(new StringReader(body ?? ""))
                {
                    DateParseHandling = DateParseHandling.None,   // dates shown as posted
                    FloatParseHandling = FloatParseHandling.Decimal,
                };
                data = JToken.ReadFrom(reader) as JObject;
                if (reader.Read()) throw new JsonReaderException("extra content after the JSON object");
            }
            catch (JsonException e)
            {
                error = "Body is not JSON: " + e.Message;
                return null;
            }
            if (data == null || !data.Properties().Any(p => p.Value is JObject))
            {
                error = "Body must be a JSON object holding the device details sections.";
                return null;
            }

            var html = new StringBuilder();
            html.Append("<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\">\n<title>").Append(Enc(Title)).Append("</title>\n")
                .Append("<style>body{font-family:sans-serif;margin:2em}table{border-collapse:collapse;margin-bottom:1em}")
                .Append("th,td{border:1px solid #999;padding:3px 8px;text-align:left}th{background:#eee}</style>\n</head>\n<body>\n")
                .Append("<h1>").Append(Enc(Title)).Append("</h1>\n");
            var serial = data.SelectToken("DeviceInfo.SerialNumber");
            if (serial != null && serial.Type != JTokenType.Null)
                html.Append("<p>Serial number: ").Append(Enc(Text(serial))).Append("</p>\n");
            html.Append("<p>Generated: ").Append(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)).Append(" UTC</p>\n");

            WriteObject(html, data, 2, "Summary");
            html.Append("</body>\n</html>\n");
            return html.ToString();
        }

        /// <summary>Scalars (and arrays of scalars) as name/value rows; then nested objects and object arrays as sections.</summary>
        private static void WriteObject(StringBuilder html, JObject obj, int level, string scalarHeading)
        {
            var rows = obj.Properties().Where(p => IsRowValue(p.Value)).ToList();
            if (rows.Count > 0)
            {
                if (scalarHeading != null) Heading(html, level, scalarHeading);
                html.Append("<table>\n<tr><th>Field</th><th>Value</th></tr>\n");
                foreach (var p in rows)
                    html.Append("<tr><td>").Append(Enc(Words(p.Name))).Append("</td><td>").Append(Enc(Text(p.Value))).Append("</td></tr>\n");
                html.Append("</table>\n");
            }
            foreach (var p in obj.Properties().Where(p => !IsRowValue(p.Value)))
            {
                Heading(html, level, Words(p.Name));
                if (p.Value is JObject child)
                {
                    if (!child.HasValues) html.Append("<p>(empty)</p>\n");
                    WriteObject(html, child, Math.Min(level + 1, 6), null);
                }
                else
                {
                    WriteObjectArray(html, (JArray)p.Value);
                }
            }
        }

        /// <summary>An array holding objects: one row per element, a column per field found in any element.</summary>
        private static void WriteObjectArray(StringBuilder html, JArray array)
        {
            var columns = new List<string>();
            foreach (var item in array.OfType<JObject>())
                foreach (var p in item.Properties())
                    if (!columns.Contains(p.Name)) columns.Add(p.Name);
            html.Append("<table>\n<tr><th>#</th>");
            foreach (var c in columns) html.Append("<th>").Append(Enc(Words(c))).Append("</th>");
            html.Append("</tr>\n");
            int n = 0;
            foreach (var item in array)
            {
                html.Append("<tr><td>").Append(++n).Append("</td>");
                if (item is JObject o)
                {
                    foreach (var c in columns) html.Append("<td>").Append(Enc(o[c] == null ? "" : Text(o[c]))).Append("</td>");
                }
                else
                {
                    html.Append("<td colspan=\"").Append(Math.Max(1, columns.Count)).Append("\">").Append(Enc(Text(item))).Append("</td>");
                }
                html.Append("</tr>\n");
            }
            html.Append("</table>\n");
        }

        private static bool IsRowValue(JToken value) =>
            !(value is JObject) && !(value is JArray a && a.Any(t => t is JObject || t is JArray));

        private static string Text(JToken value)
        {
            switch (value.Type)
            {
                case JTokenType.Null:
                case JTokenType.Undefined: return "";
                case JTokenType.Array: return string.Join(", ", value.Select(Text));
                case JTokenType.Object: return value.ToString(Formatting.None);
                case JTokenType.Boolean: return (bool)value ? "true" : "false";
                default: return Convert.ToString(((JValue)value).Value, CultureInfo.InvariantCulture);
            }
        }

        private static void Heading(StringBuilder html, int level, string text) =>
            html.Append("<h").Append(level).Append('>').Append(Enc(text)).Append("</h").Append(level).Append(">\n");

        /// <summary>"DeviceInfo" → "Device Info", "Pressure_BARG1" → "Pressure BARG1".</summary>
        private static string Words(string name) =>
            Regex.Replace(name.Replace('_', ' '), "(?<=[a-z])(?=[A-Z])", " ").Trim();

        private static string Enc(string text) => WebUtility.HtmlEncode(text);
    }
}
