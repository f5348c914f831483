/*
 * Places a star image at a random offset inside its view on Start and lets callers fade it through
 * SetOpacity, which keeps the white tint.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

namespace Assets.Scripts.Scenes.Level
{
    public class Stars : ApplicationScript
    {
        public Image Image;
        
        public void SetOpacity(float opacity)
        {
            Image.color = new Color(1.0f, 1.0f, 1.0f, opacity);
        }

        void Start()
        {
            Vector2 imageSize = ((RectTransform) Image.transform).sizeDelta;
            Vector2 viewSize = ((RectTransform) transform).sizeDelta;
            // The offset range on each axis is half the size difference: a 1200-wide image in a
            // 1000-wide view moves between -100 and 100.
            float width = (imageSize.x - viewSize.x) / 2;
            float height = (imageSize.y - viewSize.y) / 2;

            Image.transform.localPosition = new Vector2(Random.Range(-width, width), Random.Range(-height, height));
        }
    }
}
