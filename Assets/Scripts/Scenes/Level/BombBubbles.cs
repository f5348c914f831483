/*
 * Plays and stops a bomb's bubble trail particle system. Start registers the scene's WaterTop edge
 * collider as trigger slot 0. Enable and Disable do nothing if Awake found no ParticleSystem.
 */
using UnityEngine;

namespace Assets.Scripts.Scenes.Level
{
	public class BombBubbles : MonoBehaviour
	{
		private ParticleSystem _particles;

		private void Start()
		{
			var waterTop = GameObject.Find("WaterTop");
			var collider = waterTop.GetComponent<EdgeCollider2D>();
			_particles.trigger.SetCollider(0, collider);
		}

		private void Awake()
		{
			_particles = GetComponent<ParticleSystem>();
		}

		public void Enable()
		{
			if (_particles != null)
				_particles.Play();
		}

		public void Disable()
		{
			if (_particles != null)
				_particles.Stop();
		}
	}
}
