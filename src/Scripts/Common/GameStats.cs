using System;

namespace Geoglyph.Game
{
    /// <summary>
    /// The running counts of a game, synced from the server.
    /// </summary>
    [Serializable]
    public struct GameStats
    {
        /// <summary>EMAs shot down.</summary>
        public int killedEmas;
        /// <summary>EMAs spawned so far.</summary>
        public int spawnedEmas;
        /// <summary>EMAs that reached the drain.</summary>
        public int reachedDrainEmas;
        /// <summary>EMAs the game will spawn in all.</summary>
        public int totalEmasToSpawn;
        /// <summary>Towers placed.</summary>
        public int totalTowersSpawned;
        /// <summary>Set when the stats changed.</summary>
        public bool dirty;

        /// <summary>The counts, for the logs.</summary>
        public override string ToString()
        {
            return string.Format("killed {0}, spawned {1}, reached drain {2}, to spawn {3}, towers {4}",
                killedEmas, spawnedEmas, reachedDrainEmas, totalEmasToSpawn, totalTowersSpawned);
        }
    }
}
