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
        /// The lobby canvas, kept across levels; hidden while no lobby is shown.
        /// </summary>
        private GameObject _lobbyCanvas;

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
        /// Shows the lobby canvas again when the client enters a lobby.
        /// </summary>
        public override void OnLobbyClientEnter()
        {
            if (_lobbyCanvas == null)
                _lobbyCanvas = GameObject.FindWithTag("Lobby");
            if (_lobbyCanvas != null)
                _lobbyCanvas.SetActive(true);
        }

        /// <summary>
        /// Hides the lobby canvas when the client leaves.
        /// </summary>
        public override void OnStopClient()
        {
            if (_lobbyCanvas != null)
                _lobbyCanvas.SetActive(false);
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
