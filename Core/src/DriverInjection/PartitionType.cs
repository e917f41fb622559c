namespace Core.DriverInjection
{
    /// <summary>
    /// Each member's Level comment gives its position. The declared order sets the underlying
    /// values from 0 to 4, so reordering changes them.
    /// </summary>
    public enum PartitionType
    {
        /// <summary>
        /// [LevelZero] (WindowsRecovery).
        /// </summary>
        WindowsRecovery,

        /// <summary>
        /// [LevelOne] (BasicData) or (Unknown).
        /// </summary>
        BasicData,

        /// <summary>
        /// [LevelTwo] (EFISystem) - GPT Only.
        /// </summary>
        EfiSystem,

        /// <summary>
        /// [LevelThree] (MicrosoftReserved) - GPT Only.
        /// </summary>
        MicrosoftReserved,

        /// <summary>
        /// Fallback for an unknown partition type.
        /// </summary>
        Other
    }
}
