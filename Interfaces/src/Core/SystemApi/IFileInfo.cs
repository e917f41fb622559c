/*
 * File existence plus FileAttributes that can be read and written, as on FileInfo.
 */
using System.IO;

namespace Interfaces.Core.SystemApi
{
    public interface IFileInfo
    {
        bool Exists { get; }

        FileAttributes Attributes { get; set; }
    }
}
