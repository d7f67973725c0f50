// Stand-in for Unity's physics (UnityEngine): 2D trigger shapes in world XY (scaled by the object's own localScale, no rotation) and raycasts against mesh colliders.
using System;

namespace UnityEngine;

/// <summary>A 2D shape; each frame, overlapping pairs with a trigger send OnTriggerEnter2D / OnTriggerExit2D to both objects.</summary>
public abstract class Collider2D : Behaviour
{
    public bool isTrigger;

    internal Vector2 Center
    {
        get
        {
            Vector3 p = transform.position;
            return new Vector2(p.x, p.y);
        }
    }

    internal Vector2 Scale(Vector2 v)
    {
        Vector3 s = transform.localScale;
        return new Vector2(v.x * Math.Abs(s.x), v.y * Math.Abs(s.y));
    }

    public bool OverlapPoint(Vector2 point)
    {
        Vector2 d = point - Center;
        if (this is CircleCollider2D c) return d.magnitude <= c.Radius;
        Vector2 h = ((BoxCollider2D)this).Half;
        return Math.Abs(d.x) <= h.x && Math.Abs(d.y) <= h.y;
    }

    internal static bool Overlap(Collider2D a, Collider2D b)
    {
        if (a is BoxCollider2D && b is CircleCollider2D) return Overlap(b, a);
        Vector2 d = a.Center - b.Center;
        if (a is BoxCollider2D ba)
        {
            Vector2 ha = ba.Half, hb = ((BoxCollider2D)b).Half;
            return Math.Abs(d.x) <= ha.x + hb.x && Math.Abs(d.y) <= ha.y + hb.y;
        }
        float r = ((CircleCollider2D)a).Radius;
        if (b is CircleCollider2D cb) return d.magnitude <= r + cb.Radius;
        Vector2 h = ((BoxCollider2D)b).Half;
        return (d - new Vector2(Mathf.Clamp(d.x, -h.x, h.x), Mathf.Clamp(d.y, -h.y, h.y))).magnitude <= r;
    }
}

public class CircleCollider2D : Collider2D
{
    public float radius = 0.5f;
    internal float Radius { get { Vector2 s = Scale(Vector2.one); return radius * Math.Max(s.x, s.y); } }
}

public class BoxCollider2D : Collider2D
{
    public Vector2 size = Vector2.one;
    internal Vector2 Half => Scale(size / 2);
}

/// <summary>A mesh hit by Physics.Raycast; its vertices are relative to the object's position (no rotation or scale).</summary>
public class MeshCollider : Component
{
    public Mesh sharedMesh;
}

public static class Physics
{
    /// <summary>Whether the ray hits a triangle (either side) of a mesh collider on an active object whose layer is in layerMask.</summary>
    public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = ~4)
    {
        // Unlike Unity, whose mesh colliders miss back faces by default and follow the object's
        // rotation and scale, this stub hits both sides and only shifts by position.
        foreach (var go in Engine.Active())
            if ((layerMask & (1 << go.layer)) != 0)
                foreach (var c in go.components)
                    if (c is MeshCollider m && m.sharedMesh != null && m.sharedMesh.Raycast(origin - go.transform.position, direction.normalized, maxDistance)) return true;
        return false;
    }
}

/// <summary>Layer names, as set by Engine.SetLayerName.</summary>
public struct LayerMask
{
    public static int NameToLayer(string layerName) => Engine.layers.TryGetValue(layerName, out int layer) ? layer : -1;
    public static int GetMask(params string[] layerNames)
    {
        int mask = 0;
        foreach (var n in layerNames)
            if (NameToLayer(n) >= 0) mask |= 1 << NameToLayer(n);
        return mask;
    }
}
