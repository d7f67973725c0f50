// Stand-in for Unity's script attributes (UnityEngine): inspector hints are kept only; SerializeField and RequireComponent take effect.
using System;

namespace UnityEngine;

public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

public class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }

public sealed class HideInInspector : Attribute { }

/// <summary>A private field that Instantiate copies.</summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }

/// <summary>AddComponent adds the required type first when it is missing.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public sealed class RequireComponent : Attribute
{
    internal readonly Type type;
    public RequireComponent(Type requiredComponent) { type = requiredComponent; }
}
