// Stand-in for Unity engine's player loop: live objects, message methods (Awake, OnEnable, Start, Update, ...) called by
// reflection, the frame (Start, FixedUpdate, physics step, Update, coroutines, end of frame, Destroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        static readonly List<GameObject> liveObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static List<Action> nextFrame = new List<Action>();
        static List<GameObject> pendingBring = new List<GameObject>();
        static readonly Dictionary<(Type, string, Type), MethodInfo> messages = new Dictionary<(Type, string, Type), MethodInfo>();
        static int creationDepth;
        static int assetDepth;

        // Frames run so far; the scene that new root objects belong to.
        internal static int Frame;
        internal static int CurrentScene;

        internal static bool BuildingAsset => assetDepth > 0;

        internal static void BeginAsset() => assetDepth++;

        internal static void EndAsset() => assetDepth--;

        internal static void Register(GameObject go) => liveObjects.Add(go);

        internal static void Register(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                behaviours.Add(behaviour);
            }
            else if (component is Rigidbody2D body)
            {
                bodies.Add(body);
            }
        }

        static void Unregister(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                behaviours.Remove(behaviour);
                Coroutines.StopAll(behaviour);
            }
            else if (component is Rigidbody2D body)
            {
                bodies.Remove(body);
            }
        }

        internal static GameObject[] LiveObjects() => liveObjects.ToArray();

        // While objects are being created (a clone, a scene's content), their lifecycle waits until creation ends.
        internal static void BeginCreation() => creationDepth++;

        internal static void EndCreation()
        {
            if (--creationDepth > 0)
            {
                return;
            }
            List<GameObject> waiting = pendingBring;
            pendingBring = new List<GameObject>();
            foreach (GameObject go in waiting)
            {
                Bring(go);
            }
        }

        // Brings the lifecycle of an object and its children in line with their active state:
        // Awake once, OnEnable/OnDisable on each change, coroutines stopped when inactive.
        internal static void Bring(GameObject go)
        {
            if (creationDepth > 0)
            {
                pendingBring.Add(go);
                return;
            }
            foreach (GameObject g in go.Hierarchy().ToArray())
            {
                foreach (MonoBehaviour behaviour in g.components.OfType<MonoBehaviour>().ToArray())
                {
                    Sync(behaviour);
                }
            }
        }

        internal static void Sync(MonoBehaviour behaviour)
        {
            GameObject go = behaviour.gameObject;
            if (creationDepth > 0)
            {
                pendingBring.Add(go);
                return;
            }
            if (behaviour.destroyed || go.isAsset)
            {
                return;
            }
            if (go.activeInHierarchy && !behaviour.awoken)
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }
            bool enabled = behaviour.isActiveAndEnabled;
            if (enabled && !behaviour.enableNotified)
            {
                behaviour.enableNotified = true;
                Call(behaviour, "OnEnable");
            }
            else if (!enabled && behaviour.enableNotified)
            {
                behaviour.enableNotified = false;
                Call(behaviour, "OnDisable");
            }
            if (!go.activeInHierarchy)
            {
                Coroutines.StopAll(behaviour);
            }
        }

        internal static void ScheduleDestroy(Object obj)
        {
            GameObject owner = obj is Component c ? c.gameObject : obj as GameObject;
            if (owner != null && owner.isAsset)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            if (!pendingDestroy.Contains(obj))
            {
                pendingDestroy.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                GameObject[] all = go.Hierarchy().ToArray();
                MonoBehaviour[] scripts = all.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray();
                foreach (MonoBehaviour behaviour in scripts.Where(b => b.enableNotified))
                {
                    behaviour.enableNotified = false;
                    Call(behaviour, "OnDisable");
                }
                foreach (MonoBehaviour behaviour in scripts.Where(b => b.awoken))
                {
                    Call(behaviour, "OnDestroy");
                }
                if (go.transform.parent != null)
                {
                    go.transform.parent.children.Remove(go.transform);
                }
                foreach (GameObject g in all)
                {
                    g.destroyed = true;
                    liveObjects.Remove(g);
                    foreach (Component component in g.components)
                    {
                        component.destroyed = true;
                        Unregister(component);
                    }
                }
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour behaviour)
                {
                    if (behaviour.enableNotified)
                    {
                        behaviour.enableNotified = false;
                        Call(behaviour, "OnDisable");
                    }
                    if (behaviour.awoken)
                    {
                        Call(behaviour, "OnDestroy");
                    }
                }
                component.gameObject.components.Remove(component);
                component.destroyed = true;
                Unregister(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        // Work done at the start of the next frame (scene loads, asynchronous operations).
        internal static void NextFrame(Action action) => nextFrame.Add(action);

        // A message method: declared on the type or a base class below MonoBehaviour, any visibility, the most derived
        // declaration first; no parameter, or one parameter that accepts the value (valueType null: no value).
        internal static MethodInfo FindMessage(Type type, string name, object value)
        {
            Type valueType = value?.GetType();
            if (messages.TryGetValue((type, name, valueType), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && Accepts(m.GetParameters(), value));
                if (found != null)
                {
                    break;
                }
            }
            messages[(type, name, valueType)] = found;
            return found;
        }

        static bool Accepts(ParameterInfo[] parameters, object value)
        {
            if (parameters.Length == 0)
            {
                return true;
            }
            return parameters.Length == 1 &&
                   (value == null ? !parameters[0].ParameterType.IsValueType : parameters[0].ParameterType.IsInstanceOfType(value));
        }

        // Invokes a method of a behaviour; an exception inside is logged as an exception and the caller goes on.
        internal static object Invoke(MonoBehaviour behaviour, MethodInfo method, object[] args)
        {
            try
            {
                return method.Invoke(behaviour, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        static void Call(MonoBehaviour behaviour, string name)
        {
            MethodInfo method = FindMessage(behaviour.GetType(), name, null);
            if (method != null && method.GetParameters().Length == 0)
            {
                Invoke(behaviour, method, null);
            }
        }

        // Calls the message method of that name on the behaviour, with the value when it takes one; false: it has none.
        internal static bool Send(MonoBehaviour behaviour, string name, object value)
        {
            MethodInfo method = FindMessage(behaviour.GetType(), name, value);
            if (method == null)
            {
                return false;
            }
            Invoke(behaviour, method, method.GetParameters().Length == 0 ? null : new[] { value });
            return true;
        }

        internal static void CallAll(string name, bool value)
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray().Where(b => b.isActiveAndEnabled))
            {
                Send(behaviour, name, value);
            }
        }

        internal static void RunFrame(float deltaTime)
        {
            Frame++;
            Time.Advance(deltaTime);

            List<Action> work = nextFrame;
            nextFrame = new List<Action>();
            foreach (Action action in work)
            {
                action();
            }

            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (!behaviour.started && behaviour.awoken && behaviour.isActiveAndEnabled)
                {
                    behaviour.started = true;
                    MethodInfo start = FindMessage(behaviour.GetType(), "Start", null);
                    if (start != null && Invoke(behaviour, start, null) is IEnumerator routine)
                    {
                        behaviour.StartCoroutine(routine);
                    }
                }
            }

            // FixedUpdate and the physics step run exactly once per frame, using the frame's delta
            // time, and not at all when that delta is zero. Unity runs them on a fixed timestep,
            // zero or more times a frame.
            if (Time.deltaTime > 0f)
            {
                Pass("FixedUpdate");
                foreach (Rigidbody2D body in bodies.ToArray())
                {
                    if (!body.destroyed && body.gameObject.activeInHierarchy)
                    {
                        body.Step(Time.deltaTime);
                    }
                }
            }
            // Only Update runs here. Unlike Unity, this stub calls no LateUpdate after it.
            Pass("Update");

            Coroutines.ResumeWaiting();
            Coroutines.ResumeAtEndOfFrame();

            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object obj in batch)
                {
                    DestroyNow(obj);
                }
            }
            Input.EndFrame();
        }

        static void Pass(string name)
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.started && behaviour.isActiveAndEnabled)
                {
                    Call(behaviour, name);
                }
            }
        }

        internal static void Reset()
        {
            foreach (GameObject go in liveObjects.ToArray().Where(g => g.transform.parent == null))
            {
                DestroyNow(go);
            }
            liveObjects.Clear();
            behaviours.Clear();
            bodies.Clear();
            pendingDestroy.Clear();
            nextFrame.Clear();
            pendingBring.Clear();
            creationDepth = 0;
            CurrentScene = 0;
            Coroutines.Clear();
        }
    }
}
