using UnityEngine;

namespace Assets.Scripts.Effects
{
    public static class ImagePulseEffectExtensions
    {
        // Sets the colours of the ImagePulseEffect on the object.
        public static void SetImagePulseEffectColors(this GameObject gameObject, Color color1, Color color2)
        {
            // The object must carry an ImagePulseEffect; otherwise the assignments below throw.
            var effect = gameObject.GetComponent<ImagePulseEffect>();
            effect.Color1 = color1;
            effect.Color2 = color2;
        }
    }
}
