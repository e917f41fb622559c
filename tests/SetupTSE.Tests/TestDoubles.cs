/*
 * Replacements for the Windows-only APIs (newdev.dll, DISM, kernel32 atoms, CIM), registered over
 * the program's own container by SetupHarness. Everything else runs as the program joins it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Interfaces.Core.DriverInjection;
using Interfaces.Core.Hardware;
using Interfaces.Core.SystemApi;

namespace SetupTSE.Tests
{
    /// <summary>
    /// Records the path and force flag of the latest call and returns the configured code and
    /// reboot flag. ReturnCode starts at 0.
    /// </summary>
    internal class FakeNativeDriverInstaller : INativeDriverInstaller
    {
        public int ReturnCode { get; set; }
        public bool NeedReboot { get; set; }
        public string InstalledPath { get; private set; }
        public bool Forced { get; private set; }

        public int InstallDriver(string path, bool forceOnDevice, out bool needReboot)
        {
            InstalledPath = path;
            Forced = forceOnDevice;
            needReboot = NeedReboot;
            return ReturnCode;
        }
    }

    internal class FakeDriverInjector : IDriverInjector
    {
        public bool Fails { get; set; }
        public List<string> InjectedPaths { get; } = new List<string>();

        /// <summary>
        /// The method is not async, so a failure is thrown on the call rather than through the
        /// returned task.
        /// </summary>
        public Task InjectDriverToRecoveryPartitionsAsync(IEnumerable<string> driversPaths, IProgress<int> progress)
        {
            if (Fails)
            {
                throw new InvalidOperationException("Injection failed");
            }

            // Paths build up across calls and are never cleared.
            InjectedPaths.AddRange(driversPaths);
            return Task.CompletedTask;
        }
    }

    internal class FakeGlobalAtomApi : IGlobalAtomApi
    {
        /// <summary>
        /// An in-memory atom table keyed by name.
        /// </summary>
        private readonly Dictionary<string, ushort> _atoms = new Dictionary<string, ushort>();

        public void DeleteAtom(string name) => _atoms.Remove(name);

        public GlobalAtom FindAtom(string name) => _atoms.TryGetValue(name, out var id) ? new GlobalAtom(id, name) : null;

        public GlobalAtom SetAtom(string name)
        {
            // The count is read before the name is added: the first atom gets 0xC000 and the
            // second 0xC001. Setting an existing name when one atom exists gives it 0xC001. After
            // a delete, ids can repeat.
            _atoms[name] = (ushort)(0xC000 + _atoms.Count);
            return FindAtom(name);
        }
    }

    /// <summary>
    /// Stands for the CIM device walk: the devices given here are the ones that match the INF.
    /// </summary>
    internal class FakeHardwareChecker : IHardwareChecker
    {
        /// <summary>
        /// The list itself is returned, not a copy, so later additions show up in later calls.
        /// </summary>
        public List<IDevice> MatchedDevices { get; } = new List<IDevice>();

        public Task<IEnumerable<IDevice>> GetDevicesAsync() => Task.FromResult<IEnumerable<IDevice>>(MatchedDevices);

        /// <summary>
        /// The device IDs are ignored: every listed device counts as matched.
        /// </summary>
        public Task<IEnumerable<IDevice>> GetMatchedDevicesAsync(IEnumerable<string> deviceIds) => GetDevicesAsync();
    }
}
