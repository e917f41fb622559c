/*
 * Forwards each IPath call unchanged to System.IO.Path, so path handling behind IPath matches the
 * framework exactly.
 */
using System.IO;
using Interfaces.Core.SystemApi;

namespace Core.SystemApi
{
    public class PathWrapper : IPath
    {
        public string Combine(params string[] paths)
        {
            return Path.Combine(paths);
        }

        public string GetDirectoryName(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public string GetTempPath()
        {
            return Path.GetTempPath();
        }

        public string GetPathRoot(string path)
        {
            return Path.GetPathRoot(path);
        }

        public string GetRandomFileName()
        {
            // Returns a random name only; no file or folder is created on disk.
            return Path.GetRandomFileName();
        }

        public string GetFullPath(string path)
        {
            // Relative paths are resolved against the process's current directory.
            return Path.GetFullPath(path);
        }

        public string GetFileName(string path)
        {
            return Path.GetFileName(path);
        }

        public string GetFileNameWithoutExtension(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }

        public string GetExtension(string path)
        {
            return Path.GetExtension(path);
        }
    }
}
