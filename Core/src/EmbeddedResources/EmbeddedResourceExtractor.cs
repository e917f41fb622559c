/*
 * Copies manifest resources out of an assembly, by default the entry assembly, either to a new
 * file or into a string, and lists the resource names available. Failures while reading or writing
 * are wrapped in EmbeddedResourceExtractorException with an InternalErrorCode, and that exception
 * type is defined here as well.
 */
namespace Core.EmbeddedResources
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;

    using Interfaces.Core;
    using Interfaces.Core.EmbeddedResource;

    using NLog;

    using Tools;

    public class EmbeddedResourceExtractor : IEmbeddedResourceExtractor
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Source of every resource this instance reads; fixed at construction.
        /// </summary>
        private readonly Assembly _extractionAssembly;

        /// <summary>
        /// extractionAssembly is optional. When it is omitted the entry assembly is used, which can
        /// itself be null, a case checked again at each file extraction.
        /// </summary>
        public EmbeddedResourceExtractor(ILogger logger, Assembly extractionAssembly = null)
        {
            _logger = logger;

            if (extractionAssembly.IsNull())
            {
                // NOTE: embedded resource need to be from the TSE.Setup assembly, the assembly for setup is the entry assembly.
                extractionAssembly = Assembly.GetEntryAssembly();
            }
            
            _extractionAssembly = extractionAssembly;
        }

        public void ExtractToFile(IEmbeddedResource resource, string filePath)
        {
            // The resource name is logged before any check, so a null resource throws
            // NullReferenceException here, outside the wrapping try.
            _logger.Info($@"Extracting embedded resource: {resource.Name} to {filePath}");

            // A missing entry assembly gets its own error code,
            // EmbeddedResourceExtractor_UnableToGetEntryAssembly, rather than the generic
            // extraction failure.
            if (_extractionAssembly == null)
            {
                _logger.Error(@"Assembly.GetEntryAssembly failed - result is null");

                throw new EmbeddedResourceExtractorException(
                    InternalErrorCode.EmbeddedResourceExtractor_UnableToGetEntryAssembly,
                    "Unable to get entry assembly.");
            }

            // FileMode.CreateNew below refuses to overwrite: if filePath already exists, the
            // FileStream throws IOException, which is reported as an extraction failure.
            try
            {
                // GetManifestResourceStream returns null for an unknown name; the null stream then
                // fails on the copy and lands in the catch below, wrapped as EmbeddedResourceExtractor_ExtractingEmbeddedResourceFailed.
                using (Stream embeddedStream = _extractionAssembly.GetManifestResourceStream(resource.Name))
                using (var outStream = new FileStream(filePath, FileMode.CreateNew))
                {
                    embeddedStream.CopyTo(outStream);
                }
            }
            catch (Exception e)
            {
                throw new EmbeddedResourceExtractorException(
                    InternalErrorCode.EmbeddedResourceExtractor_ExtractingEmbeddedResourceFailed,
                    $"Extracting embedded resource: {resource.Name} to {filePath} failed.",
                    e);
            }
        }

        public async Task ExtractToFileAsync(IEmbeddedResource resource, string filePath)
        {
            _logger.Info($@"Extracting embedded resource: {resource.Name} to {filePath}");

            if (_extractionAssembly == null)
            {
                _logger.Error(@"Assembly.GetEntryAssembly failed - result is null");

                throw new EmbeddedResourceExtractorException(
                    InternalErrorCode.EmbeddedResourceExtractor_UnableToGetEntryAssembly,
                    "Unable to get entry assembly.");
            }

            try
            {
                using (Stream embeddedStream = _extractionAssembly.GetManifestResourceStream(resource.Name))
                using (var outStream = new FileStream(filePath, FileMode.CreateNew))
                {
                    // The copy is awaited with CopyToAsync; the rest matches ExtractToFile,
                    // including the CreateNew rule and the error codes.
                    await embeddedStream.CopyToAsync(outStream);
                }
            }
            catch (Exception e)
            {
                throw new EmbeddedResourceExtractorException(
                    InternalErrorCode.EmbeddedResourceExtractor_ExtractingEmbeddedResourceFailed,
                    $"Extracting embedded resource: {resource.Name} to {filePath} failed.",
                    e);
            }
        }

        /// <summary>
        /// Reads with StreamReader's default encoding detection; it has no null-assembly check, so
        /// a missing entry assembly shows up as EmbeddedResourceExtractor_ExtractingEmbeddedResourceFailed here.
        /// </summary>
        public async Task<string> ExtractToString(string resourceName)
        {
            try
            {
                // An unknown resourceName gives a null stream, and the StreamReader constructor
                // then throws ArgumentNullException, which is wrapped below.
                using (Stream embeddedStream = _extractionAssembly.GetManifestResourceStream(resourceName))
                using (var streamReader = new StreamReader(embeddedStream))
                {
                    return await streamReader.ReadToEndAsync();
                }
            }
            catch (Exception e)
            {
                throw new EmbeddedResourceExtractorException(
                    InternalErrorCode.EmbeddedResourceExtractor_ExtractingEmbeddedResourceFailed,
                    $"Extracting embedded resource: {resourceName} to string in memory failed.",
                    e);
            }
        }

        public IEnumerable<string> GetEnumerableResources()
        {
            // An iterator: nothing runs until the caller enumerates, so a null assembly surfaces
            // only then, as an unwrapped NullReferenceException.
            foreach (var resourceName in _extractionAssembly.GetManifestResourceNames())
            {
                yield return resourceName;
            }
        }
    }

    /// <summary>
    /// Exception for resource extraction failures, carrying the InternalErrorCode through
    /// SetupException.
    /// </summary>
    [Serializable]
    public class EmbeddedResourceExtractorException : SetupException
    {
        public EmbeddedResourceExtractorException(InternalErrorCode internalErrorCode, string message)
            : base(internalErrorCode, message)
        {
        }

        public EmbeddedResourceExtractorException(InternalErrorCode internalErrorCode, string message, Exception innerException)
            : base(internalErrorCode, message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor required for the [Serializable] exception.
        /// </summary>
        protected EmbeddedResourceExtractorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
