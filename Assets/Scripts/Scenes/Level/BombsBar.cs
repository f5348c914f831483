/*
 * Shows a row of bomb icons in which the first value icons are opaque and the rest are grey at 0.8
 * opacity; the icons are built the first time Set is called.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

namespace Assets.Scripts.Scenes.Level
{
	public class BombsBar : ApplicationScript
	{
		private const float HiddenOpacity = 0.8f;
		private const float PositionOffset = -25f;

		private Bomb[] _bombs;
		private int _value;

		public void Set(int value, int maxValue)
		{
			if (_bombs == null)
				_bombs = CreateBar(maxValue);
			// _value starts at 0, so a first call with value 0 returns right after building the
			// bar and leaves every icon grey.
			if (_value.Equals(value))
				return;
			_value = value;
			// The array is built once with the first maxValue, so later calls need a maxValue no
			// larger than that one. The alpha checks skip writing the color of an icon that is
			// already in the right state.
			for (int i = 0; i < maxValue; i++)
			{
				var bomb = _bombs[i];
				if (i < value)
				{
					if (bomb.Image.color.a < 1f)
						bomb.Image.color = new Color(0f, 0f, 0f, 1f);
				}
				else if (bomb.Image.color.a > HiddenOpacity)
					bomb.Image.color = new Color(.5f, .5f, .5f, HiddenOpacity);
			}
		}

		private Bomb[] CreateBar(int count)
		{
			var list = new List<Bomb>();
			for (int i = 0; i < count; i++)
			{
				var gameObject = Application.Instantiate(PrefabResource.BombsBarBomb);
				var bomb = new Bomb
				{
					GameObject = gameObject,
					Image = gameObject.GetComponent<Image>(),
				};

				bomb.Image.color = new Color(.5f, .5f, .5f, HiddenOpacity);

				bomb.GameObject.transform.SetParent(transform, false);
				// Icons are 30 units apart from -25; for example, icon 2 sits at 2*30 - 25 = 35.
				bomb.GameObject.transform.localPosition = new Vector2(i*30 + PositionOffset, 0f);
				bomb.GameObject.SetActive(true);

				list.Add(bomb);
			}
			return list.ToArray();
		}

		/// <summary>
		/// Holds the object and Image of one icon; it is separate from the level's Bomb component.
		/// </summary>
		private class Bomb
		{
			public GameObject GameObject;
			public Image Image;
		}
	}
}
