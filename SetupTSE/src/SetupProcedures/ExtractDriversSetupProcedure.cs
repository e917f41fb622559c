/*
 * Copies the TSE driver's files from the driver repository into a folder tree under
 * DestinationRootDirectory, without installing anything. RunSetup fixes the folder layout and
 * hands off to CopyFiles. CopyFiles gathers the INF's listed driver files plus its catalog and the
 * INF itself, then copies them flat into one folder.
 */
using Core;
using Interfaces.Core;
using Interfaces.Core.Driver;
using Interfaces.Core.Inf;
using Interfaces.Core.SystemApi;
using Interfaces.SetupProcedures;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace SetupTSE.SetupProcedures
{
    public class ExtractDriversSetupProcedure : IExtractDriversSetupProcedure
    {
        private readonly ILogger _logger;
        private readonly IInfRepository _infRepository;
        private readonly IDriverRepository _driverRepository;
        private readonly IFileSystem _fileSystem;

        public ExtractDriversSetupProcedure(ILogger logger, IInfRepository infRepository, IDriverRepository driverRepository,
            IFileSystem fileSystem)
        {
            _logger = logger;
            _infRepository = infRepository;
            _driverRepository = driverRepository;
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// Must be set before RunSetup is called; a null value makes Path.Combine throw.
        /// </summary>
        public string DestinationRootDirectory { get; set; }
        public async Task<ISetupResult> RunSetup(IProgress<int> progress)
        {
            var latestWin10Dir = Path.Combine(DestinationRootDirectory, "production\\Windows10-x64");
            await CopyFiles(_driverRepository.Driver, _infRepository.TseInfDocument, latestWin10Dir, "VMD");
            // Success is returned only if CopyFiles completes. Its exceptions, including the one
            // for a bundle that isn't extracted, propagate to the caller and do not become a
            // failed result.
            return new SetupResult(true, false, Array.Empty<InternalErrorCode>());
        }

        private async Task CopyFiles(IDriverBundle bundle, IInfDocument infDoc, string osRootPath, string drvFolderName)
        {
            if (!bundle.IsExtracted)
            {
                throw new SetupException(InternalErrorCode.Setup_DriverNotExtracted, $"Driver {bundle.Name} not extracted.");
            }

            var driverFiles = new List<string>(infDoc.DriverFiles);

            driverFiles.Add(infDoc.CatFile);
            driverFiles.Add(infDoc.Path);

            // With a root of C:\out and build number 19041, the folder is
            // C:\out\production\Windows10-x64\19041\Drivers\VMD. A missing build number gives the
            // folder name 0.
            var destDir = Path.Combine(osRootPath, $"{infDoc.TargetOsVersion.BuildNumber.GetValueOrDefault()}", "Drivers", drvFolderName);
            _fileSystem.Directory.CreateDirectory(destDir);

            _logger.Info($"Copying driver files from bundle {bundle.Name} to {destDir}");
            await Task.Run(() =>
            {
                foreach (var filePath in driverFiles)
                {
                    var fileName = _fileSystem.Path.GetFileName(filePath);
                    // Files are copied flat by name and overwrite existing ones, so when two
                    // sources share a file name only the later one remains.
                    _fileSystem.File.Copy(filePath, _fileSystem.Path.Combine(destDir, fileName), true);
                }
            });
        }
    }
}
