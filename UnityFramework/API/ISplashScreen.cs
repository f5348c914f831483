namespace UnityFramework.API
{
    /// <summary>
    /// Service provides the functionality to show/hide application wide splash screen.
    /// </summary>
    public interface ISplashScreen
    {
        /// <summary>
        /// Show splash screen.
        /// </summary>
        void Show();

        /// <summary>
        /// Hide splash screen.
        /// </summary>
        void Hide();
    }
}
