namespace Geoglyph.Network
{
    /// <summary>
    /// Message types of the game (1003 and 1004 are NotificationSystem's and PingSystem's).
    /// </summary>
    public enum MSG_TYPE
    {
        /// <summary>The server sends a client the EMA paths (SyncPathsMessage).</summary>
        PathsSync = 1005
    }
}
