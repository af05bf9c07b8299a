// The stand-in engine's core: component lifecycle (Awake, OnEnable, Start, Update, FixedUpdate,
// LateUpdate, OnDisable, OnDestroy, found by name as Unity does), coroutines, destruction,
// Instantiate and the frame loop with fixed steps of game time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Runtime
    {
        class State
        {
            public bool Awoken;
            public bool Started;
            public bool Enabled;
        }

        static readonly List<Component> components = new List<Component>();
        static readonly Dictionary<Behaviour, State> states = new Dictionary<Behaviour, State>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<KeyValuePair<double, Object>> delayedDestroys = new List<KeyValuePair<double, Object>>();
        static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
        static GameObject mouseOver;

        internal static IEnumerable<Component> LiveComponents()
        {
            return components.Where(c => !c.destroyed && InWorld(c.gameObject)).ToArray();
        }

        internal static IEnumerable<Transform> LoadedRoots()
        {
            return SceneManager.All.Where(s => s.Loaded).SelectMany(s => s.Roots).ToArray();
        }

        static bool InWorld(GameObject go)
        {
            SceneData s = go.transform.root.sceneData;
            return s != null && s.Loaded;
        }

        internal static MethodInfo FindMessage(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            if (!messages.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            return m;
        }

        static void Send(Component c, string name)
        {
            MethodInfo m = FindMessage(c.GetType(), name);
            if (m == null)
                return;
            try
            {
                object result = m.Invoke(c, null);
                if (result is IEnumerator routine && c is MonoBehaviour mb)
                    mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static State StateOf(Behaviour b)
        {
            if (!states.TryGetValue(b, out State s))
                states[b] = s = new State();
            return s;
        }

        internal static void Added(Component c)
        {
            components.Add(c);
            if (c is Behaviour b && InWorld(c.gameObject) && c.gameObject.activeInHierarchy)
                Wake(b);
        }

        static void Wake(Behaviour b)
        {
            State s = StateOf(b);
            if (!s.Awoken)
            {
                s.Awoken = true;
                Send(b, "Awake");
            }
            if (!s.Enabled && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                s.Enabled = true;
                Send(b, "OnEnable");
            }
        }

        static void Sleep(Behaviour b)
        {
            State s = StateOf(b);
            if (s.Enabled)
            {
                s.Enabled = false;
                Send(b, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!InWorld(b.gameObject) || !b.gameObject.activeInHierarchy)
                return;
            if (b.enabled)
                Wake(b);
            else
                Sleep(b);
        }

        /// <summary>
        /// Runs Awake/OnEnable or OnDisable down the tree when an object's active state in the
        /// hierarchy changed; deactivation stops the coroutines of its behaviours, as in Unity.
        /// </summary>
        internal static void ActiveChanged(GameObject go, bool before)
        {
            bool after = go.activeInHierarchy;
            if (before == after || !InWorld(go))
                return;
            foreach (Behaviour b in go.GetComponentsInChildren<Behaviour>(true))
            {
                if (after && b.gameObject.activeInHierarchy)
                {
                    Wake(b);
                }
                else if (!after)
                {
                    Sleep(b);
                    if (b is MonoBehaviour mb)
                        StopCoroutines(mb, null);
                }
            }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (t > 0)
                delayedDestroys.Add(new KeyValuePair<double, Object>(Time.timeD + t, obj));
            else if (!destroyQueue.Contains(obj))
                destroyQueue.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
                return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform)
                    DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray())
                    DestroyComponent(c);
                if (go.transform.parent != null)
                    go.transform.parent.children.Remove(go.transform);
                else
                    go.transform.sceneData?.Roots.Remove(go.transform);
                go.destroyed = true;
            }
            else if (obj is Component c && !(obj is Transform))
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b && states.TryGetValue(b, out State s))
            {
                Sleep(b);
                if (s.Awoken)
                    Send(b, "OnDestroy");
                if (b is MonoBehaviour mb)
                    StopCoroutines(mb, null);
                states.Remove(b);
            }
            c.destroyed = true;
            components.Remove(c);
        }

        /// <summary>
        /// Copies an object and its children with their components; references between them point
        /// to the copies. The copy's behaviours then wake as new ones do.
        /// </summary>
        internal static Object Instantiate(Object original, Transform parent)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            if (parent != null)
                copy.transform.SetParent(parent, false);
            foreach (Component c in map.Values.OfType<Component>().ToArray())
            {
                for (Type t = c.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object mapped))
                            f.SetValue(c, mapped);
                    }
                }
            }
            foreach (Component c in copy.GetComponentsInChildren<Component>(true))
                if (!(c is Transform))
                    Added(c);
            return original is Component ? map[original] : copy;
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            go.tag = source.tag;
            go.selfActive = source.selfActive;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components.Skip(1))
            {
                var clone = (Component)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, null);
                clone.gameObject = go;
                (clone as Renderer)?.CopyMaterial();
                go.components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform)
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.SetParent(go.transform, false);
            }
            return go;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                co.Done = true;
                return co;
            }
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (co.Owner == owner && (routine == null || co.Root == routine))
                    co.Stop();
        }

        /// <summary>
        /// Runs a coroutine until it yields something to wait for; a yielded IEnumerator runs
        /// nested, and its caller goes on when it ends.
        /// </summary>
        static void Step(Coroutine co)
        {
            while (!co.Done)
            {
                IEnumerator top = co.Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.Stop();
                    return;
                }
                if (!more)
                {
                    co.Stack.Pop();
                    if (co.Stack.Count == 0)
                        co.Stop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.Stack.Push(nested);
                    continue;
                }
                co.Wait = y;
                co.YieldFrame = Time.frameCount;
                if (y is WaitForSeconds w)
                    co.ResumeAt = Time.timeD + w.Seconds;
                return;
            }
        }

        enum Phase { Update, EndOfFrame }

        static void Resume(Phase phase)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.Done)
                    continue;
                object w = co.Wait;
                bool ready;
                if (w is WaitForEndOfFrame)
                    ready = phase == Phase.EndOfFrame;
                else if (phase != Phase.Update)
                    ready = false;
                else if (w is WaitForSeconds)
                    ready = Time.timeD >= co.ResumeAt - 1e-6;
                else if (w is Coroutine other)
                    ready = other.Done;
                else if (w is AsyncOperation op)
                    ready = op.isDone;
                else
                    ready = Time.frameCount > co.YieldFrame;
                if (ready)
                    Step(co);
            }
            coroutines.RemoveAll(c => c.Done);
        }

        static void Call(string message)
        {
            foreach (Behaviour b in components.OfType<Behaviour>().ToArray())
            {
                if (!b.destroyed && states.TryGetValue(b, out State s) && s.Started && s.Enabled && b.gameObject.activeInHierarchy && InWorld(b.gameObject))
                    Send(b, message);
            }
        }

        static void RunStarts()
        {
            foreach (Behaviour b in components.OfType<Behaviour>().ToArray())
            {
                if (!b.destroyed && states.TryGetValue(b, out State s) && !s.Started && s.Enabled && b.gameObject.activeInHierarchy && InWorld(b.gameObject))
                {
                    s.Started = true;
                    Send(b, "Start");
                }
            }
        }

        /// <summary>
        /// One frame: pending scene loads, the fixed steps that fall in it, Update, coroutines,
        /// LateUpdate, mouse exit messages, end-of-frame coroutines, then destruction.
        /// </summary>
        internal static void Frame()
        {
            SceneManager.ProcessPending();
            Time.Advance();
            while (Time.fixedTimeD + Time.fixedDeltaTime <= Time.timeD + 1e-6)
            {
                Time.fixedTimeD += Time.fixedDeltaTime;
                RunStarts();
                Call("FixedUpdate");
            }
            RunStarts();
            Call("Update");
            Resume(Phase.Update);
            foreach (var d in delayedDestroys.Where(d => d.Key <= Time.timeD + 1e-6).ToArray())
            {
                delayedDestroys.Remove(d);
                Destroy(d.Value, 0);
            }
            Call("LateUpdate");
            MouseExit();
            Resume(Phase.EndOfFrame);
            // An OnDestroy may destroy more objects; they go the same way in this frame.
            while (destroyQueue.Count > 0)
            {
                Object o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(o);
            }
        }

        static void MouseExit()
        {
            GameObject over = Physics2D.TopmostAt(Camera.main == null ? Vector2.zero : (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition));
            if (mouseOver != null && over != mouseOver)
            {
                foreach (MonoBehaviour mb in mouseOver.GetComponents<MonoBehaviour>())
                    Send(mb, "OnMouseExit");
            }
            mouseOver = over;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Root;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Wait;
        internal int YieldFrame;
        internal double ResumeAt;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Root = routine;
            Stack.Push(routine);
        }

        internal void Stop()
        {
            Done = true;
            Stack.Clear();
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public void Reset() { }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting { get { return predicate(); } }
    }
}
