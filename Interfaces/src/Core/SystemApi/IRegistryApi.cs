/*
 * Reads and writes registry values, each addressed by a root hive, subkey and value name.
 */
namespace Interfaces.Core.SystemApi
{
    public enum RegistryRootKeyName
    {
        CurrentUser,

        LocalMachine,

        ClassesRoot,

        Users,

        PerformanceData,

        CurrentConfig
    }

    public enum RegistryApiValueKind
    {
        /// <summary>
        /// 1 and 4 match the Windows REG_SZ and REG_DWORD type numbers.
        /// </summary>
        String = 1,

        DWord = 4
    }

    public interface IRegistryApi
    {
        /// <summary>
        /// defaultValue is null unless the caller passes one.
        /// </summary>
        object GetValue(
            RegistryRootKeyName rootName,
            string subkeyName,
            string valueName,
            object defaultValue = null);

        /// <summary>
        /// valueKind is String unless the caller passes DWord.
        /// </summary>
        void SetValue(
            RegistryRootKeyName rootName,
            string subkeyName,
            string valueName,
            object value,
            RegistryApiValueKind valueKind = RegistryApiValueKind.String);
    }
}
