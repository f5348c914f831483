/*
 * Runs the game from standard input. After boot it lets frames run, then treats each line that is
 * not blank and does not start with # as either a key held for one frame or a message sent to a
 * named active object. Frames run again after each line. It stops when input ends or
 * StandIn.QuitRequested turns true, and returns 0 either way.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace SeaBattle.Host
{
    /// <summary>
    /// Starts the game and runs its frames. Each input line is a key held for one frame (e.g. Escape)
    /// or a click: an object's name, a handler and an optional argument (e.g. Buttons OnClick 1),
    /// sent the way a Button's listener calls it.
    /// </summary>
    public static class Program
    {
        private const float FrameTime = 1f / 60f;
        /// <summary>
        /// At FrameTime steps this comes to about 180 frames, after boot and after each input line.
        /// </summary>
        private const float SettleSeconds = 3f;

        public static int Main()
        {
            Boot.Start();
            Settle();
            string line;
            while (!StandIn.QuitRequested && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line);
                Apply(line);
                Settle();
            }
            Console.WriteLine(StandIn.QuitRequested ? "Application quit" : "Input ended");
            return 0;
        }

        private static void Apply(string line)
        {
            KeyCode key;
            // Enum.TryParse is case-sensitive here and also accepts numbers, so a line such as 42
            // is taken as a key code rather than an object name.
            if (Enum.TryParse(line, out key))
            {
                StandIn.SetKey(key, true);
                StandIn.RunFrame(FrameTime);
                StandIn.SetKey(key, false);
                return;
            }
            var words = Split(line);
            // GameObject.Find sees only active objects, by name or by a path such as Parent/Child;
            // words[0] always exists because the trimmed line is not empty.
            var target = GameObject.Find(words[0]);
            if (target == null || words.Count < 2)
            {
                Console.WriteLine("No active object '" + words[0] + "' or no handler given");
                return;
            }
            if (words.Count < 3)
            {
                target.SendMessage(words[1], null);
                return;
            }
            int number;
            // A whole-number third word is sent as an int (Buttons OnClick 1 sends 1) and anything
            // else as a string; words after the third are dropped.
            target.SendMessage(words[1], int.TryParse(words[2], out number) ? (object)number : words[2]);
        }

        private static void Settle()
        {
            for (var time = 0f; time < SettleSeconds && !StandIn.QuitRequested; time += FrameTime)
            {
                StandIn.RunFrame(FrameTime);
            }
        }

        private static List<string> Split(string line)
        {
            var words = new List<string>();
            // A double-quoted run is one word without its quotes, so "Main Camera" names the
            // camera child; other words split on whitespace.
            foreach (Match match in Regex.Matches(line, "\"([^\"]*)\"|(\\S+)"))
            {
                words.Add(match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value);
            }
            return words;
        }
    }
}
