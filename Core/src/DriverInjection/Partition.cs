namespace Core.DriverInjection
{
    using System;
    using Core.Cim;
    using Interfaces.Core.Cim;
    using Microsoft.Management.Infrastructure;
    using NLog;
    using Tools;

    /// <summary>
    /// A wrapper around the CIM partition item. Deals with the partition type and drive letters.
    /// </summary>
    public sealed class Partition : IDisposable
    {
        private readonly ICimHelper _cimHelper;
        private readonly CimInstance _instance;
        private readonly ILogger _logger;

        private bool _driveLetterToRemove;

        public Partition(
            CimInstance instance,
            ICimHelper cimHelper,
            ILogger logger)
        {
            _instance = instance;
            _cimHelper = cimHelper;
            _logger = logger;
            _instance.ThrowOnNull(null);
            _cimHelper.ThrowOnNull(null);
            _logger.ThrowOnNull(null);
            // When the helper reports a letter it had to assign, that letter is flagged for
            // removal in Dispose.
            DriveLetter = _cimHelper.GetPartitionLetter(_instance, out _driveLetterToRemove);
            // Lower-cased because FromTypeGuid compares against lower-case GUID strings; a missing
            // GptType value, as on an MBR disk, maps to Other.
            var partitionTypeString = (_instance.CimInstanceProperties.GetPropertyValueAs<string>("GptType") ?? string.Empty).ToLower();
            this.PartitionType = PartitionTypeConverter.FromTypeGuid(partitionTypeString);

            _logger.Info($"Partition drive letter: {DriveLetter} (to remove:{_driveLetterToRemove})");
        }

        public char DriveLetter { get; }

        public string DiskId => _instance.CimInstanceProperties.GetPropertyValueAs<string>("DiskId");

        public PartitionType PartitionType { get; }

        public void Dispose()
        {
            // A '\0' letter means none was assigned, so there is nothing to remove.
            if (_driveLetterToRemove && this.DriveLetter != '\0')
            {
                // Cleared first, so disposing again removes nothing twice.
                _driveLetterToRemove = false;
                if (_cimHelper.RemoveDriveLetter(_instance, this.DriveLetter))
                {
                    _logger.Info($"Driver letter: {DriveLetter} removed");
                }
                else
                {
                    _logger.Warn($"Removing driver letter: {DriveLetter} failed");
                }

                // cleanup - reset EFI no default drive letter to true
                if (PartitionType == PartitionType.EfiSystem)
                {
                    _cimHelper.SetPartitionsNoDefaultDriveLetter(_instance, true);
                }
            }
        }
    }
}
