/*
 * Forwards each IDirectory call unchanged to the static System.IO.Directory methods. Code written
 * against IDirectory thus reaches the real file system with no added checks or error handling.
 */
using System.IO;
using System.Security.AccessControl;
using Interfaces.Core.SystemApi;

namespace Core.SystemApi
{
    public class DirectoryWrapper : IDirectory
    {
        public DirectoryInfo CreateDirectory(string path)
        {
            return Directory.CreateDirectory(path);
        }

        /// <summary>
        /// The given security is applied as the directory is created rather than in a later call.
        /// </summary>
        public DirectoryInfo CreateDirectory(string directoryPath, DirectorySecurity directorySecurity)
        {
            return Directory.CreateDirectory(directoryPath, directorySecurity);
        }

        public void Delete(string path, bool recursive)
        {
            // With recursive false, deleting a non-empty directory throws IOException.
            Directory.Delete(path, recursive);
        }

        public bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        public void SetAccessControl(string dir, DirectorySecurity directorySecurity)
        {
            Directory.SetAccessControl(dir, directorySecurity);
        }

        public DirectorySecurity GetAccessControl(string dirPath)
        {
            return Directory.GetAccessControl(dirPath);
        }

        public DirectoryInfo GetParent(string dirPath)
        {
            return Directory.GetParent(dirPath);
        }
    }
}
