namespace Geoglyph.Layers
{
    /// <summary>
    /// The z coordinate of each drawing layer; the camera looks along +z, so lower values lie nearer to it.
    /// </summary>
    public enum ZLayers
    {
        /// <summary>Off-screen markers, in front of everything.</summary>
        ViewportThumbs = -4,
        /// <summary>Pings.</summary>
        Ping = -3,
        /// <summary>Treasures.</summary>
        Treasure = -2,
        /// <summary>The players' trails, just above the map.</summary>
        PlayerTrail = -1
    }
}
