/*
 * Hides the given buttons and asks for confirmation; on OK the client disconnects and the
 * application quits.
 */
using UnityEngine;
using Geoglyph.Network;


public class ButtonQuit : MonoBehaviour {
	public GameObject buttons;

	public void OnClick() {
		buttons.SetActive(false);
		var message = I2.Loc.ScriptLocalization.Get( "DIALOG_BACK_TO_MENU_NO_PROGRESS", false, 0 );
		ConfirmDialog.Show( message, DialogOk, null );
	}

	private void DialogOk() {
		GeoglyphLobbyManager.DisconnectClient( false );
		Application.Quit();
	}
}
