/*
 * Plays each of the four explosion particle systems only if its graphics setting is enabled.
 * Disable stops all four regardless of the settings.
 */
using UnityEngine;

namespace Assets.Scripts.Scenes.Level
{
	public class BombExplosion : MonoBehaviour
	{
		public ParticleSystem Bubble;
		public ParticleSystem Fire;
		public ParticleSystem Smoke;
		public ParticleSystem Shower;

		public void Enable()
		{
			if (Specification.Graphics.BombExplosionBubblesEnabled)
				Bubble.Play();
			if (Specification.Graphics.BombExplosionFireEnabled)
				Fire.Play();
			if (Specification.Graphics.BombExplosionSmokeEnabled)
				Smoke.Play();
			if (Specification.Graphics.BombExplosionShowerEnabled)
				Shower.Play();
		}

		public void Disable()
		{
			Bubble.Stop();
			Fire.Stop();
			Smoke.Stop();
			Shower.Stop();
		}
	}
}
