using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A message with an OK button that closes it.
/// </summary>
public class InfoDialog : MonoBehaviour
{
    /// <summary>Shows the message.</summary>
    public Text messageText;

    /// <summary>Closes the dialog.</summary>
    public Button okButton;

    /// <summary>
    /// Opens a new dialog with the message.
    /// </summary>
    public static void Show(string message)
    {
        var dialog = Instantiate(Resources.Load("Prefabs/Dialogs/InfoDialog")) as GameObject;
        var info = dialog.GetComponent<InfoDialog>();
        info.messageText.text = message;
        info.okButton.onClick.AddListener(() => Destroy(dialog));
    }
}
