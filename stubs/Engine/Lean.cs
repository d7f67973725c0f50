// Stand-in for LeanTouch (Lean): one frame of touch input that the host fills; reset at the end of every frame.
using System;
using UnityEngine;

namespace Lean;

public class LeanFinger
{
    public Vector2 ScreenPosition;
    public int TapCount;
    public bool IsOverGui { get; set; }
}

/// <summary>This frame's touch input; the host sets it (DragDelta zero, PinchScale 1 and GuiInUse false after each frame).</summary>
public static class LeanTouch
{
    public static event Action<LeanFinger> OnFingerTap;
    public static bool GuiInUse { get; set; }
    public static Vector2 DragDelta { get; set; }
    public static float PinchScale { get; set; } = 1f;

    /// <summary>Moves the transform by a screen delta in world units of Camera.main (orthographicSize * 2 / pixelHeight per pixel).</summary>
    public static void MoveObject(Transform transform, Vector2 deltaScreen)
    {
        var camera = Camera.main;
        if (transform != null && camera != null) transform.position += (Vector3)(deltaScreen * (camera.orthographicSize * 2 / camera.pixelHeight));
    }

    /// <summary>Stand-in: raises OnFingerTap at once for a tap at the screen position.</summary>
    public static void Tap(Vector2 screenPosition, int tapCount) => OnFingerTap?.Invoke(new LeanFinger { ScreenPosition = screenPosition, TapCount = tapCount });

    internal static void EndFrame()
    {
        GuiInUse = false;
        DragDelta = Vector2.zero;
        PinchScale = 1f;
    }

    internal static void Clear()
    {
        OnFingerTap = null;
        EndFrame();
    }
}
