namespace UnityFramework.Data
{
    /// <summary>
    /// Provides functionality to wrap dto and its data.
    /// </summary>
    public interface IStateDtoWrapper
    {
        /// <summary>
        /// Load dto data from the Resources folder.
        /// </summary>
        /// <returns>Is successful</returns>
        bool Load();

        /// <summary>
        /// Save dto data to the Resources folder (Unity Editor only).
        /// </summary>
        /// <returns>Is successful</returns>
        bool Save();
    }
}
