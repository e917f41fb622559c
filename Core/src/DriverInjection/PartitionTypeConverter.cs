/*
 * Maps a GPT partition type GUID string, braces included, to a PartitionType value.
 */
namespace Core.DriverInjection
{
    public class PartitionTypeConverter
    {
        /// <summary>
        /// Lower-cases the input, so upper-case GUIDs match too. A GUID without braces or any
        /// unknown value gives Other, and a null argument throws on ToLower.
        /// </summary>
        public static PartitionType FromTypeGuid(string guid)
        {
            // GUIDs from https://docs.microsoft.com/en-us/windows/win32/fileio/basic-and-dynamic-disks. Test for OS install guid {26088493-bcaa-4b69-8a52-0fbaf5831602}
            switch (guid.ToLower())
            {
                case "{de94bba4-06d1-4d40-a16a-bfd50179d6ac}":
                    return PartitionType.WindowsRecovery;
                case "{ebd0a0a2-b9e5-4433-87c0-68b6b72699c7}":
                    return PartitionType.BasicData;
                case "{c12a7328-f81f-11d2-ba4b-00a0c93ec93b}":
                    return PartitionType.EfiSystem;
                case "{e3c9e316-0b5c-4db8-817d-f92df00215ae}":
                    return PartitionType.MicrosoftReserved;
                default:
                    return PartitionType.Other;
            }
        }
    }
}
