using UnityEngine;

namespace UnityFramework.API
{
    /// <summary>
    /// Provides functionality to append messages to application log.
    /// </summary>
    public interface IAppServicesLogAppender
    {
        /// <summary>
        /// Appends message to the log.
        /// </summary>
        /// <param name="message">Message</param>
        void Append(string message);

        /// <summary>
        /// Appends warning to the log.
        /// </summary>
        /// <param name="message">Message</param>
        void AppendWarning(string message);

        /// <summary>
        /// Appends error to the log.
        /// </summary>
        /// <param name="message">Message</param>
        void AppendError(string message);
    }
}
