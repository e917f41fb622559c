/*
 * Directory operations behind an interface: create, optionally with a DirectorySecurity, delete,
 * test existence, read and write access control, and get the parent.
 */
using System.IO;
using System.Security.AccessControl;

namespace Interfaces.Core.SystemApi
{
    public interface IDirectory
    {
        DirectoryInfo CreateDirectory(string path);

        DirectoryInfo CreateDirectory(string directoryPath, DirectorySecurity directorySecurity);

        void Delete(string path, bool recursive);

        bool Exists(string path);

        void SetAccessControl(string dir, DirectorySecurity directorySecurity);

        DirectorySecurity GetAccessControl(string dir);

        DirectoryInfo GetParent(string dir);
    }
}
