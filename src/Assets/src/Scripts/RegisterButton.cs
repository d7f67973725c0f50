/*
 * Validates the registration form and sends it to the server. On success, it saves the credentials
 * to PlayerPrefs, copies them into the login fields and switches to the login screen.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class RegisterButton : MonoBehaviour
{
    public GameObject loginScreen;
    public GameObject registerScreen;
    public InputField loginEmail;
    public InputField loginPassword;
    public InputField emailField;
    public InputField nicknameField;
    public InputField passwordField;

    public void OnClick()
    {
        string email = emailField.text;
        string nickname = nicknameField.text;
        string password = passwordField.text;

        // Empty or null fields are checked first. Then any nickname of 21 or more characters is
        // refused. Only a form that passes both checks is sent.
        if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(nickname) || string.IsNullOrEmpty(password))
        {
            InfoDialog.Show(ScriptLocalization.Get("DIALOG_EMAIL_NICK_OR_PASSWORD_MISSING"));
        }
        else if (nickname.Length > 20)
        {
            InfoDialog.Show(ScriptLocalization.Get("DIALOG_NICKNAME_TOO_LONG"));
        }
        else
        {
            Debug.Log("Register user " + email + " - " + nickname);
            Geoglyph.Django.DjangoService.RegisterPlayer(email, nickname, password, OnRegisterResponse);
        }
    }

    private void OnRegisterResponse(bool ok, string message){
        Debug.Log("Register response: " + ok + "; Message: " + message);
        // The server message is shown whether or not registration succeeded.
        InfoDialog.Show(message);
        
        if (ok) {
            // The values are read from the form fields again, so these are the values stored under
            // "email" and "password".
            PlayerPrefs.SetString("email", emailField.text);
            PlayerPrefs.SetString("password", passwordField.text);

            loginEmail.text = emailField.text;
            loginPassword.text = passwordField.text;
            loginScreen.SetActive(true);
            registerScreen.SetActive(false);
        }
    }
}
