namespace Assets.Scripts
{
    /// <summary>
    /// Time of day of a level: Auto follows the clock, Random picks any time.
    /// </summary>
    public enum TimeOfDaySettings
    {
        /// <summary>
        /// First member (value 0), so an unset or default setting means Auto.
        /// </summary>
        Auto,
        Random
    }
}
