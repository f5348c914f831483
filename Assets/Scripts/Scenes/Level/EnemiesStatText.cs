/*
 * Replaces the contents of the assigned UI Text with the given string.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

namespace Assets.Scripts.Scenes.Level
{
	public class EnemiesStatText : ApplicationScript
	{
		public Text Text;

		public void Set(string text)
		{
			Text.text = text;
		}
	}
}
