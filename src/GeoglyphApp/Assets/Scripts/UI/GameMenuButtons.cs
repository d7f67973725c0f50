/*
 * Switches the game menu among three views: the lobby canvas, the map and the more panel. Each
 * click handler shows its own view, hides the other views and hides its own button while showing
 * the buttons for the other two. Unassigned references are skipped. The lobby canvas is found by
 * tag and hidden in Start, so the click handlers can only reach it if that lookup succeeded.
 */
using UnityEngine;


public class GameMenuButtons : MonoBehaviour {
	public GameObject morePanel;
	public GameObject moreButton;
	public GameObject mapButton;
	public GameObject lobbyButton;
	private GameObject _lobbyCanvas;

	void Start() {
		// FindWithTag only returns active objects, so this must run while the lobby canvas is
		// still active.
		_lobbyCanvas = GameObject.FindWithTag("Lobby");
		if( _lobbyCanvas != null ) {
			_lobbyCanvas.SetActive(false);
		}
	}

	public void OnLobbyClick() {
		if( _lobbyCanvas ) {
			_lobbyCanvas.SetActive(true);
		}
		if( lobbyButton ) {
			lobbyButton.SetActive(false);
		}
		if( morePanel ) {
			morePanel.SetActive(false);		
		}
		if( mapButton ) {
			mapButton.SetActive(true);
		}
		if( moreButton ) {
			moreButton.SetActive(true);
		}
	}

	public void OnMapClick() {
		if( _lobbyCanvas ) {
			_lobbyCanvas.SetActive(false);
		}
		if( morePanel ) {
			morePanel.SetActive(false);		
		}
		if( lobbyButton ) {
			lobbyButton.SetActive(true);
		}
		if( moreButton ) {
			moreButton.SetActive(true);
		}
		if( mapButton ) {
			mapButton.SetActive(false);
		}
	}

	public void OnMoreClick() {
		if( _lobbyCanvas ) {
			_lobbyCanvas.SetActive(false);
		}
		if( lobbyButton ) {
			lobbyButton.SetActive(true);
		}
		if( morePanel ) {
			morePanel.SetActive(true);		
		}
		if( moreButton ) {
			moreButton.SetActive(false);
		}
		if( mapButton ) {
			mapButton.SetActive(true);
		}


	}
}
