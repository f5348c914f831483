namespace UnityFramework.API
{
    /// <summary>
    /// Provides functionality to show/hide application log and append messages to it.
    /// </summary>
    public interface IAppServicesLogViewer : IAppServicesLogAppender
    {
        /// <summary>
        /// Show dialog window.
        /// </summary>
        void Show();

        /// <summary>
        /// Hide dialog window.
        /// </summary>
        void Hide();
    }
}
