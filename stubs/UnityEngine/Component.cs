// Stand-in for Unity engine's Component, Behaviour, MonoBehaviour, Transform and RectTransform.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        /// <summary>
        /// Any string is compared here, so a tag that is not defined just gives false, whereas
        /// Unity reports an error for it.
        /// </summary>
        public bool CompareTag(string tag) => gameObject.tag == tag;

        // Instantiate: copies the state of the original (its counterpart in the cloned hierarchy).
        internal virtual void CopyStateFrom(Component original, Cloner cloner)
        {
            if (Serialization.IsStandIn(GetType()))
            {
                cloner.CopyFields(original, this, Serialization.StandInFields(GetType()), true);
            }
            else
            {
                cloner.CopyFields(original, this, Serialization.SerializedFields(GetType()), false);
            }
        }
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value)
                {
                    return;
                }
                enabledValue = value;
                if (this is MonoBehaviour behaviour)
                {
                    Engine.Sync(behaviour);
                }
            }
        }

        internal bool isActiveAndEnabled => enabledValue && !destroyed && gameObject.activeInHierarchy;

        internal override void CopyStateFrom(Component original, Cloner cloner)
        {
            base.CopyStateFrom(original, cloner);
            enabledValue = ((Behaviour)original).enabledValue;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        // Lifecycle state: Awake called, OnEnable called last (rather than OnDisable), Start called.
        internal bool awoken;
        internal bool enableNotified;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.Stop();
            }
        }

        public void StopAllCoroutines() => Coroutines.StopAll(this);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPositionValue;
        Quaternion localRotationValue = Quaternion.identity;
        Vector3 localScaleValue = Vector3.one;

        public Transform parent
        {
            get { return parentValue; }
            set { SetParent(value, true); }
        }

        public Vector3 localPosition
        {
            get { return localPositionValue; }
            set { localPositionValue = value; }
        }

        public Vector3 localScale
        {
            get { return localScaleValue; }
            set { localScaleValue = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotationValue.eulerAngles; }
            set { localRotationValue = Quaternion.Euler(value); }
        }

        public Quaternion rotation
        {
            get { return parentValue == null ? localRotationValue : Quaternion.Multiply(parentValue.rotation, localRotationValue); }
            set { localRotationValue = parentValue == null ? value : Quaternion.Multiply(parentValue.rotation.inverse, value); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        // World space of the stand-in: the root's space (no camera or canvas scaling).
        internal Vector3 position
        {
            get { return parentValue == null ? localPositionValue : parentValue.TransformPoint(localPositionValue); }
            set { localPositionValue = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
        }

        /// <summary>
        /// Unity makes lossyScale, position, TransformPoint, InverseTransformPoint and
        /// isActiveAndEnabled public, but this stub keeps them internal, so code outside the stub
        /// assembly cannot call them.
        /// </summary>
        internal Vector3 lossyScale => parentValue == null ? localScaleValue : Vector3.Multiply(parentValue.lossyScale, localScaleValue);

        internal Vector3 TransformPoint(Vector3 point) => position + rotation.Rotate(Vector3.Multiply(lossyScale, point));

        internal Vector3 InverseTransformPoint(Vector3 point) => Vector3.Divide(rotation.inverse.Rotate(point - position), lossyScale);

        public void Translate(float x, float y, float z)
        {
            position = position + rotation.Rotate(new Vector3(x, y, z));
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentValue)
            {
                return;
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            AttachTo(parent);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                localScaleValue = parent == null ? worldScale : Vector3.Divide(worldScale, parent.lossyScale);
            }
            Engine.Bring(gameObject);
        }

        // Moves this transform under parent (null: a root of the scene its old root belonged to), no lifecycle.
        internal void AttachTo(Transform parent)
        {
            GameObject oldRoot = Root.gameObject;
            if (parentValue != null)
            {
                parentValue.children.Remove(this);
            }
            parentValue = parent;
            if (parent != null)
            {
                parent.children.Add(this);
            }
            else
            {
                gameObject.sceneIndex = oldRoot.sceneIndex;
            }
        }

        internal Transform Root => parentValue == null ? this : parentValue.Root;

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal void CopyTransformValues(Transform source)
        {
            localPositionValue = source.localPositionValue;
            localRotationValue = source.localRotationValue;
            localScaleValue = source.localScaleValue;
        }

        internal override void CopyStateFrom(Component original, Cloner cloner)
        {
            CopyTransformValues((Transform)original);
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// This stub models only sizeDelta, which lays nothing out; Unity's RectTransform also has
        /// anchors, pivot, anchoredPosition and rect.
        /// </summary>
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        internal override void CopyStateFrom(Component original, Cloner cloner)
        {
            base.CopyStateFrom(original, cloner);
            if (original is RectTransform rect)
            {
                sizeDelta = rect.sizeDelta;
            }
        }
    }
}
