using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Effects
{
    // Pulses the alpha of the Text on its object while enabled (one pulse a second, on unscaled time); the text gets
    // its own colour back when disabled.
    public class TextPulseEffect : MonoBehaviour
    {
        private const float Period = 1f;
        private const float MinAlpha = 0.25f;

        private Text _text;
        private Color _color;
        private float _time;

        private void Awake()
        {
            _text = GetComponent<Text>();
        }

        private void OnEnable()
        {
            // Awake runs before the first OnEnable, so _text is set here. The colour at enable
            // time becomes the base and is restored on disable, so colour changes made while
            // pulsing are lost.
            _color = _text.color;
            _time = 0f;
        }

        private void OnDisable()
        {
            _text.color = _color;
        }

        private void Update()
        {
            _time += Time.unscaledDeltaTime;

            // Full alpha -> MinAlpha of it -> full alpha over one period.
            var wave = Mathf.Sin(_time * (float) Math.PI / Period);
            // At _time 0.5 s, wave² is 1, so alpha is _color.a × 0.25; for example, an alpha of 1
            // drops to 0.25.
            _text.color = new Color(_color.r, _color.g, _color.b, Mathf.Lerp(_color.a, _color.a * MinAlpha, wave * wave));
        }
    }
}
