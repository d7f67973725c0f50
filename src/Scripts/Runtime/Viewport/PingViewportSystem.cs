/*
 * Derives from ViewportIntersectionSystem and adds or overrides no members.
 */
using UnityEngine;

namespace Geoglyph.Viewport
{
    public class PingViewportSystem : ViewportIntersectionSystem
    {
    }
}
