namespace Geoglyph.Django
{
    /// <summary>
    /// The state of a game server instance as the backend records it.
    /// </summary>
    public enum ServerState
    {
        /// <summary>Running, no game in progress.</summary>
        Idle = 2,
        /// <summary>A game is in progress.</summary>
        Busy = 3,
        /// <summary>Shutting down.</summary>
        Exiting,
        /// <summary>The instance failed.</summary>
        Error = 100
    }
}
