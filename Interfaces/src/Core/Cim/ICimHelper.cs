/*
 * Declares CIM access for setup: synchronous and asynchronous enumerations that return raw
 * CimInstance objects for PnP entities, signed PnP drivers and recovery partitions. It also
 * declares drive-letter operations that each take a partition CimInstance, and a system restart.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Management.Infrastructure;

namespace Interfaces.Core.Cim
{
    public interface ICimHelper
    {
        IEnumerable<CimInstance> EnumeratePnPEntity();

        Task<IEnumerable<CimInstance>> EnumeratePnPEntityAsync();

        IEnumerable<CimInstance> EnumeratePnPSignedDrivers();

        Task<IEnumerable<CimInstance>> EnumeratePnPSignedDriversAsync();

        Task<IEnumerable<CimInstance>> EnumerateRecoveryPartitionsAsync();

        bool AssignDriveLetter(CimInstance partition);

        char GetPartitionLetter(CimInstance partition, out bool driveLetterToRemove);

        bool RemoveDriveLetter(CimInstance partition, char driveLetter);

        bool SetPartitionsNoDefaultDriveLetter(CimInstance partition, bool newValue);

        void RestartSystem();
    }
}
