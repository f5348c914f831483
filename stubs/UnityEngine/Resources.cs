// Stand-in for Unity engine's Resources, TextAsset and Sprite: assets read from the Resources folder beside the binaries
// (text files as TextAsset, prefab files built into GameObjects, see Prefabs.cs).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal string content = string.Empty;

        public string text => content;
    }

    public sealed class Sprite : Object
    {
    }

    public static class Resources
    {
        static readonly string[] textExtensions = { ".txt", ".json", ".csv", ".bytes", ".xml" };
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        internal static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        // <path>.prefab -> a GameObject asset; else <path>.txt|.json|.csv|.bytes|.xml -> TextAsset; else null.
        public static Object Load(string path)
        {
            if (cache.TryGetValue(path, out Object asset))
            {
                return asset;
            }
            string file = Path.Combine(Folder, path);
            if (File.Exists(file + ".prefab"))
            {
                asset = PrefabReader.Read(file + ".prefab");
            }
            else
            {
                foreach (string extension in textExtensions)
                {
                    if (File.Exists(file + extension))
                    {
                        asset = new TextAsset { name = Path.GetFileName(path), content = File.ReadAllText(file + extension) };
                        break;
                    }
                }
            }
            if (asset != null)
            {
                cache[path] = asset;
            }
            return asset;
        }

        // Done on the next frame; loaded assets stay cached (they are still referenced by the game).
        public static AsyncOperation UnloadUnusedAssets()
        {
            var operation = new AsyncOperation();
            Engine.NextFrame(operation.MarkDone);
            return operation;
        }

        internal static void ClearCache() => cache.Clear();
    }
}
