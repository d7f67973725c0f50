// Stand-in for Unity's Transform and RectTransform (UnityEngine): positions add up the hierarchy; angles and scale are kept as set.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

/// <summary>The hierarchy and placement of a GameObject: position = parent position + localPosition; scale is not passed on.</summary>
public class Transform : Component, IEnumerable
{
    Transform _parent;
    internal readonly List<Transform> children = new List<Transform>();

    public Vector3 localPosition { get; set; }
    public Vector3 localScale { get; set; } = Vector3.one;
    public Vector3 localEulerAngles { get; set; }
    public Vector3 eulerAngles { get; set; }

    public Vector3 position
    {
        get => _parent == null ? localPosition : _parent.position + localPosition;
        set => localPosition = _parent == null ? value : value - _parent.position;
    }

    public Transform parent { get => _parent; set => SetParent(value); }
    public Transform root => _parent == null ? this : _parent.root;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public void SetParent(Transform parent) => SetParent(parent, true);

    /// <summary>Moves under parent (null: to the root), keeping the world position or the local one.</summary>
    public void SetParent(Transform parent, bool worldPositionStays)
    {
        Vector3 pos = position;
        _parent?.children.Remove(this);
        _parent = parent;
        parent?.children.Add(this);
        if (worldPositionStays) position = pos;
    }

    public Transform Find(string name) => children.Find(c => c.name == name);
    public Transform FindChild(string name) => Find(name);
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

    internal virtual void CopyFrom(Transform other)
    {
        localPosition = other.localPosition;
        localScale = other.localScale;
        localEulerAngles = other.localEulerAngles;
        eulerAngles = other.eulerAngles;
    }

    internal void Take(Transform old)
    {
        CopyFrom(old);
        _parent = old._parent;
        if (_parent != null) _parent.children[_parent.children.IndexOf(old)] = this;
        children.AddRange(old.children);
        foreach (var c in children) c._parent = this;
    }

    internal void Detach()
    {
        _parent?.children.Remove(this);
        _parent = null;
    }
}

/// <summary>The transform of a UI element: a rectangle around its position.</summary>
public sealed class RectTransform : Transform
{
    /// <summary>The rectangle relative to the position (stand-in: the host sets it).</summary>
    public Rect rect { get; set; } = new Rect(-50, -50, 100, 100);

    public void GetWorldCorners(Vector3[] fourCornersArray)
    {
        Vector3 p = position;
        Rect r = rect;
        fourCornersArray[0] = p + new Vector3(r.xMin, r.yMin);
        fourCornersArray[1] = p + new Vector3(r.xMin, r.yMax);
        fourCornersArray[2] = p + new Vector3(r.xMax, r.yMax);
        fourCornersArray[3] = p + new Vector3(r.xMax, r.yMin);
    }

    internal override void CopyFrom(Transform other)
    {
        base.CopyFrom(other);
        if (other is RectTransform r) rect = r.rect;
    }
}
