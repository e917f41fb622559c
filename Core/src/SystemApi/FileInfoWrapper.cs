/*
 * Exposes a file's existence and attributes through IFileInfo by delegating to a FileInfo built
 * from the given name.
 */
using System.IO;
using Interfaces.Core.SystemApi;

namespace Core.SystemApi
{
    public class FileInfoWrapper : IFileInfo
    {
        private FileInfo _fileInfo;

        public FileInfoWrapper(string fileName)
        {
            _fileInfo = new FileInfo(fileName);
        }

        /// <summary>
        /// FileInfo caches these values once read, so they reflect the file at that moment.
        /// </summary>
        public bool Exists { get { return _fileInfo.Exists; } }
        public FileAttributes Attributes { get { return _fileInfo.Attributes; } set { _fileInfo.Attributes = value; } }
    }
}
