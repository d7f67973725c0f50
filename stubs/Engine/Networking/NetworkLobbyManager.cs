// Stand-in for UNET's NetworkLobbyManager and NetworkLobbyPlayer (UnityEngine.Networking): lobby, ready-up, game players.
using System.Linq;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
    /// <summary>Gives connected clients lobby players and, in the play scene, game players.</summary>
    public class NetworkLobbyManager : NetworkManager
    {
        /// <summary>Made for each client connected in the lobby scene.</summary>
        public NetworkLobbyPlayer lobbyPlayerPrefab;

        /// <summary>Made for each client that loaded the play scene.</summary>
        public GameObject gamePlayerPrefab;

        /// <summary>The lobby's scene.</summary>
        public string lobbyScene;

        /// <summary>The scene loaded when every lobby player is ready.</summary>
        public string playScene;

        /// <summary>Called before the game player replaces the lobby player; false keeps the lobby player.</summary>
        public virtual bool OnLobbyServerSceneLoadedForPlayer(GameObject lobbyPlayer, GameObject gamePlayer)
        {
            return true;
        }

        /// <summary>Called on the client when it enters the lobby.</summary>
        public virtual void OnLobbyClientEnter() { }

        internal override void ServerCheckPlayers()
        {
            var c = NetworkClient.local;
            if (c == null || !c.isConnected || c.connection.playerControllers.Count > 0 || lobbyPlayerPrefab == null)
                return;
            if (!string.IsNullOrEmpty(lobbyScene) && Application.loadedLevelName != lobbyScene)
                return;
            var player = Instantiate(lobbyPlayerPrefab.gameObject);
            DontDestroyOnLoad(player);
            NetworkServer.ReplacePlayerForConnection(c.connection, player, 0);
            OnLobbyClientEnter();
        }

        internal void CheckReadyToBegin()
        {
            if (!NetworkServer.active || (!string.IsNullOrEmpty(lobbyScene) && Application.loadedLevelName != lobbyScene))
                return;
            var players = NetworkServer.connections.SelectMany(c => c.playerControllers)
                .Select(p => p.gameObject == null ? null : p.gameObject.GetComponent<NetworkLobbyPlayer>()).ToList();
            if (players.Count > 0 && players.All(p => p != null && p.readyToBegin))
                ServerChangeScene(playScene);
        }

        internal override void OnServerMessage(NetworkMessage msg)
        {
            if (msg.msgType != MsgType.LobbySceneLoaded)
                return;
            var id = (short)msg.ReadMessage<IntegerMessage>().value;
            var pc = msg.conn.playerControllers.Find(p => p.playerControllerId == id);
            if (pc == null || pc.gameObject == null || pc.gameObject.GetComponent<NetworkLobbyPlayer>() == null || gamePlayerPrefab == null)
                return;
            var gamePlayer = Instantiate(gamePlayerPrefab);
            if (OnLobbyServerSceneLoadedForPlayer(pc.gameObject, gamePlayer))
                NetworkServer.ReplacePlayerForConnection(msg.conn, gamePlayer, id);
        }
    }

    /// <summary>A client's player in the lobby; it lasts into the play scene.</summary>
    public class NetworkLobbyPlayer : NetworkBehaviour
    {
        /// <summary>True once the player said it is ready.</summary>
        public bool readyToBegin;

        /// <summary>Marks the player ready; the game starts when all are.</summary>
        public void SendReadyToBeginMessage()
        {
            SetReady(true);
        }

        /// <summary>Marks the player not ready.</summary>
        public void SendNotReadyToBeginMessage()
        {
            SetReady(false);
        }

        void SetReady(bool ready)
        {
            readyToBegin = ready;
            var lobby = NetworkManager.singleton as NetworkLobbyManager;
            if (lobby != null)
                lobby.CheckReadyToBegin();
        }
    }
}
