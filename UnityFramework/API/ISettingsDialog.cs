namespace UnityFramework.API
{
    /// <summary>
    /// Provides functionality to show/hide settings dialog.
    /// </summary>
    public interface ISettingsDialog
    {
        /// <summary>
        /// Show dialog.
        /// </summary>
        void Show();

        /// <summary>
        /// Close dialog.
        /// </summary>
        void Close();

        /// <summary>
        /// Gets a value indicating whether the settings dialog is visible.
        /// </summary>
        bool IsVisible { get; }
    }
}
