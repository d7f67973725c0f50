// Stand-in only (UnityEngine): the door through which the host drives the engine stand-in, and the frame loop behind it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine;

/// <summary>Stand-in only: what the host (example/) and the network part call to drive the engine.</summary>
public static class Engine
{
    const double Eps = 1e-5;
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    sealed class Timer { public MonoBehaviour owner; public string method; public double due; public float repeat; public bool dead; }

    static readonly List<GameObject> s_objects = new List<GameObject>();
    static readonly Dictionary<string, Action> s_levels = new Dictionary<string, Action>();
    static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
    static readonly List<Timer> s_timers = new List<Timer>();
    static readonly List<(Object obj, double due)> s_doomed = new List<(Object, double)>();
    static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
    static HashSet<long> s_pairs = new HashSet<long>();
    static List<Behaviour> s_deferred;
    internal static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object>();
    internal static readonly Dictionary<string, int> layers = new Dictionary<string, int>();
    internal static string pendingLevel;
    internal static int frame;
    internal static double time;

    /// <summary>Registers the builder Application.LoadLevel(name) runs; Awake/OnEnable of what it builds run after it returns.</summary>
    public static void RegisterLevel(string name, Action build) => s_levels[name] = build;

    public static void RegisterPrefab(string path, Object asset) => prefabs[path] = asset;

    /// <summary>An asset outside every scene: no messages, not found by Find/FindObjectsOfType, survives level loads; objects parented under it are asset content too.</summary>
    public static GameObject NewPrefab(string name, params Type[] components)
    {
        var go = new GameObject(name) { asset = true };
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    public static void SetLayerName(int layer, string name) => layers[name] = layer;

    public static bool QuitRequested { get; internal set; }

    internal static event Action NetworkTick;
    internal static event Action LevelLoaded;

    internal static GameObject[] Active() => s_objects.Where(g => g.live && g.activeInHierarchy).ToArray();

    internal static void Register(GameObject go) => s_objects.Add(go);

    /// <summary>Runs one frame: level load, Start, web requests, triggers, Update, coroutines and invokes, LateUpdate, end of frame, network tick, destroys.</summary>
    public static void Step(float deltaTime)
    {
        frame++;
        Time.deltaTime = deltaTime;
        time += deltaTime;
        if (pendingLevel != null) LoadLevel();
        for (bool any = true; any;)
        {
            any = false;
            foreach (var b in Scripts())
                if (b.on && !b.started) { any = b.started = true; Send(b, "Start"); }
        }
        WWW.WaitAll();
        Triggers();
        // FixedUpdate is never sent in this stub, while Unity calls it on its fixed time step.
        foreach (var b in Scripts()) if (b.on && b.started) Send(b, "Update");
        RunCoroutines(false);
        RunTimers();
        foreach (var b in Scripts()) if (b.on && b.started) Send(b, "LateUpdate");
        RunCoroutines(true);
        NetworkTick?.Invoke();
        for (var due = Due(); due.Length > 0; due = Due())
            foreach (var obj in due) DestroyNow(obj);
        Lean.LeanTouch.EndFrame();
    }

    /// <summary>Destroys every object, clears levels, prefabs, timers, coroutines, loaded prefs and input; Time back to 0, Random back to seed 0.</summary>
    public static void Reset()
    {
        foreach (var go in s_objects.Where(g => g.transform.parent == null).ToArray()) DestroyNow(go);
        s_objects.Clear();
        s_levels.Clear();
        prefabs.Clear();
        s_coroutines.Clear();
        s_timers.Clear();
        s_doomed.Clear();
        s_pairs.Clear();
        pendingLevel = null;
        frame = 0;
        time = 0;
        Time.deltaTime = 0;
        Random.InitState(0);
        QuitRequested = false;
        Application.loadedLevelName = "";
        PlayerPrefs.Unload();
        Input.compass = new Compass();
        Input.location = new LocationService();
        Lean.LeanTouch.Clear();
    }

    static void LoadLevel()
    {
        string name = pendingLevel;
        pendingLevel = null;
        if (!s_levels.TryGetValue(name, out var build))
        {
            Debug.LogError("Level '" + name + "' couldn't be loaded because it is not registered");
            return;
        }
        foreach (var go in s_objects.Where(g => g.live && g.transform.parent == null && !g.keep).ToArray()) DestroyNow(go);
        Application.loadedLevelName = name;
        s_deferred = new List<Behaviour>();
        try { build(); }
        finally
        {
            var built = s_deferred;
            s_deferred = null;
            foreach (var b in built)
                if (!b.awake && !b.destroyed && b.gameObject.live && b.gameObject.activeInHierarchy) Wake(b);
        }
        LevelLoaded?.Invoke();
    }

    static List<MonoBehaviour> Scripts() => s_objects.SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(m => m.on).ToList();

    // Messages: found by name at any visibility, the most derived declaration first.

    internal static MethodInfo FindMethod(Type type, string name)
    {
        if (s_methods.TryGetValue((type, name), out var m)) return m;
        for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            m = t.GetMethods(Members).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
        return s_methods[(type, name)] = m;
    }

    internal static void Send(Behaviour b, string message, object arg = null)
    {
        var m = FindMethod(b.GetType(), message);
        try { m?.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg }); }
        catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
    }

    internal static void Wake(Behaviour b)
    {
        if (!b.awake)
        {
            if (s_deferred != null) { s_deferred.Add(b); return; }
            b.awake = true;
            Send(b, "Awake");
        }
        if (b.enabled && !b.on && !b.destroyed && b.gameObject.activeInHierarchy)
        {
            b.on = true;
            Send(b, "OnEnable");
        }
    }

    internal static void Sleep(Behaviour b)
    {
        if (!b.on) return;
        b.on = false;
        Send(b, "OnDisable");
    }

    internal static void Propagate(GameObject go, bool active)
    {
        foreach (var b in go.components.OfType<Behaviour>().Where(b => !b.destroyed).ToArray())
        {
            if (active) Wake(b);
            else
            {
                Sleep(b);
                StopCoroutines(b, null);
            }
        }
        foreach (var t in go.transform.children.ToArray())
            if (t.gameObject.activeSelf) Propagate(t.gameObject, active);
    }

    // Objects

    static List<GameObject> Tree(GameObject go, List<GameObject> list = null)
    {
        list = list ?? new List<GameObject>();
        list.Add(go);
        foreach (var t in go.transform.children) Tree(t.gameObject, list);
        return list;
    }

    internal static IEnumerable<T> FindAll<T>() where T : Object
    {
        foreach (var go in Active())
        {
            if (go is T g) yield return g;
            foreach (var c in go.components.OfType<T>().ToArray()) yield return c;
        }
    }

    internal static Object Clone(Object original, Vector3? position)
    {
        if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
        var comp = original as Component;
        var source = comp != null ? comp.gameObject : original as GameObject ?? throw new ArgumentException("Only GameObjects and Components can be instantiated.");
        var map = new Dictionary<Object, Object>();
        var copy = CloneTree(source, null, map);
        copy.name = source.name + "(Clone)";
        if (position.HasValue) copy.transform.localPosition = position.Value;
        foreach (var pair in map)
            if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
        foreach (var g in Tree(copy))
            if (g.activeInHierarchy)
                foreach (var b in g.components.OfType<Behaviour>().ToArray())
                    if (!b.destroyed) Wake(b);
        return comp != null ? map[comp] : copy;
    }

    static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
    {
        var go = new GameObject(source.name) { tag = source.tag, layer = source.layer, active = source.active };
        if (source.transform is RectTransform) go.AddComponent(typeof(RectTransform));
        go.transform.CopyFrom(source.transform);
        if (parent != null) go.transform.SetParent(parent, false);
        map[source] = go;
        map[source.transform] = go.transform;
        foreach (var c in source.components.Where(c => !(c is Transform)))
        {
            var k = (Component)Activator.CreateInstance(c.GetType(), true);
            k.gameObject = go;
            go.components.Add(k);
            map[c] = k;
        }
        foreach (var child in source.transform.children) CloneTree(child.gameObject, go.transform, map);
        return go;
    }

    // Unity's rule: public or [SerializeField] fields, not [NonSerialized] or readonly, of a serializable type.
    static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
    {
        for (var t = source.GetType(); t != typeof(Component); t = t.BaseType)
            foreach (var f in t.GetFields(Members))
                if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Kept(f.FieldType))
                    f.SetValue(target, Remap(f.GetValue(source), map));
    }

    static bool Kept(Type t)
    {
        if (t.IsArray) return Kept(t.GetElementType());
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Kept(t.GetGenericArguments()[0]);
        return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)
            || t.IsDefined(typeof(SerializableAttribute), false) && !t.IsSubclassOf(typeof(Delegate)) && !(t.Namespace ?? "").StartsWith("System");
    }

    static object Remap(object value, Dictionary<Object, Object> map)
    {
        if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
        if (value is UnityEventBase e) return e.Clone(x => Remap(x, map));
        if (value is Array a)
        {
            var copy = (Array)a.Clone();
            for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
            return copy;
        }
        if (!(value is IList list) || !value.GetType().IsGenericType) return value;
        var items = (IList)Activator.CreateInstance(value.GetType());
        foreach (var x in list) items.Add(Remap(x, map));
        return items;
    }

    internal static void Destroy(Object obj, float delay)
    {
        if (obj) s_doomed.Add((obj, time + delay));
    }

    static Object[] Due()
    {
        var due = s_doomed.Where(d => d.due <= time + Eps).Select(d => d.obj).ToArray();
        s_doomed.RemoveAll(d => d.due <= time + Eps);
        return due;
    }

    internal static void DestroyNow(Object obj)
    {
        // A Transform is ignored silently here, while Unity logs an error when asked to destroy
        // one.
        if (!obj || obj is Transform) return;
        var go = obj as GameObject;
        var all = go == null ? new List<GameObject>() : Tree(go);
        var behaviours = go == null ? new[] { obj as Behaviour }.Where(b => b != null).ToArray() : all.SelectMany(g => g.components.OfType<Behaviour>()).ToArray();
        foreach (var b in behaviours) Sleep(b);
        foreach (var b in behaviours) if (b.awake) Send(b, "OnDestroy");
        obj.destroyed = true;
        (obj as Component)?.gameObject.components.Remove((Component)obj);
        foreach (var g in all)
        {
            g.destroyed = true;
            g.components.ForEach(c => c.destroyed = true);
            s_objects.Remove(g);
        }
        go?.transform.Detach();
    }

    // Coroutines and invokes

    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
    {
        if (!owner.gameObject.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
            return null;
        }
        var c = new Coroutine { owner = owner, method = method };
        c.stack.Push(routine);
        s_coroutines.Add(c);
        Advance(c);
        return c;
    }

    internal static void StopCoroutines(Behaviour owner, string method)
    {
        foreach (var c in s_coroutines)
            if (ReferenceEquals(c.owner, owner) && (method == null || c.method == method)) c.done = true;
    }

    static void Advance(Coroutine c)
    {
        while (!c.done)
        {
            if (c.stack.Count == 0) { c.done = true; return; }
            var e = c.stack.Peek();
            bool moved;
            try { moved = e.MoveNext(); }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                c.done = true;
                return;
            }
            if (!moved) { c.stack.Pop(); continue; }
            if (e.Current is IEnumerator nested) { c.stack.Push(nested); continue; }
            c.wait = e.Current;
            c.frame = frame;
            if (c.wait is WaitForSeconds w) c.until = time + w.seconds;
            return;
        }
    }

    // Resumes what waits for this phase; yield null and the others never resume in the frame that yielded.
    static void RunCoroutines(bool endOfFrame)
    {
        foreach (var c in s_coroutines.ToArray())
        {
            if (c.done) continue;
            if (!c.owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
            var w = c.wait;
            if (w is WaitForEndOfFrame != endOfFrame || !endOfFrame && c.frame == frame) continue;
            if (w is WaitForSeconds && time < c.until - Eps || w is Coroutine o && !o.done) continue;
            (w as WWW)?.Wait();
            Advance(c);
        }
        s_coroutines.RemoveAll(c => c.done);
    }

    internal static void AddTimer(MonoBehaviour owner, string method, float delay, float repeat) =>
        s_timers.Add(new Timer { owner = owner, method = method, due = time + delay, repeat = repeat });

    static void RunTimers()
    {
        foreach (var t in s_timers.ToArray())
        {
            t.dead |= !t.owner;
            if (t.dead || time < t.due - Eps) continue;
            t.due += t.repeat;
            t.dead = t.repeat <= 0;
            Send(t.owner, t.method);
        }
        s_timers.RemoveAll(t => t.dead);
    }

    // 2D triggers: pairs of enabled colliders on active objects, at least one a trigger. A pair whose collider went away drops out silently.

    static long Key(Collider2D a, Collider2D b) => ((long)Math.Min(a.id, b.id) << 32) | (uint)Math.Max(a.id, b.id);

    static void Triggers()
    {
        var colliders = Active().SelectMany(g => g.components.OfType<Collider2D>()).Where(c => c.enabled).ToList();
        var now = new HashSet<long>();
        var events = new List<(Collider2D, Collider2D, string)>();
        for (int i = 0; i < colliders.Count; i++)
            for (int j = i + 1; j < colliders.Count; j++)
            {
                Collider2D a = colliders[i], b = colliders[j];
                // No Rigidbody2D is needed here, unlike Unity, which pairs colliders only when one
                // has a rigidbody; pairs without a trigger get no collision messages.
                if (!(a.isTrigger || b.isTrigger) || a.gameObject == b.gameObject || !Collider2D.Overlap(a, b)) continue;
                now.Add(Key(a, b));
                // Only enter and exit are sent; this stub never sends OnTriggerStay2D, which Unity
                // sends while a pair keeps overlapping.
                if (!s_pairs.Contains(Key(a, b))) events.Add((a, b, "OnTriggerEnter2D"));
            }
        var byId = colliders.ToDictionary(c => c.id);
        foreach (var key in s_pairs)
            if (!now.Contains(key) && byId.TryGetValue((int)(key >> 32), out var a) && byId.TryGetValue((int)(uint)key, out var b))
                events.Add((a, b, "OnTriggerExit2D"));
        s_pairs = now;
        foreach (var (a, b, message) in events)
        {
            Notify(a.gameObject, message, b);
            Notify(b.gameObject, message, a);
        }
    }

    static void Notify(GameObject go, string message, Collider2D other)
    {
        foreach (var m in go.components.OfType<MonoBehaviour>().ToArray())
            if (m.awake && !m.destroyed) Send(m, message, other);
    }
}
