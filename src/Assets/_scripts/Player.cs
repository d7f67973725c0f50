/*
 * Represents one participant in a networked session, with the server holding the player's
 * position, email, score and tower count while the owning client sends requests through commands.
 * The local instance polls the device location each frame and sends it when it has moved far
 * enough; the server turns it into a map position relative to the session center. Score, tower
 * count and nickname are SyncVars, and their hooks refresh the name label and the local player's
 * UI. Setup runs in two stages: SetupPlayer on client and server, then OnStartLocalPlayer
 * reconfigures the owning instance. A double tap on the map sends a ping, and the command methods
 * forward votes, path syncing and tower placement to server systems.
 */
using System;
using Geoglyph.Game;
using Geoglyph.Location;
using Geoglyph.Medal;
using Geoglyph.Notification;
using Geoglyph.Ping;
using Geoglyph.Score;
using Geoglyph.Viewport;
using Geoglyph.Session;
using Geoglyph.Framework;
using Lean;
using UnityEngine;
using UnityEngine.Networking;

namespace Geoglyph.Game
{
    public class Player : NetworkBehaviour
    {
        ///////////////////////////////////////////////////////////////////////////
        // Public //
        ////////////

        /// <summary>
        /// The player's Email.
        /// </summary>
        public string Email { get; private set; }

        [Command]
        public void CmdRequestPathsSync()
        {
            GameObject map = GameObject.FindWithTag("Map");
            StartCoroutine(map.GetComponent<Map>().DelayedSyncPaths(gameObject));
        }

        [Command]
        public void CmdSetEmail(string email)
        {
            // Email is not a SyncVar, so this value exists only in the server's copy of the
            // player.
            this.Email = email;
        }

        [Command]
        public void CmdVoteActionMode(GameObject initiator)
        {
            GameManager.Instance.voteManager.OnActionModeVote(initiator);
        }

        [Command]
        public void CmdVoteStay()
        {
            GameManager.Instance.voteManager.OnActionVoteQuit();
        }
 
        /// <summary>
        /// With a hook set, the hook itself must store the incoming value, which is why each hook
        /// below assigns its field first.
        /// </summary>
        [SyncVar(hook = "OnNicknameChanged")]
        public string nickname;

        [SyncVar(hook = "OnScoreChanged")]
        public int score;

        [SyncVar(hook = "OnAvailableTowersChanged")]
        public int availableTowers;

        /// <summary>
        /// Minimum geodetic distance between location updates sent to the server, compared in
        /// Update against lastSentLocation.
        /// </summary>
        public float distanceThresh = 0.1f;
        public Location.LocationData lastSentLocation;

        public GameObject towerPrefab;
        public GameObject newScannerRange;
        public GameUiHandler gameUiHandler;
        public TextMesh nicknameText;
        public GameObject playerSprite;
        public GameObject otherPlayerSprite;
        public GameObject playerHalo;

        public Color localPlayerColor;
        
        public GameObject overviewIcon;

        //server side logic

        [HideInInspector] public ScoreSystem scoreSystem;

        [Client]
        void OnNicknameChanged(string newNickname)
        {
            // Assigned here because a SyncVar with a hook is not stored automatically; without
            // this the field would keep its old value on clients.
            this.nickname = newNickname;
            Debug.Log("[Client] OnNicknameChanged: " + this.nickname);
            nicknameText.text = newNickname;
        }

        [Client]
        void OnScoreChanged(int newScore)
        {
            this.score = newScore;
            // Only the owning client shows its score, so remote players' changes are stored but
            // not displayed.
            if (isLocalPlayer)
            {
                gameUiHandler.SetScore(this.score.ToString());
            }
        }

        [Client]
        void OnAvailableTowersChanged(int newAvailableTowers)
        {
            this.availableTowers = newAvailableTowers;
            Debug.Log("[Client] OnAvailableTowersChanged: " + this.availableTowers);
            if (isLocalPlayer)
            {
                this.gameUiHandler.SetNumberTowers(this.availableTowers);
            }
        }



        [Command]
        void CmdChangeLocation(float lat, float lon)
        {
            // Offsets from the session center in degrees are scaled to meters, giving y as meters
            // north and x as meters east; a point north-east of the center gets positive x and y.
            float meterLat = (lat - GameManager.Instance.gameParameters.sessionCenterLatitude) 
                                * Geodesics.MeterPerLatitude();

            // Longitude uses the player's latitude because the length of a degree of longitude
            // shrinks away from the equator.
            float meterLon = (lon - GameManager.Instance.gameParameters.sessionCenterLongitude) 
                                * Geodesics.MeterPerLongtitude(lat);

            transform.position = new Vector3(meterLon, meterLat, 0.0f);
        }

        [Command]
        void CmdSendPing(Vector3 worldPos){
            PingSystem.SendPing(worldPos, this.nickname);
        }

        // Server
        [Command]
        public void CmdSpawnTower()
        {
            // Rejects placement once the player's allowance, set from towersPerPlayer in
            // SetupPlayer, is used up, and tells the player why.
            if(this.availableTowers <= 0){
                Debug.Log("Player.CmdSpawnTower no more towers available");
                NotificationSystem.Send(gameObject,NotificationSystem.Type.NoScannersAvailable);
                return;
            }


            GameObject[] Towers = GameObject.FindGameObjectsWithTag("Tower");
            foreach(GameObject Tower in Towers){
                float distance = (Tower.transform.position - gameObject.transform.position).magnitude;
                Debug.Log("tower-distance:" + distance);
                // Two towers must be at least twice the range apart so their ranges cannot
                // overlap; with towerRange 5, a tower 9 units away blocks placement because 9 <
                // 10.
                if(distance < 2.0f * GameManager.Instance.gameParameters.towerRange){
                    Debug.Log("Player.CmdSpawnTower towers too close");
                    NotificationSystem.Send(gameObject,NotificationSystem.Type.ScannerToClose);
                    return;
                }
            }

            GameObject towerGameObject = Instantiate<GameObject>(towerPrefab, transform.position, Quaternion.identity);
            TowerHandler handler = towerGameObject.GetComponent<TowerHandler>();
            handler.SetupTower(gameObject);
            NetworkServer.Spawn(towerGameObject);

            //ui infos

            this.availableTowers -= 1;

            //tell game manager towers are spawnt, possibiliy ending bonus round
            GameManager.Instance.TowerSpawned();

            Debug.Log("[Server] CmdSpawnChildObject at " + gameObject.transform.position);
        }

        [Client]
        public void ShowNewScannerRange(){
            newScannerRange.SetActive(true);
        }
        [Client]
        public void HideNewScannerRange(){
            newScannerRange.SetActive(false);
        }


        public override void OnStartLocalPlayer()
        {
            if (isLocalPlayer)
            {
                playerSprite.SetActive(true);
                otherPlayerSprite.SetActive(false);

                playerHalo.GetComponent<SpriteRenderer>().color = GameTheming.localPlayerHaloColor;
                // A higher render queue draws later, so the scanner ring (3600) draws over the
                // halo (3500).
                playerHalo.GetComponent<Renderer>().material.renderQueue = 3500; 

                overviewIcon.GetComponent<SpriteRenderer>().color = localPlayerColor;
               
                newScannerRange.GetComponent<MeshFilter>().sharedMesh = RingMeshGenerator.mesh();
                newScannerRange.GetComponent<Renderer>().material.renderQueue = 3600; 
                // The ring is scaled by towerRange so the preview matches the area a tower placed
                // here would cover.
                newScannerRange.transform.localScale = Vector3.one * GameManager.Instance.gameParameters.towerRange;

                HideNewScannerRange();

                // The UI handler is looked up only for the local player; the hooks use it only
                // when isLocalPlayer is true.
                gameUiHandler = GameObject.FindWithTag("GameCanvas").GetComponent<GameUiHandler>();
                this.gameUiHandler.SetNumberTowers(this.availableTowers);
                
                Camera.main.GetComponent<CameraController>().RegisterPlayer(gameObject);

                Location.LocationData initialLocation = LocationManager.Instance.Location;
                CmdChangeLocation(initialLocation.latitude, initialLocation.longitude);
                // Storing the sent location gives Update its baseline, so the first check measures
                // movement from the start position.
                lastSentLocation = initialLocation;

                Debug.Log("Player.OnStartLocalPlayer startLocation:" + initialLocation);

                CmdSetEmail(SessionData.Instance.LoginToken.email);

                // LeanTouch's tap event is static, so the subscription has to be removed in
                // OnDestroy or the event would keep calling this destroyed player.
                LeanTouch.OnFingerTap += OnFingerTap;

            }
        }

        void OnDestroy()
        {
            LeanTouch.OnFingerTap -= OnFingerTap;
        }

        private void SetupPlayer()
        {
            // Shared setup for server and client; on a host both OnStartServer and OnStartClient
            // call it.
            this.nicknameText.text = this.nickname;

            this.availableTowers = GameManager.Instance.gameParameters.towersPerPlayer;

            // Every instance starts with the other-player sprite; OnStartLocalPlayer swaps them
            // for the owning client.
            this.playerSprite.SetActive(false);
            this.otherPlayerSprite.SetActive(true);

            // Random.Range with ints excludes the upper bound, giving 0 to 5; index 0 falls to the
            // else branch, so each of the six colors is equally likely. The choice is made
            // separately on each machine, so colors can differ between clients, and the local
            // player's halo is replaced in OnStartLocalPlayer.
            var haloColorIndex = UnityEngine.Random.Range(0, 6);
            Color haloColor;
            if (haloColorIndex == 1)
            {
                haloColor =  GameTheming.playerHaloColor1;
            }
            else if (haloColorIndex == 2){
                haloColor = GameTheming.playerHaloColor2;
            }
            else if (haloColorIndex == 3){
                haloColor = GameTheming.playerHaloColor3;
            }
            else if (haloColorIndex == 4){
                haloColor = GameTheming.playerHaloColor4;
            }
            else if (haloColorIndex == 5){
                haloColor = GameTheming.playerHaloColor5;
            }else{
                haloColor = GameTheming.playerHaloColor6;
            }

            this.playerHalo.GetComponent<SpriteRenderer>().color = haloColor;

            var viewportIntersectionHandler =
                GetComponent<ViewportIntersectionHandler>(); 

            viewportIntersectionHandler.viewport =
                Camera.main.GetComponent<PlayerViewportSystem>();
            viewportIntersectionHandler.enabled = true;
        }

        public override void OnStartClient()
        {
            this.SetupPlayer();
        }

        public override void OnStartServer()
        {

            SetupPlayer(); 

            // Score generation exists only on the server, which keeps the score that reaches
            // clients through the SyncVar.
            this.scoreSystem = new ScoreSystem(gameObject);
            this.scoreSystem.RunScoreGeneration();
        }

        void Update()
        {

            // Only the owning client reads the device location; other instances receive their
            // position from the server.
            if(isLocalPlayer)
            {
                Location.LocationData newLocation = LocationManager.Instance.Location;
                // lastSentLocation changes only when an update is sent, so small movements add up
                // until the total distance passes distanceThresh.
                if(Geodesics.GeodeticDistance(newLocation,this.lastSentLocation) > this.distanceThresh)
                {
                    CmdChangeLocation(newLocation.latitude, newLocation.longitude);
                    this.lastSentLocation = newLocation;
                }
              
            }
        }


        private void OnFingerTap(LeanFinger finger)
        {
            // Did we tap any GUI?
            if (finger.IsOverGui == true)
            {
                return;
            }

            // Only double taps send a ping, so single taps used for other gestures are ignored.
            if (finger.TapCount != 2)
            {
                return;
            }

            var screenPosition = finger.ScreenPosition;

            // Get the world position of the screen position
            var worldPosition = Camera.main.ScreenToWorldPoint(screenPosition);
            // Z is set to 0 so the ping lies on the map plane and not at the camera's depth.
            worldPosition.z = 0.0f;

            CmdSendPing(worldPosition);

        }

        /// <summary>
        /// Sends CmdVoteActionMode to the server (UNET's generated call); with no transport, the command runs at once.
        /// </summary>
        public void CallCmdVoteActionMode(GameObject initiator)
        {
            // Without an active client there is no connection to send the command over, so the
            // call logs an error and stops.
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdVoteActionMode called on server.");
                return;
            }
            CmdVoteActionMode(initiator);
        }

        /// <summary>
        /// Sends CmdVoteStay to the server (UNET's generated call); with no transport, the command runs at once.
        /// </summary>
        public void CallCmdVoteStay()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdVoteStay called on server.");
                return;
            }
            CmdVoteStay();
        }

        /// <summary>
        /// Sends CmdSpawnTower to the server (UNET's generated call); with no transport, the command runs at once.
        /// </summary>
        public void CallCmdSpawnTower()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdSpawnTower called on server.");
                return;
            }
            CmdSpawnTower();
        }

        /// <summary>
        /// The synced score (UNET's generated setter).
        /// </summary>
        public int Networkscore
        {
            get
            {
                return score;
            }
            set
            {
                // On a host the local client gets no sync message for its own change, so the hook
                // is called directly; the guard stops it from running again if the hook writes the
                // value.
                if (NetworkServer.localClientActive && !base.syncVarHookGuard)
                {
                    base.syncVarHookGuard = true;
                    this.OnScoreChanged(value);
                    base.syncVarHookGuard = false;
                }
                // SetSyncVar stores the value and marks this SyncVar's bit (2) in the dirty mask
                // so the next update sends it to clients.
                base.SetSyncVar<int>(value, ref score, 2u);
            }
        }

        /// <summary>
        /// The synced number of available towers (UNET's generated setter).
        /// </summary>
        public int NetworkavailableTowers
        {
            get
            {
                return availableTowers;
            }
            set
            {
                if (NetworkServer.localClientActive && !base.syncVarHookGuard)
                {
                    base.syncVarHookGuard = true;
                    this.OnAvailableTowersChanged(value);
                    base.syncVarHookGuard = false;
                }
                // Uses dirty bit 4, separate from score's bit 2, so each variable is sent only
                // when it changes.
                base.SetSyncVar<int>(value, ref availableTowers, 4u);
            }
        }
    }
}
