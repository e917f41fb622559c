/*
 * Builds and applies access control lists that leave full control only to the built-in
 * Administrators group and LocalSystem. The Set methods rewrite the rules of an existing directory
 * or file in place. The Create methods produce the rule lists that SecureDirectory and SecureFile
 * also use when creating new items.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Tools;

namespace Core
{
    public abstract class SecureConfig
    {
        /// <summary>
        /// Each listed SID yields one full-control allow rule, so both rule lists hold exactly two
        /// entries.
        /// </summary>
        private static readonly WellKnownSidType[] WellKnownSidTypes = { WellKnownSidType.BuiltinAdministratorsSid, WellKnownSidType.LocalSystemSid };

        public void SetAccessRulesForDirectory(string dirPath)
        {
            DirectoryInfo folderInfo = new DirectoryInfo(dirPath);
            DirectorySecurity folderSecurity = folderInfo.GetAccessControl();
            // Captures explicit and inherited rules before protection changes the descriptor, so
            // the loop below knows every identity to purge.
            AuthorizationRuleCollection collection = folderSecurity.GetAccessRules(true, true, typeof(NTAccount));

            // Turns off inheritance and discards inherited rules instead of copying them, so only
            // the rules added below remain after the write.
            folderSecurity.SetAccessRuleProtection(true, false);

            foreach (FileSystemAccessRule rule in collection)
            {
                folderSecurity.PurgeAccessRules(rule.IdentityReference);
            }

            foreach (FileSystemAccessRule adminAccessRule in CreateAdminAccessRulesForDirectory())
            {
                folderSecurity.AddAccessRule(adminAccessRule);
            }

            // All changes so far are in memory; nothing reaches disk until this single write, so a
            // failure earlier leaves the directory's ACL untouched.
            folderInfo.SetAccessControl(folderSecurity);
        }

        public void SetAccessRulesForFile(string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            FileSecurity fileSecurity = fileInfo.GetAccessControl();
            AuthorizationRuleCollection collection = fileSecurity.GetAccessRules(true, true, typeof(NTAccount));

            fileSecurity.SetAccessRuleProtection(true, false);

            foreach (FileSystemAccessRule rule in collection)
            {
                fileSecurity.PurgeAccessRules(rule.IdentityReference);
            }
     
            foreach (FileSystemAccessRule adminAccessRule in CreateAdminAccessRulesForFile())
            {
                fileSecurity.AddAccessRule(adminAccessRule);
            }

            fileInfo.SetAccessControl(fileSecurity);
        }

        public IEnumerable<FileSystemAccessRule> CreateAdminAccessRulesForDirectory()
        {
            List<FileSystemAccessRule> fileSystemAccessRules = new List<FileSystemAccessRule>();
            
            foreach (WellKnownSidType wellKnownSidType in WellKnownSidTypes)
            {
                // Translating a SID to SecurityIdentifier keeps it a SID, so the rule binds to the
                // well-known identity rather than a localized account name.
                SecurityIdentifier systemSecurityIdentifier = new SecurityIdentifier(wellKnownSidType, null);

                // ContainerInherit and ObjectInherit carry these rules down to subfolders and
                // files created under the directory.
                fileSystemAccessRules.Add(new FileSystemAccessRule(
                    systemSecurityIdentifier.Translate(typeof(SecurityIdentifier)),
                    FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None, AccessControlType.Allow));
            }

            return fileSystemAccessRules;
        }
        public IEnumerable<FileSystemAccessRule> CreateAdminAccessRulesForFile()
        {
            List<FileSystemAccessRule> fileSystemAccessRules = new List<FileSystemAccessRule>();

            foreach (WellKnownSidType wellKnownSidType in WellKnownSidTypes)
            {
                SecurityIdentifier systemSecurityIdentifier = new SecurityIdentifier(wellKnownSidType, null);

                // File rules carry no inheritance flags because a file has no children.
                fileSystemAccessRules.Add(new FileSystemAccessRule(
                    systemSecurityIdentifier.Translate(typeof(SecurityIdentifier)),
                    FileSystemRights.FullControl,
                    AccessControlType.Allow));
            }

            return fileSystemAccessRules;
        }
    }
}
