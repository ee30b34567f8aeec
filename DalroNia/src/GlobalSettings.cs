using System.IO;
using Newtonsoft.Json;

namespace DalroNia
{
    /// <summary>
    /// The web service's address and register key, read from GlobalSettings.json shipped in the app.
    /// </summary>
    public class GlobalSettings
    {
        public static GlobalSettings Instance { get; } = Load();

        public string DefaultEndpoint { get; set; }
        public string RegisterApiKey { get; set; }

        private static GlobalSettings Load()
        {
            using (var stream = typeof(GlobalSettings).Assembly.GetManifestResourceStream("DalroNia.GlobalSettings.json"))
            using (var reader = new StreamReader(stream))
            {
                return JsonConvert.DeserializeObject<GlobalSettings>(reader.ReadToEnd());
            }
        }
    }
}
