/*
 * Fills the dropdown with the localization manager's languages in alphabetical order and
 * preselects the language saved under the language key in player prefs. When the selection
 * changes, it applies the chosen language if the manager has it and saves the choice.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using I2.Loc;


public class DropdownLanguage : MonoBehaviour {
	string[] _languages;

	void Start() {
		Dropdown _dropdown = GetComponent<Dropdown>();
		_languages = LocalizationManager.GetAllLanguages().ToArray();
		Array.Sort( _languages );

		var dropOptions = new List<Dropdown.OptionData>();
		foreach( var language in _languages ) {
			dropOptions.Add(new Dropdown.OptionData(language));
		}
		_dropdown.options = dropOptions;
		if ( PlayerPrefs.HasKey( "language" ) ) {
			string currentLanguage = PlayerPrefs.GetString( "language" );
			// FindIndex returns -1 when the saved name is missing from the list.
			_dropdown.value = Array.FindIndex( _languages, s => s == currentLanguage );
		}
	}

	public void OnValueChanged( int index ) {
		// The index maps straight into _languages because the options were built from the sorted
		// array in the same order.
		var newValue = _languages[index];
		if( LocalizationManager.HasLanguage( newValue, true, true ) ) {
			LocalizationManager.CurrentLanguage = newValue;
		}
		// The choice is saved even if HasLanguage rejects it, so Start preselects it on the next
		// launch.
		PlayerPrefs.SetString( "language", newValue );
		PlayerPrefs.Save();
	}
}
