/*
 * Generic range holders and random helpers: Min and Max are fixed at construction, and the
 * subclass adds a mutable Current value.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Helpers
{
    public class MinMaxCurrentValue<T> : MinMaxValue<T>
    {
        /// <summary>
        /// Current starts as default(T). Nothing here keeps Current within Min..Max.
        /// </summary>
        public MinMaxCurrentValue(T min, T max) : base(min, max) { }

        public MinMaxCurrentValue(T min, T max, T current) : base(min, max)
        {
            Current = current;
        }

        public T Current { get; set; }
    }

    public class MinMaxValue<T>
    {
        public MinMaxValue(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public T Min { get; private set; }
        public T Max { get; private set; }
    }

    public static class MinMaxValueExtensions
    {
        public static float Random(this MinMaxValue<float> value)
        {
            return UnityEngine.Random.Range(value.Min, value.Max);
        }
        /// <summary>
        /// Uses UnityEngine's int Random.Range, whose Max is exclusive, and widens the result to
        /// float. A range of 1..3 yields only 1 or 2. The float overload includes both ends.
        /// </summary>
        public static float Random(this MinMaxValue<int> value)
        {
            return UnityEngine.Random.Range(value.Min, value.Max);
        }
        public static Vector2 Random(this MinMaxValue<Vector2> value)
        {
            // x and y are drawn independently, so results fill the axis-aligned rectangle between
            // Min and Max.
            return new Vector2(UnityEngine.Random.Range(value.Min.x, value.Max.x),
                UnityEngine.Random.Range(value.Min.y, value.Max.y));
        }
        public static MinMaxCurrentValue<T> ToMinMaxCurrentValue<T>(this MinMaxValue<T> minMaxValue, T current)
        {
            return new MinMaxCurrentValue<T>(minMaxValue.Min, minMaxValue.Max, current);
        }
        /// <summary>
        /// The callback receives the range itself, for example v =&gt; v.Max to start at the top.
        /// </summary>
        public static MinMaxCurrentValue<T> ToMinMaxCurrentValue<T>(this MinMaxValue<T> minMaxValue, Func<MinMaxValue<T>, T> current)
        {
            return new MinMaxCurrentValue<T>(minMaxValue.Min, minMaxValue.Max, current.Invoke(minMaxValue));
        }
    }
}
