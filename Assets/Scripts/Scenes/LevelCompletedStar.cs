/*
 * Holds the flight and impact sounds of one results-screen star.
 */
using UnityEngine;
using UnityFramework;

namespace Assets.Scripts.Scenes
{
	public class LevelCompletedStar : ApplicationScript
	{
		public AudioSource ASFlight;
		public AudioSource ASHit;
	}
}
