/*
 * Reads and writes files under one root data folder, optionally passing the bytes through
 * Encryption with a password. The root must be set by one of the InitializeRootDataPath overloads
 * before any file call, because every path is combined with it. The parameterless overload probes
 * candidate folders: it prefers the Unity persistent data folder, then the Android app's internal
 * files folder. It keeps the first folder where a test file can be written, read back and deleted.
 */
using System;
using System.IO;
using UnityEngine;
using UnityFramework.Utilities;

namespace UnityFramework
{
    public static class FilesStorage
    {
        private const string Subfolder = "data";
        private static string _rootDataPath;
        public static void InitializeRootDataPath(string dataPath)
        {
            _rootDataPath = dataPath;
        }
        public static void InitializeRootDataPath()
        {
            // Null when neither candidate passes the probe, which leaves IsInitialized false.
            _rootDataPath = GetAvailableRootDataPath();
        }
        public static string RootDataPath
        {
            get { return _rootDataPath; }
        }
        public static bool IsInitialized
        {
            get { return !string.IsNullOrEmpty(_rootDataPath); }
        }
        public static string GetUnityDataPath()
        {
            return Path.Combine(Application.persistentDataPath, Subfolder);
        }
        public static string GetAndroidDataPath()
        {
            // The editor has no Android activity, so it gets the same folder as GetUnityDataPath.
            if (Application.isEditor)
                return Path.Combine(Application.persistentDataPath, Subfolder);

            try
            {
                // Asks the current activity's application context for its files directory through
                // JNI; any exception on the way yields null.
                var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                var context = activity.Call<AndroidJavaObject>("getApplicationContext");
                var filesDir = context.Call<AndroidJavaObject>("getFilesDir");
                var internalPersistentDataPath = filesDir.Call<string>("getCanonicalPath");
                return Path.Combine(internalPersistentDataPath, Subfolder);
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static string GetAvailableRootDataPath()
        {
            var unityDataPath = GetUnityDataPath();
            // Both candidates are computed before probing, and probing creates a missing folder,
            // so a folder that passes the check stays in place.
            var androidDataPath = GetAndroidDataPath();

            if (CheckPermissions(unityDataPath))
            {
                return unityDataPath;
            }
            if (CheckPermissions(androidDataPath))
            {
                return androidDataPath;
            }
            return null;
        }
        public static bool FileExists(string fileName)
        {
            var filePath = GetFilePath(fileName);
            return File.Exists(filePath);
        }
        public static void WriteFile(string fileName, Stream stream, string password)
        {
            var filePath = GetFilePath(fileName);
            // The whole stream is read from its current position into an array sized by its
            // Length, so callers must pass a stream rewound to 0.
            var bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);
            if (!string.IsNullOrEmpty(password))
                bytes = Encryption.Encrypt(bytes, password);
            File.WriteAllBytes(filePath, bytes);
        }
        public static Stream ReadFile(string fileName, string password)
        {
            var filePath = GetFilePath(fileName);
            if (File.Exists(filePath))
            {
                var bytes = File.ReadAllBytes(filePath);
                if (!string.IsNullOrEmpty(password))
                    bytes = Encryption.Decrypt(bytes, password);
                return new MemoryStream(bytes);
            }
            // Returns null for a missing file, which is why callers check FileExists first.
            return null;
        }
        private static string GetFilePath(string fileName)
        {
            return Path.Combine(_rootDataPath, fileName);
        }
        private static bool CheckPermissions(string directory)
        {
            if (string.IsNullOrEmpty(directory))
                return false;

            try
            {
                // The probe writes a fixed text to a fixed file name, requires the same text back
                // and then deletes the file; any exception counts as no permission.
                var testPath = Path.Combine(directory, "9fffea59");

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.WriteAllText(testPath, "a3e7466cf5d84fa0bb199a10032a9c87");

                if (!string.Equals("a3e7466cf5d84fa0bb199a10032a9c87", File.ReadAllText(testPath)))
                {
                    return false;
                }

                File.Delete(testPath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
