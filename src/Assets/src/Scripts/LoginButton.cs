/*
 * Runs the login flow. Both fields must be filled before a warning screen appears. Accepting the
 * warning checks the client version against the server, saves the credentials and logs in. A
 * success stores the session token, email and nickname in SessionData and loads MainMenu. A
 * failure closes the warning and progress dialogs and shows the server message.
 */
using UnityEngine;
using UnityEngine.UI;
using Geoglyph;
using Geoglyph.Django;
using Geoglyph.Framework;
using Geoglyph.Session;
using I2.Loc;


public class LoginButton : MonoBehaviour {

    public Button acceptButton;
    public InputField emailField;
    public GameObject loginScreen;
    public InputField passwordField;
    public GameObject warningScreen;
	
	public void OnClick()
    {
        if (string.IsNullOrEmpty(emailField.text) || string.IsNullOrEmpty(passwordField.text))
        {
            InfoDialog.Show(ScriptLocalization.Get("DIALOG_EMAIL_OR_PASSWORD_MISSING"));
        }
        else
        {
            warningScreen.SetActive(true);
            // The accept handler is attached here instead of in the inspector, so accepting the
            // warning only takes effect after a login was requested.
            acceptButton.onClick.AddListener(OnWarningAccept);
        }
    }

    void OnWarningAccept()
    {
        // All listeners are removed first, so the handler runs once per login attempt, and the
        // next OnClick adds it fresh instead of stacking a second copy.
        acceptButton.onClick.RemoveAllListeners();

        int localVersion = PersistentSingleton<SessionManager>.Instance.geoglyphVersion;
        DjangoService.CheckVersion(localVersion, (ok, newVersion) =>
        {
            if (ok)
            {
                ProgressDialog.Show(ScriptLocalization.Get("DIALOG_LOGGING_IN"));
                
                // The saved values are read back into the fields by LoginInputInitializer on the
                // next load.
                PlayerPrefs.SetString("email", emailField.text);
                PlayerPrefs.SetString("password", passwordField.text);

                DjangoService.LoginPlayer(emailField.text, passwordField.text, OnLoginRequestResponse);
            }
            else
            {
                // The localized format takes the server's newer version as {0} and the local
                // version as {1}.
                string msg = string.Format(ScriptLocalization.Get("DIALOG_NEWER_VERSION_AVAILABLE"), newVersion, localVersion);
                InfoDialog.Show(msg);
            }
        });
    }

    void OnLoginRequestResponse(bool ok, string message, string nickname)
    {
        Debug.Log(ok ? "Login succeeded" : message);
        
        if (ok) {
            Debug.Log("Received session uid");
            // On success the message parameter carries the session token, not human-readable text.
            Singleton<SessionData>.Instance.LoginToken.sessionToken = message;
            Singleton<SessionData>.Instance.LoginToken.email = emailField.text;
            Singleton<SessionData>.Instance.LoginToken.nickname = nickname;
            
            Application.LoadLevel("MainMenu");
        }
        else
        {
            warningScreen.SetActive(false);
            ProgressDialog.Hide();
            InfoDialog.Show(message);
        }
    }
}
