/*
 * Saves and loads objects as UTF-8 JSON files under the user's documents folder, and also gives
 * raw stream and path access. Save and Load run on a background task and catch every exception.
 * Save then fails silently, and Load returns the supplied default when the file is missing or
 * unreadable. Every file path is built by GetInternalPath.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Prism.Events;

namespace DalroNia.Services
{
    public class StorageService : IStorageService
    {
        private const string StorageKey = "StorageKey";

        /// <summary>
        /// Combines the file name with the documents folder and first creates a DalroNia subfolder
        /// if it is missing. Any I/O exception here is caught by each caller's handler.
        /// </summary>
        private string GetInternalPath(string fileName)
        {
            var dataPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            
            var targetFolder = Path.Combine(dataPath, "DalroNia");

            if (!Directory.Exists(targetFolder))
            {
                Directory.CreateDirectory(targetFolder);
            }

            return Path.Combine(dataPath, fileName);
        }


        public async Task Save(string fileName, object o)
        {
            await Task.Run(async () =>
            {
                try
                {
                    string json = JsonConvert.SerializeObject(o);

                    var filePath = GetInternalPath(fileName);

                    // FileMode.Create truncates an existing file, so each save replaces all
                    // previous contents.
                    using (var fs = new FileStream(filePath, FileMode.Create))
                    {
                        using (var stw = new StreamWriter(fs, Encoding.UTF8))
                        {
                            await stw.WriteAsync(json);
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            });
        }

        public async Task<T> Load<T>(string fileName, T defaultValue = default(T))
        {
            return await Task<T>.Run(async () =>
            {
                try
                {
                    var filePath = GetInternalPath(fileName);

                    // A missing file returns the caller's defaultValue rather than default(T).
                    if (!File.Exists(filePath))
                        return defaultValue;

                    using (var fs = new FileStream(filePath, FileMode.Open))
                    {
                        using (var str = new StreamReader(fs, Encoding.UTF8))
                        {
                            var json = await str.ReadToEndAsync();
                            // A file holding JSON null deserializes to null or default(T), not to
                            // defaultValue.
                            return JsonConvert.DeserializeObject<T>(json);
                        }
                    }
                }
                catch (Exception)
                {
                    // Read and parse failures also yield defaultValue.
                    return defaultValue;
                }
            });
        }

        /// <summary>
        /// The caller owns the returned stream and must dispose it. Null means the file is missing
        /// or opening failed.
        /// </summary>
        public Stream OpenReadStream(string fileName)
        {
            try
            {
                var filePath = GetInternalPath(fileName);

                if (!File.Exists(filePath))
                    return null;

                return new FileStream(filePath, FileMode.Open, FileAccess.Read);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public string GetPath(string fileName)
        {
            try
            {
                return GetInternalPath(fileName);
            }
            catch (Exception ex)
            {
                // Null means building the path threw.
                return null;
            }
        }

    }
}
