using UnityEngine;
using UnityEngine.Networking;

namespace Geoglyph.Ping
{
    /// <summary>
    /// Where a player pinged, and who.
    /// </summary>
    public class PingMessage : MessageBase
    {
        /// <summary>The pinged world position.</summary>
        public Vector3 worldPos;

        /// <summary>The nickname of the player who pinged.</summary>
        public string nickname;
    }
}
