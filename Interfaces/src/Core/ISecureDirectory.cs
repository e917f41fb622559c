/*
 * A disposable directory exposing its path string and a DirectoryInfo.
 */
using System;
using System.IO;

namespace Interfaces.Core
{
    public interface ISecureDirectory : IDisposable
    {
        string SecurePath { get; }

        DirectoryInfo DirectoryInfo { get; }
    }
}
