// The game's lobby manager: starts and stops server and client, hands lobby data to the game players.
using UnityEngine;
using UnityEngine.Networking;
using Geoglyph.Django;

namespace Geoglyph.Network
{
    /// <summary>
    /// The lobby manager (lobby scene "Lobby", play scene "Game").
    /// </summary>
    public class GeoglyphLobbyManager : NetworkLobbyManager
    {
        /// <summary>
        /// Sets the scenes' defaults (lobby "Lobby", play "Game").
        /// </summary>
        public GeoglyphLobbyManager()
        {
            lobbyScene = "Lobby";
            playScene = "Game";
        }

        /// <summary>
        /// The running lobby manager, or null.
        /// </summary>
        public static GeoglyphLobbyManager Instance
        {
            get { return NetworkManager.singleton as GeoglyphLobbyManager; }
        }

        /// <summary>
        /// Starts the game server and reports this instance idle to the backend.
        /// </summary>
        public void DoStartServer(string serverId)
        {
            StartServer();
            DjangoService.ReportServerStatus(serverId, true);
            Debug.Log("[Server] Started game server " + serverId + " on port " + networkPort);
        }

        /// <summary>
        /// Connects to the server at networkAddress:networkPort.
        /// </summary>
        public void DoStartClient()
        {
            StartClient();
        }

        /// <summary>
        /// Stops the client (and the server this process hosts) and, when toMenu, loads the main menu.
        /// </summary>
        public static void DisconnectClient(bool toMenu)
        {
            GeoglyphLobbyManager manager = Instance;
            if (manager != null)
            {
                if (NetworkServer.active)
                    manager.StopHost();
                else
                    manager.StopClient();
            }

            if (toMenu)
                Application.LoadLevel("MainMenu");
        }

        /// <summary>
        /// Lets the LobbyHook copy lobby data to the game player.
        /// </summary>
        public override bool OnLobbyServerSceneLoadedForPlayer(GameObject lobbyPlayer, GameObject gamePlayer)
        {
            LobbyHook hook = GetComponent<LobbyHook>();
            if (hook != null)
                hook.OnLobbyServerSceneLoadedForPlayer(this, lobbyPlayer, gamePlayer);
            return true;
        }
    }
}
