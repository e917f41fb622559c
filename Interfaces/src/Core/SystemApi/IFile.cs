/*
 * File operations behind an interface: copy, create with a buffer size, options and FileSecurity,
 * delete, test existence, extract a zip to a folder, move, open a stream, and read a whole file as
 * lines or as text.
 */
using System.IO;
using System.Security.AccessControl;

namespace Interfaces.Core.SystemApi
{
    public interface IFile
    {
        void Copy(string sourceFileName, string destFileName, bool overwrite);

        FileStream Create(string path, int bufferSize, FileOptions options, FileSecurity fileSecurity);

        void Delete(string path);

        bool Exists(string path);

        void ExtractFromZip(string archiverFileName, string destinationPath);

        void Move(string path, string newFileName);

        Stream OpenStream(string path, FileMode mode, FileAccess access, FileShare share);

        string[] ReadAllLines(string path);

        string ReadAllText(string path);
    }
}
