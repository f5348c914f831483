using System;

namespace UnityFramework.Extensions
{
    public static class NumericExtensions
    {
        #region Public methods

        /// <summary>
        /// Gets a value indicating whether the value lies between min and max, both included.
        /// </summary>
        public static bool IsWithin(this int value, int min, int max)
        {
            return value >= min && value <= max;
        }

        /// <summary>
        /// A NaN value or bound makes both comparisons false, so the result is false.
        /// </summary>
        public static bool IsWithin(this float value, float min, float max)
        {
            return value >= min && value <= max;
        }

        /// <summary>
        /// Convert rounds to the nearest integer, halves to even: 2.5 gives 2 and 3.5 gives 4.
        /// Values outside int's range throw OverflowException.
        /// </summary>
        public static int ToInt32(this float value)
        {
            return Convert.ToInt32(value);
        }

        public static int ToInt32(this double value)
        {
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// Gets the quarter of [0, 1] that the value lies in.
        /// </summary>
        public static NumericQuadSegment ToQuadSegment(this float value)
        {
            // Both ends count as in bounds, and each boundary belongs to the upper quarter: 0.25
            // is Second and 1 is Fourth.
            if (value < 0f || value > 1f)
                return NumericQuadSegment.OutOfBounds;
            if (value < 0.25f)
                return NumericQuadSegment.First;
            if (value < 0.5f)
                return NumericQuadSegment.Second;
            if (value < 0.75f)
                return NumericQuadSegment.Third;
            return NumericQuadSegment.Fourth;
        }

        #endregion
    }
}
