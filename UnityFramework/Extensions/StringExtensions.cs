/*
 * String helpers that parse hex colours, cap a string's length and parse versions with a fallback.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace UnityFramework.Extensions
{
    public static class StringExtensions
    {
        #region Public methods

        /// <summary>
        /// Converts "#RRGGBB" or "#RRGGBBAA" (the '#' may be left out) to a color.
        /// </summary>
        public static Color ToColor(this string hex)
        {
            var digits = hex.TrimStart('#');
            // Text that is not hex makes Parse throw, and so do more than eight digits, which
            // overflow uint.
            var value = uint.Parse(digits, NumberStyles.HexNumber);
            if (digits.Length == 6)
                value = (value << 8) | 0xFF;
            return new Color(((value >> 24) & 0xFF) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
        }

        public static string Truncate(this string text, int maxLength)
        {
            if (text == null || text.Length <= maxLength)
                return text;
            // The cut adds no ellipsis.
            return text.Substring(0, maxLength);
        }

        public static Version ToVersion(this string text, Version fallback)
        {
            Version version;
            // Text that Version cannot parse, including null, gives the fallback.
            return Version.TryParse(text, out version) ? version : fallback;
        }

        #endregion
    }
}
