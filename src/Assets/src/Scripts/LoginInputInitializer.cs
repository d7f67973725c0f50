/*
 * Fills the login fields from PlayerPrefs, or leaves them empty when nothing was stored.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoginInputInitializer : MonoBehaviour {
    public InputField emailField;
    public InputField passwordField;

    void Awake()
    {
        emailField.text = PlayerPrefs.GetString("email", string.Empty);
        passwordField.text = PlayerPrefs.GetString("password", string.Empty);
    }
}
