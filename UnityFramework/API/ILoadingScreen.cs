namespace UnityFramework.API
{
    /// <summary>
    /// Service provides the functionality to show/hide application wide loading animation.
    /// </summary>
    public interface ILoadingScreen
    {
        /// <summary>
        /// Show loading animation.
        /// </summary>
        /// <param name="showFacts">Should we show fact at loading screen scene</param>
        void Show(bool showFacts);

        /// <summary>
        /// Hide loading animation.
        /// </summary>
        void Hide();

        /// <summary>
        /// Gets a value indicating whether the loading screen is visible.
        /// </summary>
        bool IsVisible { get; }
    }
}
