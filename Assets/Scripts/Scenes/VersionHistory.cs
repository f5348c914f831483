/*
 * The version history is a fixed map from Version to a two-language ResourceString. GetHistory
 * filters it by version range and sorts it, newest first. Keys are System.Version objects, so they
 * compare by number and not as text: 1.10 comes after 1.9.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityFramework.API;

namespace Assets.Scripts.Scenes
{
	// What came in each version of the game: WhatsNewDialog lists the entries since the version played before.
	public static class VersionHistory
	{
		/// <summary>
		/// Each version may appear only once, because the initializer throws on a duplicate key.
		/// </summary>
		private static readonly Dictionary<Version, ResourceString> History = new Dictionary<Version, ResourceString>
		{
			{ new Version(1, 8), new ResourceString("Ship parts unlock as you progress: Armor, Repair and Shield", "Детали корабля открываются по мере игры: броня, ремонт и щит") },
			{ new Version(1, 9), new ResourceString("Extra weapons: Freeze, Boost, Impulse Bomb and Time Warp", "Доп. оружие: заморозка, ускорение, импульсная бомба и замедление времени") },
			{ new Version(1, 10), new ResourceString("Survival mode with its own leaderboard", "Режим выживания со своей таблицей рекордов") },
			{ new Version(1, 11), new ResourceString("Store: stars and ship parts", "Магазин: звёзды и детали корабля") },
			{ new Version(1, 12), new ResourceString("New ship part: Mega Bomb", "Новая деталь корабля: мегабомба") },
			{ new Version(1, 13), new ResourceString("New ship part: Magnet", "Новая деталь корабля: магнит") },
			{ new Version(1, 14), new ResourceString("Graphics quality in the settings", "Качество графики в настройках") },
		};

		// The entries of the versions after 'from' up to 'to', newest first.
		public static ResourceString[] GetHistory(Version from, Version to)
		{
			// The range leaves out 'from' and includes 'to'. For example, from 1.10 to 1.12 gives
			// the 1.12 entry and then the 1.11 entry, and from equal to 'to' gives an empty array.
			return History
				.Where(entry => entry.Key > from && entry.Key <= to)
				.OrderByDescending(entry => entry.Key)
				.Select(entry => entry.Value)
				.ToArray();
		}
	}
}
