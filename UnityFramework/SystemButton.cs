namespace UnityFramework
{
    /// <summary>
    /// System button type.
    /// </summary>
    public enum SystemButton
    {
        /// <summary>
        /// Back is the only member and is 0, so default(SystemButton) is Back.
        /// </summary>
        Back
    }
}
