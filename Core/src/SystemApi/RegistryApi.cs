/*
 * Reads and writes registry values under a root chosen by enum. Each subkey is opened for one call
 * only and disposed afterwards.
 */
using Interfaces.Core;
using Interfaces.Core.SystemApi;
using Microsoft.Win32;
using Tools;

namespace Core.SystemApi
{
    public class RegistryApi : IRegistryApi
    {
        public object GetValue(RegistryRootKeyName rootName, string subkeyName, string valueName, object defaultValue = null)
        {
            using (RegistryKey key = GetRootKey(rootName).OpenSubKey(subkeyName, false))
            {
                // A missing subkey and a missing value both produce defaultValue, so callers
                // cannot tell the two apart.
                return key.IsNull() ? defaultValue : key.GetValue(valueName, defaultValue);
            }
        }

        public void SetValue(RegistryRootKeyName rootName, string subkeyName, string valueName, object value,
            RegistryApiValueKind valueKind = RegistryApiValueKind.String)
        {
            // Creates the subkey if it is absent, otherwise opens it for writing; failures such as
            // denied access propagate to the caller.
            using (RegistryKey key = GetRootKey(rootName).CreateSubKey(subkeyName, true))
            {
                // The value kind is converted by its numeric value, so RegistryApiValueKind
                // members must match RegistryValueKind numbers.
                key.SetValue(valueName, value, (RegistryValueKind)valueKind);
            }
        }

        private RegistryKey GetRootKey(RegistryRootKeyName rootName)
        {
            switch (rootName)
            {
                case RegistryRootKeyName.CurrentUser:
                    // Root keys are shared static instances and are never disposed here; only the
                    // opened subkeys are.
                    return Registry.CurrentUser;
                case RegistryRootKeyName.LocalMachine:
                    return Registry.LocalMachine;
                case RegistryRootKeyName.ClassesRoot:
                    return Registry.ClassesRoot;
                case RegistryRootKeyName.Users:
                    return Registry.Users;
                case RegistryRootKeyName.PerformanceData:
                    return Registry.PerformanceData;
                case RegistryRootKeyName.CurrentConfig:
                    return Registry.CurrentConfig;
                default:
                    // Unknown enum values are reported with SystemApi_UnexpectedEnumValue.
                    throw new SystemApiException(InternalErrorCode.SystemApi_UnexpectedEnumValue, $"RegistryApi: unexpected root key name {rootName}");
            }
        }
    }
}
