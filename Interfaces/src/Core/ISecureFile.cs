/*
 * A disposable file exposed only through its path string.
 */
using System;

namespace Interfaces.Core
{
    public interface ISecureFile : IDisposable
    {
        string SecurePath { get; }
    }
}
