/*
 * Lists devices asynchronously, either all of them or only those matching the given device IDs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Interfaces.Core.Hardware
{
    public interface IHardwareChecker
    {
        Task<IEnumerable<IDevice>> GetDevicesAsync();

        Task<IEnumerable<IDevice>> GetMatchedDevicesAsync(IEnumerable<string> deviceIds);
    }
}
