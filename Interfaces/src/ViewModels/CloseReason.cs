/*
 * Close settings for a setup step, defaulting to the CLOSE_APP_PROMPT key, the INSTALL_USEREXIT
 * return code, and an opened prompt.
 */
using Interfaces.Core.SystemApi;

namespace Interfaces.ViewModels
{
    public class CloseReason
    {
        public string CloseInformationKey { get; set; } = "CLOSE_APP_PROMPT";

        public WindowsError CloseRetCode { get; set; } = WindowsError.INSTALL_USEREXIT;

        public bool ShouldPromptOpened { get; set; } = true;
    }
}
