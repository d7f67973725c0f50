/*
 * Runs a networked tower through a BUILD, IDLE, COOLDOWN, ENERGIZE and SHOOT cycle that only the
 * server advances, while every instance counts its own timers and draws its own UI each frame. The
 * server changes the state through ChangeTowerState; the SyncVar hook then repeats the same timer
 * resets and UI toggles on clients. Trigger callbacks keep lists of players and enemies in range.
 * The player count speeds up building and cooldown. On each shot the server kills at most one
 * enemy and awards score to the owner and to any assisting players.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using System.Collections.Generic;
using Geoglyph.Framework;
using Geoglyph.Network;


namespace Geoglyph.Game {
    public class TowerHandler : NetworkBehaviour {
        // assets
        public AudioClip shotSound;
        public GameObject shotPrefab;
        public GameObject _towerName;
        public GameObject _speedText;
        public GameObject _creationBar;
        public GameObject _creationBarInner;
        public GameObject _cooldownProgress;
        public GameObject _energizeProgress;
        public GameObject _rangeObject;
        public GameObject _rangeHalo;
        public GameObject _rangeCircle;
        public GameObject _shotBlur;
        // objects and timers
        private GameObject _owner;
        private GameParameters gameParameters;
        /// <summary>
        /// Filled and emptied by the trigger callbacks on every instance; its count sets the build
        /// and cooldown speed and the "x" speed text.
        /// </summary>
        private List<GameObject> playersInRange = new List<GameObject>();
        /// <summary>
        /// Enemies inside the range trigger; the server picks shot targets from this list and
        /// removes each enemy it shoots.
        /// </summary>
        private List<GameObject> emasInRange = new List<GameObject>();
        private float _buildTimer = 5;
        private float _cooldownTimer = 15;
        private float _energizeTimer = -1;
        private float _shootTimer = 1.5f;
        /// <summary>
        /// Applied to both range materials in Awake.
        /// </summary>
        private int _renderQueue = 3600;

        // tower states
        enum TowerState : int { BUILD, IDLE, COOLDOWN, ENERGIZE, SHOOT }
        /// <summary>
        /// Clients don't advance the state themselves; they follow the server through this hook.
        /// </summary>
        [SyncVar(hook = "OnTowerStateChanged")]
        private TowerState towerState;

        // tower names
        [SyncVar(hook = "OnNameSet")]
        private string towerName = string.Empty;

        // Override default network functions
        public override void OnStartClient() {
            base.OnStartClient();
            // Needs an object tagged TowerCollector in the scene, otherwise FindGameObjectWithTag
            // returns null and this line throws.
            transform.SetParent( GameObject.FindGameObjectWithTag("TowerCollector").transform );
        }

        [Client]
        void OnTowerStateChanged( TowerState newState ) {
            UpdateTimersAndUi(newState);
            // With a hook set, UNet leaves assigning the field to the hook, so without this line
            // clients would keep the old state.
            towerState = newState;
        }

        [Server]
        void ChangeTowerState( TowerState newState ) {
            // Resets the server's own timers at the moment of the transition, just as the hook
            // does on clients.
            UpdateTimersAndUi(newState);
            towerState = newState;
        }

        /// <summary>
        /// Resets only the timer belonging to the state being entered, so each side starts counting
        /// that phase from full.
        /// </summary>
        void UpdateTimersAndUi(TowerState newState) {
            if( newState == TowerState.BUILD ) {
                _buildTimer = gameParameters.towerBuildTime;
                _creationBar.SetActive( true );
            } else if( newState == TowerState.IDLE ) {
                _creationBar.SetActive( false );
            } else if( newState == TowerState.COOLDOWN ) {
                _cooldownTimer = gameParameters.towerCooldownTime;
                _creationBar.SetActive( false );
                _shotBlur.SetActive( false );
            } else if( newState == TowerState.ENERGIZE ) {
                // The timer is kept at -1, so ENERGIZE passes to SHOOT on the next server update.
                _energizeTimer = -1;
                _energizeProgress.SetActive( true );
            } else if( newState == TowerState.SHOOT ) {
                _shootTimer = gameParameters.towerShotLiveTime;
                _shotBlur.SetActive( true );
                _energizeProgress.SetActive( false );
            }
        }

        // sync functions
        [Client]
        void OnNameSet( string newName ) {
            UnityEngine.Debug.Log("[Client] TowerControl.OnNameSet: "+newName);
            towerName = newName;
            // Only clients rename the GameObject; SetName on the server changes just the SyncVar
            // and the label.
            name = newName;
            _towerName.GetComponent<TextMesh>().text = newName;
        }

        [Server]
        public void SetName( string newName ) {
            UnityEngine.Debug.Log("[Server] TowerControl.SetName: "+newName);
            towerName = newName;
            _towerName.GetComponent<TextMesh>().text = newName;
        }

        // Defaul network callbacks and functions
        [Server]
        public void SetupTower( GameObject owner ) {
            // Must carry a Player component, because every kill adds score through it.
            _owner = owner;
            string name = GameManager.Instance.GetNextTowerName();
            SetName( name );
            UnityEngine.Debug.Log("[Server] TowerControl.SetupTower "+name+" for player "+owner);
        }

        public void initVariables() {
            RingMeshGenerator.CreateRingMesh( 0.1f, 1, 64 );
        }

        void Awake() {
            gameParameters = GameManager.Instance.gameParameters;
            _buildTimer = gameParameters.towerBuildTime;
            _rangeHalo.GetComponent<Renderer>().material.SetColor( "_outerColor", GameTheming.towerColorOuter );
            _rangeHalo.GetComponent<Renderer>().material.SetColor( "_innerColor", GameTheming.towerColorInner );
            _rangeHalo.GetComponent<Renderer>().material.SetColor( "_pulseColor", GameTheming.towerColorPulse );
            _rangeCircle.GetComponent<MeshFilter>().sharedMesh = RingMeshGenerator.mesh();
            _rangeCircle.GetComponent<Renderer>().material.renderQueue = _renderQueue;
            _rangeHalo.GetComponent<Renderer>().material.renderQueue = _renderQueue;
            _rangeObject.transform.localScale = Vector3.one * gameParameters.towerRange;
            // Assigned directly instead of through ChangeTowerState, so UpdateTimersAndUi isn't
            // run for the first BUILD; the build timer is set above instead.
            towerState = TowerState.BUILD;
        }

        void OnTriggerEnter2D( Collider2D col ) {
            if( col.gameObject.tag == "Player" ) {
                playersInRange.Add( col.gameObject );
            } else if( col.gameObject.tag == "Enemy" ) {
                emasInRange.Add( col.gameObject );
            }
        }

        void OnTriggerExit2D( Collider2D col ) {
            if( col.gameObject.tag == "Player" ) {
                playersInRange.Remove( col.gameObject );
            } else if( col.gameObject.tag == "Enemy" ) {
                emasInRange.Remove( col.gameObject );
            }
        }

        [Server] void UpdateStateLogic() {
            if( towerState == TowerState.BUILD ) {
                if( _buildTimer < 0 ) {
                    ChangeTowerState( TowerState.IDLE );
                }
            } else if( towerState == TowerState.IDLE ) {
                ChangeTowerState( TowerState.COOLDOWN );
            } else if( towerState == TowerState.COOLDOWN ) {
                // Once the cooldown has run out with no enemy in range, the tower waits here while
                // the timer keeps falling below zero.
                if( _cooldownTimer < 0 && emasInRange.Count > 0 ) {
                    ChangeTowerState( TowerState.ENERGIZE );
                }
            } else if( towerState == TowerState.ENERGIZE ) {
                if( _energizeTimer < 0 ) {
                    ChangeTowerState( TowerState.SHOOT );

                    // Call shot sound
                    if( emasInRange.Count > 0 ) {
                        // The sound plays whenever the list is non-empty, even if every enemy in
                        // it turns out to be null or already dying.
                        RpcPlayShotSound();
                    }

                    // Iterates a copy, so that removing the target from emasInRange inside the
                    // loop doesn't invalidate the enumerator.
                    var emasCopy = emasInRange.ConvertAll( go => go );
                    foreach( GameObject emaObject in emasCopy ) {
                        // Destroyed enemies compare equal to null in Unity and are skipped, as are
                        // enemies already dying.
                        if( emaObject == null || emaObject.GetComponent<EmaHandler>().IsDying() ) {
                            // empty
                        } else {
                            var _shot = Instantiate( shotPrefab, transform.position, Quaternion.identity );
                            _shot.GetComponent<ShotHandler>().Setup( gameObject, emaObject );
                            NetworkServer.Spawn( _shot );
                            emaObject.GetComponent<EmaHandler>().StartDeathAnimation();
                            emasInRange.Remove( emaObject );
                            UnityEngine.Debug.Log( "Turret " + towerName + " destroyed ema " + emaObject.name );
                            GameManager.Instance.EmaKilled();
                            _owner.GetComponent<Player>().scoreSystem.OnScoreAction( Score.ScoreSystem.ScoreAction.EmaShot );
                            foreach( GameObject player in playersInRange ) {
                                player.GetComponent<Player>().scoreSystem.OnScoreAction( Score.ScoreSystem.ScoreAction.EmaAssist );
                            }
                            // Only the first valid enemy is shot in each cycle; any others wait
                            // for the next ENERGIZE.
                            break;
                        }
                    }
                }
            } else if( towerState == TowerState.SHOOT ) {
                if( _shootTimer <= 0 ) {
                    ChangeTowerState( TowerState.COOLDOWN );
                }
            }
        }

        // Update UI each frame
        void UpdateUI() {
            if( towerState == TowerState.BUILD ) {
                // For example, with a build time of 5 and 2 seconds left, progress is (5 - 2) / 5
                // = 0.6, which becomes the inner bar's x scale.
                float buildProgress = ( gameParameters.towerBuildTime - _buildTimer ) / gameParameters.towerBuildTime;
                _creationBarInner.transform.localScale = new Vector3( buildProgress, 1, 1 );
            } else if( towerState == TowerState.COOLDOWN ) {
                float val = _cooldownTimer / gameParameters.towerCooldownTime;
                float arcVal = ( 1 - val );
                // why magic number lol, still correlates to 2PI, tho
                float animVal = 6.283f * arcVal;
                _cooldownProgress.GetComponent<Renderer>().material.SetFloat( "_Process", animVal );
                _cooldownProgress.GetComponent<Renderer>().material.SetColor( "_Color", GameTheming.towerColorProgressBarNotShooting );
                _rangeHalo.GetComponent<Renderer>().material.SetColor( "_outerColor", GameTheming.towerColorOuter );
                _rangeHalo.GetComponent<Renderer>().material.SetColor( "_innerColor", GameTheming.towerColorInner );
                _rangeHalo.GetComponent<Renderer>().material.SetColor( "_pulseColor", GameTheming.towerColorPulse );
            } else if( towerState == TowerState.ENERGIZE ) {
            } else if( towerState == TowerState.SHOOT ) {
                _cooldownProgress.GetComponent<Renderer>().material.SetFloat( "_Process", 0 );
                _cooldownProgress.GetComponent<Renderer>().material.SetColor( "_Color", GameTheming.towerColorProgressBarShooting );
                Color col = _shotBlur.GetComponent<SpriteRenderer>().color;
                // Alpha fades from 1 to 0 as _shootTimer runs from the shot live time down to
                // zero.
                _shotBlur.GetComponent<SpriteRenderer>().color = new Color( col.r, col.g, col.b, _shootTimer / gameParameters.towerShotLiveTime );
            }
        }

        void UpdateTimers( int playersInRange ) {
            if( towerState == TowerState.BUILD ) {
                // With no player in range, a build time of 5 takes 20 seconds; with 2 players it
                // takes 2.5 seconds.
                float speed = playersInRange == 0 ? 0.25f : playersInRange;  // just some small build speed when no player in range
                _buildTimer -= Time.deltaTime * speed;
            } else if( towerState == TowerState.COOLDOWN ) {
                // Each player in range adds one to the rate, so a cooldown of 15 lasts 5 seconds
                // with 2 players present.
                _cooldownTimer -= Time.deltaTime * ( playersInRange + 1 );
            } else if( towerState == TowerState.ENERGIZE ) {
                _energizeTimer = -1;
            } else if( towerState == TowerState.SHOOT ) {
                _shootTimer -= Time.deltaTime;
            }
        }

        [ClientRpc] void RpcPlayShotSound() {
            AudioManager.Instance.PlaySound( shotSound );
        }

        // Default Unity functions
        void Update() {
            // Players destroyed without a trigger exit are dropped here before the count is used.
            playersInRange.RemoveAll( player => player == null );
            _speedText.GetComponent<TextMesh>().text = "x" + playersInRange.Count.ToString();
            UpdateTimers( playersInRange.Count );
            UpdateUI();
            // Non-UI stuff (not effected by low tick rate)
            if( isServer ) {
                UpdateStateLogic();
            }
        }
    }

} // namespace Geoglyph.Game
