/*
 * Extracts the embedded driver package into a secure directory and records the unzipped folder on
 * the bundle. The zip is first written out by the embedded resource extractor. Any earlier
 * unzipped folder is then deleted, and the zip is expanded into a folder named after the bundle.
 * LoadBundles and LoadBundlesAsync are the entry points, and the public Extract methods also
 * accept any other bundle. The bundle object is static, so its Path is shared by every
 * DriverRepository instance.
 */
using System;
using System.Threading.Tasks;

using Core.EmbeddedResources;
using Interfaces.Core;
using Interfaces.Core.Driver;
using Interfaces.Core.EmbeddedResource;
using Interfaces.Core.SystemApi;

using NLog;

using Tools;

namespace Core.Driver
{
    public class DriverRepository : IDriverRepository
    {
        private readonly ILogger _logger;
        private readonly IEmbeddedResourceExtractor _embeddedResourceExtractor;
        private readonly IFileSystem _fileSystemApi;

        /// <summary>
        /// Static, so extracting through any instance sets the Path that Driver returns on every
        /// other instance.
        /// </summary>
        private static IDriverBundle _driver = 
            new DriverBundle("Driver", "Driver.zip", EmbeddedResource.Driver);

        public DriverRepository(
            ILogger logger,
            IEmbeddedResourceExtractor embeddedResourceExtractor,
            IFileSystem fileSystemApi)
        {
            _logger = logger;
            _embeddedResourceExtractor = embeddedResourceExtractor;
            _fileSystemApi = fileSystemApi;

            _logger.ThrowOnNull(nameof(_logger));
            _embeddedResourceExtractor.ThrowOnNull(nameof(_embeddedResourceExtractor));
            _fileSystemApi.ThrowOnNull(nameof(_fileSystemApi));
        }

        /// <summary>
        /// Path stays empty, and IsExtracted stays false, until one of the load methods has
        /// completed without throwing.
        /// </summary>
        public IDriverBundle Driver => _driver;

        public async Task LoadBundlesAsync(ISecureDirectory secureDirectory)
        {
            await ExtractDriverPackageAsync(_driver, secureDirectory);
        }

        public void LoadBundles(ISecureDirectory secureDirectory)
        {
            ExtractDriverPackage(_driver, secureDirectory);
        }

        /// <summary>
        /// Extracts the driver package to a secure location.
        /// </summary>
        /// <param name="driverPackage">Details of the driver to extract</param>
        /// <param name="secureDir">Destination path</param>
        /// <exception cref="ArgumentNullException">When driverPackage or secureDir are null</exception>
        public void ExtractDriverPackage(IDriverBundle driverPackage, ISecureDirectory secureDir)
        {
            driverPackage.ThrowOnNull();
            secureDir.ThrowOnNull();

            string destinationPath = secureDir.SecurePath;

            if (driverPackage == null)
            {
                throw new SetupException(
                    InternalErrorCode.DriverRepository_DriverExtractFailed,
                    "DriverPackage is null",
                    new ArgumentNullException(nameof(driverPackage)));
            }

            _logger.Info("Extracting " + driverPackage.Name + " drivers");

            // With a SecurePath of D:\sec this yields D:\sec\Driver.zip for the zip and, below,
            // D:\sec\Driver for the unzipped files.
            string zipPath = _fileSystemApi.Path.Combine(destinationPath, driverPackage.ZipFileName);
            // This sits outside the try, so a failure here reaches the caller as the extractor's
            // own exception, not as DriverRepository_DriverExtractFailed.
            // EmbeddedResourceExtractor opens the file with FileMode.CreateNew, so a zip already
            // at that path makes it fail.
            _embeddedResourceExtractor.ExtractToFile(driverPackage.EmbeddedResource, zipPath);

            string unzippedDriversPath = _fileSystemApi.Path.Combine(destinationPath, driverPackage.Name);
            try
            {
                // Removes a previous extraction recursively, so files from an older package do not
                // stay mixed with the new ones.
                if (_fileSystemApi.Directory.Exists(unzippedDriversPath))
                {
                    _fileSystemApi.Directory.Delete(unzippedDriversPath, true);
                }

                _fileSystemApi.File.ExtractFromZip(zipPath, unzippedDriversPath);
            }
            catch (Exception e)
            {
                throw new SetupException(
                    InternalErrorCode.DriverRepository_DriverExtractFailed,
                    "Extracting file " + zipPath + " to " + unzippedDriversPath + " failed",
                    e);
            }

            // Set only after the unzip succeeds, so a failed extraction leaves Path unchanged.
            driverPackage.Path = unzippedDriversPath;
        }

        /// <summary>
        /// Extracts the driver package to a secure location.
        /// </summary>
        /// <param name="driverPackage">Details of the driver to extract</param>
        /// <param name="secureDir">Destination path</param>
        /// <exception cref="ArgumentNullException">When driverPackage or secureDir are null</exception>
        public async Task ExtractDriverPackageAsync(IDriverBundle driverPackage, ISecureDirectory secureDir)
        {
            driverPackage.ThrowOnNull();
            secureDir.ThrowOnNull();

            string destinationPath = secureDir.SecurePath;

            if (driverPackage == null)
            {
                throw new SetupException(
                    InternalErrorCode.DriverRepository_DriverExtractFailed, 
                    "DriverPackage is null", 
                    new ArgumentNullException(nameof(driverPackage)));
            }

            _logger.Info("Extracting " + driverPackage.Name + " drivers");

            string zipPath = _fileSystemApi.Path.Combine(destinationPath, driverPackage.ZipFileName);
            // Same flow as ExtractDriverPackage, except that writing the zip is awaited
            // asynchronously.
            await _embeddedResourceExtractor.ExtractToFileAsync(driverPackage.EmbeddedResource, zipPath);

            string unzippedDriversPath = _fileSystemApi.Path.Combine(destinationPath, driverPackage.Name);
            try
            {
                if (_fileSystemApi.Directory.Exists(unzippedDriversPath))
                {
                    _fileSystemApi.Directory.Delete(unzippedDriversPath, true);
                }

                // The unzip itself is synchronous, so it is moved onto a pool thread. Awaiting it
                // inside the try lets its exceptions be wrapped below.
                await Task.Factory.StartNew(
                    () =>
                        {
                            _fileSystemApi.File.ExtractFromZip(zipPath, unzippedDriversPath);
                        });
            }
            catch (Exception e)
            {
                throw new SetupException(
                    InternalErrorCode.DriverRepository_DriverExtractFailed,
                    "Extracting file " + zipPath + " to " + unzippedDriversPath + " failed",
                    e);
            }

            driverPackage.Path = unzippedDriversPath;
        }
    }
}
