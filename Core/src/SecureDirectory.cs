/*
 * Provides a directory restricted to Administrators and LocalSystem. It is either a fresh,
 * uniquely named folder under the temp path, or a given path that is created or has its ACL reset.
 * Failures surface as SetupException. Dispose deletes the directory tree recursively and ignores
 * any error.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using Interfaces.Core;
using Interfaces.Core.SystemApi;
using static System.IO.Directory;

namespace Core
{
    public sealed class SecureDirectory : SecureConfig, ISecureDirectory
    {
        private readonly IFileSystem _fileSystem;

        public SecureDirectory(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
            // Runs during construction, so a failed creation throws from the constructor and no
            // instance is returned.
            CreateSecureTempDirectory();
        }

        public SecureDirectory(IFileSystem fileSystem, string dir)
        {
            _fileSystem = fileSystem;
            // DirectoryInfo is never set by this constructor; only SecurePath identifies the
            // directory.
            SecurePath = dir;

            try
            {
                if (!_fileSystem.Directory.Exists(dir))
                {
                    CreateSecureDirectory(dir);
                }
                else
                {
                    // An existing directory keeps its contents but has its inherited and explicit
                    // rules replaced. This goes through System.IO directly rather than through the
                    // file system abstraction.
                    SetAccessRulesForDirectory(dir);
                }
            }
		    catch (Exception ex)
		    {
			    throw new SetupException(InternalErrorCode.SecureDirectory_CreatingSecureDirFailed, "Creating secure directory failed", ex);
		    }
        }

        public string SecurePath { get; private set; }
        public DirectoryInfo DirectoryInfo { get; private set; }

        private void CreateSecureTempDirectory()
        {
            try
            {
                // A random file name, a dot, then the hex hash of the current tick count, which
                // makes a clash with an existing folder unlikely.
                string uniqueName = $"{_fileSystem.Path.GetRandomFileName()}.{DateTime.Now.Ticks.GetHashCode():x}";
                string path = _fileSystem.Path.GetFullPath(_fileSystem.Path.Combine(_fileSystem.Path.GetTempPath(), uniqueName));

                if (_fileSystem.Directory.Exists(path))
                {
                    // A leftover folder with the same name is removed with its contents, so the
                    // new one starts empty.
                    _fileSystem.Directory.Delete(path, true);
                }

                DirectoryInfo = CreateSecureDirectory(path);

                SecurePath = DirectoryInfo.FullName;
            }
            catch (Exception ex)
            {
                throw new SetupException(InternalErrorCode.SecureDirectory_CreatingTempDirFailed, "Creating secure directory failed", ex);
            }
        }

        private DirectoryInfo CreateSecureDirectory(string directoryPath)
        {
            try
            {
                return _fileSystem.Directory.CreateDirectory(directoryPath, CreateAdminDirectorySecurity());
            }
            catch (Exception ex)
            {
                // Exceptions here are wrapped, and the calling constructor wraps them again under
                // its own code.
                throw new SetupException(InternalErrorCode.SecureDirectory_CreatingSecureDirFailed, "Creating secure directory failed", ex);
            }
        }

        private DirectorySecurity CreateAdminDirectorySecurity()
        {
            DirectorySecurity directorySecurity = new DirectorySecurity();

            foreach (FileSystemAccessRule adminAccessRule in CreateAdminAccessRulesForDirectory())
            {
                directorySecurity.AddAccessRule(adminAccessRule);
            }

            return directorySecurity;
        }

        public void Dispose()
        {

            try
            {
                if (_fileSystem.Directory.Exists(SecurePath))
                {
                    // Deletes recursively; any failure is swallowed so disposal does not throw.
                    _fileSystem.Directory.Delete(SecurePath, true);
                }
            }
            catch
            {
            }
        }
    }
}
