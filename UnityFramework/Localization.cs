/*
 * Picks the English or Russian text of a ResourceString for a language, formats it when arguments
 * are given, and writes the result into UI Text components; any other language falls back to
 * English.
 */
using UnityEngine.UI;
using UnityFramework.API;

namespace UnityFramework
{
    public static class Localization
    {
        public static string Translate(this Language language, ResourceString str)
        {
            return Translate(language, str, null);
        }
        /// <summary>
        /// Null args means string.Format is not called, so braces in the text are left as they are.
        /// </summary>
        public static string Translate(Language language, ResourceString str, params object[] args)
        {
            switch (language)
            {
                case Language.English: return args != null ? string.Format(str.English, args) : str.English;
                case Language.Russian: return args != null ? string.Format(str.Russian, args) : str.Russian;
            }
            return args != null ? string.Format(str.English, args) : str.English;
        }
        public static void Localize(Language language, ResourceString str, Button button)
        {
            if (button == null)
                return;

            // The button's label is set only when its hierarchy holds exactly one Text; zero or
            // several Text components only log a warning.
            var texts = button.gameObject.GetComponentsInChildren<Text>();
            if (texts.Length == 0)
            {
                Log.Warning("Unable to localize button {0}: text component not found", button.name);
            }
            else if (texts.Length > 1)
            {
                Log.Warning("Unable to localize button {0}: {1} text components found (expected 1)", button.name, texts.Length);
            }
            else
            {
                texts[0].text = Translate(language, str);
            }
        }
        public static void Localize(this Language language, ResourceString str, Text text)
        {
            Localize(language, str, text, null);
        }
        public static void Localize(Language language, ResourceString str, Text text, params object[] args)
        {
            if (text == null)
                return;

            // Translate is called without arguments, so the text is formatted once, here; for
            // example, "Level {0}" with 3 shows "Level 3".
            text.text = args != null ? string.Format(Translate(language, str), args) : Translate(language, str);
        }
    }
}
