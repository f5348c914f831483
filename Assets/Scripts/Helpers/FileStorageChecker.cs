using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityFramework;

namespace Assets.Scripts.Helpers
{
    public class FileStorageChecker : ApplicationScript<GameApplication, GameManager>
    {
        private const string AnalyticsCategory = "File Storage Checker";

        private string _deviceId;
        private int _iteration;

        private Dictionary<DirectoryId, string> _mapping = new Dictionary<DirectoryId, string>();
        private Dictionary<DirectoryId, string> _permissions = new Dictionary<DirectoryId, string>();

        //---------------------------------------------
        private enum DirectoryId
        {
            UnityPersistentDataPath,
            AndroidGetFilesDir,
        }

        //---------------------------------------------
        private enum PermissionId
        {
            RW, // Read/Write
            CS, // Create/Delete Subfolder
            RWS, // Read/Write in Subfolder
        }

        //---------------------------------------------
        private void Start()
        {
            Log.Message("Starting FileStorageChecker");

#if UNITY_EDITOR
            return;
#endif
            _deviceId = GetDeviceUniqueIdentifier();
            _mapping = GetMapping();
            _permissions = GetPermissions(_mapping);

            SendData(_mapping, _permissions);

            Application.Scenes.SceneLoaded += OnSceneLoaded;
        }

        //---------------------------------------------
        private void OnSceneLoaded(int sceneId, string sceneName, float loadingTime)
        {
            var mapping = GetMapping();
            var permissions = GetPermissions(mapping);

            var category = string.Format("{0} [{1}] MAPPING EXCEPTION [{2}]", AnalyticsCategory, _deviceId, _iteration);
            foreach (var map in mapping)
            {
                if (!_mapping[map.Key].Equals(map.Value))
                {
                    Application.Analytics.SendFileStorageCheckerData(category, map.Key.ToString(), map.Value);
                }
            }

            category = string.Format("{0} [{1}] PERMISSIONS EXCEPTION [{2}]", AnalyticsCategory, _deviceId, _iteration);
            foreach (var permission in permissions)
            {
                if (!_permissions[permission.Key].Equals(permission.Value))
                {
                    Application.Analytics.SendFileStorageCheckerData(category, permission.Key.ToString(), permission.Value);
                }
            }

            _mapping = mapping;
            _permissions = permissions;
            _iteration++;
        }

        //---------------------------------------------
        private Dictionary<DirectoryId, string> GetMapping()
        {
            var map = new Dictionary<DirectoryId, string>();
            foreach (DirectoryId directory in Enum.GetValues(typeof (DirectoryId)))
            {
                try
                {
                    map[directory] = GetDirectory(directory);
                }
                catch (Exception ex)
                {
                    map[directory] = string.Format("Error: {0} {1}", ex.GetType().Name, ex.Message);
                }
            }

            return map;
        }

        //---------------------------------------------
        private Dictionary<DirectoryId, string> GetPermissions(Dictionary<DirectoryId, string> directories)
        {
            var map = new Dictionary<DirectoryId, string>();
            foreach (DirectoryId directoryId in Enum.GetValues(typeof (DirectoryId)))
            {
                var directory = directories[directoryId];
                if (directory.StartsWith("Error"))
                {
                    map[directoryId] = "Directory not available";
                    continue;
                }

                var permissions = new List<string>();
                foreach (PermissionId permissionId in Enum.GetValues(typeof (PermissionId)))
                {
                    try
                    {
                        CheckPermission(directory, permissionId);
                        permissions.Add(string.Format("{0}({1})", permissionId, true));
                    }
                    catch (Exception ex)
                    {
                        permissions.Add(string.Format("{0}({1})", permissionId, ex.Message));
                    }
                }

                map[directoryId] = string.Join(";", permissions.ToArray());
            }

            return map;
        }

        //---------------------------------------------
        private string GetDirectory(DirectoryId directory)
        {
            if (UnityEngine.Application.isEditor || directory == DirectoryId.UnityPersistentDataPath)
            {
                return UnityEngine.Application.persistentDataPath;
            }

            var unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var activity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
            var context = activity.Call<AndroidJavaObject>("getApplicationContext");

            string methodName;
            switch (directory)
            {
                case DirectoryId.AndroidGetFilesDir:
                    methodName = "getFilesDir";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("directory", directory, null);
            }

            var filesDirectory = context.Call<AndroidJavaObject>(methodName);
            return filesDirectory.Call<string>("getCanonicalPath");
        }

        //---------------------------------------------
        private void CheckPermission(string directory, PermissionId permission)
        {
            string filePath;
            string directoryPath;
            string subfolderPath;

            switch (permission)
            {
                case PermissionId.RW:
                    // Write/Read file
                    filePath = Path.Combine(directory, "8d2921c864234f8badd25fac969c19b7");
                    WrapAction("WF", () => { File.WriteAllText(filePath, "a3e7466cf5d84fa0bb199a10032a9c87"); });
                    var text = WrapFunc("RF", () => { return File.ReadAllText(filePath); });
                    if (text != "a3e7466cf5d84fa0bb199a10032a9c87")
                    {
                        throw new InvalidOperationException("Data mismatch");
                    }

                    // Delete file
                    WrapAction("DF", () => { File.Delete(filePath); });

                    break;
                case PermissionId.CS:
                    // Create Directory
                    directoryPath = Path.Combine(directory, "ffd9e57c3bb640969017e95a6475121a");
                    WrapAction("CD", () => { Directory.CreateDirectory(directoryPath); });

                    // Delete Directory
                    WrapAction("DD", () => { Directory.Delete(directoryPath); });

                    break;
                case PermissionId.RWS:
                    // Create Directory
                    subfolderPath = Path.Combine(directory, "ffd9e57c3bb640969017e95a6475121a");
                    WrapAction("CD", () => { Directory.CreateDirectory(subfolderPath); });

                    // Write/Read file to/from Directory
                    filePath = Path.Combine(subfolderPath, "8d2921c864234f8badd25fac969c19b7");
                    WrapAction("WF", () => { File.WriteAllText(filePath, "a3e7466cf5d84fa0bb199a10032a9c87"); });
                    text = WrapFunc("RF", () => { return File.ReadAllText(filePath); });
                    if (text != "a3e7466cf5d84fa0bb199a10032a9c87")
                    {
                        throw new InvalidOperationException("Data mismatch");
                    }

                    // Delete file in Subfolder
                    WrapAction("DF", () => { File.Delete(filePath); });

                    // Delete Directory
                    WrapAction("DD", () => { Directory.Delete(subfolderPath, true); });

                    break;
                default:
                    throw new ArgumentOutOfRangeException("permission", permission, null);
            }
        }

        //---------------------------------------------
        private void WrapAction(string actionName, Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(string.Format("{0}:{1}-{2}", actionName, ex.GetType().Name, ex.Message));
            }
        }

        //---------------------------------------------
        private T WrapFunc<T>(string actionName, Func<T> action)
        {
            try
            {
                return action();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(string.Format("{0}: {1} {2}", actionName, ex.GetType().Name, ex.Message));
            }
        }

        //---------------------------------------------
        private string GetDeviceUniqueIdentifier()
        {
            var guidId = "G-" + System.Guid.NewGuid().ToString("N").ToUpper();

            try
            {
                var deviceUniqueIdentifier = UnityEngine.SystemInfo.deviceUniqueIdentifier;
                return string.IsNullOrEmpty(deviceUniqueIdentifier) ? guidId : deviceUniqueIdentifier;
            }
            catch (Exception)
            {
                return guidId;
            }
        }

        //---------------------------------------------
        private void SendData(Dictionary<DirectoryId, string> mapping, Dictionary<DirectoryId, string> permissions)
        {
            try
            {
                var category = string.Format("{0} [{1}] MAPPING", AnalyticsCategory, _deviceId);
                foreach (var directory in mapping)
                {
                    Application.Analytics.SendFileStorageCheckerData(category, directory.Key.ToString(), directory.Value);
                }

                category = string.Format("{0} [{1}] PERMISSIONS", AnalyticsCategory, _deviceId);
                foreach (var permission in permissions)
                {
                    Application.Analytics.SendFileStorageCheckerData(category, permission.Key.ToString(), permission.Value);
                }
            }
            catch (Exception ex)
            {
                var message = string.Format("{0} {1}", ex.GetType().Name, ex.Message);
                var category = string.Format("{0} [{1}] ERROR", AnalyticsCategory, _deviceId);
                Application.Analytics.SendFileStorageCheckerData(category, "Send data error", message);
            }
        }
    }
}
