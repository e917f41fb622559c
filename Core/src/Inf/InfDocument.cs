/*
 * Holds the parsed fields of one INF driver package. The name is fixed at construction, and every
 * other field is filled in one step by InitDocument. Until that call the other properties keep
 * their defaults, so consumers can test IsLoaded first.
 */
using Interfaces.Core.Inf;
using System;
using System.Collections.Generic;
using Tools;

namespace Core.Inf
{
    public class InfDocument : IInfDocument
    {
        public InfDocument(string name)
        {
            Name = name;
        }
        
        /// <summary>
        /// Overwrites all nine fields at once; calling it again replaces the earlier values rather
        /// than merging them.
        /// </summary>
        public void InitDocument(
            IEnumerable<string> deviceIds, 
            Version driverVersion, 
            DateTime driverDate, 
            string className, 
            Guid? extensionId, 
            string path, 
            IEnumerable<string> driverFiles, 
            string catFile, 
            IInfTargetOsVersion targetOsVersion)
        {
            DeviceIds = deviceIds;
            DriverVersion = driverVersion;
            DriverDate = driverDate;
            ClassName = className;
            ExtensionId = extensionId;
            Path = path;
            DriverFiles = driverFiles;
            CatFile = catFile;
            TargetOsVersion = targetOsVersion;
        }

        public string CatFile { get; private set; }
        public string ClassName { get; private set; }
        public IEnumerable<string> DeviceIds { get; private set; }
        public DateTime DriverDate { get; private set; }
        public IEnumerable<string> DriverFiles { get; private set; }
        public Version DriverVersion { get; private set; }
        public Guid? ExtensionId { get; private set; }
        /// <summary>
        /// Depends only on DeviceIds, so a document initialized with null device IDs still reports
        /// not loaded.
        /// </summary>
        public bool IsLoaded => DeviceIds.IsNotNull();
        public string Name { get; private set; }
        public string Path { get; private set; }
        public IInfTargetOsVersion TargetOsVersion { get; private set; }
    }
}
