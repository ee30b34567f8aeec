/*
 * File operations needing platform support: permission check, external streams, deleting, saving,
 * and opening a file with an application.
 */
using System.IO;
using System.Threading.Tasks;

namespace DalroNia.Services
{
    public interface IFileService
    {
        Task<bool> CheckReadWritePermission();
        FileStream GetExternalFileStream(string fileName);

        void DeleteFile(string fileName);

        void SaveFile(string path, string type);

        void OpenFile(string filePath, string application);
    }
}
