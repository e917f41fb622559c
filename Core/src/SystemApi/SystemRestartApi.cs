/*
 * Requests a system restart through the CIM helper and reports the outcome as a bool instead of
 * throwing.
 */
using System;
using Interfaces.Core.Cim;
using Interfaces.Core.SystemApi;
using NLog;

namespace Core.SystemApi
{
    public class SystemRestartApi : ISystemRestartApi
    {
        private readonly ICimHelper _cimHelper;
        private readonly ILogger _logger;

        public SystemRestartApi(ICimHelper cimHelper, ILogger logger)
        {
            _cimHelper = cimHelper;
            _logger = logger;
        }

        public bool RestartSystem()
        {
            try
            {
                _logger.Info("Invoking restart ...");
                _cimHelper.RestartSystem();
                // True means only that the call returned without an exception, not that the
                // restart has taken place.
                return true;
            }
            catch (Exception e)
            {
                // Any exception is logged and mapped to false.
                _logger.Error(e, "Restart failed");
                return false;
            }
        }
    }
}
