/*
 * Installs a driver from a path, returning an integer status; needReboot reports whether a reboot
 * is needed.
 */
namespace Interfaces.Core.SystemApi
{
    public interface INativeDriverInstaller
    {
        int InstallDriver(string path, bool forceOnDevice, out bool needReboot);
    }
}
