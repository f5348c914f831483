namespace UnityFramework.API
{
    /// <summary>
    /// Settings dialog custom button.
    /// </summary>
    public enum SettingsDialogButton
    {
        /// <summary>
        /// Cancel is 0 and therefore the default. The other values follow member order.
        /// </summary>
        Cancel,
        Save,
        ReportIssue,
        NewVersion,
        EnterCode
    }
}
