// Stand-in for the maker's web service: user registration (checks the posted profile, records it).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebApi
{
    /// <summary>Validates registration bodies and appends the accepted ones, one JSON object a line.</summary>
    public sealed class Registrations
    {
        private static readonly string[] Required = { "FirstName", "LastName", "Email", "Company", "Country" };
        private static readonly string[] Optional = { "DeviceModel", "DeviceManufacturer", "DeviceVersionString", "DevicePlatform" };

        private readonly string _path;
        private readonly object _lock = new object();

        public Registrations(string path)
        {
            _path = path;
        }

        public sealed class Result
        {
            public string Email { get; set; }
            public string Error { get; set; }
        }

        public Result Register(string body)
        {
            JObject posted;
            try
            {
                posted = JToken.Parse(body) as JObject;
            }
            catch (JsonException e)
            {
                return new Result { Error = "Body is not JSON: " + e.Message };
            }
            if (posted == null) return new Result { Error = "Body must be a JSON object." };

            var problems = new List<string>();
            var record = new JObject { ["ReceivedUtc"] = DateTime.UtcNow.ToString("o") };
            foreach (var name in Required)
            {
                var token = posted[name];
                string text = token != null && token.Type == JTokenType.String ? ((string)token).Trim() : null;
                if (string.IsNullOrEmpty(text)) problems.Add(name + " is required.");
                record[name] = text;
            }
            string email = (string)record["Email"];
            if (!string.IsNullOrEmpty(email))
            {
                int at = email.IndexOf('@');
                if (at <= 0 || at == email.Length - 1 || email.IndexOf('@', at + 1) >= 0 || email.Contains(' '))
                    problems.Add("Email is not a valid address.");
            }
            var optIn = posted["OptedInToNewsletter"];
            if (optIn != null && optIn.Type != JTokenType.Boolean && optIn.Type != JTokenType.Null)
                problems.Add("OptedInToNewsletter must be true or false.");
            record["OptedInToNewsletter"] = optIn != null && optIn.Type == JTokenType.Boolean && (bool)optIn;
            foreach (var name in Optional)
            {
                var token = posted[name];
                record[name] = token == null || token.Type == JTokenType.Null ? null : token.ToString();
            }
            if (problems.Count > 0) return new Result { Error = string.Join(" ", problems) };

            lock (_lock)
            {
                File.AppendAllText(_path, record.ToString(Formatting.None) + "\n");
            }
            return new Result { Email = email };
        }
    }
}
