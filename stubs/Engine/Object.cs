// Stand-in for Unity's object model (UnityEngine): objects, game objects, components and behaviours; kept state only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

/// <summary>Base of everything the engine keeps; ==, != and bool treat a destroyed object as null.</summary>
public class Object
{
    static int s_nextId;
    internal readonly int id = ++s_nextId;
    internal bool destroyed;
    string _name;

    public virtual string name { get => _name; set => _name = value; }
    public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
    public static bool operator ==(Object a, Object b) => !a || !b ? !a && !b : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object other) => ReferenceEquals(this, other);
    public override int GetHashCode() => id;
    public override string ToString() => name + " (" + GetType().FullName + ")";

    /// <summary>Clones a GameObject (or a component's GameObject, returning the clone's component) with its children and components.</summary>
    public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null);
    /// <summary>
    /// The rotation argument is ignored in this stub, so the clone keeps the original's rotation,
    /// unlike Unity, which gives the new object the rotation passed in.
    /// </summary>
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Clone(original, position);
    public static void Destroy(Object obj, float t = 0f) => Engine.Destroy(obj, t);
    public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
    public static void DontDestroyOnLoad(Object target)
    {
        var go = target as GameObject ?? (target as Component)?.gameObject;
        if (go) go.keep = true;
    }
    /// <summary>The T (components or GameObjects) of active scene objects, in creation order.</summary>
    public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindAll<T>().ToArray();
    public static T FindObjectOfType<T>() where T : Object => Engine.FindAll<T>().FirstOrDefault();
}

/// <summary>An object in a scene (or a prefab asset) holding a transform and components.</summary>
public sealed class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    internal bool asset, keep, active = true;
    public string tag = "Untagged";
    public int layer;
    public Transform transform { get; private set; }

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        this.components.Add(transform);
        Engine.Register(this);
        foreach (var t in components) AddComponent(t);
    }

    public bool activeSelf => active;
    public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    internal bool live => !destroyed && !transform.root.gameObject.asset;

    /// <summary>Sends OnEnable/OnDisable down the hierarchy; a deactivated object's coroutines stop.</summary>
    public void SetActive(bool value)
    {
        if (active == value) return;
        bool was = activeInHierarchy;
        active = value;
        if (was != activeInHierarchy && live) Engine.Propagate(this, value);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    /// <summary>Adds the [RequireComponent] types first when missing; Awake and OnEnable run at once when the object is active.</summary>
    public Component AddComponent(Type type)
    {
        foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            if (GetComponent(r.type) == null) AddComponent(r.type);
        if (type == typeof(Transform) || type == typeof(RectTransform) && transform is RectTransform) return transform;
        var c = (Component)Activator.CreateInstance(type, true);
        c.gameObject = this;
        if (c is RectTransform rt)
        {
            rt.Take(transform);
            return components[0] = transform = rt;
        }
        components.Add(c);
        if (c is Behaviour b && live && activeInHierarchy) Engine.Wake(b);
        return c;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
    public T[] GetComponents<T>() => components.OfType<T>().ToArray();

    public T GetComponentInChildren<T>()
    {
        if (!activeInHierarchy) return default(T);
        return new[] { GetComponent<T>() }.Concat(transform.children.Select(c => c.gameObject.GetComponentInChildren<T>())).FirstOrDefault(x => x != null);
    }

    /// <summary>
    /// Only an exact match on an active object's own name is found in this stub, unlike Unity,
    /// which also accepts a slash-separated path through the hierarchy.
    /// </summary>
    public static GameObject Find(string name) => Engine.Active().FirstOrDefault(g => g.name == name);
    public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
    /// <summary>
    /// A tag that is not defined simply gives null here, unlike Unity, which throws when asked for
    /// a tag that is not defined in the project.
    /// </summary>
    public static GameObject FindGameObjectWithTag(string tag) => Engine.Active().FirstOrDefault(g => g.tag == tag);
    public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Active().Where(g => g.tag == tag).ToArray();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public string tag { get => gameObject.tag; set => gameObject.tag = value; }
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
}

public class Behaviour : Component
{
    [SerializeField] bool _enabled = true;
    internal bool awake, on, started;

    /// <summary>Enabled behaviours of active objects get Start, Update and LateUpdate; a change sends OnEnable/OnDisable.</summary>
    public bool enabled
    {
        get => _enabled;
        set
        {
            if (_enabled == value) return;
            _enabled = value;
            if (!value) Engine.Sleep(this);
            else if (awake && gameObject.live && gameObject.activeInHierarchy) Engine.Wake(this);
        }
    }
}

/// <summary>Base of the game's scripts: messages by name, coroutines and timed invokes.</summary>
public class MonoBehaviour : Behaviour
{
    public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);

    public Coroutine StartCoroutine(string methodName)
    {
        var m = Engine.FindMethod(GetType(), methodName);
        if (m != null) return Engine.StartCoroutine(this, (IEnumerator)m.Invoke(this, null), methodName);
        Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
        return null;
    }

    public void StopCoroutine(string methodName) => Engine.StopCoroutines(this, methodName);
    public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
    public void StopAllCoroutines() => Engine.StopCoroutines(this, null);
    public void Invoke(string methodName, float time) => Engine.AddTimer(this, methodName, time, 0);
    public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddTimer(this, methodName, time, repeatRate);
}

public class YieldInstruction { }

/// <summary>A running coroutine; yield it to wait until it ends.</summary>
public sealed class Coroutine : YieldInstruction
{
    internal MonoBehaviour owner;
    internal string method;
    internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    internal object wait;
    internal double until;
    internal int frame;
    internal bool done;
}

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

public sealed class WaitForEndOfFrame : YieldInstruction { }
