/*
 * Each click flips the buttons object between shown and hidden.
 */
using UnityEngine;
using UnityEngine.UI;


public class DropDownMenu : MonoBehaviour {
	public GameObject buttons;

	public void OnClick() {
		buttons.SetActive(!buttons.activeSelf);
	}
}
