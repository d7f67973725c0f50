// Stand-in for Unity's rendering, mesh, camera and audio types (UnityEngine): state is kept, nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

/// <summary>Keeps its material, sorting and visibility; draws nothing.</summary>
public class Renderer : Component
{
    [SerializeField] Material _material;
    bool _own;
    public bool enabled = true;
    public int sortingOrder, sortingLayerID;
    public string sortingLayerName = "Default";

    /// <summary>This renderer's own material: a copy of the assigned one (or a blank one), made on first use.</summary>
    public Material material
    {
        get
        {
            if (!_own) _material = _material == null ? new Material() : new Material(_material);
            _own = true;
            return _material;
        }
        set { _material = value; _own = false; }
    }

    /// <summary>The MeshFilter's mesh bounds, scaled by localScale, at the position.</summary>
    public Bounds bounds
    {
        get
        {
            // Rotation and parent scale are ignored: the box is the mesh box scaled by localScale
            // alone and moved to the world position, whereas Unity's bounds enclose the fully
            // transformed mesh. Example: mesh bounds centre (1,0,0) and size (2,2,2), with
            // localScale (-2,1,1) at position (5,0,0), give centre (3,0,0) and size (4,2,2).
            Vector3 p = transform.position, s = transform.localScale;
            var mesh = GetComponent<MeshFilter>()?.sharedMesh;
            if (mesh == null) return new Bounds(p, Vector3.zero);
            return new Bounds(p + Vector3.Scale(mesh.bounds.center, s), Vector3.Scale(mesh.bounds.size, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z))));
        }
    }
}

public class MeshRenderer : Renderer { }

public class SpriteRenderer : Renderer
{
    public Color color = Color.white;
}

/// <summary>A line through positions (nothing is drawn).</summary>
public class LineRenderer : Renderer
{
    [SerializeField] Vector3[] _positions = new Vector3[2];

    public void SetPosition(int index, Vector3 position)
    {
        // An index past the end grows the array to index + 1 and fills any gap with zero vectors;
        // Unity does not grow the line, which keeps its positionCount.
        if (index >= _positions.Length) Array.Resize(ref _positions, index + 1);
        _positions[index] = position;
    }

    /// <summary>
    /// Widths and colours are dropped here; Unity stores them on the line.
    /// </summary>
    public void SetWidth(float start, float end) { }
    public void SetColors(Color start, Color end) { }
}

public class TextMesh : Component
{
    public string text = "";
}

/// <summary>Shader values by name; color is "_Color" (white when unset).</summary>
public class Material : Object
{
    readonly Dictionary<string, object> _values = new Dictionary<string, object>();
    public int renderQueue = 2000;

    /// <summary>Stand-in: a blank material.</summary>
    public Material() { }

    public Material(Material source)
    {
        name = source.name;
        renderQueue = source.renderQueue;
        _values = new Dictionary<string, object>(source._values);
    }

    public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
    public void SetColor(string name, Color value) => _values[name] = value;
    public Color GetColor(string name) => _values.TryGetValue(name, out var v) ? (Color)v : Color.white;
    public void SetFloat(string name, float value) => _values[name] = value;
    public void SetVector(string name, Vector3 value) => _values[name] = value;
}

public class Mesh : Object
{
    Vector3[] _vertices = new Vector3[0];
    int[] _triangles = new int[0];
    float[] _boxes;

    public Vector3[] vertices { get => _vertices; set { _vertices = value; _boxes = null; RecalculateBounds(); } }
    public int[] triangles { get => _triangles; set { _triangles = value; _boxes = null; } }
    public Vector3[] normals { get; set; } = new Vector3[0];
    public Color32[] colors32 { get; set; } = new Color32[0];
    public int vertexCount => _vertices.Length;
    public Bounds bounds { get; set; }

    public void RecalculateBounds()
    {
        if (_vertices.Length == 0) { bounds = new Bounds(); return; }
        Vector3 min = _vertices[0], max = min;
        foreach (var v in _vertices)
        {
            min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
            max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
        }
        bounds = new Bounds((min + max) * 0.5f, max - min);
    }

    /// <summary>Replaces this mesh's content with the given meshes one after another (matrices are not applied).</summary>
    public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
    {
        // Only each instance's mesh is read, so no transform is applied whatever useMatrices says,
        // and mergeSubMeshes is ignored; Unity transforms each mesh by its matrix by default.
        var meshes = combine.Select(c => c.mesh).Where(m => m != null).ToArray();
        var tris = new List<int>();
        int offset = 0;
        foreach (var m in meshes)
        {
            tris.AddRange(m.triangles.Select(i => i + offset));
            offset += m.vertexCount;
        }
        vertices = meshes.SelectMany(m => m.vertices).ToArray();
        triangles = tris.ToArray();
        normals = meshes.All(m => m.normals.Length == m.vertexCount) ? meshes.SelectMany(m => m.normals).ToArray() : new Vector3[0];
        colors32 = meshes.All(m => m.colors32.Length == m.vertexCount) ? meshes.SelectMany(m => m.colors32).ToArray() : new Color32[0];
    }

    internal bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
    {
        float length = float.IsInfinity(maxDistance) ? (origin - bounds.center).magnitude + bounds.extents.magnitude : maxDistance;
        Vector3 end = origin + direction * length;
        float x0 = Math.Min(origin.x, end.x), x1 = Math.Max(origin.x, end.x), y0 = Math.Min(origin.y, end.y), y1 = Math.Max(origin.y, end.y);
        _boxes = _boxes ?? Enumerable.Range(0, _triangles.Length / 3).SelectMany(t =>
        {
            var p = new[] { _vertices[_triangles[3 * t]], _vertices[_triangles[3 * t + 1]], _vertices[_triangles[3 * t + 2]] };
            return new[] { p.Min(v => v.x), p.Max(v => v.x), p.Min(v => v.y), p.Max(v => v.y) };
        }).ToArray();
        for (int t = 0; 4 * t < _boxes.Length; t++)
            if (_boxes[4 * t] <= x1 && _boxes[4 * t + 1] >= x0 && _boxes[4 * t + 2] <= y1 && _boxes[4 * t + 3] >= y0 && Hit(t, origin, direction, length)) return true;
        return false;
    }

    bool Hit(int t, Vector3 o, Vector3 d, float length)
    {
        Vector3 v0 = _vertices[_triangles[3 * t]];
        Vector3 e1 = _vertices[_triangles[3 * t + 1]] - v0, e2 = _vertices[_triangles[3 * t + 2]] - v0;
        Vector3 p = Vector3.Cross(d, e2), s = o - v0, q = Vector3.Cross(s, e1);
        float det = Vector3.Dot(e1, p);
        if (Math.Abs(det) < 1e-12f) return false;
        float u = Vector3.Dot(s, p) / det, v = Vector3.Dot(d, q) / det, dist = Vector3.Dot(e2, q) / det;
        return u >= 0 && v >= 0 && u + v <= 1 && dist >= 0 && dist <= length;
    }
}

public struct CombineInstance
{
    public Mesh mesh;
}

/// <summary>Holds a mesh; mesh and sharedMesh are the same.</summary>
public class MeshFilter : Component
{
    [SerializeField] Mesh _mesh;
    /// <summary>
    /// Unity copies the shared mesh the first time mesh is read; here both properties give the same
    /// object.
    /// </summary>
    public Mesh mesh { get => _mesh; set => _mesh = value; }
    public Mesh sharedMesh { get => _mesh; set => _mesh = value; }
}

public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Nothing = 4 }

/// <summary>An orthographic camera looking along +z around its position (rotation ignored).</summary>
public class Camera : Behaviour
{
    public float orthographicSize = 5f;
    /// <summary>Stand-in: settable screen size.</summary>
    public int pixelWidth = 1080, pixelHeight = 1920;
    public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
    public float aspect => (float)pixelWidth / pixelHeight;

    /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
    public static Camera main => Engine.FindAll<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");

    public Vector3 ViewportToWorldPoint(Vector3 position)
    {
        Vector3 c = transform.position;
        return new Vector3(c.x + (2 * position.x - 1) * orthographicSize * aspect, c.y + (2 * position.y - 1) * orthographicSize, c.z + position.z);
    }

    public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
    public void Render() { }
}

public class ParticleSystem : Component
{
    public bool isPlaying { get; private set; }
    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;
}

public class Sprite : Object { }

public class AudioClip : Object { }

public class AudioSource : Behaviour
{
    public AudioClip clip;
    public float volume = 1f;
    public bool mute, loop;
    public void Play() { }
    public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
}

public class TextAsset : Object
{
    public TextAsset(string text) { this.text = text; }
    public string text { get; private set; }
}
