// Stand-in for Unity's value types and math helpers (UnityEngine): vectors, colours, rectangles, bounds, Mathf, Random, Time.
using System;
using System.Globalization;

namespace UnityEngine;

/// <summary>A 2D vector; converts to and from Vector3 implicitly.</summary>
public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero => new Vector2(0, 0);
    public static Vector2 one => new Vector2(1, 1);
    public static Vector2 up => new Vector2(0, 1);
    public static Vector2 right => new Vector2(1, 0);
    public float magnitude => (float)Math.Sqrt(x * x + y * y);
    public void Normalize() { float m = magnitude; this = m > 1e-5f ? this / m : zero; }
    public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
    public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
    public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
}

/// <summary>A 3D vector.</summary>
public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public Vector3(float x, float y) : this(x, y, 0) { }
    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 one => new Vector3(1, 1, 1);
    public static Vector3 forward => new Vector3(0, 0, 1);
    public static Vector3 back => new Vector3(0, 0, -1);
    public float magnitude => (float)Math.Sqrt(sqrMagnitude);
    public float sqrMagnitude => x * x + y * y + z * z;
    public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    public override bool Equals(object other) => other is Vector3 v && x == v.x && y == v.y && z == v.z;
    public override int GetHashCode() => (x, y, z).GetHashCode();
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
}

/// <summary>A rotation; only identity is used.</summary>
public struct Quaternion
{
    /// <summary>
    /// This stub's identity has no components at all, while Unity's identity is the quaternion (0,
    /// 0, 0, 1).
    /// </summary>
    public static Quaternion identity => new Quaternion();
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color red => new Color(1, 0, 0);
    public static Color green => new Color(0, 1, 0);
    public static Color white => new Color(1, 1, 1);
    public static Color Lerp(Color a, Color b, float t)
    {
        t = Mathf.Clamp01(t);
        return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }
}

/// <summary>An RGBA colour with byte components; converts to and from Color implicitly.</summary>
public struct Color32
{
    public byte r, g, b, a;
    public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static implicit operator Color32(Color c) => new Color32(B(c.r), B(c.g), B(c.b), B(c.a));
    public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    static byte B(float v) => (byte)Math.Round(Mathf.Clamp01(v) * 255f);
}

public struct Rect
{
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    public float xMin => x;
    public float yMin => y;
    public float xMax => x + width;
    public float yMax => y + height;
}

public struct Bounds
{
    public Vector3 center, size;
    public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
    public Vector3 extents => size * 0.5f;
}

public static class Mathf
{
    public const float PI = (float)Math.PI, Infinity = float.PositiveInfinity;
    public static readonly float Epsilon = float.Epsilon;
    public static float Min(float a, float b) => Math.Min(a, b);
    public static int Min(int a, int b) => Math.Min(a, b);
    public static float Max(float a, float b) => Math.Max(a, b);
    public static int Max(int a, int b) => Math.Max(a, b);
    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    public static float Clamp01(float value) => Clamp(value, 0, 1);
    public static float LerpAngle(float a, float b, float t)
    {
        float delta = (b - a) - (float)Math.Floor((b - a) / 360f) * 360f;
        return a + (delta > 180f ? delta - 360f : delta) * Clamp01(t);
    }
    public static float Log(float f) => (float)Math.Log(f);
    public static float Sin(float f) => (float)Math.Sin(f);
    public static float Cos(float f) => (float)Math.Cos(f);
    public static int RoundToInt(float f) => (int)Math.Round(f);
    public static int CeilToInt(float f) => (int)Math.Ceiling(f);
}

/// <summary>Random numbers from seed 0 until InitState.</summary>
public static class Random
{
    /// <summary>
    /// Unity seeds its generator differently on each run, but here every run yields the same
    /// sequence.
    /// </summary>
    static System.Random s_random = new System.Random(0);
    public static void InitState(int seed) { s_random = new System.Random(seed); }
    /// <summary>
    /// max is never returned, because NextDouble stays below 1, while Unity's float Range can
    /// return max. Example: Range(2f, 4f) with NextDouble 0.25 gives 2.5.
    /// </summary>
    public static float Range(float min, float max) => min + (float)s_random.NextDouble() * (max - min);
    public static int Range(int min, int max) => max <= min ? min : s_random.Next(min, max);
}

/// <summary>Game time, advanced by Engine.Step.</summary>
public static class Time
{
    public static float deltaTime { get; internal set; }
}
