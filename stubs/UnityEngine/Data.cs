// Stand-in for Unity engine's PlayerPrefs (kept in <persistentDataPath>/PlayerPrefs.json) and JsonUtility (public fields of
// [Serializable] types, on System.Text.Json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static string GetString(string key) => Values.TryGetValue(key, out string value) ? value : string.Empty;

        public static void SetString(string key, string value)
        {
            // A value set here lives only in memory until Save writes the file. Unity also writes
            // PlayerPrefs when the application quits, which this stub never does.
            Values[key] = value;
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
        }

        // Read again from the file at the next access.
        internal static void Reload()
        {
            values = null;
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            IgnoreReadOnlyFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UnityFieldsOnly } },
        };

        public static string ToJson(object obj)
        {
            return obj == null ? string.Empty : JsonSerializer.Serialize(obj, obj.GetType(), options);
        }

        public static T FromJson<T>(string json)
        {
            try
            {
                return JsonSerializer.Deserialize<T>(json, options);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        // As Unity's serializer: public fields only (no properties), of types it serializes (primitives, strings, enums,
        // [Serializable] classes and structs, arrays and List<T> of them); references to engine objects are left out.
        static void UnityFieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object)
            {
                return;
            }
            foreach (JsonPropertyInfo property in info.Properties.ToList())
            {
                if (!(property.AttributeProvider is FieldInfo field) || !Serialization.IsSerializable(field.FieldType) ||
                    typeof(Object).IsAssignableFrom(field.FieldType))
                {
                    info.Properties.Remove(property);
                }
            }
        }
    }
}
