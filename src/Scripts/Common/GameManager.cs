/*
 * Runs a networked match as a single persistent object: the server moves gameMode through
 * exploration, action and finished, and clients mirror mode, stats and parameters through SyncVar
 * hooks that drive the UI. Server-side callers report game events, such as Ema spawns, kills,
 * drains and towers, which bump counters in gameStats and push them out through SyncStats.
 * Exploration starts once the number of map-initialization reports equals the connected player
 * count. Update then counts down to action, drops treasures at random intervals and, when every
 * Ema to spawn is either killed or drained, records per-player end stats, submits ranked scores
 * and triggers each local game-over screen.
 */
using System;
using System.Collections.Generic;
using Geoglyph.Django;
using Geoglyph.Framework;
using Geoglyph.Layers;
using Geoglyph.Notification;
using Geoglyph.Session;
using Geoglyph.Votes;
using I2.Loc;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Geoglyph.Game
{
    public class GameManager : NetworkBehaviour
    {
        /// <summary>
        /// Set by the first Awake; later copies destroy themselves.
        /// </summary>
        public static GameManager Instance;

        // SyncLists
        public class SyncListEndStatus : SyncListStruct<EndStats> { };
        /// <summary>
        /// Filled once at round end, one entry per Player-tagged object; the index passed to
        /// RpcEndStatusBroadcast selects the entry on clients.
        /// </summary>
        public SyncListEndStatus endStats = new SyncListEndStatus();

        // Attributes
        public AudioClip actionTheme;

        [Header("Gameover Prefab")] public GameObject gameOverPrefab;

        [Header("Spawnpoint Settings")] public GameObject spawnPointPrefab;

        [Header("Treasure Settings")] public GameObject treasurePrefab;

        [Header("GameMode Vote Manager")] public VoteManager voteManager;

        // Variables
        [SyncVar(hook = "OnGameStatsChanged")] public GameStats gameStats;
        [SyncVar(hook = "OnGameParametersSet")]
        public GameParameters gameParameters;

        /// <summary>
        /// Only the server changes this; clients react through OnGameModeChanged.
        /// </summary>
        [SyncVar(hook = "OnGameModeChanged")] private GameMode gameMode;

        /// <summary>
        /// Seconds of exploration left; set when all player maps are initialized and counted down
        /// in Update.
        /// </summary>
        private float _explorationTimer;
        private bool _gameParametersInitialized;

        public ZLayers treasureZLayer = ZLayers.Treasure;
        private float _treasureSpawnTimer;
        /// <summary>
        /// The first time the spawn timer runs out in action mode it only arms the timer, so the
        /// first treasure appears 60 to 120 seconds into action with the defaults.
        /// </summary>
        private bool _treasureStartTimer;

        /// <summary>
        /// Counts InitializedPlayerMap calls and is compared with the connected player count.
        /// </summary>
        private int _initializedPlayerMaps;

        private List<List<Vector3>> _pathData;
        private List<Vector3> _spawnPoints;

        public float maxTreasureSpawnTime = 120f;
        public float minTreasureSpawnTime = 60f;

        public enum GameMode { IDLE, EXPLORATION, ACTION, FINISHED };

        /// <summary>
        /// Advanced on each GetNextTowerName call, giving A, B, C and so on.
        /// </summary>
        private char _towerName = 'A';

        public Player LocalPlayer
        {
            get
            {
                // Yields null on a server-only instance, where no local player exists.
                if (!isClient) return null;

                // Scans every Player in the scene on each access; nothing is cached.
                var playerObjects = FindObjectsOfType<Player>();
                foreach (var player in playerObjects)
                    if (player.isLocalPlayer)
                        return player;

                return null;
            }
        }

        void Awake()
        {
            // Keeps the first instance alive across scene loads and destroys any duplicate.
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        // init game parameters on server
        [Server]
        public void InitGameParameters(GameParameters newParams)
        {
            // Only the first call stores parameters and copies them to the session; later changes
            // go through SyncGameParams, which leaves the session copy alone.
            if (_gameParametersInitialized) return;
            gameParameters = newParams;

            _gameParametersInitialized = true;

            // Save in session as well.
            Singleton<SessionData>.Instance.GameParameters = newParams;
            Debug.Log("[Server] GameManager.SetGameParameters");
        }

        // initialized player map on server
        [Server]
        public void InitializedPlayerMap()
        {
            _initializedPlayerMaps++;
            // Fires only on the call that makes the count equal numPlayers; calls beyond that
            // change nothing.
            if (_initializedPlayerMaps == NetworkManager.singleton.numPlayers)
            {
                gameMode = GameMode.EXPLORATION;

                _explorationTimer = gameParameters.explorationTime;
            }
        }

        // onset callback for initial sync
        [Client]
        private void OnGameParametersSet(GameParameters newParams)
        {
            // With a hook, UNET does not assign the SyncVar itself, so the hook stores the value
            // and mirrors it into the session.
            gameParameters = newParams;
            Singleton<SessionData>.Instance.GameParameters = newParams;
            Debug.Log("[Client] GameManager.OnGameParametersSet to: " + newParams.sessionCenterLatitude);
        }

        // on stats changed callback
        [Client]
        private void OnGameStatsChanged(GameStats newStats)
        {
            gameStats = newStats;
            // Needs an object tagged GameCanvas that carries a GameUiHandler.
            GameObject.FindWithTag("GameCanvas").GetComponent<GameUiHandler>().UpdateStatsDisplay();
            Debug.Log("[Client] GameManager.OnGameStatsChanged to: " + newStats);
        }

        // syncing the current stats (server)
        [Server]
        public void SyncStats(GameStats stats)
        {
            // flipping dirty flag forces a dirtyFlag set-and-check for update
            stats.dirty = !stats.dirty;
            gameStats = stats;
        }

        // syncing the  gameParameters (server)
        [Server]
        public void SyncGameParams(GameParameters parameters)
        {
            gameParameters = parameters;
        }

        // onset callback for syncs
        [Client]
        private void OnGameModeChanged(GameMode newGameMode)
        {
            // As with the other hooks, the new mode must be assigned here or the client keeps the
            // old one.
            gameMode = newGameMode;
            Debug.Log("[Client] GameManager.OnGameModeChanged to: " + newGameMode);

            // enforce ui updates
            if (gameMode == GameMode.EXPLORATION)
            {
                // show exploration hud
                GameObject.FindWithTag("GameCanvas").GetComponent<GameUiHandler>().ShowExplorationPanel();
            }
            else if (gameMode == GameMode.ACTION)
            {
                // show countdown modal
                var prefab = Resources.Load("Prefabs/Dialogs/CountdownDialog");
                // A missing countdown prefab is tolerated; the rest of the action setup still
                // runs.
                if (prefab)
                    Instantiate(prefab);

                // show action hud
                GameObject.FindWithTag("GameCanvas").GetComponent<GameUiHandler>().ShowActionPanel();

                // Collapse game menu
                GameObject.FindWithTag("GameMenu").GetComponent<GameMenuHandler>().Collapse();

                // Start action theme.
                Singleton<AudioManager>.Instance.PlayMusic(actionTheme, 5f);
            }
            else if (gameMode == GameMode.FINISHED)
            {
            }
        }

        [ClientRpc]
        private void RpcEndStatusBroadcast(GameObject player, int i)
        {
            // The RPC reaches every client, but only the client owning the given player builds the
            // game-over screen.
            if (player.GetComponent<Player>().isLocalPlayer)
            {
                if (gameOverPrefab != null)
                {
                    var newGo = Instantiate(gameOverPrefab, Vector3.zero, Quaternion.identity);
                    var gameover = newGo.GetComponent<GameOver>();

                    Debug.Log("SetGameOverStats()");

                    // Copies the server-computed end stats at index i into the display struct.
                    gameover.SetGameOverStats(new GameOver.GameOverStats()
                    {
                        neutralizedEmas = endStats[i].neutralizedEmas,
                        penRate = endStats[i].penRate,
                        scannersUsed = endStats[i].scannersUsed,
                        timePlayed = endStats[i].timePlayed,

                        soloScore = endStats[i].soloScore,
                        tacticScore = endStats[i].tacticScore,
                        exploScore = endStats[i].exploScore,
                        stratScore = endStats[i].stratScore,

                        medal = endStats[i].medal,
                        teamScore = endStats[i].teamScore,
                        difficultyBonus = endStats[i].difficultyBonus,
                        socialBonus = endStats[i].socialBonus
                    });

                    // A win needs at most a third of the Emas to reach the drain: 9 of 30 gives
                    // 0.3 and wins, while 10 of 30 gives 0.33333, just above 0.3333, and loses. A
                    // zero total gives NaN or infinity, which fails the check and shows the loss
                    // text.
                    if ((((float)endStats[i].reachedDrainEmas) / ((float)endStats[i].totalEmasToSpawn)) <= 0.3333f)
                    {
                        gameover.SetGameOverTitle(ScriptLocalization.Get("TEXT_GAME_OVER_TITLE_WON"));
                        gameover.SetGameOverText(ScriptLocalization.Get("TEXT_GAME_OVER_MESSAGE_WON"));
                    }
                    else
                    {
                        gameover.SetGameOverTitle(ScriptLocalization.Get("TEXT_GAME_OVER_TITLE_LOST"));
                        gameover.SetGameOverText(ScriptLocalization.Get("TEXT_GAME_OVER_MESSAGE_LOST"));
                    }
                }
            }
        }

        #region Game Logic

        public bool IsActionMode()
        {
            return gameMode == GameMode.ACTION;
        }

        [Server]
        public void EnterActionMode()
        {
            // Zeroes the remaining exploration time so the manual switch to action leaves no stale
            // countdown.
            _explorationTimer = 0;
            gameMode = GameMode.ACTION;
        }

        public bool IsExplorationMode()
        {
            return gameMode == GameMode.EXPLORATION;
        }

        public bool IsFinished()
        {
            return gameMode == GameMode.FINISHED;
        }

        [Server]
        public void EmaKilled()
        {
            // The counter is changed on the struct and then reassigned through SyncStats, which
            // flips dirty so the change is sent.
            gameStats.killedEmas += 1;
            SyncStats(gameStats);
        }

        [Server]
        public void EmaSpawned()
        {
            gameStats.spawnedEmas += 1;
            SyncStats(gameStats);
        }

        [Server]
        public void EmaReachedBase()
        {
            gameStats.reachedDrainEmas += 1;
            SyncStats(gameStats);
        }

        [Server]
        public string GetNextTowerName()
        {
            Debug.Log("GameManager.GetNextTowerName:" + _towerName);
            // Postfix increment returns the current letter before advancing it; appending an empty
            // string turns the char into a string.
            return _towerName++ + "";
        }

        [Server]
        public void TowerSpawned()
        {
            gameStats.totalTowersSpawned += 1;
            SyncStats(gameStats);
        }
        #endregion

        #region Main Server Loop
        [ServerCallback]
        void Update()
        {
            // Once finished, the server loop does nothing more, so end-of-round work runs only
            // once.
            if (IsFinished()) return;

            if (IsExplorationMode())
            {
                _explorationTimer -= Time.deltaTime;
                if (_explorationTimer <= 0)
                {
                    // When the countdown expires, the same transition as EnterActionMode happens,
                    // and the hook shows the action UI on clients.
                    gameMode = GameMode.ACTION;
                }
            }
            else if (IsActionMode())
            {
                // Example: with 50 to spawn, 40 killed plus 10 drained ends the round.
                if (gameStats.killedEmas + gameStats.reachedDrainEmas >= gameStats.totalEmasToSpawn)
                {
                    Debug.Log("Round finished, syncing player scores...");

                    foreach (var player in GameObject.FindGameObjectsWithTag("Player"))
                    {
                        // Built from the shared match stats and this player's object.
                        EndStats endStat = new EndStats(gameStats, player);
                        endStats.Add(endStat);

                        var playerComponent = player.GetComponent<Player>();
                        // The score lookup is asynchronous; each callback captures its own endStat
                        // and playerComponent from this iteration.
                        DjangoService.RetrieveScore(playerComponent.Email, (int receivedScore) =>
                        {
                            // transmit score only in ranked mode
                            if (gameParameters.ranked && receivedScore < endStat.soloScore)
                            {
                                DjangoService.TransmitScore(playerComponent.Email, endStat.soloScore, (bool ok) =>
                                {
                                    if (!ok)
                                        Debug.Log("Error syncing scores...");
                                });
                            }
                        });
                    }
                    // Set before broadcasting so the next Update returns early instead of
                    // repeating the end-of-round work.
                    gameMode = GameMode.FINISHED;
                    // The player list is queried again on each pass, and the loop index doubles as
                    // the endStats index sent to clients.
                    for (int i = 0; i < GameObject.FindGameObjectsWithTag("Player").Length; i++)
                    {
                        RpcEndStatusBroadcast(GameObject.FindGameObjectsWithTag("Player")[i], i);
                    }

                    return;
                }

                // spawn treasure
                if (_treasureSpawnTimer <= 0)
                {
                    if (_treasureStartTimer)
                    {
                        // Spawn treasure at random location
                        var maxRange = Singleton<SessionData>.Instance.GameParameters.sessionRange;
                        // Picks a uniform point in the square spanning ±sessionRange on x and y,
                        // with z taken from the treasure layer value.
                        var pos = new Vector3(Random.Range(-maxRange, maxRange), Random.Range(-maxRange, maxRange), (float)treasureZLayer);

                        // Spawn treasure on Server
                        var go = Instantiate(treasurePrefab, pos, Quaternion.identity);
                        // Spawning through NetworkServer replicates the treasure to all clients.
                        NetworkServer.Spawn(go);

                        // Notify players.
                        NotificationSystem.Send(NotificationSystem.Type.TreasureAppeared);
                    }

                    // Picks a random delay between the minimum and the maximum, after which the
                    // next treasure appears.
                    _treasureSpawnTimer = Random.Range(minTreasureSpawnTime, maxTreasureSpawnTime);
                    _treasureStartTimer = true;
                }
                else
                {
                    _treasureSpawnTimer -= Time.deltaTime;
                }
            }
        }
        #endregion
    }
}
