/*
 * Wraps a local DCOM CIM session to enumerate PnP devices and signed drivers, query partitions by
 * GPT type in the storage namespace, add or remove drive-letter access paths, set partition
 * attributes and request a forced restart. Every operation goes through the CimSession property,
 * which creates the session on first use, and Dispose releases the session and its options only if
 * they were created. Method invocations are judged by IsInvokeMethodSuccessful, while enumerations
 * of CIMV2 classes are retried before a SetupException is raised.
 */
using Interfaces.Core;
using Interfaces.Core.Cim;
using Microsoft.Management.Infrastructure;
using Microsoft.Management.Infrastructure.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Cim
{
    public sealed class CimHelper : ICimHelper, IDisposable
    {
        #region Properties

        /// <summary>
        /// The session is created on first access; if CreateLocalSession throws, the field stays
        /// null and the next access tries again.
        /// </summary>
        private CimSession CimSession => _cimSession ?? (_cimSession = CreateLocalSession());

        #endregion Properties

        #region Fields

        public const string Cimv2Namespace = @"root\CIMV2";
        public const string StorageNamespace = @"root\Microsoft\Windows\Storage";

        private static readonly string OsClassName = @"Win32_OperatingSystem";
        private static readonly string RebootMethodName = @"Win32ShutdownTracker";

        private readonly NLog.ILogger _logger;

        private DComSessionOptions _sessionOptions;
        private CimSession _cimSession;

        private const string ComputerName = @"localhost";
        private const string GptRecoveryType = @"{de94bba4-06d1-4d40-a16a-bfd50179d6ac}";
        private const string DriveLetterPropertyName = @"DriveLetter";
        private const string AddAccessPathMethodName = @"AddAccessPath";
        private const string RemoveAccessPathMethodName = @"RemoveAccessPath";
        private const string SetAttributesMethodName = @"SetAttributes";

        /// <summary>
        /// Selects partitions whose GptType equals GptRecoveryType, which is inlined into the WQL
        /// text.
        /// </summary>
        private readonly string RecoveryPartitionsQuery = $"SELECT * FROM MSFT_Partition WHERE GptType ='{GptRecoveryType}'";

        #endregion Fields

        #region Constructors

        public CimHelper(NLog.ILogger logger)
        {
            _logger = logger;
        }

        #endregion Constructors

        #region Methods

        public IEnumerable<CimInstance> EnumeratePnPEntity() => EnumerateCimInstances("Win32_PnPEntity");

        /// <summary>
        /// Task.Run moves the blocking enumeration, including its retry pauses, onto the thread
        /// pool.
        /// </summary>
        public Task<IEnumerable<CimInstance>> EnumeratePnPEntityAsync() => Task.Run(() => EnumeratePnPEntity());

        public IEnumerable<CimInstance> EnumeratePnPSignedDrivers() => EnumerateCimInstances("Win32_PnPSignedDriver");

        public Task<IEnumerable<CimInstance>> EnumeratePnPSignedDriversAsync() => Task.Run(() => EnumeratePnPSignedDrivers());

        public Task<IEnumerable<CimInstance>> EnumerateRecoveryPartitionsAsync()
        {
            // ToList runs the query inside the task; returning the lazy sequence would defer the
            // CIM call to whoever enumerates it.
            return Task.Run<IEnumerable<CimInstance>>(() => CimSession.QueryInstances(StorageNamespace, "WQL", RecoveryPartitionsQuery).ToList());
        }

        /// <summary>
        /// Returns the partition's drive letter and assigns one when DriveLetter reads 0, meaning
        /// no letter. driveLetterToRemove is true only when this call assigned the letter
        /// successfully, so that the caller can undo it with RemoveDriveLetter.
        /// </summary>
        public char GetPartitionLetter(CimInstance partition, out bool driveLetterToRemove)
        {
            driveLetterToRemove = false;
            char driveLetter = partition.CimInstanceProperties.GetPropertyValueAs<char>(DriveLetterPropertyName);
            if (driveLetter == 0)
            {
                if (AssignDriveLetter(partition))
                {
                    driveLetterToRemove = true;
                }

                // The passed instance keeps the values it was read with, so the partition is
                // fetched again to see the new letter; this also runs when assignment failed, and
                // then 0 can be returned.
                driveLetter = CimSession.GetInstance(StorageNamespace, partition).CimInstanceProperties.GetPropertyValueAs<char>(DriveLetterPropertyName);
            }

            return driveLetter;
        }

        /// <summary>
        /// Calls AddAccessPath with AssignDriveLetter set to true, letting the system choose the
        /// letter; the result is true only when the method returns 0.
        /// </summary>
        public bool AssignDriveLetter(CimInstance partition)
        {
            var methodParam = new CimMethodParametersCollection
            {
                CimMethodParameter.Create("AssignDriveLetter", true, CimType.Boolean, CimFlags.In)
            };

            return IsInvokeMethodSuccessful(CimSession.InvokeMethod(partition, AddAccessPathMethodName, methodParam));
        }

        public bool RemoveDriveLetter(CimInstance partition, char driveLetter)
        {
            // The access path is the letter followed by a colon, so 'E' becomes "E:".
            var methodParam = new CimMethodParametersCollection
            {
                CimMethodParameter.Create("AccessPath", $"{driveLetter}:", CimType.String, CimFlags.In)
            };

            return IsInvokeMethodSuccessful(CimSession.InvokeMethod(partition, RemoveAccessPathMethodName, methodParam));
        }

        /// <summary>
        /// Sets NoDefaultDriveLetter to newValue through two SetAttributes calls, keeping
        /// IsReadOnly and IsActive as read from the instance. The first call passes IsHidden
        /// inverted and the second passes the original value, so a successful pair leaves IsHidden
        /// unchanged. If the first call fails, the second is skipped and false is returned; if the
        /// second fails, IsHidden can stay inverted.
        /// </summary>
        public bool SetPartitionsNoDefaultDriveLetter(CimInstance partition, bool newValue)
        {
            // These values come from the passed instance, so they are only as current as when that
            // instance was read.
            bool isHidden = partition.CimInstanceProperties.GetPropertyValueAs<bool>("IsHidden");
            bool isReadonly = partition.CimInstanceProperties.GetPropertyValueAs<bool>("IsReadOnly");
            bool isActive = partition.CimInstanceProperties.GetPropertyValueAs<bool>("IsActive");
            var firstParams = new CimMethodParametersCollection
            {
                CimMethodParameter.Create("IsReadOnly", isReadonly, CimType.Boolean,
                    CimFlags.In),
                CimMethodParameter.Create("NoDefaultDriveLetter", newValue, CimType.Boolean,
                    CimFlags.In),
                CimMethodParameter.Create("IsActive", isActive, CimType.Boolean, CimFlags.In),
                CimMethodParameter.Create("IsHidden", !isHidden, CimType.Boolean,
                    CimFlags.In),
            };

            bool firstSuccess =
                IsInvokeMethodSuccessful(
                    CimSession.InvokeMethod(partition, SetAttributesMethodName, firstParams));
            if (!firstSuccess)
            {
                return false;
            }

            var secondParams = new CimMethodParametersCollection
            {
                CimMethodParameter.Create("IsReadOnly", isReadonly, CimType.Boolean,
                    CimFlags.In),
                CimMethodParameter.Create("NoDefaultDriveLetter", newValue, CimType.Boolean,
                    CimFlags.In),
                CimMethodParameter.Create("IsActive", isActive, CimType.Boolean, CimFlags.In),
                CimMethodParameter.Create("IsHidden", isHidden, CimType.Boolean,
                    CimFlags.In),
            };

            return IsInvokeMethodSuccessful(
                CimSession.InvokeMethod(partition, SetAttributesMethodName, secondParams));
        }

        /// <summary>
        /// Restart the running machine.
        /// </summary>
        public void RestartSystem()
        {
            const int reasonCodeOperatingSystemReconfig = 2;
            const int flagForcedReboot = 6; // EWX_REBOOT (0x2) | EWX_FORCE (0x4)
            const int timeoutSeconds = 5;

            var methodParam = new CimMethodParametersCollection
            {
                CimMethodParameter.Create("Timeout", timeoutSeconds, CimType.UInt32, CimFlags.In),
                CimMethodParameter.Create("Comment", "", CimType.String, CimFlags.In),
                CimMethodParameter.Create("ReasonCode", reasonCodeOperatingSystemReconfig, CimType.UInt32, CimFlags.In),
                CimMethodParameter.Create("Flags", flagForcedReboot, CimType.SInt32, CimFlags.In)
            };

            // First throws if no instance is returned; only the first operating system instance
            // receives the call.
            var rebootObject = CimSession.EnumerateInstances(Cimv2Namespace, OsClassName);

            var result = CimSession.InvokeMethod(rebootObject.First(), RebootMethodName, methodParam);
            // A missing result or return value becomes -1, which counts as failure and appears as
            // FFFFFFFF in the hex-formatted message.
            int retValue = Convert.ToInt32(result?.ReturnValue?.Value ?? -1);

            const int succeeded = 0;
            if (retValue != succeeded)
            {
                throw new SetupException(InternalErrorCode.CimHelper_RestartFailed, $"Invoking restart failed with code {retValue:X}");
            }
        }

        /// <summary>
        /// Makes up to three attempts. Each CimException is logged as a warning and followed by a 5
        /// s pause, so three failures take about 15 s before the SetupException. Other exception
        /// types are not caught and leave the loop at once.
        /// </summary>
        private IEnumerable<CimInstance> EnumerateCimInstances(string className)
        {
            const int maxRetryNumber = 3;

            for (int i = maxRetryNumber; i > 0; i--)
            {
                try
                {
                    // ToList forces the enumeration here, so CIM errors surface inside the try
                    // rather than later in the caller.
                    return CimSession.EnumerateInstances(Cimv2Namespace, className).ToList();
                }
                catch (CimException ex)
                {
                    _logger.Warn($"Enumerating {className} failed with error: {ex.Message}. Retrying...");
                }

                Thread.Sleep(5000);
            }

            throw new SetupException(InternalErrorCode.CimHelper_EnumerationFailed, $"Failed to enumerate {className} classes");
        }

        private CimSession CreateLocalSession()
        {
            // The options are kept in a field so that Dispose can release them.
            _sessionOptions = new DComSessionOptions { Timeout = TimeSpan.FromSeconds(15) };

            try
            {
                return CimSession.Create(ComputerName, _sessionOptions);
            }
            catch (Exception e)
            {
                // Any creation error is wrapped, keeping the original as the inner exception.
                throw new SetupException(InternalErrorCode.CimHelper_CreatingCimSessionFailed, "Creating CIM session for localhost failed.", e);
            }
        }

        private static bool IsInvokeMethodSuccessful(CimMethodResult invokeResult)
        {
            const int success = 0;
            // A null result, a null return value or any nonzero code gives false.
            return invokeResult?.ReturnValue?.Value != null && Convert.ToInt32(invokeResult.ReturnValue.Value) == success;
        }

        #endregion Methods

        #region IDisposable

        public void Dispose()
        {
            // Both objects are touched only if CreateLocalSession ran; the session is closed
            // before it is disposed.
            _sessionOptions?.Dispose();
            if (_cimSession != null)
            {
                _cimSession.Close();
                _cimSession.Dispose();
            }
        }

        #endregion IDisposable
    }
}
