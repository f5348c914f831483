// Stand-in for Unity engine's UI (UnityEngine.UI, UnityEngine.EventSystems): the components hold their values; nothing is
// drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// UI components only store the values set on them; nothing is drawn and no change events are
    /// raised.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        Color colorValue = Color.white;

        public virtual Color color
        {
            get { return colorValue; }
            set { colorValue = value; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : MaskableGraphic
    {
        string textValue = string.Empty;

        public virtual string text
        {
            get { return textValue; }
            set { textValue = value ?? string.Empty; }
        }

        public int fontSize { get; set; } = 14;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
    }

    public class Slider : Selectable
    {
        // Unity's default range; a prefab file may give others.
        internal float minValue;
        /// <summary>
        /// These are internal fields here, unlike Unity's public minValue and maxValue properties,
        /// so game code cannot change the range.
        /// </summary>
        internal float maxValue = 1f;
        float valueField;

        public float value
        {
            get { return valueField; }
            set { valueField = Mathf.Clamp(value, minValue, maxValue); }
        }
    }

    public class InputField : Selectable
    {
        string textValue = string.Empty;
        int limit;

        public string text
        {
            get { return textValue; }
            set { textValue = Truncate(value ?? string.Empty); }
        }

        // 0: no limit.
        public int characterLimit
        {
            get { return limit; }
            set
            {
                limit = value;
                textValue = Truncate(textValue);
            }
        }

        string Truncate(string s) => limit > 0 && s.Length > limit ? s.Substring(0, limit) : s;
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize,
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight,
            Expand,
            Shrink,
        }
    }
}
