/*
 * Groups the file, directory and path wrappers behind IFileSystem. The wrappers are static and
 * shared by every FileSystem instance.
 */
using System.IO;
using Interfaces.Core.SystemApi;

namespace Core.SystemApi
{
    public class FileSystem : IFileSystem
    {
        private static readonly FileWrapper _fileWrapper = new FileWrapper();
        private static readonly DirectoryWrapper _directoryWrapper = new DirectoryWrapper();
        private static readonly PathWrapper _pathWrapper = new PathWrapper();

        public IFile File { get { return _fileWrapper; } }
        public IDirectory Directory { get { return _directoryWrapper; } }
        public IPath Path { get { return _pathWrapper; } }

        public void DeleteIfSymlink(string filePath)
        {
            IFileInfo fileInfo = new FileInfoWrapper(filePath);
            // ReparsePoint covers symbolic links and junctions; such a path is deleted, while a
            // missing or ordinary file is left alone.
            if (fileInfo.Exists && fileInfo.Attributes.HasFlag(FileAttributes.ReparsePoint))
            {
                File.Delete(filePath);
            }
        }
    }
}
