/*
 * Runs whole setups through SetupHarness, with only the Windows APIs faked, and checks what each
 * run leaves behind. It checks extracted files, the calls the fake installer and injector record,
 * the kit version in the registry, the reboot-pending flag and the reported error codes. Other
 * tests cover the platform and downgrade checks that decide whether a run may proceed at all. The
 * tests write to HKEY_LOCAL_MACHINE and share it, which is why the harness assembly turns off
 * parallel tests.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Core;
using Interfaces;
using Interfaces.Core;
using Interfaces.Core.Platform;
using Interfaces.SetupProcedures;
using Autofac;
using Xunit;

namespace SetupTSE.Tests
{
    public class SetupRunTests
    {
        [Fact]
        public async Task ExtractDriversCopiesThePackageIntoTheComposedFolder()
        {
            // The folder has a random name under the temp folder and is removed in finally, even
            // when an assertion fails.
            var root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            using (var harness = new SetupHarness())
            {
                try
                {
                    // The INF that the harness parsed was extracted inside the secure directory,
                    // not read from the source tree.
                    Assert.StartsWith(harness.SecureDirectory.SecurePath, harness.Inf.Path);
                    Assert.Equal(new Version("1.5.1.1047"), harness.Inf.DriverVersion);

                    var result = await harness.RunSetup(SetupMode.ExtractDrivers, root);

                    Assert.True(result.IsSuccessful);
                    // The folder is built from the root, then "production\Windows10-x64", then the
                    // build number 22000 taken from the INF's NTamd64.10.0...22000 decoration,
                    // then "Drivers" and "VMD".
                    var destination = Path.Combine(root, "production\\Windows10-x64", "22000", "Drivers", "VMD");
                    foreach (var file in new[] { "TSE.inf", "TSE.cat", "tse.sys" })
                    {
                        Assert.True(File.Exists(Path.Combine(destination, file)), file);
                    }

                    // Extraction alone never reaches the native installer.
                    Assert.Null(harness.Installer.InstalledPath);
                }
                finally
                {
                    if (Directory.Exists(root))
                    {
                        Directory.Delete(root, true);
                    }
                }
            }
        }

        [Fact]
        public async Task SilentInstallForcesTheInfWritesTheKitVersionAndLeavesRebootPending()
        {
            // The matched device has no driver, so the run is a clean install.
            using (var harness = new SetupHarness(SetupHarness.TseDevice()))
            {
                // The fake's reboot flag must reach both result.NeedReboot and the reboot-pending
                // state read below.
                harness.Installer.NeedReboot = true;

                // A plain silent run leaves the mode at Default, which installs the driver.
                var result = await harness.RunSetup(SetupMode.Default);

                Assert.True(result.IsSuccessful);
                Assert.True(result.NeedReboot);
                Assert.Empty(result.Errors);
                Assert.Equal(harness.Inf.Path, harness.Installer.InstalledPath);
                // The installer was asked to force the INF onto the device.
                Assert.True(harness.Installer.Forced);
                Assert.Equal(new[] { harness.Inf.Path }, harness.Injector.InjectedPaths);
                // The kit version is written under HKLM; the harness deletes it on Dispose.
                Assert.Equal(PackageVersions.KitVersion.ToString(), SetupHarness.ReadLocalMachine(SetupHarness.KitVersionKey, "Version"));
                Assert.True(harness.Scope.Resolve<IRebootPendingApi>().IsRebootPending);
            }
        }

        [Fact]
        public async Task FailedInjectionStillSucceedsAndCarriesTheWarning()
        {
            using (var harness = new SetupHarness(SetupHarness.TseDevice()))
            {
                // The fake injector throws on the call itself, before any path is recorded.
                harness.Injector.Fails = true;

                var result = await harness.RunSetup(SetupMode.InstallDriver);

                Assert.True(result.IsSuccessful);
                Assert.False(result.NeedReboot);
                // The injection failure is reported as a single warning code while the run still
                // succeeds.
                Assert.Equal(new[] { InternalErrorCode.SetupProcedure_DriverInjectionFailed }, result.Errors);
                // NeedReboot is left false here, so no reboot is marked pending.
                Assert.False(harness.Scope.Resolve<IRebootPendingApi>().IsRebootPending);
            }
        }

        [Fact]
        public async Task FailedInstallFailsWithItsCodeAndWritesNothing()
        {
            using (var harness = new SetupHarness(SetupHarness.TseDevice()))
            {
                // A nonzero code that the installer does not treat as success.
                harness.Installer.ReturnCode = 5;

                var result = await harness.RunSetup(SetupMode.InstallDriver);

                Assert.False(result.IsSuccessful);
                Assert.Equal(new[] { InternalErrorCode.DriverInstaller_DriverInstallFailed }, result.Errors);
                Assert.Empty(harness.Injector.InjectedPaths);
                // The run stops before injection and before the kit version is written.
                Assert.Null(SetupHarness.ReadLocalMachine(SetupHarness.KitVersionKey, "Version"));
            }
        }

        [Fact]
        public async Task SameDriverAlreadyInstalledCountsAsSuccess()
        {
            // The installed driver has the same version as the INF, so platform detection reports
            // Clean.
            using (var harness = new SetupHarness(SetupHarness.TseDevice("1.5.1.1047")))
            {
                // The installer treats this code as success.
                harness.Installer.ReturnCode = 259; // NO_MORE_ITEMS

                var result = await harness.RunSetup(SetupMode.InstallDriver);

                Assert.True(result.IsSuccessful);
                Assert.Equal(VersionChange.Clean, harness.Scope.Resolve<IPlatformConfiguration>().VersionChange);
            }
        }

        [Fact]
        public async Task InstallOnUnsupportedPlatformAndUnexpectedModesThrow()
        {
            // No devices are matched, so the platform is unsupported.
            using (var harness = new SetupHarness())
            {
                var unsupported = await Assert.ThrowsAsync<SetupException>(() => harness.RunSetup(SetupMode.InstallDriver));
                Assert.Equal(InternalErrorCode.Setup_PlatformNotSupported, unsupported.InternalErrorCode);

                // Help is not a setup mode that RunSetup handles. Neither call reached the
                // installer.
                var unexpected = await Assert.ThrowsAsync<SetupException>(() => harness.RunSetup(SetupMode.Help));
                Assert.Equal(InternalErrorCode.SetupProcedure_UnexpectedSetupMode, unexpected.InternalErrorCode);
                Assert.Null(harness.Installer.InstalledPath);
            }
        }

        [Fact]
        public async Task VersionCheckFollowsTheDowngradeGuardExceptForExtraction()
        {
            using (var harness = new SetupHarness(SetupHarness.TseDevice()))
            {
                var model = harness.Scope.Resolve<ISetupModel>();
                try
                {
                    // With both guard values absent, the check passes.
                    Assert.True(await model.IsMinimalVersionConditionMet(harness.Config(SetupMode.Default)));

                    // CreateSubKey opens the key for writing or creates it; writing under HKLM
                    // needs an elevated process.
                    using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(SetupHarness.DowngradeGuardKey))
                    {
                        // 2.0 is above the package's 1.5.1.1047, so the install modes fail the
                        // check while extraction is exempt.
                        key.SetValue("DowngradeAllowedVersion", "2.0");
                    }

                    Assert.False(await model.IsMinimalVersionConditionMet(harness.Config(SetupMode.Default)));
                    Assert.True(await model.IsMinimalVersionConditionMet(harness.Config(SetupMode.ExtractDrivers)));

                    using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(SetupHarness.DowngradeGuardKey))
                    {
                        // Version 1.0 alone would pass, so the failure below comes from the
                        // required-features value.
                        key.SetValue("DowngradeAllowedVersion", "1.0");
                        key.SetValue("DowngradeRequiredFeatures", 1, Microsoft.Win32.RegistryValueKind.DWord);
                    }

                    // A feature that this package does not provide blocks it as well.
                    Assert.False(await model.IsMinimalVersionConditionMet(harness.Config(SetupMode.Default)));
                }
                finally
                {
                    // Only the values are removed; the key itself is left in place.
                    SetupHarness.DeleteLocalMachineValue(SetupHarness.DowngradeGuardKey, "DowngradeAllowedVersion");
                    SetupHarness.DeleteLocalMachineValue(SetupHarness.DowngradeGuardKey, "DowngradeRequiredFeatures");
                }
            }
        }

        /// <summary>
        /// The INF version is 1.5.1.1047. An installed 1.0 from Intel gives Upgrade, and 2.0 gives
        /// Downgrade. Another provider gives Clean whatever its version, and so does no installed
        /// driver.
        /// </summary>
        [Theory]
        [InlineData("1.0", "Intel", VersionChange.Upgrade)]
        [InlineData("2.0", "Intel", VersionChange.Downgrade)]
        [InlineData("2.0", "Other vendor", VersionChange.Clean)]
        [InlineData(null, "Intel", VersionChange.Clean)]
        public void PlatformDetectionComparesTheInstalledDriverWithTheInf(string installedVersion, string provider, VersionChange expected)
        {
            using (var harness = new SetupHarness(SetupHarness.TseDevice(installedVersion, provider)))
            {
                var platform = harness.Scope.Resolve<IPlatformConfiguration>();

                // Every case has one matched device, so the platform is supported whatever the
                // version.
                Assert.True(platform.IsPlatformSupported);
                Assert.Equal(expected, platform.VersionChange);
            }
        }
    }
}
