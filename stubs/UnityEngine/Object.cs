// Stand-in for Unity engine's Object: names, null after Destroy, Instantiate (cloning a hierarchy), Destroy, FindObjectsOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        string objectName = string.Empty;

        // Set once the object is destroyed: it then compares equal to null.
        internal bool destroyed;

        public string name
        {
            get { return this is Component component ? component.gameObject.name : objectName; }
            set
            {
                if (this is Component component)
                {
                    component.gameObject.name = value;
                }
                else
                {
                    objectName = value;
                }
            }
        }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object x, Object y) => IsNull(x) ? IsNull(y) : !IsNull(y) && ReferenceEquals(x, y);

        public static bool operator !=(Object x, Object y) => !(x == y);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public override string ToString() => $"{name} ({GetType().FullName})";

        public static Object Instantiate(Object original) => Instantiate(original, null, false);

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original is Component c ? c.gameObject : original as GameObject;
            if (source == null)
            {
                // Unity copies such an asset, for example a ScriptableObject, through its
                // serializer; this stub instead makes a shallow member-wise copy, so every field
                // is copied, whether serialized or not, and reference-type fields stay shared with
                // the original.
                Object copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var cloner = new Cloner();
            GameObject clone = cloner.Clone(source, parent, instantiateInWorldSpace);
            return original is Component ? cloner.Map(original) : clone;
        }

        public static void Destroy(Object obj)
        {
            if (IsNull(obj))
            {
                return;
            }
            Engine.ScheduleDestroy(obj);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in Engine.LiveObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T t)
                {
                    found.Add(t);
                }
                foreach (Component component in go.components)
                {
                    if (component is T tc)
                    {
                        found.Add(tc);
                    }
                }
            }
            return found.ToArray();
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
    }

    // Copies a GameObject hierarchy as Unity's Instantiate does: new components (constructors and field initializers run),
    // then the serialized state copied, references into the original hierarchy pointing at the clone's counterparts.
    internal sealed class Cloner
    {
        readonly Dictionary<Object, Object> map = new Dictionary<Object, Object>();

        internal Object Map(Object original) => original != null && map.TryGetValue(original, out Object mapped) ? mapped : original;

        internal GameObject Clone(GameObject source, Transform parent, bool instantiateInWorldSpace)
        {
            Engine.BeginCreation();
            GameObject clone;
            try
            {
                clone = CreateCopies(source, null);
                clone.name = source.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in map.ToList())
                {
                    if (pair.Key is Component original)
                    {
                        ((Component)pair.Value).CopyStateFrom(original, this);
                    }
                }
                if (parent != null)
                {
                    clone.transform.SetParent(parent, instantiateInWorldSpace);
                }
            }
            finally
            {
                Engine.EndCreation();
            }
            Engine.Bring(clone);
            return clone;
        }

        GameObject CreateCopies(GameObject source, Transform parent)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform);
            copy.tag = source.tag;
            copy.activeSelfValue = source.activeSelfValue;
            map[source] = copy;
            map[source.transform] = copy.transform;
            if (parent != null)
            {
                copy.transform.AttachTo(parent);
            }
            foreach (Component component in source.components)
            {
                if (!(component is Transform))
                {
                    map[component] = copy.AddComponentRaw(component.GetType());
                }
            }
            foreach (Transform child in source.transform.children)
            {
                CreateCopies(child.gameObject, copy.transform);
            }
            return copy;
        }

        // Copies fields from original to copy: for game components their public fields that Unity serializes, for the
        // stand-in's own components all their fields.
        internal void CopyFields(object original, object copy, IEnumerable<FieldInfo> fields, bool standIn)
        {
            foreach (FieldInfo field in fields)
            {
                if (CloneValue(field.GetValue(original), standIn, out object value))
                {
                    field.SetValue(copy, value);
                }
            }
        }

        bool CloneValue(object value, bool standIn, out object result)
        {
            result = value;
            if (value == null)
            {
                return true;
            }
            Type type = value.GetType();
            if (value is string || type.IsPrimitive || type.IsEnum)
            {
                return true;
            }
            if (value is Object o)
            {
                result = Map(o);
                return true;
            }
            if (type.IsValueType)
            {
                return standIn || Serialization.IsSerializable(type);
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    CloneValue(array.GetValue(i), standIn, out object element);
                    copy.SetValue(element, i);
                }
                result = copy;
                return true;
            }
            if (value is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    CloneValue(item, standIn, out object element);
                    copy.Add(element);
                }
                result = copy;
                return true;
            }
            if (value is IDictionary dictionary && standIn)
            {
                var copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in dictionary)
                {
                    copy[entry.Key] = entry.Value;
                }
                result = copy;
                return true;
            }
            if (Serialization.IsSerializable(type))
            {
                object copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, Serialization.SerializedFields(type), false);
                result = copy;
                return true;
            }
            return false;
        }
    }

    // Which fields Unity's serializer handles (used for cloning, prefab placeholders and JsonUtility).
    internal static class Serialization
    {
        internal static bool IsStandIn(Type type) => type.Assembly == typeof(Object).Assembly;

        internal static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            // A nested collection such as int[][] or a List of Lists counts as serializable here,
            // unlike Unity, whose serializer does not handle multi-level collections.
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(type.GetGenericArguments()[0]);
            }
            if (typeof(Delegate).IsAssignableFrom(type) || typeof(IDictionary).IsAssignableFrom(type) || type.IsInterface ||
                type.IsAbstract)
            {
                return false;
            }
            return type.IsDefined(typeof(SerializableAttribute), false);
        }

        // Public instance fields, not readonly, of a serializable type, declared on the type or its bases below
        // the stand-in's MonoBehaviour.
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            // Only public fields are taken, so a private field marked SerializeField, which Unity
            // serializes, is left out here.
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public)
                .Where(f => !f.IsInitOnly && !IsStandIn(f.DeclaringType) && IsSerializable(f.FieldType));
        }

        // All instance fields declared by the stand-in's own component classes below Behaviour/Component.
        internal static IEnumerable<FieldInfo> StandInFields(Type type)
        {
            for (Type t = type; t != typeof(Behaviour) && t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                                        BindingFlags.DeclaredOnly))
                {
                    if (IsStandIn(t))
                    {
                        yield return field;
                    }
                }
            }
        }
    }
}
