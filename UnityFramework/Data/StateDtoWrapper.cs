/*
 * Persists a state object to a file by round-tripping it through a DTO of type T. Save has the
 * subclass fill a fresh T through CopyTo, serializes it and writes it through FilesStorage; Load
 * reads the file, deserializes it and hands the DTO to CopyFrom. In the editor the DTO is stored
 * as plain XML with no password, while a player build stores JSON encrypted with a fixed password,
 * so a file written on one side cannot be read on the other. Failures are raised as LoadError or
 * SaveError, logged, and returned as false.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityFramework;

namespace UnityFramework.Data
{
    public abstract class StateDtoWrapper
    {
        /// <summary>
        /// Shared by every wrapper type; when false, only the first eight characters of FileName
        /// are used.
        /// </summary>
        public static bool UseLongFileName { get; set; }
    }

    public abstract class StateDtoWrapper<T> : StateDtoWrapper, IStateDtoWrapper where T : IStateDto
    {
        public event Action<IStateDtoWrapper, Exception> LoadError;
        public event Action<IStateDtoWrapper, Exception> SaveError;
        protected abstract string FileName { get; }
        public bool FileExists()
        {
            try
            {
                return FilesStorage.FileExists(GetFileName());
            }
            catch
            {
                return false;
            }
        }
        public void CopyFrom(StateDtoWrapper<T> source)
        {
            // Copies between wrappers through a temporary DTO; Activator.CreateInstance<T> needs T
            // to have a public parameterless constructor.
            var state = Activator.CreateInstance<T>();
            source.CopyTo(state);
            CopyFrom(state);
        }
        public bool Load()
        {
            bool fileExists;
            try
            {
                fileExists = FilesStorage.FileExists(GetFileName());
            }
            catch (Exception ex)
            {
                NotifyLoadError(ex);
                Log.Error(ex);
                return false;
            }
            if (fileExists)
            {
                try
                {
                    var stream = FilesStorage.ReadFile(GetFileName(), GetFilePassword());
                    var state = Deserialize(stream);
                    CopyFrom(state);
                    return true;
                }
                catch (Exception ex)
                {
                    NotifyLoadError(ex);
                    Log.Error(ex);
                    return false;
                }
            }
            else
            {
                // A missing file is not an error: the subclass's Reset supplies defaults and Load
                // still reports success.
                Reset();
                return true;
            }
        }
        public bool Save()
        {
            try
            {
                var state = Activator.CreateInstance<T>();
                CopyTo(state);
                var stream = Serialize(state);
                FilesStorage.WriteFile(GetFileName(), stream, GetFilePassword());
                return true;
            }
            catch (Exception ex)
            {
                NotifySaveError(ex);
                Log.Error(ex);
                return false;
            }
        }
        public abstract void CopyFrom(T source);
        public abstract void CopyTo(T destination);
        public virtual void Reset() { }
        private void NotifyLoadError(Exception e)
        {
            var handler = LoadError;
            if (handler != null)
                handler(this, e);
        }
        private void NotifySaveError(Exception e)
        {
            var handler = SaveError;
            if (handler != null)
                handler(this, e);
        }
        private string GetFileName()
        {
            // Example: FileName "PlayerState" becomes "PlayerSt"; a name shorter than eight
            // characters makes Substring throw, which Load and Save report as an error.
            return UseLongFileName ? FileName : FileName.Substring(0, 8);
        }
        private static Stream Serialize(T obj)
        {
            var memoryStream = new MemoryStream();
            if (Application.isEditor)
            {
                var xmlSerializer = new XmlSerializer(typeof(T));
                xmlSerializer.Serialize(memoryStream, obj);
            }
            else
            {
                var json = JsonUtility.ToJson(obj);
                // This JSON stream already starts at position 0, as FilesStorage.WriteFile needs
                // because it reads from the current position; the XML branch below rewinds for the
                // same reason.
                return new MemoryStream(Encoding.UTF8.GetBytes(json));
            }
            memoryStream.Seek(0, SeekOrigin.Begin);
            return memoryStream;
        }
        private static T Deserialize(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            if (Application.isEditor)
            {
                var xmlSerializer = new XmlSerializer(typeof(T));
                // DTD processing is prohibited and no resolver is set, so the XML cannot pull in
                // external entities.
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                return (T)xmlSerializer.Deserialize(XmlReader.Create(stream, settings));
            }
            else
            {
                var reader = new StreamReader(stream);
                var json = reader.ReadToEnd();
                return JsonUtility.FromJson<T>(json);
            }
        }
        private static string GetFilePassword()
        {
            // An empty password makes FilesStorage skip encryption, which keeps editor files
            // readable.
            return Application.isEditor ? string.Empty : "FILE_PASSWORD_PLACEHOLDER";
        }
    }
}
