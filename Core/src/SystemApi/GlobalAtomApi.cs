/*
 * Wraps the Win32 global atom table through P/Invoke: SetAtom adds a named atom, FindAtom looks
 * one up, and DeleteAtom finds it and then removes it. A zero atom from add or find becomes a
 * SystemApiException carrying the Win32 error. The exception is a missing atom on lookup, which
 * returns null. Every outcome is logged.
 */
using System.Runtime.InteropServices;
using Interfaces.Core;
using Interfaces.Core.SystemApi;
using NLog;

namespace Core.SystemApi
{
    public class GlobalAtomApi : IGlobalAtomApi
    {
        private readonly ILogger _logger;

        /// <summary>
        /// SetLastError = true makes the runtime keep the native error code, so
        /// Marshal.GetLastWin32Error can read it after the call.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern ushort GlobalAddAtom(string lpString);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern ushort GlobalFindAtom(string lpString);

        /// <summary>
        /// ExactSpelling because GlobalDeleteAtom takes no string and has no A or W variant.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
        private static extern ushort GlobalDeleteAtom(ushort nAtom);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern void SetLastError(uint dwErrorCode);

        public GlobalAtomApi(ILogger logger)
        {
            _logger = logger;
        }

        public GlobalAtom SetAtom(string name)
        {
            // Adding a name that already exists returns the same atom and raises its reference
            // count rather than creating a second entry.
            ushort atom = GlobalAddAtom(name);

            if (atom == 0)
            {
                int win32Error = Marshal.GetLastWin32Error();
                throw new SystemApiException(InternalErrorCode.SystemApi_UnexpectedErrorCodeReturned,
                    $"Global add atom failed. Win32 error: {win32Error}");
            }
            _logger.Info($"Set global atom {name}");
            return new GlobalAtom(atom, name);
        }

        public GlobalAtom FindAtom(string name)
        {
            ushort atom = GlobalFindAtom(name);

            if (atom == 0)
            {
                int win32Error = Marshal.GetLastWin32Error();

                // FILE_NOT_FOUND means the atom is simply absent. This is the only failure that
                // returns null instead of throwing.
                if (win32Error == (int)WindowsError.FILE_NOT_FOUND) //atom does not exist
                {
                    _logger.Info($"Global atom not found {name}");
                    return null;
                }
                
                throw new SystemApiException(InternalErrorCode.SystemApi_UnexpectedErrorCodeReturned,
                    $"Global find atom failed. Win32 error: {win32Error}");
            }
            _logger.Info($"Global atom {name} found");
            return new GlobalAtom(atom, name);
        }

        public void DeleteAtom(string name)
        {
            GlobalAtom atom = FindAtom(name);
            if (atom != null)
            {
                // Clears the thread's last error first, because the return value is not checked
                // and only a fresh nonzero code should count as failure.
                SetLastError(0);
                // Removes one reference; an atom added more than once stays until it has been
                // deleted as many times.
                GlobalDeleteAtom(atom.Id);
                int win32Error = Marshal.GetLastWin32Error();

                if (win32Error != 0)
                {
                    // A failed delete is only logged as a warning; the caller is not told.
                    _logger.Warn($"Error removing global atom {name}, error code: {win32Error}");
                }
                else
                {
                    _logger.Info($"Removed global atom {name}");
                }
            }
        }
    }
}
