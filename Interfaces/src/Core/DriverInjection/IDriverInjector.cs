/*
 * Adds drivers from the given paths to recovery partitions, reporting integer progress through
 * IProgress.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Interfaces.Core.DriverInjection
{
    public interface IDriverInjector
    {
        Task InjectDriverToRecoveryPartitionsAsync(
            IEnumerable<string> driversPaths,
            IProgress<int> progress);
    }
}
