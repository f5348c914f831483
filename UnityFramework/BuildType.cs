namespace UnityFramework
{
    /// <summary>
    /// Application build type.
    /// </summary>
    public enum BuildType
    {
        /// <summary>
        /// Values run 0 to 3 in this order, so Development is the default.
        /// </summary>
        Development,
        Alpha,
        Beta,
        Release
    }
}
