namespace Geoglyph.Session
{
    /// <summary>
    /// The logged-in player.
    /// </summary>
    public class LoginToken
    {
        /// <summary>The backend's session id of the login.</summary>
        public string sessionToken;
        /// <summary>The player's email.</summary>
        public string email;
        /// <summary>The player's nickname.</summary>
        public string nickname;
    }
}
