/*
 * On click, scans objects tagged Player for the one owned by this client, asks it to vote for
 * action mode and stops there; if no local player is found, nothing happens.
 */
using UnityEngine;
using UnityEngine.UI;
using Geoglyph.Game;


public class ButtonSkipExploration : MonoBehaviour {
	public GameObject menuCanvas;

	public void OnClick() {
		var players = GameObject.FindGameObjectsWithTag("Player");
		foreach( var player in players ) {
			if( player.GetComponent<Geoglyph.Game.Player>().isLocalPlayer ) {
				player.GetComponent<Geoglyph.Game.Player>().CallCmdVoteActionMode(player);
				break;
			}
		}
	}
}
