/*
 * Exposes a system-wide reboot-pending flag as a bool property backed by a named global atom.
 * Reading checks whether the atom exists, writing true adds it and writing false deletes it.
 * Errors while reading or setting are logged and swallowed, while deleting passes on whatever the
 * atom API throws.
 */
using System;
using Interfaces.Core;
using Interfaces.Core.SystemApi;
using NLog;

namespace Core
{
    /// <summary>
    /// The pending-reboot flag is kept as a global atom. Assigning false deletes it; otherwise it
    /// lasts until the system restarts.
    /// </summary>
    public class RebootPendingApi : IRebootPendingApi
    {
        /// <summary>
        /// Fixed name shared by every instance, so any process that uses the same name sees the
        /// same flag.
        /// </summary>
        private const string RebootPendingAtomName = "AD2799A0-A502-4AD7-BF67-EC75A373AA82";
        private readonly IGlobalAtomApi _globalAtomApi;
        private readonly ILogger _logger;

        public RebootPendingApi(ILogger logger, IGlobalAtomApi globalAtomApi)
        {
            _logger = logger;
            _globalAtomApi = globalAtomApi;
        }

        public bool IsRebootPending
        {
            get => CheckIfAtomExists();
            set
            {
                if (value)
                {
                    SetAtom();
                }
                else
                {
                    _globalAtomApi.DeleteAtom(RebootPendingAtomName);
                }
            }
        }

        private void SetAtom()
        {
            try
            {
                _globalAtomApi.SetAtom(RebootPendingAtomName);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Setting reboot pending failed");
            }
        }

        private bool CheckIfAtomExists()
        {
            try
            {
                return _globalAtomApi.FindAtom(RebootPendingAtomName) != null;
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            // A lookup that throws is treated as no reboot pending.
            return false;
        }
    }
}
