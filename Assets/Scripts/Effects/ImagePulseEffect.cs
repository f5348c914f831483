using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Effects
{
    // Pulses the colour of the Image on its object between Color1 and Color2 while enabled (one pulse a second, on
    // unscaled time). Disable stops it and puts the image back to Color1; setting enabled = false only stops it.
    public class ImagePulseEffect : MonoBehaviour
    {
        private const float Period = 1f;

        private Image _image;
        private float _time;

        public Color Color1 = Color.white;
        public Color Color2 = new Color(1f, 1f, 1f, 0.5f);

        public void Enable()
        {
            enabled = true;
        }

        public void Disable()
        {
            enabled = false;
            Image.color = Color1;
        }

        private Image Image
        {
            // Looked up on first use, so Disable works even before any Update has run.
            get { return _image ?? (_image = GetComponent<Image>()); }
        }

        private void OnEnable()
        {
            // Each enable restarts the pulse from Color1.
            _time = 0f;
        }

        private void Update()
        {
            _time += Time.unscaledDeltaTime;

            // 0 -> 1 -> 0 over one period, starting at Color1.
            var wave = Mathf.Sin(_time * (float) Math.PI / Period);
            // Squaring keeps the weight in [0, 1]. At _time 0.5 s, wave² is 1 and the colour is
            // fully Color2; at 1 s it is back to Color1.
            Image.color = Color.Lerp(Color1, Color2, wave * wave);
        }
    }
}
