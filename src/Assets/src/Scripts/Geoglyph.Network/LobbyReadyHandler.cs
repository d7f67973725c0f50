/*
 * Keeps the local player's ready flag. Each toggle flips the flag and sends it with a matching
 * colour to the local lobby player.
 */
using UnityEngine;
using UnityEngine.Networking;
using Geoglyph.Network;
using Geoglyph.Session;
using Geoglyph.Framework;

public class LobbyReadyHandler : MonoBehaviour {
    
    public Color confirmedColor;
    public Color unconfirmedColor;
    
    private bool _ready;

    void OnEnable()
    {
        _ready = false;
    }

    public void ToggleReady(){
        
        _ready = !_ready;

        // Only the first LobbyPlayer object whose isLocalPlayer is true gets the update. The loop
        // stops there.
        foreach (GameObject gb in GameObject.FindGameObjectsWithTag("LobbyPlayer"))
        {
            GeoglyphLobbyPlayer player = gb.GetComponent<GeoglyphLobbyPlayer>();

            if (player.isLocalPlayer)
            {
                player.SetReadyStatus(_ready, _ready ? confirmedColor : unconfirmedColor);
                break;
            }
        }
    }
}
