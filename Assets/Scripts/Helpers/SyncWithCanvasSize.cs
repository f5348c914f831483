/*
 * Once at Start, copies the chosen dimensions of the referenced canvas's sizeDelta onto this
 * object's RectTransform.
 */
using UnityEngine;
using UnityFramework;

namespace Assets.Scripts.Helpers
{
    public class SyncWithCanvasSize : ApplicationScript
    {
        public RectTransform Canvas;
        public bool Width;
        public bool Height;

        private void Start()
        {
            // With neither flag set, the size is left untouched.
            if(!Width && !Height)
                return;

            var size = Canvas.sizeDelta;

            var rect = (RectTransform) gameObject.transform;
            rect.sizeDelta = new Vector2(Width ? size.x : rect.sizeDelta.x, Height ? size.y : rect.sizeDelta.y);
        }
    }
}
