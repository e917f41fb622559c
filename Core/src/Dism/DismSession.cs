using Interfaces.Dism;

namespace Core.Dism
{
    /// <summary>
    /// An open DISM session. It is closed once, by Close or else by Dispose.
    /// </summary>
    public sealed class DismSession : IDismSession, IDismSessionNative
    {
        private bool _closed;

        internal DismSession(uint handle)
        {
            Handle = handle;
        }

        public uint Handle { get; }

        public IDismSessionNative GetNative()
        {
            return this;
        }

        public void Close()
        {
            if (_closed)
            {
                return;
            }

            DismApi.ThrowOnFailure(DismApi.DismCloseSession(Handle));
            _closed = true;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
