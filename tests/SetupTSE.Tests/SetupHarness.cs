/*
 * The program's own container with only the Windows APIs replaced, loaded the way App loads it
 * before a run: the embedded driver package extracted into a secure directory, TSE.inf parsed and
 * the platform detected. The single-instance classes that stand between a run and a replaced API
 * are registered again in the child scope, as AutofacConfiguration registers them.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Core.Driver;
using Core.EmbeddedResources;
using Core.Hardware;
using Core.Platform;
using Interfaces;
using Interfaces.Core;
using Interfaces.Core.Driver;
using Interfaces.Core.DriverInjection;
using Interfaces.Core.EmbeddedResource;
using Interfaces.Core.Hardware;
using Interfaces.Core.Inf;
using Interfaces.Core.Platform;
using Interfaces.Core.SystemApi;
using Interfaces.SetupProcedures;
using Microsoft.Win32;
using NLog;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SetupTSE.Tests
{
    /// <summary>
    /// Each test builds a new harness and disposes it, which removes its extracted files, both
    /// container scopes and the kit version value in the registry.
    /// </summary>
    internal sealed class SetupHarness : IDisposable
    {
        /// <summary>
        /// Successful installs write the "Version" value under this key, and Dispose deletes it so
        /// that the next test starts without it.
        /// </summary>
        public const string KitVersionKey = @"SOFTWARE\Intel\TSE";
        /// <summary>
        /// The version-check test writes DowngradeAllowedVersion and DowngradeRequiredFeatures
        /// under this key and deletes them afterwards.
        /// </summary>
        public const string DowngradeGuardKey = @"SOFTWARE\Intel\RST";

        /// <summary>
        /// The root scope of the program's container; Scope is a child of it and both are disposed.
        /// </summary>
        private readonly ILifetimeScope _root;

        /// <summary>
        /// The devices go into the fake hardware checker before the container is built, so the
        /// platform detection at the end of the constructor already sees them.
        /// </summary>
        public SetupHarness(params IDevice[] matchedDevices)
        {
            Hardware.MatchedDevices.AddRange(matchedDevices);
            _root = AutofacConfiguration.RegisterAndBeginLifetimeScope();
            // Registrations in this child scope override those of the root. The fake properties
            // are initialised before this body runs, so the same instances are registered here
            // that tests later configure.
            Scope = _root.BeginLifetimeScope(b =>
            {
                b.RegisterInstance(Installer).As<INativeDriverInstaller>();
                b.RegisterInstance(Injector).As<IDriverInjector>();
                b.RegisterInstance(Atoms).As<IGlobalAtomApi>();
                b.RegisterInstance(Hardware).As<IHardwareChecker>();
                // The extractor reads the embedded driver package from the assembly that holds
                // PackageVersions.
                b.Register(c => new EmbeddedResourceExtractor(c.Resolve<ILogger>(), typeof(PackageVersions).Assembly))
                    .As<IEmbeddedResourceExtractor>();
                // These are registered again so that their single instance is built in this scope
                // and takes the fakes above. A single instance from the root would resolve its
                // dependencies from the root registrations.
                b.RegisterType<DriverRepository>().AsImplementedInterfaces().SingleInstance();
                b.RegisterType<PlatformConfiguration>().AsImplementedInterfaces().SingleInstance();
                b.RegisterType<SetupModel>().AsImplementedInterfaces().SingleInstance();
            });

            // The factory creates a new secure directory, which the harness owns and disposes.
            SecureDirectory = Scope.Resolve<Func<ISecureDirectory>>()();
            var driverRepository = Scope.Resolve<IDriverRepository>();
            // The order is required: the bundles are extracted first, then the INF repository
            // parses TSE.inf from them, and then platform detection compares the devices with that
            // INF.
            driverRepository.LoadBundles(SecureDirectory);
            Scope.Resolve<IInfRepository>().Load(driverRepository);
            // A constructor cannot await, so the detection is waited on synchronously.
            Scope.Resolve<IPlatformConfiguration>().DetectPlatformConfigurationAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// A device that the INF matches, with no driver installed yet.
        /// </summary>
        public static IDevice TseDevice(string driverVersion = null, string provider = "Intel")
        {
            // The hardware ID equals the first device ID in the INF, so the device matches. A null
            // driverVersion means no driver is installed. The provider decides whether the
            // installed version is compared at all.
            return new Device
            {
                Name = "TSE",
                DeviceId = @"PCI\VEN_8086&DEV_0001\0",
                HardwareIds = new[] { @"PCI\VEN_8086&DEV_0001" },
                Driver = driverVersion == null ? null : new Driver { Version = new Version(driverVersion), DriverProviderName = provider }
            };
        }

        /// <summary>
        /// Tests set ReturnCode, NeedReboot, Fails and MatchedDevices on these after construction
        /// and before a run, and read what the run recorded.
        /// </summary>
        public FakeNativeDriverInstaller Installer { get; } = new FakeNativeDriverInstaller();
        public FakeDriverInjector Injector { get; } = new FakeDriverInjector();
        public FakeGlobalAtomApi Atoms { get; } = new FakeGlobalAtomApi();
        public FakeHardwareChecker Hardware { get; } = new FakeHardwareChecker();
        public ILifetimeScope Scope { get; }
        public ISecureDirectory SecureDirectory { get; }

        /// <summary>
        /// This is resolved on each access from the repository that the constructor loaded.
        /// </summary>
        public IInfDocument Inf => Scope.Resolve<IInfRepository>().TseInfDocument;

        /// <summary>
        /// A null extractRoot overwrites any root set by an earlier call on the same config.
        /// </summary>
        public ISetupConfig Config(SetupMode mode, string extractRoot = null)
        {
            var config = Scope.Resolve<ISetupConfig>();
            config.ConfiguredMode = mode;
            config.ExtractDriversRootPath = extractRoot;
            return config;
        }

        public Task<ISetupResult> RunSetup(SetupMode mode, string extractRoot = null)
        {
            return Scope.Resolve<ISetupModel>().RunSetup(Config(mode, extractRoot));
        }

        public static object ReadLocalMachine(string key, string name)
        {
            // Opened read-only; a missing key gives null instead of throwing.
            using (var subKey = Registry.LocalMachine.OpenSubKey(key))
            {
                return subKey?.GetValue(name);
            }
        }

        public static void DeleteLocalMachineValue(string key, string name)
        {
            // Opened for writing. A missing key leaves subKey null and does nothing, and a missing
            // value is ignored because throwOnMissingValue is false.
            using (var subKey = Registry.LocalMachine.OpenSubKey(key, true))
            {
                subKey?.DeleteValue(name, false);
            }
        }

        /// <summary>
        /// The secure directory is disposed before the scopes that produced it. The registry value
        /// is removed last, whether or not the test installed anything.
        /// </summary>
        public void Dispose()
        {
            SecureDirectory.Dispose();
            Scope.Dispose();
            _root.Dispose();
            DeleteLocalMachineValue(KitVersionKey, "Version");
        }
    }
}
