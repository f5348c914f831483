/*
 * Plays the fire, smoke and shower effects of a destroyed ship, each only if its graphics setting
 * allows it. Disable stops all three regardless of those settings.
 */
using UnityEngine;

namespace Assets.Scripts.Scenes.Level
{
    public class ShipExplosion : MonoBehaviour
    {
        public ParticleSystem Fire;
        public ParticleSystem Smoke;
        public ParticleSystem Shower;

        public void Enable()
        {
            if (Specification.Graphics.ShipExplosionFireEnabled)
            {
                Fire.Play();
            }

            if (Specification.Graphics.ShipExplosionSmokeEnabled)
            {
                Smoke.Play();
            }

            if (Specification.Graphics.ShipExplosionShowerEnabled)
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
