using System;

namespace UnityFramework.API
{
    /// <summary>
    /// Application message box icon.
    /// </summary>
    public enum MessageBoxIcon
    {
        /// <summary>
        /// Values are implicit and run 0 to 4 in this order. Inserting or reordering members
        /// renumbers the ones after it, which changes any icon stored or mapped by its integer.
        /// </summary>
        Info,
        Question,
        Success,
        Warning,
        Error
    }

    /// <summary>
    /// Application message box custom button.
    /// </summary>
    public enum MessageBoxButton
    {
        /// <summary>
        /// Cancel has value 0, so default(MessageBoxButton) and unassigned fields read as Cancel.
        /// As with the icons, the numbers follow member order, so appending is the only change that
        /// keeps existing values.
        /// </summary>
        Cancel,
        No,
        Ok,
        Yes
    }

    /// <summary>
    /// Predefined sets of multiple buttons for message box.
    /// </summary>
    public static class MessageBoxButtons
    {
        /// <summary>
        /// Gets array of 2 buttons: Ok, Cancel.
        /// </summary>
        public static MessageBoxButton[] OkCancel { get { return new[]{MessageBoxButton.Ok, MessageBoxButton.Cancel}; } }

        /// <summary>
        /// Gets array of 2 buttons: Yes, No.
        /// </summary>
        public static MessageBoxButton[] YesNo { get { return new[] { MessageBoxButton.Yes, MessageBoxButton.No }; } }
    }

    /// <summary>
    /// Application message box service.
    /// </summary>
    public interface IMessageBox
    {
        /// <summary>
        /// Show message box window.
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="message">Message text</param>
        /// <param name="icon">Message icon</param>
        /// <param name="buttons">Array of buttons</param>
        /// <param name="buttonTexts">Array of buttons text (one by one)</param>
        /// <param name="stopTime">Should we stop global game time</param>
        /// <param name="cancellable">Is allow to cancel</param>
        /// <param name="closed">Closed callback</param>
        void Show(string title, string message, MessageBoxIcon icon, MessageBoxButton[] buttons, ResourceString[] buttonTexts, bool stopTime, bool cancellable, Action<MessageBoxButton> closed);

        /// <summary>
        /// Show message box window.
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="message">Message text</param>
        /// <param name="icon">Message icon</param>
        /// <param name="buttons">Array of buttons</param>
        /// <param name="closed">Closed callback</param>
        void Show(string title, string message, MessageBoxIcon icon, MessageBoxButton[] buttons, Action<MessageBoxButton> closed);

        /// <summary>
        /// Show message box window.
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="message">Message text</param>
        /// <param name="icon">Message icon</param>
        /// <param name="buttons">Array of buttons</param>
        /// <param name="stopTime">Should we stop global game time</param>
        /// <param name="cancellable">Is allow to cancel</param>
        /// <param name="closed">Closed callback</param>
        void Show(string title, string message, MessageBoxIcon icon, MessageBoxButton[] buttons, bool stopTime, bool cancellable, Action<MessageBoxButton> closed);

        /// <summary>
        /// Show message box window.
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="message">Message text</param>
        /// <param name="icon">Message icon</param>
        /// <param name="button">Button</param>
        /// <param name="closed">Closed callback</param>
        void Show(string title, string message, MessageBoxIcon icon, MessageBoxButton button, Action<MessageBoxButton> closed);

        /// <summary>
        /// Show message box window.
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="message">Message text</param>
        /// <param name="icon">Message icon</param>
        /// <param name="button">Button</param>
        /// <param name="stopTime">Should we stop global game time</param>
        /// <param name="closed">Closed callback</param>
        void Show(string title, string message, MessageBoxIcon icon, MessageBoxButton button, bool stopTime, Action<MessageBoxButton> closed);

        /// <summary>
        /// Close the message box.
        /// </summary>
        void Close();

        /// <summary>
        /// Gets a value indicating whether the message box is visible.
        /// </summary>
        bool IsVisible { get; }
    }
}
