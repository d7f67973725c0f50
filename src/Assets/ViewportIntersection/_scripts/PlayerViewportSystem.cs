/*
 * Declares a subclass that adds no members, inheriting all behaviour from
 * ViewportIntersectionSystem.
 */
namespace Geoglyph.Viewport
{
    public class PlayerViewportSystem : ViewportIntersectionSystem
    {
    }
}
