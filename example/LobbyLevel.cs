// The Lobby level as the scene holds it: the lobby manager, the lobby canvas with its players panel, the game manager.
using Geoglyph.Game;
using Geoglyph.Network;
using Geoglyph.Votes;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Geoglyph.Host
{
    /// <summary>
    /// Builds the Lobby scene, using Manager for the lobby manager, which the Login scene also
    /// builds.
    /// </summary>
    static class LobbyLevel
    {
        /// <summary>The lobby manager with its hook, as the Login and Lobby scenes hold it.</summary>
        public static void Manager()
        {
            var go = Ui.Root("LobbyManager");
            Ui.Add<GeoglyphLobbyManager>(go, m =>
            {
                // The lobby player prefab is passed as its NetworkLobbyPlayer component, while the
                // game player prefab is passed as a GameObject.
                m.lobbyPlayerPrefab = Prefabs.LobbyPlayer.GetComponent<NetworkLobbyPlayer>();
                m.gamePlayerPrefab = Prefabs.Player;
                // These scene names must match the names Program registers with
                // Engine.RegisterLevel, which are "Lobby" and "Game".
                m.lobbyScene = "Lobby";
                m.playScene = "Game";
            });
            Ui.Add<GeoglyphLobbyHook>(go);
        }

        public static void Build()
        {
            // The manager is created before the buttons whose delegates reach it through
            // GeoglyphLobbyManager.Instance.
            Manager();

            var canvas = Ui.Root("LobbyCanvas", "Lobby");
            var title = Ui.Text(canvas, "LobbyTitle");
            // Only a tag is set on the players panel; no component here keeps a reference to it.
            Ui.Rect(canvas, "PlayersPanel", 1000, 1200).tag = "PlayersPanel";
            // The ready handler colours the confirmed state green and the unconfirmed state white.
            var ready = Ui.Button<LobbyReadyHandler>(canvas, "ReadyButton", r => r.ToggleReady, r =>
            {
                r.confirmedColor = Color.green;
                r.unconfirmedColor = Color.white;
            });
            var back = Ui.Button(canvas, "LobbyBackButton", () => GeoglyphLobbyManager.DisconnectClient(true));
            // The host, server and client buttons share one panel, which LobbyCanvasSetup receives
            // as networkControlButtons. The server button starts with the argument "local".
            var network = Ui.Panel(canvas, "NetworkButtons", false);
            Ui.Button(network, "HostButton", () => GeoglyphLobbyManager.Instance.StartHost());
            Ui.Button(network, "ServerButton", () => GeoglyphLobbyManager.Instance.DoStartServer("local"));
            Ui.Button(network, "ClientButton", () => GeoglyphLobbyManager.Instance.DoStartClient());
            Ui.Add<LobbyCanvasSetup>(canvas, s =>
            {
                s.panelTitle = title;
                s.readyHandler = ready;
                s.backButton = back.gameObject;
                s.networkControlButtons = network;
            });

            // The vote manager is added before the game manager so that the same instance can be
            // assigned as its voteManager.
            var manager = Ui.Root("GameManager");
            var votes = Ui.Add<VoteManager>(manager);
            Ui.Add<GameManager>(manager, g =>
            {
                g.gameOverPrefab = Prefabs.GameOver;
                g.spawnPointPrefab = Prefabs.SpawnPoint;
                g.treasurePrefab = Prefabs.Treasure;
                g.voteManager = votes;
                g.actionTheme = new AudioClip();
            });
        }
    }
}
