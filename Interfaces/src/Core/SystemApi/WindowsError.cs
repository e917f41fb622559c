/*
 * Windows and Windows Installer result codes with their standard numbers set explicitly, so each
 * member casts to the matching integer, e.g. SUCCESS_REBOOT_REQUIRED to 3010.
 */
namespace Interfaces.Core.SystemApi
{
    public enum WindowsError
    {
        /// <summary>
        /// https://docs.microsoft.com/en-us/windows/win32/msi/error-codes
        /// </summary>
        SUCCESS = 0,

        INVALID_FUNCTION = 1,

        FILE_NOT_FOUND = 2,

        PATH_NOT_FOUND = 3,

        MORE_DATA = 234,

        NO_MORE_ITEMS = 259,

        /// <summary>
        /// https://learn.microsoft.com/en-us/windows/win32/msi/error-codes
        /// </summary>
        INSTALL_SERVICE_FAILURE = 1601,

        /// <summary>
        /// CloseReason uses this value, 1602, as its default return code.
        /// </summary>
        INSTALL_USEREXIT = 1602,

        INSTALL_FAILURE = 1603,

        INSTALL_ALREADY_RUNNING = 1618,

        INSTALL_PLATFORM_UNSUPPORTED = 1633,

        INVALID_COMMAND_LINE = 1639,

        SUCCESS_REBOOT_INITIATED = 1641,

        SUCCESS_REBOOT_REQUIRED = 3010,

        SUCCESS_RESTART_REQUIRED = 3011,
    }
}
