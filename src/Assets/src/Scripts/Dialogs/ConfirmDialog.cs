using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A question with OK and Cancel buttons.
/// </summary>
public class ConfirmDialog : MonoBehaviour
{
    /// <summary>Shows the question.</summary>
    public Text messageText;

    /// <summary>Closes the dialog and confirms.</summary>
    public Button okButton;

    /// <summary>Closes the dialog and declines.</summary>
    public Button cancelButton;

    /// <summary>
    /// Opens a new dialog with the message; OK and Cancel close it and call their action (either may be null).
    /// </summary>
    public static void Show(string message, Action ok, Action cancel)
    {
        var dialog = Instantiate(Resources.Load("Prefabs/Dialogs/ConfirmDialog")) as GameObject;
        var confirm = dialog.GetComponent<ConfirmDialog>();
        confirm.messageText.text = message;
        confirm.okButton.onClick.AddListener(() => confirm.Close(ok));
        confirm.cancelButton.onClick.AddListener(() => confirm.Close(cancel));
    }

    private void Close(Action action)
    {
        Destroy(gameObject);
        if (action != null)
        {
            action();
        }
    }
}
