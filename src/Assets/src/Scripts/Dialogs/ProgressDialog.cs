using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A message shown while something runs; one at a time.
/// </summary>
public class ProgressDialog : MonoBehaviour
{
    private static ProgressDialog _current;

    /// <summary>Shows the message.</summary>
    public Text messageText;

    /// <summary>
    /// Opens the dialog with the message, or shows the message in the one already open.
    /// </summary>
    public static void Show(string message)
    {
        if (_current == null)
        {
            var dialog = Instantiate(Resources.Load("Prefabs/Dialogs/ProgressDialog")) as GameObject;
            _current = dialog.GetComponent<ProgressDialog>();
        }
        _current.messageText.text = message;
    }

    /// <summary>
    /// Closes the open dialog, if any.
    /// </summary>
    public static void Hide()
    {
        if (_current != null)
        {
            Destroy(_current.gameObject);
            _current = null;
        }
    }
}
