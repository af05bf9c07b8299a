// Stand-in for Unity's Resources and TextAsset: text assets are read from the Resources folder
// copied beside the build (src/Resources), sounds from the same folder when a file is there.
// The prefabs that Unity keeps as assets are built by the game's own code and handed to
// Resources.Add, the one seam this stand-in adds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }

        internal TextAsset(string name, string text)
        {
            this.name = name;
            this.text = text;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        /// <summary>
        /// Makes an object an asset at the path: a GameObject leaves its scene, and neither it nor
        /// the components added to it later run until a copy is made with Instantiate.
        /// </summary>
        public static void Add(string path, Object asset)
        {
            if (asset is GameObject go)
                go.transform.MoveToScene(null);
            assets[path] = asset;
        }

        static string FindFile(string path)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Folder, path));
            if (!Directory.Exists(dir))
                return null;
            string name = Path.GetFileName(path);
            return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta")).OrderBy(f => f).FirstOrDefault();
        }

        static Object FromFile(string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".wav":
                case ".ogg":
                case ".mp3":
                    return AudioClip.FromFile(name, file);
                default:
                    return new TextAsset(name, File.ReadAllText(file));
            }
        }

        public static Object Load(string path)
        {
            if (assets.TryGetValue(path, out Object asset))
                return asset;
            string file = FindFile(path);
            return file == null ? null : FromFile(file);
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path) as T;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Folder, path);
            if (!Directory.Exists(dir))
                return new T[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta")).OrderBy(f => f)
                .Select(FromFile).OfType<T>().ToArray();
        }

        /// <summary>
        /// Nothing is held beyond what the game references, so there is nothing to free.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { isDone = true };
        }
    }
}
