/*
 * Shows the logged-in user's nickname and email from the session singleton, and can collapse the
 * more panel, which restores the button layout GameMenuButtons uses outside the more view.
 */
using UnityEngine;
using UnityEngine.UI;
using Geoglyph.Framework;
using Geoglyph.Session;


public class GameMenuHandler : MonoBehaviour {
	public Text nickname;
	public Text email;
	public GameObject morePanel;
	public GameObject voteButton;

	void Start() {
		var session = Singleton<SessionData>.Instance;
		if( session != null ) {
			nickname.text = session.LoginToken.nickname;
			email.text = session.LoginToken.email;
		}
	}

	public void Collapse() {
		var buttons = GetComponentInChildren<GameMenuButtons>();
		// Acts only while the panel is open; this object or a child must have GameMenuButtons, or
		// the next lines throw.
		if( morePanel.activeSelf ) {
			morePanel.SetActive(false);
			buttons.moreButton.SetActive(true);
			buttons.mapButton.SetActive(false);
		}
	}
}
