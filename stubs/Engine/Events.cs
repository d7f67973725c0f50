// Stand-in for Unity's events (UnityEngine.Events): listener lists invoked in order.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events;

public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);

/// <summary>Listeners; Invoke calls those present when it starts. Instantiate copies them, pointing listeners on the cloned objects at the clones.</summary>
public abstract class UnityEventBase
{
    internal List<Delegate> listeners = new List<Delegate>();
    public void RemoveAllListeners() => listeners.Clear();

    internal UnityEventBase Clone(Func<object, object> remap)
    {
        var copy = (UnityEventBase)MemberwiseClone();
        copy.listeners = listeners.Select(d => remap(d.Target) == d.Target ? d : Delegate.CreateDelegate(d.GetType(), remap(d.Target), d.Method)).ToList();
        return copy;
    }
}

public class UnityEvent : UnityEventBase
{
    public void AddListener(UnityAction call) => listeners.Add(call);
    public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
}

public abstract class UnityEvent<T0> : UnityEventBase
{
    public void AddListener(UnityAction<T0> call) => listeners.Add(call);
    public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0); }
}
