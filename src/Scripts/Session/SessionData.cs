using Geoglyph.Django;
using Geoglyph.Framework;
using Geoglyph.Game;
using Newtonsoft.Json.Linq;

namespace Geoglyph.Session
{
    /// <summary>
    /// What the run knows about its session: parameters, backend, command line, login and configuration.
    /// </summary>
    public class SessionData : Singleton<SessionData>
    {
        /// <summary>The parameters of the next game; the debug preset until a session is set up.</summary>
        public GameParameters GameParameters = GameParameters.debug;

        /// <summary>Where the backend is.</summary>
        public DjangoSettings DjangoSettings = new DjangoSettings();

        /// <summary>What the command line gave a server instance.</summary>
        public CommandLineArgs CommandLineArgs = new CommandLineArgs();

        /// <summary>The logged-in player.</summary>
        public LoginToken LoginToken = new LoginToken();

        /// <summary>The loaded session configuration.</summary>
        public JObject Config;

        /// <summary>The name of the loaded session configuration.</summary>
        public string LoadedConfig;
    }
}
