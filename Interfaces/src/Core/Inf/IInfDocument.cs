/*
 * A parsed INF driver description. Every property is read-only; InitDocument supplies nine of them
 * in one call, which covers all of them except Name and IsLoaded. TargetOsVersion carries the OS
 * and architecture decoration.
 */
using System;
using System.Collections.Generic;

namespace Interfaces.Core.Inf
{
    public interface IInfDocument
    {
        string Name { get; }

        bool IsLoaded { get; }

        IEnumerable<string> DeviceIds { get; }

        Version DriverVersion { get; }

        DateTime DriverDate { get; }

        string ClassName { get; }

        /// <summary>
        /// Nullable, so a document may have no extension id.
        /// </summary>
        Guid? ExtensionId { get; }

        string Path { get; }

        IEnumerable<string> DriverFiles { get; }

        string CatFile { get; }

        IInfTargetOsVersion TargetOsVersion { get; }

        void InitDocument(
            IEnumerable<string> deviceIds,
            Version driverVersion,
            DateTime driverDate,
            string className,
            Guid? extensionId,
            string path,
            IEnumerable<string> driverFiles,
            string catFile,
            IInfTargetOsVersion targetOsVersion);
    }
}
