/*
 * Provides a file whose ACL grants full control only to Administrators and LocalSystem. The path
 * constructor creates the file if it is missing and removes it if it turns out to be a reparse
 * point, then rewrites its rules. Dispose deletes the file and ignores errors.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using Interfaces.Core;
using Interfaces.Core.SystemApi;
using Tools;
using static System.IO.Directory;

namespace Core
{
    public sealed class SecureFile : SecureConfig, ISecureFile
    {
        private readonly IFileSystem _fileSystem;
        public string SecurePath { get; private set; }

        /// <summary>
        /// Leaves SecurePath null; nothing is created or secured by this constructor.
        /// </summary>
        public SecureFile(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        public SecureFile(IFileSystem fileSystem, string file)
        {
            _fileSystem = fileSystem;
            SecurePath = file;

            file.ThrowOnNullOrEmpty("file");

            try
            {
                if (!_fileSystem.File.Exists(file))
                {
                    CreateSecureFile(file);
                }

                // Applied to new and existing files alike, so a file that was already there loses
                // its previous inherited and explicit rules.
                SetAccessRulesForFile(file);
            }
            catch (Exception ex)
            {
                // Every failure, including one from CreateSecureFile, is wrapped again under
                // SecureFile_CreatingSecureFileFailed.
                throw new SetupException(InternalErrorCode.SecureFile_CreatingSecureFileFailed, "Creating secure file failed", ex);
            }
        }

        private void CreateSecureFile(string filePath)
        {
            try
            {
                // Creates an empty file with the admin-only rules and closes the handle at once;
                // only the file and its rules are wanted.
                _fileSystem.File.Create(filePath, 1024, FileOptions.None, CreateAdminFileSecurity()).Close();
                // Removes the path if it is a reparse point such as a symbolic link, so a link is
                // not left in place of the file.
                _fileSystem.DeleteIfSymlink(filePath);
            }
            catch (Exception ex)
            {
                throw new SetupException(InternalErrorCode.SecureFile_CreatingSecureFileFailed, "Creating secure file failed", ex);
            }
        }

        private FileSecurity CreateAdminFileSecurity()
        {
            FileSecurity fileSecurity = new FileSecurity();

            foreach (FileSystemAccessRule adminAccessRule in CreateAdminAccessRulesForFile())
            {
                fileSecurity.AddAccessRule(adminAccessRule);
            }

            return fileSecurity;
        }

        public void Dispose()
        {

            try
            {
                if (_fileSystem.File.Exists(SecurePath))
                {
                    // Any failure is swallowed so disposal does not throw.
                    _fileSystem.File.Delete(SecurePath);
                }
            }
            catch
            {
            }
        }
    }
}
