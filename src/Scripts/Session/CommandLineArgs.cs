namespace Geoglyph.Session
{
    /// <summary>
    /// The arguments a server instance is started with.
    /// </summary>
    public class CommandLineArgs
    {
        /// <summary>The game server's port (--port).</summary>
        public int serverPort;
        /// <summary>The game's name (--gamename).</summary>
        public string gameName;
        /// <summary>The session configuration to load (--sessionid).</summary>
        public string sessionId;
        /// <summary>The backend's id of this instance (--serverid).</summary>
        public string serverId;
        /// <summary>The port the managing backend sends commands to (--comport).</summary>
        public int localDjangoPort;
        /// <summary>Set when a backend manages this instance.</summary>
        public bool isDjangoManaged;
    }
}
