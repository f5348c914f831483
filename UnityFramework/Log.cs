/*
 * Static logger used across the framework. Each level (message, warning, error) goes to the Unity
 * console, to an in-memory history tagged [MSG], [WRN] or [ERR], and to every appender set through
 * SetAppenders. When UnitTestDetector finds a test runner, output goes only to System.Diagnostics
 * debug output, and nothing is recorded or appended. A lone string is never passed through
 * string.Format, while a format with arguments is.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityFramework.API;
using UnityFramework.Utilities;

namespace UnityFramework
{
    public static class Log
    {
        /// <summary>
        /// Grows with every log call made outside tests, for the life of the process; GetLog
        /// returns a copy as an array.
        /// </summary>
        private static readonly List<string> _log = new List<string>();

        /// <summary>
        /// Null until SetAppenders is called, and while null, Append does nothing.
        /// </summary>
        private static IAppServicesLogAppender[] _appenders;

        public static string[] GetLog()
        {
            return _log.ToArray();
        }
        public static void SetAppenders(IAppServicesLogAppender[] appenders)
        {
            _appenders = appenders;
        }
        public static void Message(string message)
        {
            LogInternal(LogType.Log, message, null);
        }
        public static void Message(string format, params object[] args)
        {
            LogInternal(LogType.Log, format, args);
        }
        public static void Warning(string message)
        {
            LogInternal(LogType.Warning, message, null);
        }
        public static void Warning(string format, params object[] args)
        {
            LogInternal(LogType.Warning, format, args);
        }
        public static void Error(string message)
        {
            LogInternal(LogType.Error, message, null);
        }
        public static void Error(string format, params object[] args)
        {
            LogInternal(LogType.Error, format, args);
        }
        public static void Error(Exception exception)
        {
            // Embeds the exception's ToString text, which normally includes its type, message and
            // stack trace.
            LogInternal(LogType.Error, "Exception: " + exception, null);
        }
        public static void Error(Exception exception, string message)
        {
            LogInternal(LogType.Error, "Exception: " + exception + "; Message: " + message, null);
        }
        public static void Error(Exception exception, string format, params object[] args)
        {
            // The caller's format is applied first and its result becomes the second argument; for
            // example, format "id {0}" with 7 gives "Exception: <exception text>; Message: id 7".
            LogInternal(LogType.Error, "Exception: {0}; Message: {1}", exception, string.Format(format, args));
        }
        public static IEnumerable<IAppServicesLogAppender> GetAppenders()
        {
            return _appenders;
        }
        private static void LogInternal(LogType type, string format, params object[] args)
        {
            if (UnitTestDetector.IsInUnitTest)
            {
                if (args == null)
                    System.Diagnostics.Debug.WriteLine(format);
                else
                    System.Diagnostics.Debug.WriteLine(string.Format(format, args));
            }
            else
            {
                switch (type)
                {
                    case LogType.Log:
                        if (args == null)
                            UnityEngine.Debug.Log(format);
                        else
                            UnityEngine.Debug.LogFormat(format, args);
                        // Example: Message("a {0}", 5) prints "a 5" to the console and stores
                        // "[MSG] a 5".
                        _log.Add(string.Format("[MSG] {0}", (args == null) ? format : string.Format(format, args)));
                        break;
                    case LogType.Warning:
                        if (args == null)
                            UnityEngine.Debug.LogWarning(format);
                        else
                            UnityEngine.Debug.LogWarningFormat(format, args);
                        _log.Add(string.Format("[WRN] {0}", (args == null) ? format : string.Format(format, args)));
                        break;
                    case LogType.Error:
                        if (args == null)
                            UnityEngine.Debug.LogError(format);
                        else
                            UnityEngine.Debug.LogErrorFormat(format, args);
                        _log.Add(string.Format("[ERR] {0}", (args == null) ? format : string.Format(format, args)));
                        break;
                }
                Append(type, format, args);
            }
        }
        private static void Append(LogType type, string format, params object[] args)
        {
            if (_appenders == null)
                return;
            foreach (var appender in _appenders)
            {
                // Each appender is guarded separately, so one that throws does not stop the rest;
                // the text is formatted again for each appender.
                try
                {
                    switch (type)
                    {
                        case LogType.Log:
                            appender.Append(args == null ? format : string.Format(format, args));
                            break;
                        case LogType.Warning:
                            appender.AppendWarning(args == null ? format : string.Format(format, args));
                            break;
                        case LogType.Error:
                            appender.AppendError(args == null ? format : string.Format(format, args));
                            break;
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// This nested enum shadows UnityEngine.LogType inside Log, so every LogType in this class
        /// means one of these three levels.
        /// </summary>
        private enum LogType
        {
            Log,
            Warning,
            Error,
        }
    }
}
