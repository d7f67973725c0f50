/*
 * Base for lobby hooks, with an empty virtual callback that subclasses override to link lobby and
 * game players.
 */
using UnityEngine.Networking;
using UnityEngine;
using Geoglyph.Session;
using Geoglyph.Framework;

namespace Geoglyph.Network
{
    public abstract class LobbyHook : MonoBehaviour
    {
        public virtual void OnLobbyServerSceneLoadedForPlayer(UnityEngine.Networking.NetworkManager manager, GameObject lobbyPlayer, GameObject gamePlayer)
        {

        }
    }
}
