/*
 * Serializable bundle of difficulty, session, timing, tower and scoring settings. The four static
 * presets pass only six tunable values plus an id and ranked flag through the constructor, and
 * every other field gets the same fixed defaults there. Because this is a struct, reading a preset
 * into a variable copies it, so editing that copy leaves the static preset unchanged.
 */
using System;
using UnityEngine;

namespace Geoglyph.Game
{
    [Serializable]
    public struct GameParameters
    {
        /// <summary>
        /// Compared with easy, this raises ema speed from 1.8 to 2.5, tower cooldown from 60 to 70,
        /// and lowers exploration time from 600 to 480.
        /// </summary>
        public static readonly GameParameters easy = new GameParameters(1.8f, 45f, 10, 60f, 2, 600,
            "easy", true);

        public static readonly GameParameters medium = new GameParameters(2.5f, 45f, 10, 70f, 2, 480,
            "medium", true);

        public static readonly GameParameters hard = new GameParameters(2.7f, 40f, 10, 70f, 2, 420,
            "hard", true);

        /// <summary>
        /// Uses the id "custom" and unranked, matching the constructor's default arguments, and
        /// allows 5 towers per player.
        /// </summary>
        public static readonly GameParameters debug = new GameParameters(2.5f, 20f, 7, 20f, 5, 60,
            "custom", false);

        public string configuration;

        /// <summary>
        /// Header only groups the fields that follow in the Unity Inspector; it has no effect at
        /// runtime.
        /// </summary>
        [Header("User Accessible Settings")] public float emaSpeed;
        public float emaSpawnTime;
        public int emasPerSpawn;
        public float towerCooldownTime;
        public int towersPerPlayer;
        public int explorationTime;
        public float sessionRange;

        /// <summary>
        /// The constructor leaves both coordinates at zero; nothing here reads a location.
        /// </summary>
        [Header("Session Center from GPS")] public float sessionCenterLatitude;
        public float sessionCenterLongitude;

        [Header("Game Flow")] public float startExplorationCountDownTime;
        public float startActionCountDownTime;

        [Header("Tower Settings")] public float towerRange;
        public float towerBuildTime;
        /// <summary>
        /// Private without SerializeField, so Unity neither serializes it nor shows it in the
        /// Inspector; only the constructor sets it.
        /// </summary>
        private float towerEnergizeTime;
        public float towerShotLiveTime;

        [Header("Score")] public bool ranked;
        public int explorationMovementBounty;
        public int spawnpointRevelationBounty;
        public int treasureBounty;
        public int emaDeniedBounty;
        public int actionMovementBounty;
        public int assistBounty;
        public float assistanceMultiplicator;

        /// <summary>
        /// The argument shootTime becomes towerCooldownTime; id and rank default to an unranked
        /// "custom" configuration.
        /// </summary>
        public GameParameters(float speed, float spawnTime, int emas, float shootTime, int towers, int exploration, string id = "custom", bool rank = false)
        {
            emaSpeed = speed;
            emaSpawnTime = spawnTime;
            emasPerSpawn = emas;
            towerCooldownTime = shootTime;
            towersPerPlayer = towers;
            explorationTime = exploration;

            // Setup Session Properties.
            sessionRange = 200f;
            sessionCenterLatitude = 0f;
            sessionCenterLongitude = 0f;

            // Setup Game Flow.
            startExplorationCountDownTime = 5f;
            startActionCountDownTime = 5f;

            // Setup Tower Properties.
            towerRange = 20f;
            towerBuildTime = 5f;
            towerEnergizeTime = 1f;
            towerShotLiveTime = 1.5f;

            // Scores
            explorationMovementBounty = 2; // scores per walked meter
            spawnpointRevelationBounty = 250;
            treasureBounty = 350;
            emaDeniedBounty = 200;
            actionMovementBounty = 1;
            assistBounty = 20; // each time a friendly tower looses ema's you get this bounty
            // Fixed at 2.0 for every preset, since no constructor argument reaches it.
            assistanceMultiplicator = 2.0f;

            // ranked mode
            ranked = rank;
            configuration = id;
        }

    }
}
