/*
 * Plays and stops the four particle effects of a submarine blast. Enable starts each effect only
 * if its graphics flag in Specification is on, while Disable stops all four regardless of which
 * ones were started.
 */
using UnityEngine;

namespace Assets.Scripts.Scenes.Level
{
    public class SubmarineExplosion : MonoBehaviour
    {
        public ParticleSystem Fire;
        public ParticleSystem Smoke;
        public ParticleSystem Shower;
        public ParticleSystem Bubbles;

        public void Enable()
        {
            if (Specification.Graphics.SubmarineExplosionFireEnabled)
                Fire.Play();

            if (Specification.Graphics.SubmarineExplosionSmokeEnabled)
                Smoke.Play();

            if (Specification.Graphics.SubmarineExplosionShowerEnabled)
                Shower.Play();

            if (Specification.Graphics.SubmarineExplosionBubblesEnabled)
                Bubbles.Play();
        }

        public void Disable()
        {
            Fire.Stop();
            Smoke.Stop();
            Shower.Stop();
            Bubbles.Stop();
        }
    }
}
