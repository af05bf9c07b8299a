// The stand-in player's side of the engine: it starts the game at a scene, runs frames, gives the
// game its input for each frame and lists what the screen holds. stubs/Player and the tests drive
// the game through it. One game runs per process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>
        /// True once the game has called Application.Quit.
        /// </summary>
        public static bool Quit { get { return Application.quitRequested; } }

        /// <summary>
        /// Errors and exceptions the game has logged.
        /// </summary>
        public static IReadOnlyList<string> Errors { get { return Debug.Errors; } }

        static void RunInitializers(Assembly game, RuntimeInitializeLoadType when)
        {
            foreach (Type t in game.GetTypes())
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (a != null && a.loadType == when)
                        m.Invoke(null, null);
                }
            }
        }

        /// <summary>
        /// Starts the game: persistentDataPath is the data folder, then the game's start-up
        /// methods run and the first scene loads.
        /// </summary>
        public static void Start(Assembly game, string dataPath, string scene)
        {
            Application.dataFolder = dataPath;
            RunInitializers(game, RuntimeInitializeLoadType.BeforeSceneLoad);
            SceneManager.LoadScene(scene);
            SceneManager.ProcessPending();
            RunInitializers(game, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        public static void Frame()
        {
            Runtime.Frame();
            Input.EndFrame();
        }

        /// <summary>
        /// Runs frames for the given seconds of game time.
        /// </summary>
        public static void Wait(float seconds)
        {
            int frames = (int)Math.Round(seconds * 60);
            for (int i = 0; i < frames && !Quit; i++)
                Frame();
        }

        /// <summary>
        /// Presses the key for one frame and releases it on the next.
        /// </summary>
        public static void Key(KeyCode key)
        {
            Input.Held.Add(key);
            Input.Down.Add(key);
            Frame();
            Input.Held.Remove(key);
            Input.Up.Add(key);
            Frame();
        }

        /// <summary>
        /// Moves the mouse to x,y of the 1280x720 layout (origin top-left, y down).
        /// </summary>
        static void MoveMouse(float x, float y)
        {
            Input.mousePosition = new Vector3(x, Screen.height - y, 0);
        }

        public static void Click(float x, float y)
        {
            MoveMouse(x, y);
            Input.MouseHeld[0] = true;
            Input.MouseDown[0] = true;
            Frame();
            Input.MouseHeld[0] = false;
            Input.MouseUp[0] = true;
            Frame();
        }

        /// <summary>
        /// Presses the left button at the first point, moves to the second over ten frames and
        /// releases it there.
        /// </summary>
        public static void Drag(float x1, float y1, float x2, float y2)
        {
            MoveMouse(x1, y1);
            Input.MouseHeld[0] = true;
            Input.MouseDown[0] = true;
            Frame();
            for (int i = 1; i <= 10; i++)
            {
                MoveMouse(x1 + (x2 - x1) * i / 10, y1 + (y2 - y1) * i / 10);
                Frame();
            }
            Input.MouseHeld[0] = false;
            Input.MouseUp[0] = true;
            Frame();
        }

        public static void Wheel(float delta)
        {
            Input.Wheel = delta;
            Frame();
        }

        static string N(float v)
        {
            return Math.Round(v, 1).ToString("0.#", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The loaded scenes (the active one marked *) and every renderer that shows something on
        /// the screen, back to front: its image or text, layout rectangle, alpha and sorting order.
        /// </summary>
        public static string Look()
        {
            var sb = new StringBuilder();
            Scene active = SceneManager.GetActiveScene();
            var names = Enumerable.Range(0, SceneManager.sceneCount).Select(SceneManager.GetSceneAt).Select(s => s.name + (s == active ? "*" : ""));
            sb.AppendLine("scenes: " + string.Join(" ", names));
            Camera cam = Camera.main;
            if (cam == null)
                return sb.ToString();
            var shown = new List<KeyValuePair<Renderer, Rect>>();
            foreach (Renderer r in Object.FindObjectsOfType<Renderer>())
            {
                if (!r.enabled || r.Shows == null || r.Alpha <= 0.001f || (r as SpriteRenderer)?.Masked == true)
                    continue;
                Bounds b = r.bounds;
                Vector3 topLeft = cam.WorldToLayout(new Vector3(b.min.x, b.max.y, 0));
                Vector3 bottomRight = cam.WorldToLayout(new Vector3(b.max.x, b.min.y, 0));
                var rect = new Rect(topLeft.x, topLeft.y, bottomRight.x - topLeft.x, bottomRight.y - topLeft.y);
                if (rect.xMax <= 0 || rect.yMax <= 0 || rect.x >= Screen.width || rect.y >= Screen.height)
                    continue;
                shown.Add(new KeyValuePair<Renderer, Rect>(r, rect));
            }
            foreach (var p in shown.OrderBy(p => p.Key.sortingLayerID).ThenBy(p => p.Key.sortingOrder).ThenByDescending(p => p.Key.transform.position.z))
            {
                Rect rect = p.Value;
                sb.AppendLine(p.Key.Shows + "  (" + N(rect.x) + ", " + N(rect.y) + ", " + N(rect.width) + "x" + N(rect.height) + ")  alpha "
                    + p.Key.Alpha.ToString("0.00", CultureInfo.InvariantCulture) + "  order " + p.Key.sortingOrder);
            }
            return sb.ToString();
        }
    }
}
