using System;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.UI
{
    // Slides a dialog panel in from below its place and back out. It runs on unscaled time, since a dialog may stop
    // the game (Time.timeScale = 0) once shown. A new Show or Hide takes over from a slide still running: the callback
    // of the interrupted slide is dropped.
    public class SlideController : MonoBehaviour
    {
        private const float Duration = 0.25f;
        private const float Distance = 1000f;

        private bool _initialized;
        private bool _visible;
        private Vector3 _shownPosition;
        private Coroutine _slideCoroutine;

        #region Public methods

        public void Show()
        {
            Show(null);
        }

        public void Show(Action onShown)
        {
            Initialize();

            // Read before StopSlide, which clears _slideCoroutine and so changes IsOnScreen;
            // reading later would make a panel that is still hiding jump below.
            var onScreen = IsOnScreen();
            StopSlide();

            if (!onScreen)
            {
                // A panel already shown or still sliding continues from where it is, without first
                // jumping down.
                transform.localPosition = GetHiddenPosition();
            }

            _visible = true;
            gameObject.SetActive(true);

            _slideCoroutine = StartCoroutine(SlideCoroutine(_shownPosition, () =>
            {
                if (onShown != null)
                {
                    onShown();
                }
            }));
        }

        public void Hide(Action onHidden)
        {
            Initialize();

            var onScreen = IsOnScreen();
            StopSlide();
            _visible = false;

            if (!onScreen)
            {
                // Nothing to slide out.
                gameObject.SetActive(false);
                if (onHidden != null)
                {
                    onHidden();
                }
                return;
            }

            _slideCoroutine = StartCoroutine(SlideCoroutine(GetHiddenPosition(), () =>
            {
                gameObject.SetActive(false);
                if (onHidden != null)
                {
                    onHidden();
                }
            }));
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Lazy, so the first Show or Hide captures the layout position before any slide moves the
        /// panel.
        /// </summary>
        private void Initialize()
        {
            if (_initialized)
            {
                return;
            }

            // The place the panel has in the layout is where it is shown.
            _shownPosition = transform.localPosition;
            _initialized = true;
        }

        private bool IsOnScreen()
        {
            return _visible || _slideCoroutine != null;
        }

        private Vector3 GetHiddenPosition()
        {
            // 1000 local units straight below the shown position.
            return _shownPosition + new Vector3(0f, -Distance, 0f);
        }

        private void StopSlide()
        {
            if (_slideCoroutine == null)
            {
                return;
            }

            StopCoroutine(_slideCoroutine);
            _slideCoroutine = null;
        }

        private IEnumerator SlideCoroutine(Vector3 target, Action finished)
        {
            var start = transform.localPosition;

            // The last step stops short of t = 1, so the target is set exactly after the loop.
            for (var time = 0f; time < Duration; time += Time.unscaledDeltaTime)
            {
                var t = Mathf.SmoothStep(0f, 1f, time / Duration);
                transform.localPosition = start + (target - start) * t;
                yield return null;
            }

            transform.localPosition = target;
            // Cleared before the callback, so a Show or Hide made in it does not stop this
            // coroutine and sees only _visible.
            _slideCoroutine = null;
            finished();
        }

        #endregion
    }
}
