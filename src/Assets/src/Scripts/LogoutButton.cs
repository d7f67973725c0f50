/*
 * Clicking returns to the Login scene. No session data is cleared here.
 */
using UnityEngine;

public class LogoutButton : MonoBehaviour {
    public void OnClick()
    {
        Application.LoadLevel("Login");
    }
}
