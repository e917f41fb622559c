/*
 * Groups the directory, file and path abstractions, and deletes a path if it is a symlink.
 */
namespace Interfaces.Core.SystemApi
{
    public interface IFileSystem
    {
        IDirectory Directory { get; }

        IFile File { get; }

        IPath Path { get; }

        void DeleteIfSymlink(string filePath);
    }
}
