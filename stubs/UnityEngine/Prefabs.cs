// Stand-in for Unity engine's prefab assets: a prefab is a small JSON file (see engine-contract.md) read into a GameObject
// asset; reference fields of the game's components that the file does not give get blank placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    internal static class PrefabReader
    {
        const int PlaceholderDepth = 4;
        static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();

        internal static GameObject Read(string file)
        {
            var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            using JsonDocument document = JsonDocument.Parse(File.ReadAllText(file), options);
            Engine.BeginAsset();
            try
            {
                var given = new List<(Component, JsonElement)>();
                GameObject root = Create(document.RootElement, null, Path.GetFileNameWithoutExtension(file), given);
                var reader = new Reader(file, root);
                var givenNames = new Dictionary<Component, HashSet<string>>();
                foreach ((Component component, JsonElement values) in given)
                {
                    givenNames[component] = reader.Apply(component, values);
                }
                foreach (Component component in root.Hierarchy().SelectMany(g => g.components).ToArray())
                {
                    if (!Serialization.IsStandIn(component.GetType()))
                    {
                        FillPlaceholders(component, givenNames.TryGetValue(component, out HashSet<string> names) ? names : null, 1);
                    }
                }
                return root;
            }
            finally
            {
                Engine.EndAsset();
            }
        }

        static GameObject Create(JsonElement element, Transform parent, string defaultName, List<(Component, JsonElement)> given)
        {
            string name = element.TryGetProperty("name", out JsonElement n) ? n.GetString() : defaultName;
            var types = new List<(Type, JsonElement)>();
            if (element.TryGetProperty("components", out JsonElement components))
            {
                foreach (JsonProperty property in components.EnumerateObject())
                {
                    types.Add((ResolveType(property.Name), property.Value));
                }
            }
            var go = new GameObject(name, false);
            if (element.TryGetProperty("active", out JsonElement active))
            {
                go.activeSelfValue = active.GetBoolean();
            }
            if (element.TryGetProperty("tag", out JsonElement tag))
            {
                go.tag = tag.GetString();
            }
            if (parent != null)
            {
                go.transform.AttachTo(parent);
            }
            foreach ((Type type, JsonElement values) in types)
            {
                given.Add((go.AddComponentRaw(type), values));
            }
            if (element.TryGetProperty("children", out JsonElement children))
            {
                foreach (JsonElement child in children.EnumerateArray())
                {
                    Create(child, go.transform, "GameObject", given);
                }
            }
            return go;
        }

        // Full type name, or the simple name when it is unique among the loaded types deriving from Component.
        static Type ResolveType(string key)
        {
            if (componentTypes.TryGetValue(key, out Type found))
            {
                return found;
            }
            Type[] candidates = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(LoadableTypes)
                .Where(t => typeof(Component).IsAssignableFrom(t) && (t.FullName == key || t.Name == key))
                .ToArray();
            found = candidates.FirstOrDefault(t => t.FullName == key);
            if (found == null && candidates.Length == 1)
            {
                found = candidates[0];
            }
            if (found == null)
            {
                throw new InvalidDataException(candidates.Length == 0
                    ? $"Prefab component '{key}': no such component type"
                    : $"Prefab component '{key}' is ambiguous: {string.Join(", ", candidates.Select(t => t.FullName))}");
            }
            componentTypes[key] = found;
            return found;
        }

        static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        sealed class Reader
        {
            readonly string file;
            readonly GameObject root;

            internal Reader(string file, GameObject root)
            {
                this.file = file;
                this.root = root;
            }

            // Sets the values a file gives to a component; returns their names.
            internal HashSet<string> Apply(Component component, JsonElement values)
            {
                var names = new HashSet<string>();
                foreach (JsonProperty property in values.EnumerateObject())
                {
                    SetMember(component, property.Name, property.Value, component.gameObject);
                    names.Add(property.Name);
                }
                return names;
            }

            void SetMember(object target, string name, JsonElement value, GameObject owner)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                for (Type t = target.GetType(); t != null; t = t.BaseType)
                {
                    FieldInfo field = t.GetField(name, flags | BindingFlags.DeclaredOnly);
                    if (field != null)
                    {
                        field.SetValue(target, Convert(value, field.FieldType, name, owner));
                        return;
                    }
                    PropertyInfo property = t.GetProperty(name, flags | BindingFlags.DeclaredOnly);
                    if (property != null && property.CanWrite)
                    {
                        property.SetValue(target, Convert(value, property.PropertyType, name, owner));
                        return;
                    }
                }
                throw new InvalidDataException($"{file}: {target.GetType().FullName} has no field or property '{name}'");
            }

            object Convert(JsonElement value, Type type, string name, GameObject owner)
            {
                switch (value.ValueKind)
                {
                    case JsonValueKind.Null:
                        return type.IsValueType ? Activator.CreateInstance(type) : null;
                    case JsonValueKind.True:
                    case JsonValueKind.False:
                        return value.GetBoolean();
                    case JsonValueKind.String:
                        return FromString(value.GetString(), type);
                    case JsonValueKind.Number:
                        if (ElementType(type) != null && IsReference(ElementType(type)))
                        {
                            return Collection(type, Enumerable.Range(0, value.GetInt32())
                                .Select(i => Placeholder(ElementType(type), name + i, owner, 1)).ToList());
                        }
                        if (type.IsEnum)
                        {
                            return Enum.ToObject(type, value.GetInt64());
                        }
                        return System.Convert.ChangeType(value.GetDouble(), type, CultureInfo.InvariantCulture);
                    case JsonValueKind.Array:
                        float[] numbers = type == typeof(Vector2) || type == typeof(Vector3)
                            ? value.EnumerateArray().Select(e => e.GetSingle()).ToArray()
                            : null;
                        if (type == typeof(Vector2))
                        {
                            return new Vector2(numbers[0], numbers[1]);
                        }
                        if (type == typeof(Vector3))
                        {
                            return new Vector3(numbers[0], numbers[1], numbers.Length > 2 ? numbers[2] : 0f);
                        }
                        Type elementType = ElementType(type) ??
                                           throw new InvalidDataException($"{file}: '{name}' is not an array, a List or a vector");
                        return Collection(type, value.EnumerateArray().Select(e => Convert(e, elementType, name, owner)).ToList());
                    default:
                        object instance = Activator.CreateInstance(type, true);
                        foreach (JsonProperty property in value.EnumerateObject())
                        {
                            SetMember(instance, property.Name, property.Value, owner);
                        }
                        return instance;
                }
            }

            object FromString(string text, Type type)
            {
                if (text.StartsWith("@") && IsReference(type))
                {
                    GameObject target = root;
                    foreach (string part in text.Substring(1).Split('/', StringSplitOptions.RemoveEmptyEntries))
                    {
                        target = target.transform.children.Select(c => c.gameObject).FirstOrDefault(g => g.name == part) ??
                                 throw new InvalidDataException($"{file}: no object at '{text}'");
                    }
                    if (type.IsInstanceOfType(target))
                    {
                        return target;
                    }
                    return target.components.FirstOrDefault(type.IsInstanceOfType) ??
                           throw new InvalidDataException($"{file}: '{text}' has no {type.Name}");
                }
                if (type.IsEnum)
                {
                    return Enum.Parse(type, text);
                }
                if (type == typeof(Color))
                {
                    return Color.Parse(text);
                }
                if (type == typeof(string) || type == typeof(object))
                {
                    return text;
                }
                return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }

            static bool IsReference(Type type) => typeof(Object).IsAssignableFrom(type) || type.IsInterface;

            static Type ElementType(Type type)
            {
                if (type.IsArray)
                {
                    return type.GetElementType();
                }
                return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            }

            static object Collection(Type type, List<object> items)
            {
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(type.GetElementType(), items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        array.SetValue(items[i], i);
                    }
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in items)
                {
                    list.Add(item);
                }
                return list;
            }
        }

        // Every public field of a game component that the file does not give and that is null gets a blank placeholder.
        internal static void FillPlaceholders(Component component, HashSet<string> given, int depth)
        {
            foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (field.IsInitOnly || Serialization.IsStandIn(field.DeclaringType) || (given != null && given.Contains(field.Name)) ||
                    field.GetValue(component) != null)
                {
                    continue;
                }
                object placeholder = Placeholder(field.FieldType, field.Name, component.gameObject, depth);
                if (placeholder != null)
                {
                    field.SetValue(component, placeholder);
                }
            }
        }

        static object Placeholder(Type type, string name, GameObject owner, int depth)
        {
            bool rect = owner.transform is RectTransform;
            // In Unity a reference field left unassigned in a prefab stays null; here a GameObject
            // or Component field gets a new child object named after the field, and another Object
            // field gets a fresh named instance, so a null check on such a field finds an object.
            if (type == typeof(GameObject))
            {
                return Child(name, owner, rect);
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract || depth > PlaceholderDepth)
                {
                    return null;
                }
                Component component = Child(name, owner, rect).AddComponentRaw(type);
                if (!Serialization.IsStandIn(type))
                {
                    FillPlaceholders(component, null, depth + 1);
                }
                return component;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
                {
                    return null;
                }
                var asset = (Object)Activator.CreateInstance(type);
                asset.name = name;
                return asset;
            }
            if (type == typeof(string))
            {
                return string.Empty;
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (Serialization.IsSerializable(type) && !type.IsValueType)
            {
                return Activator.CreateInstance(type, true);
            }
            return null;
        }

        static GameObject Child(string name, GameObject owner, bool rect)
        {
            var child = new GameObject(name, rect);
            child.transform.AttachTo(owner.transform);
            return child;
        }
    }
}
