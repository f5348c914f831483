/*
 * Adds lazy, recursive searches of a Transform hierarchy that match by tag, by name or by a
 * caller's predicate. Each search yields the node itself when it matches, then runs the same
 * search on every direct child in turn, so results come in pre-order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityFramework.Extensions
{
    public static class TransformExtensions
    {
        #region Public methods

        public static IEnumerable<Transform> FindChildrenByTag(this Transform transform, params string[] tags)
        {
            // An empty tags array matches nothing here, yet the children are still visited.
            if (tags.Any(transform.CompareTag))
            {
                yield return transform;
            }
            // Enumerating a Transform walks its direct children, and OfType gives them a typed
            // sequence to flatten.
            foreach (var tran in transform.OfType<Transform>().SelectMany(tran => FindChildrenByTag(tran, tags)))
            {
                yield return tran;
            }
        }

        public static IEnumerable<Transform> FindChildrenByName(this Transform transform, params string[] names)
        {
            if (names.Any(name => transform.name == name))
            {
                yield return transform;
            }
            foreach (var tran in transform.OfType<Transform>().SelectMany(tran => FindChildrenByName(tran, names)))
            {
                yield return tran;
            }
        }

        #endregion

        public static IEnumerable<Transform> FindChildren(this Transform transform, Func<Transform, bool> filter)
        {
            if (filter(transform))
            {
                yield return transform;
            }
            foreach (var tran in transform.OfType<Transform>().SelectMany(tran => FindChildren(tran, filter)))
            {
                yield return tran;
            }
        }
    }
}
