/*
 * Adds driver packages to every Windows recovery image it can find: the winre.wim on each recovery
 * partition that holds one, and the one under the system drive's Recovery folder. Recovery
 * partitions come from the CIM helper and are kept only if winre.wim exists under one of their
 * access paths. Each kept partition is wrapped in a Partition that supplies a drive letter and
 * releases it on dispose. The images are handled one after another: each is mounted with DISM into
 * a single temporary folder, given the drivers, and unmounted with changes committed. Progress is
 * split across the images, and within each image between mounting and unmounting.
 */
namespace Core.DriverInjection
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Runtime.ExceptionServices;
    using System.Text;
    using System.Threading.Tasks;
    using Core.Cim;
    using Core.Dism;
    using Interfaces.Core;
    using Interfaces.Core.Cim;
    using Interfaces.Core.DriverInjection;
    using Interfaces.Core.SystemApi;
    using Interfaces.Dism;
    using Microsoft.Management.Infrastructure;
    using NLog;
    using Tools;

    public class DriverInjector : IDriverInjector
    {
        /// <summary>
        /// Relative to a volume root, so D:\ gives D:\Recovery\Windowsre\winre.wim.
        /// </summary>
        private const string WinReFilePath = @"Recovery\Windowsre\winre.wim";
        private const string MountPathFolderName = "SetupTSE_RecoveryImage";
        /// <summary>
        /// SetupTSE_RecoveryImage under the temp path, computed once in the constructor and reused
        /// for every image in turn.
        /// </summary>
        private readonly string _recoveryImageMountPath;

        private readonly ICimHelper _cimHelper;
        private readonly ILogger _logger;
        private readonly Func<string, ISecureDirectory> _secureDirectoryCreator;
        private readonly Func<string, ISecureFile> _secureFileCreator;
        private readonly IFileSystem _fileSystem;
        private readonly IDismApi _dismApi;

        public DriverInjector(
            ILogger logger,
            IFileSystem fileSystem,
            ICimHelper cimHelper,
            Func<string, ISecureDirectory> secureDirectoryCreator,
            Func<string, ISecureFile> secureFileCreator,
            IDismApi dismApi)
        {
            logger.ThrowOnNull(nameof(logger));
            fileSystem.ThrowOnNull(nameof(fileSystem));
            cimHelper.ThrowOnNull(nameof(cimHelper));
            secureDirectoryCreator.ThrowOnNull(nameof(secureDirectoryCreator));
            secureFileCreator.ThrowOnNull(nameof(secureFileCreator));
            dismApi.ThrowOnNull(nameof(dismApi));

            _logger = logger;
            _secureDirectoryCreator = secureDirectoryCreator;
            _secureFileCreator = secureFileCreator;
            _fileSystem = fileSystem;
            _cimHelper = cimHelper;
            _recoveryImageMountPath = _fileSystem.Path.Combine(_fileSystem.Path.GetTempPath(), MountPathFolderName);

            // The DISM log file sits in the program's log folder. A symbolic link at that path is
            // removed before the file is created through the secure-file factory, and DISM is then
            // initialized to log errors and warnings there.
            var logPath = _logger.LogPath();
            var dismLogFullPath = _fileSystem.Path.Combine(logPath, "DismLog_SetupTSE.log");
            _fileSystem.DeleteIfSymlink(dismLogFullPath);
            _secureFileCreator(dismLogFullPath);

            _dismApi = dismApi;
            _dismApi.Initialize(DismLogLevel.LogErrorsWarnings, dismLogFullPath);
        }

        /// <summary>
        /// Copy drivers paths to Recovery partitions (containing recovery image).
        /// </summary>
        /// <remarks>When no drivers are present progress won't be reported, error will be trown</remarks>
        /// <param name="driversPaths">Drivers path</param>
        /// <returns>Injection driver progress</returns>
        public async Task InjectDriverToRecoveryPartitionsAsync(IEnumerable<string> driversPaths, IProgress<int> progress)
        {
            progress.ThrowOnNull(nameof(progress));

            // An empty list throws before any partition is queried, and a null list throws from
            // Any itself.
            if (!driversPaths.Any())
            {
                throw new ArgumentException("Drivers paths list is empty");
            }

            var partitions = await _cimHelper.EnumerateRecoveryPartitionsAsync();
            _logger.Info($"{partitions.Count()} recovery partition found");

            // Operations on the same mount path must not be parallel. 
            var partitionsContainingRecoveryImage = new List<Partition>();
            foreach (var partition in partitions)
            {
                // May be null, which CheckIfContainsRecoveryImage treats as holding no image.
                var accessPaths = partition.CimInstanceProperties.GetPropertyValueAs<IEnumerable<string>>("AccessPaths");

                var containsRecoveryImage = CheckIfContainsRecoveryImage(accessPaths);
                if (!containsRecoveryImage)
                {
                    _logger.Warn("The partition does not contain recovery image: {value1}", GetPartitionInfoString(partition));
                    continue;
                }

                // Constructing a Partition obtains its drive letter from the CIM helper, possibly
                // assigning one that Dispose later removes.
                var partitionItem = new Partition(partition, _cimHelper, _logger);
                partitionsContainingRecoveryImage.Add(partitionItem);
            }

            var imageInSystemDirectoryPath = GetImageInSystemDirectoryPath();
            var imageInSystemDirectoryExists = _fileSystem.File.Exists(imageInSystemDirectoryPath);

            // One step per image: two partitions holding winre.wim plus the system copy give
            // totalSteps = 3.
            var totalSteps = partitionsContainingRecoveryImage.Count;
            if (imageInSystemDirectoryExists)
            {
                totalSteps++;
            }
            else
            {
                _logger.Info("Recovery image on the system partition, not found. Path: " + imageInSystemDirectoryPath);
            }

            // With no images at all, the method returns without reporting any progress.
            if (totalSteps == 0)
            {
                _logger.Warn("No recovery image found in the system");
                return;
            }

            var cumulatedProgress = new CumulatedProgress(progress, totalSteps);

            try
            {
                foreach (var partition in partitionsContainingRecoveryImage)
                {
                    using (partition)
                    {
                        _logger.Info("Injection initiated to partition: " + partition.DiskId);
                        // Uses the drive letter the Partition wrapper obtained, so R gives
                        // R:\Recovery\Windowsre\winre.wim.
                        var partitionReImagePath = _fileSystem.Path.Combine($@"{partition.DriveLetter}:\", WinReFilePath);
                        // A fresh secure directory is created for each image and disposed once
                        // that image has been unmounted.
                        using (var mountDirectory = _secureDirectoryCreator(_recoveryImageMountPath))
                        {
                            await InjectDriverToImageAsync(
                                partitionReImagePath,
                                mountDirectory.SecurePath,
                                driversPaths,
                                cumulatedProgress.GetStepProgress());
                        }
                    }
                }
            }
            finally
            {
                // A failed injection skips the partitions after it; their wrappers are disposed
                // here, so their temporary drive letters are released too.
                partitionsContainingRecoveryImage.ForEach(p => p.Dispose());
            }

            // The system-drive image is injected last, after all partition wrappers have been
            // disposed.
            if (imageInSystemDirectoryExists)
            {
                using (var mountDirectory = _secureDirectoryCreator(_recoveryImageMountPath))
                {
                    await InjectDriverToImageAsync(
                        imageInSystemDirectoryPath,
                        mountDirectory.SecurePath,
                        driversPaths,
                        cumulatedProgress.GetStepProgress());
                }
            }
        }

        /// <summary>
        /// Gets the path of the image located in the system root partition. (The partition containing win files)
        /// </summary>
        /// <returns></returns>
        private string GetImageInSystemDirectoryPath()
        {
            // With Windows in C:\Windows the root is C:\, so the image is expected at
            // C:\Recovery\Windowsre\winre.wim.
            var rootPath = _fileSystem.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
            return _fileSystem.Path.Combine(rootPath, WinReFilePath);
        }

        /// <summary>
        /// Injects selected drivers to recovery image.
        /// </summary>
        /// <param name="imagePath">Path to the recovery image</param>
        /// <param name="mountPath">Mounting path for DISM image. Must not content another mounted image</param>
        /// <param name="driversPaths">Drivers path which are to be injected</param>
        /// <param name="progress">Progress callback invoked at 0 - 100</param>
        /// <returns></returns>
        private async Task InjectDriverToImageAsync(string imagePath, string mountPath, IEnumerable<string> driversPaths, IProgress<int> progress)
        {
            progress.ThrowOnNull(nameof(progress));
            mountPath.ThrowOnNullOrEmpty(nameof(mountPath));
            driversPaths.ThrowOnNull(nameof(driversPaths));

            // Two progress steps per image: the first goes to mounting and the second to
            // unmounting. Adding drivers reports nothing, and 100 is reported once the whole image
            // is done.
            var cumulatedProgress = new CumulatedProgress(progress, 2);
            try
            {
                // Mounted image may blocks the reagent partition
                await UnmountIfMountedImageInMountPath(mountPath);
                // If mounting or opening the session throws, the catch blocks below handle the
                // error, and the driver loop is never reached.
                using (var session = await CreateDismSessionAsync(imagePath, mountPath, cumulatedProgress.GetStepProgress()))
                {
                    _logger.Info($"Session for {imagePath} opened in {mountPath}");

                    try
                    {
                        await Task.Run(
                            () =>
                                {
                                    // Drivers are added in list order. The first failing AddDriver
                                    // stops the loop, and the finally still closes the session and
                                    // unmounts.
                                    foreach (string driverPath in driversPaths)
                                    {
                                        _logger.Info($"Adding driver {driverPath} to recovery image");
                                        _dismApi.AddDriver(session, driverPath, false);
                                        _logger.Info("Driver successfully added");
                                    }
                                });
                    }
                    finally
                    {
                        // The session is closed before the unmount. The unmount passes true, so
                        // drivers already added are saved even when a later AddDriver failed.
                        await Task.Run(() => _dismApi.CloseSession(session));

                        var unmountProgress = cumulatedProgress.GetStepProgress();
                        void UnmountImageCallback(uint current, uint total, IntPtr userData)
                        {
                            // current and total come from DISM, so 45 of 90 reports 50.
                            unmountProgress.Report((int)((double)current / total * 100));
                        }

                        _logger.Info("Unmounting image");
                        await Task.Run(() => _dismApi.UnmountImage(mountPath, true, UnmountImageCallback));
                    }
                }
            }
            catch (DriverInjectorException e)
            {
                // Rethrows the already specific exception with its original stack trace instead of
                // wrapping it a second time.
                ExceptionDispatchInfo.Capture(e).Throw();
            }
            catch (Exception e)
            {
                // Any other failure, including one from AddDriver or from the unmount, becomes
                // DriverInjector_DriverInjectionFailed.
                throw new DriverInjectorException(InternalErrorCode.DriverInjector_DriverInjectionFailed, "Driver injection failed", e);
            }

            progress.Report(100);
        }

        /// <summary>
        /// Checks if files such as winre.wim are present in access paths.
        /// </summary>
        private bool CheckIfContainsRecoveryImage(IEnumerable<string> accessPaths)
        {
            if (accessPaths.IsNull())
            {
                return false;
            }

            foreach (var path in accessPaths)
            {
                // Every ? becomes ., so a path beginning \\?\ is checked in the \\.\ form instead.
                var replacedPath = path.Replace("?", ".");
                var fsPath = _fileSystem.Path.Combine(replacedPath, WinReFilePath);

                // The first access path that holds winre.wim is enough; the remaining paths are
                // not checked.
                if (_fileSystem.File.Exists(fsPath))
                {
                    return true;
                }
            }
            return false;
        }



        /// <summary>
        /// Wrapper around DISM api to help work with images.
        /// </summary>
        /// <param name="imagePath">Path to the image which is to be mounted in the DISM mount path</param>
        /// <param name="mountPath">Path in which to mount the image. Must be secured directory - DISM api will delete all file within the directory</param>
        /// <param name="progress">Progress of the mounting</param>
        /// <returns>DismSession</returns>
        private async Task<IDismSession> CreateDismSessionAsync(string imagePath, string mountPath, IProgress<int> progress)
        {
            try
            {
                void Callback(uint current, uint total, IntPtr userData)
                {
                    // For example, 30 of 120 reports 25; the double division keeps the fraction
                    // before scaling.
                    var calculatedProgress = (int)((double)current / total * 100);
                    progress.Report(calculatedProgress);
                }

                await Task.Run(() => _dismApi.MountImage(imagePath, mountPath, 1, Callback));
                _logger.Info($"Image {imagePath} mounted in: {mountPath}");

                // If opening the session fails, the image is unmounted again, discarding it.
                IDismSession session;
                try
                {
                    session = await Task.Run(() => _dismApi.OpenSession(mountPath));
                }
                catch
                {
                    await Task.Run(() => _dismApi.UnmountImage(mountPath, false));
                    throw;
                }
                _logger.Info("DISM session opened");

                return session;
            }
            catch (Exception e)
            {
                // Errors from mounting, from opening the session or from the discarding unmount
                // all end up wrapped as DriverInjector_CreatingDismSessionFailed.
                throw new DriverInjectorException(
                    InternalErrorCode.DriverInjector_CreatingDismSessionFailed, 
                    "Creating DISM session failed", 
                    e);
            }
        }

        private string GetPartitionInfoString(CimInstance partition)
        {
            var infoBuilder = new StringBuilder();

            infoBuilder.Append(partition.CimInstanceProperties.GetPropertyValueAs<string>("DiskId"));
            infoBuilder.Append("|");

            // AccessPaths may be missing, in which case only the DiskId and the separator are
            // logged.
            var paths = partition.CimInstanceProperties.GetPropertyValueAs<string[]>("AccessPaths");
            if (paths.IsNotNull())
            {
                infoBuilder.Append(string.Join(",", paths));
            }

            return infoBuilder.ToString();
        }

        private async Task UnmountIfMountedImageInMountPath(string mountPath)
        {
            var mountedImages = DismApi.GetMountedImages();
            // Only images mounted at exactly this path string are considered; images mounted
            // elsewhere stay mounted.
            var mountedInMountPath = mountedImages.Where(i => i.MountPath == mountPath).ToList();

            if (mountedInMountPath.Any())
            {
                _logger.Info($"{mountedInMountPath.Count} mounted image(s) were found in {mountPath} folder.");

                await Task.Run(
                    () =>
                        {
                            foreach (var mountedImage in mountedInMountPath)
                            {
                                _logger.Info($"Unmounting image: {mountedImage.ImageFilePath}");
                                // Changes are committed only for images whose mount status is Ok;
                                // any other status unmounts with the second argument false.
                                _dismApi.UnmountImage(mountedImage.MountPath, mountedImage.MountStatus == DismMountStatus.Ok);
                            }
                        });
            }
        }
    }
}
