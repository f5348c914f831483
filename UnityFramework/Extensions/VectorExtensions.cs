using UnityEngine;

namespace UnityFramework.Extensions
{
    public static class VectorExtensions
    {
        #region Public methods

        /// <summary>
        /// Gets the distance from the point to the segment between a and b.
        /// </summary>
        public static float DistanceToSegment(this Vector2 point, Vector2 a, Vector2 b)
        {
            var dx = b.x - a.x;
            var dy = b.y - a.y;
            var lengthSquared = dx * dx + dy * dy;
            // A zero-length segment would divide by zero below, so the distance to a is returned
            // instead.
            if (Mathf.Approximately(lengthSquared, 0f))
                return Vector2.Distance(point, a);
            // t is the projection onto line ab as a fraction of ab. It is clamped so that points
            // past an end measure to that end: a (0,0), b (2,0) and point (3,1) give t 1 and
            // distance √2.
            var t = Mathf.Clamp(((point.x - a.x) * dx + (point.y - a.y) * dy) / lengthSquared, 0f, 1f);
            return Vector2.Distance(point, new Vector2(a.x + t * dx, a.y + t * dy));
        }

        /// <summary>
        /// Scales the vector by the factor: both components, or only x when not proportional.
        /// </summary>
        public static Vector2 Scale(this Vector2 vector, float factor, bool proportional)
        {
            return new Vector2(vector.x * factor, proportional ? vector.y * factor : vector.y);
        }

        #endregion
    }
}
