/*
 * Unless disabled in graphics settings, starts a bubble particle emitter at a random x kept 100
 * units inside each canvas edge, at y -370.
 */
using UnityEngine;

namespace Assets.Scripts.Scenes.Level
{
	public class BackgroundBubbles : MonoBehaviour
	{
		public Canvas Canvas;

		private void Start()
		{
			if (!Specification.Graphics.BackgroundBubblesEnabled)
				return;
			float x = ((RectTransform) Canvas.transform).sizeDelta.x/2f - 100f;
			transform.localPosition = new Vector3(Random.Range(-x, x), -370f);
			var particles = GetComponent<ParticleSystem>();
			particles.Play();
		}
	}
}
