namespace Geoglyph.Game
{
    /// <summary>
    /// The kinds of street the map draws, in the order Map indexes them.
    /// </summary>
    public enum StreetType
    {
        /// <summary>Main roads.</summary>
        Large,
        /// <summary>Side streets.</summary>
        Small,
        /// <summary>Footways, paths, cycleways.</summary>
        Pedestrian,
        /// <summary>Any other highway.</summary>
        Unknown
    }
}
