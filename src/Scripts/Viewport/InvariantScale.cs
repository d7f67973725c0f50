/*
 * Holds one public Vector2, editable in the Inspector, and nothing more.
 */
using UnityEngine;

namespace Geoglyph.Viewport
{
    public class InvariantScale : MonoBehaviour
    {
        public Vector2 invariantScale;
    }
}
