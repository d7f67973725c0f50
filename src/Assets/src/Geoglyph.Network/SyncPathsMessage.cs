using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Geoglyph.Network
{
    /// <summary>
    /// The waypoints of every EMA path.
    /// </summary>
    public class SyncPathsMessage : MessageBase
    {
        /// <summary>One list of world positions per path.</summary>
        public List<List<Vector3>> paths;
    }
}
