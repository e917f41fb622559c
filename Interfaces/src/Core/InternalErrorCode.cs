/*
 * Internal error codes for setup, grouped by a component prefix. Members marked ResourceKey carry
 * a key for a user-facing message, and the one marked Warning names a data template; the others
 * carry neither attribute. IErrorCodesHandler takes these codes, alone or in sequences.
 */
using Interfaces.Core.SystemApi;

namespace Interfaces.Core
{
    public enum InternalErrorCode
    {
        /// <summary>
        /// Only Unknown has an explicit value, and each later member counts up by one, so
        /// CommandLineParser_InsufficientNumberOfParameters is 1 and CommandLineParser_InvalidPath
        /// is 2. Inserting a member shifts every value after it, which matters wherever codes are
        /// stored or compared as numbers.
        /// </summary>
        Unknown = 0,

        CommandLineParser_InsufficientNumberOfParameters,

        CommandLineParser_InvalidPath,

        CommandLineParser_NoFileNameInPath,

        CommandLineParser_ValidationFailed,

        CommandLineParser_MissingArgument,

        DriverRepository_DriverExtractFailed,

        DriverInstaller_DriverInstallFailed,

        InfParser_ReadingFileFailed,

        InfParser_TextToParseNullOrEmpty,

        InfParser_SectionNotFound,

        InfParser_SectionNameNullOrEmpty,

        InfParser_DriverVersionLineNullOrEmpty,

        InfParser_DriverVersionParseFailed,

        InfParser_DriverVersionDateParseFailed,

        InfParser_ManufacturerSectionLineNullOrEmpty,

        InfParser_CatalogFileEntryNotFound,

        InfParser_ClassGuidEntryNotFound,

        InfParser_ArgumentIsNull,

        InfParser_DeviceClassEntryNotFound,

        InfParser_TargetOsVersionNotRecognized,

        InfDocument_InvalidAccess,

        InfDocument_InfNotExist,

        EmbeddedResourceExtractor_UnableToGetEntryAssembly,

        EmbeddedResourceExtractor_ExtractingEmbeddedResourceFailed,

        CimHelper_CreatingCimSessionFailed,

        CimHelper_EnumerationFailed,

        /// <summary>
        /// The ResourceKey attribute attaches the named message key to this member.
        /// </summary>
        [ResourceKey("ERROR_INVOKING_RESTART_FAILED")]
        CimHelper_RestartFailed,

        SecureDirectory_CreatingTempDirFailed,

        SecureDirectory_CreatingSecureDirFailed,

        SecureFile_CreatingSecureFileFailed,

        DriverInjector_CreatingDismSessionFailed,

        DriverInjector_DriverInjectionFailed,

        [ResourceKey("ERROR_PLATFORM_NOT_SUPPORTED")]
        Setup_PlatformNotSupported,

        Setup_InstallationFailed,

        [ResourceKey("ERROR_DOWNGRADE_NOT_ALLOWED")]
        Setup_DowngradeNotAllowed,

        [ResourceKey("ERROR_OS_NOT_SUPPORTED")]
        Setup_OsNotSupported,

        Setup_DriverNotExtracted,

        Setup_InfDocumentNotLoaded,

        Setup_PlatformSupportNotEvaluated,

        Setup_Eula_Not_Accepted,

        SystemApi_UnexpectedErrorCodeReturned,

        SystemApi_UnexpectedEnumValue,

        SetupProcedure_UnexpectedSetupMode,

        /// <summary>
        /// A Warning attribute with a key, so WarningAttribute.HasUserMessage is true for this
        /// member.
        /// </summary>
        [Warning("DriverInjectionFailedDataTemplate")]
        SetupProcedure_DriverInjectionFailed,

        Setup_ScriptParsingError,

        Setup_ScriptParsingContextError,

        Setup_ScriptParsingGuidError
    }
}
