/*
 * Path helpers in the style of System.IO.Path: combine, get directory, file name, extension and
 * root, resolve full paths, and get the temp path or a random file name.
 */
namespace Interfaces.Core.SystemApi
{
    public interface IPath
    {
        string Combine(params string[] paths);

        string GetDirectoryName(string path);

        string GetTempPath();

        string GetPathRoot(string path);

        string GetRandomFileName();

        string GetFullPath(string path);

        string GetFileName(string path);

        string GetFileNameWithoutExtension(string path);

        string GetExtension(string path);
    }
}
