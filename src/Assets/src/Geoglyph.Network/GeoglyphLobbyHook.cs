using UnityEngine;
using UnityEngine.Networking;
using Geoglyph.Game;

namespace Geoglyph.Network
{
    /// <summary>
    /// Gives the game player its lobby player's nickname.
    /// </summary>
    public class GeoglyphLobbyHook : LobbyHook
    {
        /// <summary>
        /// Copies the nickname from the lobby player to the game player.
        /// </summary>
        public override void OnLobbyServerSceneLoadedForPlayer(NetworkManager manager, GameObject lobbyPlayer, GameObject gamePlayer)
        {
            gamePlayer.GetComponent<Player>().nickname = lobbyPlayer.GetComponent<GeoglyphLobbyPlayer>().nickname;
        }
    }
}
