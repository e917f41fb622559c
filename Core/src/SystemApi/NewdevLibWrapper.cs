/*
 * Installs a driver package from an INF path by calling DiInstallDriver in newdev.dll with no
 * parent window. It returns 0 on success or the Win32 error code otherwise.
 */
using Interfaces.Core.SystemApi;
using System;
using System.Runtime.InteropServices;

namespace Core.SystemApi
{
    public class NewdevLibWrapper : INativeDriverInstaller
    {
        public const uint DIIRFLAG_FORCE_INF = 0x00000002;

        /// <summary>
        /// Limits the search for newdev.dll to the System32 directory.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("newdev.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool DiInstallDriver([In] IntPtr HwndParent,
            [In] string FullInfPath, //location of INF file for driver
            [In] uint Flags, //installation options
            out bool NeedReboot); //whether reboot is needed

        public int InstallDriver(string path, bool forceOnDevice, out bool needReboot)
        {
            // The force flag is passed only when forceOnDevice is true; otherwise Flags is 0.
            if (DiInstallDriver(IntPtr.Zero, path, forceOnDevice ? DIIRFLAG_FORCE_INF : 0, out needReboot))
            {
                return (int)WindowsError.SUCCESS;
            }
            else
            {
                return Marshal.GetLastWin32Error();
            }
        }
    }
}
