namespace Geoglyph.Location
{
    /// <summary>
    /// The state of the location source.
    /// </summary>
    public enum Status
    {
        /// <summary>No location service.</summary>
        Off,
        /// <summary>Waiting for the first fix.</summary>
        Initializing,
        /// <summary>The device delivers fixes.</summary>
        Running,
        /// <summary>The position comes from LocationManager's own fields.</summary>
        Simulated
    }
}
