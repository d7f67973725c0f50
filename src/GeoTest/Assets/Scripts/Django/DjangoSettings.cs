using System;

namespace Geoglyph.Django
{
    /// <summary>
    /// Where the backend is and the salt of its request hashes.
    /// </summary>
    [Serializable]
    public class DjangoSettings
    {
        /// <summary>The backend's base URL, ending with '/'.</summary>
        public string ServerAddress = "http://127.0.0.1:8000/";

        /// <summary>Hashed with the time into each authenticated request.</summary>
        public string Salt = "geoglyph";
    }
}
