/*
 * Loads and holds the parsed TSE.inf document from the extracted driver bundle. Load must run
 * after the bundle has been extracted, and TseInfDocument stays null until a Load succeeds.
 */
using Interfaces.Core;
using Interfaces.Core.Driver;
using Interfaces.Core.Inf;
using Interfaces.Core.SystemApi;
using NLog;
using Tools;

namespace Core.Inf
{
    public class InfRepository : IInfRepository
    {
        private const string TSE_INF_NAME = "TSE.inf";
        private readonly IFileSystem _fileSystem;
        private readonly IInfParser _parser;

        private IInfDocument _tseInfDocument;

        public InfRepository(IInfParser infParser, IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
            _parser = infParser;

            _fileSystem.ThrowOnNull(nameof(_fileSystem));
            _parser.ThrowOnNull(nameof(_parser));
        }

        public IInfDocument TseInfDocument => _tseInfDocument;

        /// <summary>
        /// Replaces any previously loaded document; if loading throws, the assignment does not
        /// happen and the earlier document is kept.
        /// </summary>
        public void Load(IDriverRepository driverBundles)
        {
            _tseInfDocument = Load(TSE_INF_NAME, driverBundles.Driver);
        }

        private IInfDocument Load(string infName, IDriverBundle driverBundle)
        {
            // A null bundle counts as not extracted.
            if (driverBundle.IsNull() || !driverBundle.IsExtracted)
            {
                throw new SetupException(InternalErrorCode.Setup_DriverNotExtracted,
                    $"Driver bundle {driverBundle?.Name} was not extracted before loading inf {infName}");
            }

            // The INF must sit directly in the bundle's extraction folder, not in a subfolder.
            var infPath = _fileSystem.Path.Combine(driverBundle.Path, infName);

            if (!_fileSystem.File.Exists(infPath))
            {
                throw new InfDocumentException(InternalErrorCode.InfDocument_InfNotExist, $"Coudn't find {infName} in selected path");
            }


            // Parse errors come out of the parser as InfParserException.
            return _parser.Parse(infPath);
        }
    }
}
