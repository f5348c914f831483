namespace UnityFramework.API
{
    /// <summary>
    /// Language type.
    /// </summary>
    public enum Language
    {
        /// <summary>
        /// English is 0, so default(Language) means English.
        /// </summary>
        English,
        Russian
    }
}
