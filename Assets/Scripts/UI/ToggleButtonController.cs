using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    // A toggle (tab) button over a GameObject: a click flips Pressed. The state shows in the colour of the button's
    // image (a lighter one while the pointer is over it) and in its content (the button's children): the offsets are
    // the content's raised height (a drop shadow's distance) when released and when pressed, so a press moves the
    // content by offsetNormal - offsetPressed. The controller adds a receiver to the button for the click and pointer
    // messages (the Button's OnClick wiring).
    public class ToggleButtonController
    {
        private readonly SoundManager _soundManager;
        private readonly Image _image;
        private readonly Transform[] _content;
        private readonly Vector3[] _contentPositions;
        private readonly Vector3 _pressedShift;
        private readonly Color _normalColor;
        private readonly Color _pressedColor;
        private readonly Color _highlightedColor;
        private readonly Color _pressedHighlightedColor;
        private bool _pressed;
        private bool _highlighted;

        public ToggleButtonController(SoundManager soundManager, GameObject button, Color normalColor, Color pressedColor,
            Color highlightedColor, Color pressedHighlightedColor, Vector2 offsetNormal, Vector2 offsetPressed, bool pressed)
        {
            _soundManager = soundManager;
            _image = button.GetComponent<Image>();
            // Only the direct children at construction are moved; children added later are not.
            _content = button.transform.OfType<Transform>().ToArray();
            // These positions are taken as the released ones, even when pressed starts true;
            // Refresh then shifts them.
            _contentPositions = _content.Select(t => t.localPosition).ToArray();
            // offsetNormal (4,-4) and offsetPressed (1,-1) give a shift of (3,-3).
            _pressedShift = (Vector3) offsetNormal - (Vector3) offsetPressed;
            _normalColor = normalColor;
            _pressedColor = pressedColor;
            _highlightedColor = highlightedColor;
            _pressedHighlightedColor = pressedHighlightedColor;
            _pressed = pressed;

            button.AddComponent<Receiver>().Controller = this;

            // Applies the initial state without raising Changed.
            Refresh();
        }

        public event Action<bool> Changed;

        public bool Pressed
        {
            get { return _pressed; }
            set
            {
                // Setting the same value changes nothing and raises no Changed.
                if (_pressed == value)
                {
                    return;
                }

                _pressed = value;
                // Visuals update before Changed, so handlers see the new state.
                Refresh();

                if (Changed != null)
                {
                    Changed(value);
                }
            }
        }

        #region Public methods

        public void Click()
        {
            _soundManager.Play(Sound.ButtonClick);
            // Always flips, so every click raises Changed.
            Pressed = !Pressed;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Highlighting only recolours; it never raises Changed.
        /// </summary>
        private void SetHighlighted(bool highlighted)
        {
            _highlighted = highlighted;
            Refresh();
        }

        private void Refresh()
        {
            // Without an Image only the content moves.
            if (_image != null)
            {
                _image.color = _pressed
                    ? (_highlighted ? _pressedHighlightedColor : _pressedColor)
                    : (_highlighted ? _highlightedColor : _normalColor);
            }

            for (var i = 0; i < _content.Length; i++)
            {
                // Computed from the stored positions, not added to the current ones, so repeated
                // refreshes never add up.
                _content[i].localPosition = _pressed ? _contentPositions[i] + _pressedShift : _contentPositions[i];
            }
        }

        #endregion

        // Receives the button's messages on its object and hands them to the controller.
        private class Receiver : MonoBehaviour
        {
            public ToggleButtonController Controller { get; set; }

            public void OnClick()
            {
                Controller.Click();
            }

            public void OnPointerEnter()
            {
                Controller.SetHighlighted(true);
            }

            public void OnPointerExit()
            {
                Controller.SetHighlighted(false);
            }
        }
    }
}
