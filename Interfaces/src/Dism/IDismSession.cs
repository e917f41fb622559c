/*
 * A disposable DISM session with an explicit Close; GetNative returns an IDismSessionNative.
 */
using System;

namespace Interfaces.Dism
{
    public interface IDismSession : IDisposable
    {
        IDismSessionNative GetNative();

        void Close();
    }
}
