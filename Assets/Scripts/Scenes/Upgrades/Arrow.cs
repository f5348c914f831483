/*
 * Plays the arrow's "Activate" animator trigger; Show relies on Awake having cached the Animator.
 */
using UnityEngine;
using UnityFramework;

namespace Assets.Scripts.Scenes.Upgrades
{
	public class Arrow : ApplicationScript
	{
		/// <summary>
		/// Hashed once so each Show skips the string lookup.
		/// </summary>
		private readonly int _activate = Animator.StringToHash("Activate");

		private Animator _arrowAnimator;

		public void Show()
		{
			_arrowAnimator.SetTrigger(_activate);
		}

		private void Awake()
		{
			_arrowAnimator = GetComponent<Animator>();
		}
	}
}
