/*
 * The outcome of setup: success, whether a reboot is needed, and the collected InternalErrorCode
 * values.
 */
using System.Collections.Generic;
using Interfaces.Core;

namespace Interfaces.SetupProcedures
{
    public interface ISetupResult
    {
        bool IsSuccessful { get; }

        bool NeedReboot { get; }

        IEnumerable<InternalErrorCode> Errors { get; }
    }
}
