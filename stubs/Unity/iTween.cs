// Replacement of the iTween plug-in: the tweens the game calls (move, scale, rotate, fade, colour,
// shake), each a component on its target that runs with the frames over game time. Arguments go
// in a Hash with case-insensitive keys: time or speed, delay, easetype, looptype, oncomplete.
using System;
using System.Collections;
using System.Collections.Generic;

public class iTween : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Only four ease types exist here; the iTween plug-in defines many more, such as easeInQuad
    /// and spring, and a name missing from this list makes Enum.Parse in Launch throw.
    /// </summary>
    public enum EaseType
    {
        linear,
        easeOutExpo,
        easeInOutSine,
        easeOutCubic,
    }

    public enum LoopType
    {
        none,
        loop,
        pingPong,
    }

    public static class Defaults
    {
        public static EaseType easeType = EaseType.easeOutExpo;
    }

    /// <summary>
    /// The fixed seed repeats the same shake offsets on every run, whereas iTween draws them from
    /// UnityEngine.Random.
    /// </summary>
    static readonly Random shakeRandom = new Random(1);

    string kind;
    Hashtable args;
    float duration;
    float delay;
    float elapsed;
    bool running;
    bool reverse;
    EaseType ease;
    LoopType loop;
    UnityEngine.Vector3 from;
    UnityEngine.Vector3 to;
    UnityEngine.Color colorFrom;
    UnityEngine.Color colorTo;

    /// <summary>
    /// A trailing odd argument is dropped here; iTween logs an error and returns null when the
    /// count is odd.
    /// </summary>
    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i + 1 < args.Length; i += 2)
            table[args[i]] = args[i + 1];
        return table;
    }

    static float Number(Hashtable args, string key, float otherwise)
    {
        return args.Contains(key) ? Convert.ToSingle(args[key]) : otherwise;
    }

    static iTween Launch(UnityEngine.GameObject target, Hashtable args, string kind)
    {
        iTween t = target.AddComponent<iTween>();
        t.kind = kind;
        t.args = args;
        t.duration = Number(args, "time", 1);
        t.delay = Number(args, "delay", 0);
        t.ease = Defaults.easeType;
        if (args["easetype"] is EaseType e)
            t.ease = e;
        else if (args["easetype"] is string es)
            t.ease = (EaseType)Enum.Parse(typeof(EaseType), es, true);
        if (args["looptype"] is LoopType l)
            t.loop = l;
        else if (args["looptype"] is string ls)
            t.loop = (LoopType)Enum.Parse(typeof(LoopType), ls, true);
        return t;
    }

    public static void MoveTo(UnityEngine.GameObject target, UnityEngine.Vector3 position, float time)
    {
        MoveTo(target, Hash("position", position, "time", time));
    }

    public static void MoveTo(UnityEngine.GameObject target, Hashtable args)
    {
        Launch(target, args, "move");
    }

    public static void MoveBy(UnityEngine.GameObject target, UnityEngine.Vector3 amount, float time)
    {
        MoveBy(target, Hash("amount", amount, "time", time));
    }

    public static void MoveBy(UnityEngine.GameObject target, Hashtable args)
    {
        Launch(target, args, "moveby");
    }

    public static void ScaleTo(UnityEngine.GameObject target, Hashtable args)
    {
        Launch(target, args, "scale");
    }

    public static void RotateTo(UnityEngine.GameObject target, Hashtable args)
    {
        Launch(target, args, "rotate");
    }

    public static void ShakePosition(UnityEngine.GameObject target, Hashtable args)
    {
        Launch(target, args, "shake");
    }

    public static void FadeTo(UnityEngine.GameObject target, float alpha, float time)
    {
        FadeTo(target, Hash("alpha", alpha, "time", time));
    }

    public static void FadeTo(UnityEngine.GameObject target, Hashtable args)
    {
        ColorTo(target, Alpha(args));
    }

    public static void FadeFrom(UnityEngine.GameObject target, Hashtable args)
    {
        ColorFrom(target, Alpha(args));
    }

    /// <summary>
    /// A fade is a colour tween of the alpha channel alone; "amount" wins over "alpha".
    /// </summary>
    static Hashtable Alpha(Hashtable args)
    {
        var copy = new Hashtable(args, StringComparer.OrdinalIgnoreCase);
        if (args.Contains("amount"))
            copy["a"] = args["amount"];
        else if (args.Contains("alpha"))
            copy["a"] = args["alpha"];
        return copy;
    }

    /// <summary>
    /// Tweens the material colour of the target's renderer and of its children's.
    /// </summary>
    public static void ColorTo(UnityEngine.GameObject target, Hashtable args)
    {
        foreach (UnityEngine.Renderer r in target.GetComponentsInChildren<UnityEngine.Renderer>(true))
            Launch(r.gameObject, args, "color");
    }

    static void ColorFrom(UnityEngine.GameObject target, Hashtable args)
    {
        foreach (UnityEngine.Renderer r in target.GetComponentsInChildren<UnityEngine.Renderer>(true))
        {
            UnityEngine.Color now = r.material.color;
            r.material.color = Channels(args, now);
            var back = new Hashtable(args, StringComparer.OrdinalIgnoreCase);
            back["r"] = now.r;
            back["g"] = now.g;
            back["b"] = now.b;
            back["a"] = now.a;
            Launch(r.gameObject, back, "color");
        }
    }

    static UnityEngine.Color Channels(Hashtable args, UnityEngine.Color c)
    {
        return new UnityEngine.Color(Number(args, "r", c.r), Number(args, "g", c.g), Number(args, "b", c.b), Number(args, "a", c.a));
    }

    UnityEngine.Vector3 Axes(UnityEngine.Vector3 v)
    {
        return new UnityEngine.Vector3(Number(args, "x", v.x), Number(args, "y", v.y), Number(args, "z", v.z));
    }

    public static void Stop(UnityEngine.GameObject target)
    {
        foreach (iTween t in target.GetComponents<iTween>())
            Destroy(t);
    }

    /// <summary>
    /// Takes the starting values when the delay has passed; a running tween of the same kind on
    /// the same object is stopped.
    /// </summary>
    void Begin()
    {
        foreach (iTween other in GetComponents<iTween>())
            if (other != this && other.running && other.kind == kind)
                Destroy(other);
        UnityEngine.Transform t = transform;
        switch (kind)
        {
            case "move":
                // Moves are in world space only, because iTween's islocal argument is not read
                // here.
                from = t.position;
                to = args["position"] is UnityEngine.Vector3 p ? p : Axes(from);
                if (args.Contains("speed"))
                    duration = UnityEngine.Vector3.Distance(from, to) / Number(args, "speed", 1);
                break;
            case "moveby":
                from = t.position;
                to = from + t.rotation * (args["amount"] is UnityEngine.Vector3 a ? a : new UnityEngine.Vector3(Number(args, "x", 0), Number(args, "y", 0), Number(args, "z", 0)));
                break;
            case "scale":
                from = t.localScale;
                to = args["scale"] is UnityEngine.Vector3 s ? s : Axes(from);
                break;
            case "rotate":
                // Only the x, y and z keys set the end angles; the rotation argument that iTween's
                // RotateTo accepts is not read.
                from = t.eulerAngles;
                to = Axes(from);
                break;
            case "shake":
                from = t.position;
                to = new UnityEngine.Vector3(Number(args, "x", 0), Number(args, "y", 0), Number(args, "z", 0));
                break;
            case "color":
                colorFrom = GetComponent<UnityEngine.Renderer>().material.color;
                colorTo = Channels(args, colorFrom);
                break;
        }
    }

    static float Ease(EaseType e, float p)
    {
        switch (e)
        {
            case EaseType.easeOutExpo:
                return p >= 1 ? 1 : 1 - (float)Math.Pow(2, -10 * p);
            case EaseType.easeInOutSine:
                return -0.5f * ((float)Math.Cos(Math.PI * p) - 1);
            case EaseType.easeOutCubic:
                return 1 - (float)Math.Pow(1 - p, 3);
            default:
                return p;
        }
    }

    void Apply(float p)
    {
        float e = Ease(ease, reverse ? 1 - p : p);
        UnityEngine.Transform t = transform;
        switch (kind)
        {
            case "move":
            case "moveby":
                t.position = UnityEngine.Vector3.LerpUnclamped(from, to, e);
                break;
            case "scale":
                t.localScale = UnityEngine.Vector3.LerpUnclamped(from, to, e);
                break;
            case "rotate":
                t.rotation = UnityEngine.Quaternion.Euler(UnityEngine.Vector3.LerpUnclamped(from, to, e));
                break;
            case "shake":
                // The shake dies down over the time and ends where it began.
                float left = p >= 1 ? 0 : 1 - p;
                Func<float> r = () => (float)(shakeRandom.NextDouble() * 2 - 1) * left;
                t.position = from + new UnityEngine.Vector3(to.x * r(), to.y * r(), to.z * r());
                break;
            case "color":
                UnityEngine.Color c = colorFrom;
                UnityEngine.Color d = colorTo;
                GetComponent<UnityEngine.Renderer>().material.color = new UnityEngine.Color(
                    c.r + (d.r - c.r) * e, c.g + (d.g - c.g) * e, c.b + (d.b - c.b) * e, c.a + (d.a - c.a) * e);
                break;
        }
    }

    void Update()
    {
        if (!running)
        {
            delay -= UnityEngine.Time.deltaTime;
            if (delay > 0)
                return;
            running = true;
            Begin();
        }
        elapsed += UnityEngine.Time.deltaTime;
        float p = duration <= 0 ? 1 : Math.Min(elapsed / duration, 1);
        Apply(p);
        if (p < 1)
            return;
        elapsed = 0;
        if (loop == LoopType.pingPong)
        {
            reverse = !reverse;
            return;
        }
        if (loop == LoopType.loop)
            return;
        Destroy(this);
        // Only oncomplete, with oncompletetarget, is honoured; iTween's oncompleteparams, onstart
        // and onupdate are ignored here.
        if (args["oncomplete"] is string method)
            (args["oncompletetarget"] as UnityEngine.GameObject ?? gameObject).SendMessage(method);
    }
}
