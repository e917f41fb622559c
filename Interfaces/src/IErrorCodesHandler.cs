/*
 * Turns exceptions and InternalErrorCode values into user-friendly messages, and filters code
 * sequences into fatal errors, warnings for the user, and warning data templates.
 */
using System;
using System.Collections.Generic;
using Interfaces.Core;

namespace Interfaces
{
    public interface IErrorCodesHandler
    {
        string GetUserFriendlyMessage(Exception exception);

        string GetUserFriendlyMessage(InternalErrorCode code);

        IEnumerable<string> GetFilteredWarningsDataTemplates(IEnumerable<InternalErrorCode> warnings);

        IEnumerable<InternalErrorCode> GetFatalErrors(IEnumerable<InternalErrorCode> errors);

        IEnumerable<InternalErrorCode> GetWarningCodesForUser(IEnumerable<InternalErrorCode> errors);
    }
}
