/*
 * Asks the player to confirm a return to the menu with a localized dialog, and disconnects the
 * client only when the dialog is accepted.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Geoglyph.Network;


// with progress
public class ButtonBackToMenu : MonoBehaviour {
	public void OnClick() {
		var message = ScriptLocalization.Get( "DIALOG_BACK_TO_MENU", false, 0 );
		ConfirmDialog.Show( message, DialogOk, null );
	}

	private void DialogOk() {
		GeoglyphLobbyManager.DisconnectClient( true );
	}
}
