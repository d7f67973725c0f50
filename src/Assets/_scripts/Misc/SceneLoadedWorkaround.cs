using Geoglyph.Network;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

public class SceneLoadedWorkaround : NetworkBehaviour
{
    void Start()
    {
        // Inform the Geoglyph lobby that the scene has been loaded
        GeoglyphLobbyManager lManager = GeoglyphLobbyManager.Instance;
        if (lManager && lManager.IsClientConnected())
        {
            // Reminder: this only works because PlayerId >= 64 (see LobbyManager)
            short playerId = lManager.client.connection.playerControllers[0].playerControllerId;
            IntegerMessage msg = new IntegerMessage((int)playerId);
            lManager.client.Send(MsgType.LobbySceneLoaded, msg);
        }
    }
}
