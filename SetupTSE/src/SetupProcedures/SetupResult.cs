using System.Collections.Generic;
using Interfaces.Core;
using Interfaces.SetupProcedures;

namespace SetupTSE.SetupProcedures
{
    /// <summary>
    /// The outcome of a setup run; a successful one may still carry warning codes.
    /// </summary>
    public class SetupResult : ISetupResult
    {
        public SetupResult(bool isSuccessful, bool needReboot, IEnumerable<InternalErrorCode> errors)
        {
            IsSuccessful = isSuccessful;
            NeedReboot = needReboot;
            Errors = errors;
        }

        public bool IsSuccessful { get; }

        public bool NeedReboot { get; }

        public IEnumerable<InternalErrorCode> Errors { get; }
    }
}
