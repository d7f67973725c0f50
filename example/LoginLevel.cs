// The Login level as the scene holds it: session, location and lobby managers, the logo, login, register and warning screens.
using Geoglyph.Location;
using Geoglyph.Session;
using UnityEngine;
using UnityEngine.UI;

namespace Geoglyph.Host
{
    static class LoginLevel
    {
        public static void Build()
        {
            // The session and location managers are created before the lobby manager; all three
            // are root objects of this scene.
            Ui.Add<SessionManager>(Ui.Root("SessionManager"));
            Ui.Add<LocationManager>(Ui.Root("LocationManager"));
            LobbyLevel.Manager();

            var canvas = Ui.Root("LoginCanvas");
            // The logo is 1080 wide and holds two 400 by 200 images. The second starts at x =
            // -540, half the logo's width to the left.
            var logo = Ui.Rect(canvas, "Logo", 1080, 300);
            Ui.Rect(logo, "animImg1", 400, 200, typeof(Image));
            Ui.Rect(logo, "animImg2", 400, 200, typeof(Image)).transform.localPosition = new Vector3(-540, 0, 0);
            Ui.Add<LogoAnimation>(logo);

            // Login is the only one of the three screens built without false as the last argument.
            var login = Ui.Panel(canvas, "LoginScreen");
            var register = Ui.Panel(canvas, "RegisterScreen", false);
            var warning = Ui.Panel(canvas, "WarningScreen", false);

            // The login email and password fields are shared: the input initializer, the register
            // button and the login button all receive them.
            var email = Ui.Input(login, "LoginEmail");
            var password = Ui.Input(login, "LoginPassword");
            Ui.Add<LoginInputInitializer>(login, l =>
            {
                l.emailField = email;
                l.passwordField = password;
            });
            var loginButton = Ui.Button(login, "LoginButton");
            // Ui.Switch takes the target screen first and the current screen second; each back
            // button reverses the pair.
            Ui.Button(login, "OpenRegisterButton", Ui.Switch(register, login));

            var registerEmail = Ui.Input(register, "RegisterEmail");
            var nickname = Ui.Input(register, "RegisterNickname");
            var registerPassword = Ui.Input(register, "RegisterPassword");
            // Besides its own three fields, the register button also gets both screens and the two
            // login fields.
            Ui.Button<RegisterButton>(register, "RegisterButton", b => b.OnClick, b =>
            {
                b.loginScreen = login;
                b.registerScreen = register;
                b.loginEmail = email;
                b.loginPassword = password;
                b.emailField = registerEmail;
                b.nicknameField = nickname;
                b.passwordField = registerPassword;
            });
            Ui.Button(register, "RegisterBackButton", Ui.Switch(login, register));

            // The accept button gets no listener here; it is handed to LoginButton instead.
            Ui.Text(warning, "WarningText", "Stay aware of your surroundings and of the traffic while you play.");
            var accept = Ui.Button(warning, "WarningAccept");
            // LoginButton is added to the login button's own object, and its OnClick is attached
            // as that button's listener in the same statement.
            loginButton.onClick.AddListener(Ui.Add<LoginButton>(loginButton.gameObject, b =>
            {
                b.acceptButton = accept;
                b.emailField = email;
                b.passwordField = password;
                b.loginScreen = login;
                b.warningScreen = warning;
            }).OnClick);
        }
    }
}
