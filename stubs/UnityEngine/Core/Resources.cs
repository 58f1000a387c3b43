// Stands in for the Unity engine's Resources and TextAsset: assets are files under the folder named
// by GAME_RESOURCES_PATH, each loaded as a TextAsset named after the file without its extension,
// and the prefabs the host made (EngineHost.NewPrefab), found first by their path.
// With no such folder and no such prefab nothing is found.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly string file;
        private byte[] content;

        internal TextAsset(string file)
        {
            this.file = file;
            name = Path.GetFileNameWithoutExtension(file);
        }

        public byte[] bytes
        {
            get { return content ?? (content = File.ReadAllBytes(file)); }
        }

        /// <summary>The bytes read as UTF-8, without a byte order mark.</summary>
        public string text
        {
            get
            {
                byte[] data = bytes;
                int start = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, start, data.Length - start);
            }
        }

        /// <summary>Drops the content from memory; it is read again when next asked for.</summary>
        internal void Unload()
        {
            content = null;
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, TextAsset> loaded = new Dictionary<string, TextAsset>(StringComparer.Ordinal);
        internal static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>(StringComparer.Ordinal);

        private static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH");
                return string.IsNullOrEmpty(root) || !Directory.Exists(root) ? null : root;
            }
        }

        private static TextAsset Asset(string file)
        {
            string key = Path.GetFullPath(file);
            TextAsset asset;
            if (!loaded.TryGetValue(key, out asset) || asset.destroyed)
            {
                asset = new TextAsset(key);
                loaded[key] = asset;
            }
            return asset;
        }

        private static bool IsAssetFile(string file)
        {
            return !file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The asset at path (folders separated by '/', no extension), or null.</summary>
        public static Object Load(string path)
        {
            GameObject prefab;
            if (Prefabs.TryGetValue(path, out prefab) && !prefab.destroyed)
            {
                return prefab;
            }
            string root = Root;
            if (root == null)
            {
                return null;
            }
            string folder = Path.Combine(root, Path.GetDirectoryName(path.Replace('/', Path.DirectorySeparatorChar)) ?? string.Empty);
            if (!Directory.Exists(folder))
            {
                return null;
            }
            string assetName = Path.GetFileName(path);
            List<string> files = new List<string>(Directory.GetFiles(folder));
            files.Sort(StringComparer.Ordinal);
            foreach (string file in files)
            {
                if (IsAssetFile(file) && Path.GetFileNameWithoutExtension(file) == assetName)
                {
                    return Asset(file);
                }
            }
            return null;
        }

        /// <summary>Every asset of type T in the folder at path and its subfolders.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> found = new List<T>();
            string root = Root;
            string folder = root == null ? null : Path.Combine(root, path.Replace('/', Path.DirectorySeparatorChar));
            if (folder == null || !Directory.Exists(folder))
            {
                return found.ToArray();
            }
            List<string> files = new List<string>(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
            files.Sort(StringComparer.Ordinal);
            foreach (string file in files)
            {
                T asset = IsAssetFile(file) ? Asset(file) as T : null;
                if (asset != null)
                {
                    found.Add(asset);
                }
            }
            return found.ToArray();
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            TextAsset textAsset = assetToUnload as TextAsset;
            if (textAsset != null)
            {
                textAsset.Unload();
            }
        }

        /// <summary>Forgets the loaded assets, so later loads read the files afresh.</summary>
        public static void UnloadUnusedAssets()
        {
            foreach (TextAsset asset in loaded.Values)
            {
                asset.Unload();
            }
            loaded.Clear();
        }
    }
}
