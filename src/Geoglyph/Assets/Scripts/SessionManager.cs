/*
 * Sets up the game session at startup. Awake takes the shared command-line arguments from
 * SessionData and fills them from the process arguments. Outside the Login scene it also runs a
 * development login that stores the returned session token. Start then branches on serverInstance:
 * a server launches a DjangoThread, loads the configuration for its session id, starts the lobby
 * server on the given port and moves to the Lobby scene; any other instance loads the "local"
 * configuration. Update then pumps the Django thread every frame on a server.
 */
using UnityEngine;
using System;
using System.Collections;
using Geoglyph.Django;
using Geoglyph.Framework;
using Geoglyph.Framework.Extensions;
using Newtonsoft.Json.Linq;
using Geoglyph.Network;

namespace Geoglyph.Session
{
    /// <summary>
    /// Loads Data from Command Line, Django and inits the Session
    /// </summary>
    public class SessionManager : PersistentSingleton<SessionManager>
    {
        [Header("General Settings")]
        public bool serverInstance = false;
        public bool sessionInitClient = false;
        public bool localGame = false;

        [Header("Geoglyph Version")]
        public int geoglyphVersion = 112;

        [Header("Development Settings/Info")]
        public bool devServer = true;
        public string dummyEmail = "dev@devlogin.example";
        public string dummyPassword = "dev";

        // Command Line Args
        private CommandLineArgs commandLineArgs;

        // django server
        private DjangoThread _djangoThread = null;


        void Awake()
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;  
            // get the current data
            commandLineArgs = SessionData.Instance.CommandLineArgs;

            // This must run in Awake because Start reads serverInstance and commandLineArgs, so
            // both have to be filled before Start runs.
            ParseCommandLine();
            SetupDevelEnvironment();
        }

        void SetupDevelEnvironment()
        {
            // The development login runs in every scene except Login. Its result only arrives
            // later, through the callback, after the web request finishes.
            if (Application.loadedLevelName != "Login") {
                // simulate login (for dev porpouse only)
                StartCoroutine(LoginDev(dummyEmail, dummyPassword, (ok, message) => {
                    if(ok)
                    {
                        Debug.Log(string.Format("Logged in as {0} with session id {1}!", dummyEmail, message));
                        // store session uid
                        SessionData.Instance.LoginToken.sessionToken = message;
                        SessionData.Instance.LoginToken.email = dummyEmail;
                    }
                    else
                    {
                        Debug.Log("LOGIN WITH DEV ACCOUNT FAILED!");
                    }
                }));
            }

            // Starting directly in the Lobby scene marks the session as a local game that also
            // acts as the initializing client.
            if(Application.loadedLevelName == "Lobby")
            {   
                localGame = true;
                sessionInitClient = true;
            }
        }

        /// <summary>
        /// Initialize the Session
        /// </summary>
        void Start()
        {
            // only start django server if server instance
            if (serverInstance)
            {
                // kickstart django
                _djangoThread = new DjangoThread(commandLineArgs.localDjangoPort);
                _djangoThread.Start();

                // load configuration
                DjangoService.LoadConfiguration(commandLineArgs.sessionId, (config) =>
                {
                    // set config
                    SessionData.Instance.Config = config;
                    // Records which configuration key was loaded, here the session id from the
                    // command line.
                    SessionData.Instance.LoadedConfig = commandLineArgs.sessionId;

                    // update port
                    GeoglyphLobbyManager.Instance.networkPort = commandLineArgs.serverPort;
                    // start server
                    GeoglyphLobbyManager.Instance.DoStartServer(commandLineArgs.serverId);
                    // log
                    Debug.Log("Started as server from commandline");

                    // goto lobby
                    if (Application.loadedLevelName != "Lobby")
                    {
                        // Skips reloading when the server was already launched in the Lobby scene.
                        Application.LoadLevel("Lobby");
                    }
                });
            }
            else {

                // else ... load config for an local day single player game or the editor
                DjangoService.LoadConfiguration("local", (config) =>
                {
                    // set config
                    SessionData.Instance.Config = config;
                    // Records the fixed "local" key so it can be told apart from a server
                    // session's configuration.
                    SessionData.Instance.LoadedConfig = "local";

                    // log
                    Debug.Log("Started as standard session with UI");
                });
            }
        }

        /// <summary>
        /// Parse the Unity Command Line Args
        /// </summary>
        void ParseCommandLine()
        {
            // only if not mobile
            if (!Application.isMobilePlatform)
            {
                string[] args = Environment.GetCommandLineArgs();
                if (args != null)
                {
                    for (int i = 0; i < args.Length; i++)
                    {

                        // Options are read in order, so "--server" has to come before the options
                        // below. With "--port 7777 --server" the port is ignored, because
                        // serverInstance is still false when "--port" is seen.
                        if (args[i] == "--server") // it's a server
                        {
                            serverInstance = true;
                        }
                        if (serverInstance) // only if it's a server instance
                        {
                            
                            // Each option takes the next argument as its value; the bounds check
                            // skips an option given last with no value. Convert.ToInt32 throws on
                            // a value that is not a number.
                            if (args[i] == "--port" && i + 1 < args.Length) // get the current port
                                commandLineArgs.serverPort = Convert.ToInt32(args[i + 1]);
                            if (args[i] == "--gamename" && i + 1 < args.Length) // get the game name
                                commandLineArgs.gameName = args[i + 1];
                            if (args[i] == "--sessionid" && i + 1 < args.Length)    // get the game session id
                                commandLineArgs.sessionId = args[i + 1];
                            if (args[i] == "--serverid" && i + 1 < args.Length) // get the server stub id
                                commandLineArgs.serverId = args[i + 1];
                            // Giving a local Django port also marks the Django server as managed,
                            // and Start passes that port to DjangoThread.
                            if (args[i] == "--comport" && i + 1 < args.Length) // check of the django server is self-managed
                            {
                                commandLineArgs.localDjangoPort = Convert.ToInt32(args[i + 1]);
                                commandLineArgs.isDjangoManaged = true;
                            }
                            if(args[i] == "-batchmode")
                            {
                                Debug.Log("Running Headless");
                                Application.targetFrameRate = 20;
                            }
                            // disable sleep
                            Screen.sleepTimeout = SleepTimeout.NeverSleep;
                            // This sits inside the loop, so it runs again for every argument once
                            // server mode is on; repeating it leaves the same state.
                            Application.runInBackground = true;
                           
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Use this until the Login System is up and running
        /// </summary>
        IEnumerator LoginDev(string email, string password, Action<bool, string> response)
        {
            string address = SessionData.Instance.DjangoSettings.ServerAddress;
            // Whole seconds since the Unix epoch in UTC. The fractional part is cut off by the int
            // cast.
            string time = ((int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds).ToString();
            // The MD5 of the timestamp followed by the configured salt, sent next to the timestamp
            // in the URL.
            string hash = (time + SessionData.Instance.DjangoSettings.Salt).ToMD5Hash();
            // Base64 can contain '/', '+' and '=', so the result is escaped to keep each value
            // inside its own URL path segment.
            string encodedMail = Uri.EscapeDataString(email.ToBase64());
            string encodedPassword = Uri.EscapeDataString(password.ToBase64());
            // No slash is inserted before "login/", so ServerAddress must already end with one.
            string url = string.Format("{0}login/{1}/{2}/{3}/{4}/", address, time, hash, encodedMail, encodedPassword);

            WWW www = new WWW(url);
            // Suspends the coroutine until the request completes, whether it succeeds or fails.
            yield return www;

            if(www.error == null)
            {
                JObject loginResult = JObject.Parse(www.text);
                if(loginResult != null)
                {
                    // Only an "outcome" of exactly "error" counts as a failure; any other value,
                    // or a missing one, falls through to the success branch.
                    bool error = (string)loginResult["outcome"] == "error";
                    string message = (string)loginResult["msg"];

                    if (error)
                    {
                        response(false, message);
                    }
                    else
                    {
                        // get the nickname
                        SessionData.Instance.LoginToken.nickname = (string)loginResult["nick"];
                        // On success the caller gets the sessionUid as its message and stores it
                        // as the session token.
                        response(true, (string)loginResult["sessionUid"]);
                    }
                }
                else
                {
                    response(false, "Could not login: Unknown error.");
                }
            }
            else
            {
                response(false, "Could not login. Please check your network connection.");
            }
        }

        void Update()
        {
            if (serverInstance)
            {
                // _djangoThread is only created in Start when serverInstance is true.
                // serverInstance must therefore not turn true after Start, or this call hits a
                // null thread.
                _djangoThread.Update();
            }  
        }

        private static Action<JObject> emptyConfigHandler;
    }
}
