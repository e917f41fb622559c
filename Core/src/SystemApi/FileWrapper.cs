/*
 * Forwards IFile calls unchanged to System.IO.File, FileStream and ZipFile, adding no checks or
 * error handling.
 */
using System.IO;
using System.IO.Compression;
using System.Security.AccessControl;
using Interfaces.Core.SystemApi;

namespace Core.SystemApi
{
    public class FileWrapper : IFile
    {
        public void Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            // With overwrite false, an existing destination makes File.Copy throw.
            File.Copy(sourceFileName, destFileName, overwrite);
        }

        public void Delete(string path)
        {
            File.Delete(path);
        }

        public FileStream Create(string path, int bufferSize, FileOptions options, FileSecurity fileSecurity)
        {
            // The returned stream is open and owned by the caller, who must close it, as
            // SecureFile does at once.
            return File.Create(path, bufferSize, options, fileSecurity);
        }
        
        public bool Exists(string path)
        {
            return File.Exists(path);
        }

        public void ExtractFromZip(string archiveFilePath, string destinationPath)
        {
            // This overload throws if any file to be extracted already exists in the destination.
            ZipFile.ExtractToDirectory(archiveFilePath, destinationPath);
        }

        public string[] ReadAllLines(string path)
        {
            return File.ReadAllLines(path);
        }

        public string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        public Stream OpenStream(string path, FileMode mode, FileAccess access, FileShare share)
        {
            // The caller owns the returned stream and must dispose it.
            return new FileStream(path, mode, access, share);
        }

        public void Move(string path, string newFileName)
        {
            File.Move(path, newFileName);
        }
    }
}
