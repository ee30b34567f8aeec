/*
 * Saves objects by file name and loads them by key with a fallback value, plus raw stream and path
 * access.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace DalroNia.Services
{
    public interface IStorageService
    {
        Task Save(string fileName, object o);
        Task<T> Load<T>(string key, T defaultValue = default(T));
        Stream OpenReadStream(string fileName);
        string GetPath(string fileName);
    }
}
