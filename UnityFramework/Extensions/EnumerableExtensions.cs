/*
 * LINQ-style helpers for sequences and lists, with randomness from System.Random or Unity's
 * Random.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityFramework.Extensions
{
    public static class EnumerableExtensions
    {
        #region Public methods

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        public static bool Empty<T>(this IEnumerable<T> items)
        {
            return !items.Any();
        }

        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> items, Random random)
        {
            // Each item gets a fresh random key, and the result is copied to a list, so the order
            // is fixed once rather than reshuffled on each enumeration.
            return items.OrderBy(item => random.Next()).ToList();
        }

        public static T Random<T>(this IList<T> items)
        {
            // The int Range excludes its upper bound, so the index runs from 0 to Count - 1; an
            // empty list fails on the index.
            return items[UnityEngine.Random.Range(0, items.Count)];
        }

        #endregion
    }
}
