// Stand-in for UnityEngine.SceneManagement. A scene asset is not here: loading scene X makes an
// empty scene X, and the game's own code (sceneLoaded) builds what it holds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    internal class SceneData
    {
        static int nextHandle = 1;
        public readonly int HandleId = nextHandle++;
        public string Name;
        public bool Loaded;
        public readonly List<Transform> Roots = new List<Transform>();

        public Scene Handle { get { return new Scene { handle = HandleId }; } }
    }

    public struct Scene
    {
        internal int handle;

        internal SceneData Data
        {
            get
            {
                int h = handle;
                return SceneManager.All.FirstOrDefault(s => s.HandleId == h);
            }
        }

        public string name { get { return Data?.Name; } }

        public bool isLoaded { get { return Data != null && Data.Loaded; } }

        public bool IsValid() { return Data != null; }

        public GameObject[] GetRootGameObjects()
        {
            return Data == null ? new GameObject[0] : Data.Roots.Select(t => t.gameObject).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
        public override bool Equals(object o) { return o is Scene s && s.handle == handle; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        internal static readonly SceneData DontDestroyScene = new SceneData { Name = "DontDestroyOnLoad", Loaded = true };
        internal static readonly List<SceneData> All = new List<SceneData> { DontDestroyScene };
        internal static SceneData ActiveSceneData;
        static readonly List<Action> pending = new List<Action>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>
        /// The loaded scenes, in load order, without the DontDestroyOnLoad scene.
        /// </summary>
        static List<SceneData> Loaded { get { return All.Where(s => s.Loaded && s != DontDestroyScene).ToList(); } }

        public static int sceneCount { get { return Loaded.Count; } }

        public static Scene GetSceneAt(int index) { return Loaded[index].Handle; }

        public static Scene GetSceneByName(string name)
        {
            SceneData s = Loaded.FirstOrDefault(d => d.Name == name);
            return s == null ? default(Scene) : s.Handle;
        }

        public static Scene GetActiveScene() { return ActiveSceneData == null ? default(Scene) : ActiveSceneData.Handle; }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
                return false;
            ActiveSceneData = scene.Data;
            return true;
        }

        /// <summary>
        /// As in Unity, the load happens at the start of the next frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            pending.Add(() => Load(sceneName, mode));
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            pending.Add(() =>
            {
                SceneData s = Loaded.FirstOrDefault(d => d.Name == sceneName);
                if (s != null)
                    Unload(s);
                op.isDone = true;
            });
            return op;
        }

        internal static void ProcessPending()
        {
            while (pending.Count > 0)
            {
                Action a = pending[0];
                pending.RemoveAt(0);
                a();
            }
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData s in Loaded)
                    Unload(s);
            }
            var scene = new SceneData { Name = sceneName, Loaded = true };
            All.Add(scene);
            if (mode == LoadSceneMode.Single || ActiveSceneData == null)
                ActiveSceneData = scene;
            sceneLoaded?.Invoke(scene.Handle, mode);
        }

        static void Unload(SceneData s)
        {
            foreach (Transform root in s.Roots.ToArray())
                Runtime.DestroyNow(root.gameObject);
            s.Loaded = false;
            All.Remove(s);
            if (ActiveSceneData == s)
                ActiveSceneData = Loaded.LastOrDefault();
        }
    }
}
