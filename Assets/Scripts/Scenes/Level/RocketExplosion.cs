/*
 * Plays the fire, smoke and shower particle systems, each only if its graphics setting is enabled.
 * Disable stops all three whatever the settings are.
 */
using UnityEngine;

namespace Assets.Scripts.Scenes.Level
{
    public class RocketExplosion : MonoBehaviour
    {
        public ParticleSystem Fire;
        public ParticleSystem Smoke;
        public ParticleSystem Shower;

        public void Enable()
        {
            if (Specification.Graphics.RocketExplosionFireEnabled)
            {
                Fire.Play();
            }
            if (Specification.Graphics.RocketExplosionSmokeEnabled)
            {
                Smoke.Play();
            }
            if (Specification.Graphics.RocketExplosionShowerEnabled)
            {
                Shower.Play();
            }
        }

        public void Disable()
        {
            Fire.Stop();
            Smoke.Stop();
            Shower.Stop();
        }
    }
}
