/*
 * Hides an optional buttons object, then asks the player to confirm a return to the menu with its
 * own localized message, and disconnects the client only when the dialog is accepted.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Geoglyph.Network;


public class ButtonBackToMenuNoProgress: MonoBehaviour {
	[Header("Hide")]
	public GameObject buttons;

	public void OnClick() {
		if( buttons != null ) {
			buttons.SetActive(false);
		}
		var message = ScriptLocalization.Get( "DIALOG_BACK_TO_MENU_NO_PROGRESS", false, 0 );
		ConfirmDialog.Show( message, DialogOk, null );
	}

	private void DialogOk() {
		GeoglyphLobbyManager.DisconnectClient( true );
	}
}
