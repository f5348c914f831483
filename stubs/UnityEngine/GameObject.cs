// Stand-in for Unity engine's GameObject: active state, tag, components, Find, tags, SendMessage/BroadcastMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        // An asset (a prefab loaded by Resources) is not alive: no lifecycle, not found by Find.
        internal readonly bool isAsset;
        // Build index of the scene that a root object belongs to (children belong to their root's scene).
        internal int sceneIndex;
        Transform transformValue;

        public GameObject(string name)
            : this(name, false)
        {
        }

        internal GameObject(string name, bool rectTransform)
        {
            this.name = name;
            isAsset = Engine.BuildingAsset;
            sceneIndex = Engine.CurrentScene;
            transformValue = rectTransform ? new RectTransform() : new Transform();
            AttachComponent(transformValue);
            if (!isAsset)
            {
                Engine.Register(this);
            }
        }

        public GameObject gameObject => this;

        public Transform transform => transformValue;

        public string tag { get; set; } = "Untagged";

        public bool activeSelf => activeSelfValue;

        internal bool activeInHierarchy =>
            !isAsset && !destroyed && activeSelfValue && (transformValue.parent == null || transformValue.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfValue == value)
            {
                return;
            }
            activeSelfValue = value;
            Engine.Bring(this);
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)AddComponentRaw(typeof(T));
            Engine.Bring(this);
            return component;
        }

        // Adds a component without lifecycle (used by AddComponent, cloning and the prefab reader).
        internal Component AddComponentRaw(Type type)
        {
            if (type == typeof(Transform))
            {
                return transformValue;
            }
            // UI components and Canvas require a RectTransform, as in Unity.
            if ((type == typeof(RectTransform) || type == typeof(Canvas) || typeof(UIBehaviour).IsAssignableFrom(type)) &&
                !(transformValue is RectTransform))
            {
                ReplaceTransform(new RectTransform());
            }
            if (type == typeof(RectTransform))
            {
                return transformValue;
            }
            var component = (Component)Activator.CreateInstance(type, true);
            AttachComponent(component);
            return component;
        }

        void AttachComponent(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (!isAsset)
            {
                Engine.Register(component);
            }
        }

        // A plain Transform becomes a RectTransform, keeping its place in the hierarchy and its values.
        void ReplaceTransform(RectTransform rect)
        {
            Transform old = transformValue;
            rect.gameObject = this;
            rect.CopyTransformValues(old);
            rect.parentValue = old.parentValue;
            if (old.parentValue != null)
            {
                old.parentValue.children[old.parentValue.children.IndexOf(old)] = rect;
            }
            foreach (Transform child in old.children)
            {
                child.parentValue = rect;
                rect.children.Add(child);
            }
            old.children.Clear();
            components[components.IndexOf(old)] = rect;
            old.destroyed = true;
            transformValue = rect;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            foreach (GameObject go in Hierarchy().Where(g => g.activeInHierarchy))
            {
                T found = go.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        // As Unity: the object it is called on is always searched; below it, objects inactive themselves are skipped.
        public T[] GetComponentsInChildren<T>()
        {
            return components.OfType<T>().Concat(transformValue.children.Where(c => c.gameObject.activeSelf)
                .SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
        }

        // This object and its descendants, depth first.
        internal IEnumerable<GameObject> Hierarchy()
        {
            yield return this;
            foreach (Transform child in transformValue.children.ToArray())
            {
                foreach (GameObject go in child.gameObject.Hierarchy())
                {
                    yield return go;
                }
            }
        }

        public static GameObject Find(string name)
        {
            return Engine.LiveObjects().FirstOrDefault(go => go.activeInHierarchy && go.name == name);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return Engine.LiveObjects().FirstOrDefault(go => go.activeInHierarchy && go.tag == tag);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.LiveObjects().Where(go => go.activeInHierarchy && go.tag == tag).ToArray();
        }

        public void SendMessage(string methodName, object value)
        {
            Deliver(new[] { this }, methodName, value, "SendMessage");
        }

        public void BroadcastMessage(string methodName, object parameter)
        {
            BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            Deliver(Hierarchy().ToArray(), methodName, parameter, "BroadcastMessage");
        }

        // Calls the method of that name (no parameter, or one that takes the value) on every behaviour of the active
        // objects given; an exception inside is logged. No receiver at all is an error, as RequireReceiver says.
        static void Deliver(GameObject[] targets, string methodName, object value, string kind)
        {
            bool received = false;
            foreach (GameObject go in targets.Where(g => g.activeInHierarchy))
            {
                foreach (MonoBehaviour behaviour in go.components.OfType<MonoBehaviour>().ToArray())
                {
                    received |= Engine.Send(behaviour, methodName, value);
                }
            }
            if (!received)
            {
                Debug.LogError($"{kind} {methodName} has no receiver!");
            }
        }
    }
}
