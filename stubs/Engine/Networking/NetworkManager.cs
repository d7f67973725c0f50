// Stand-in for UNET's NetworkManager (UnityEngine.Networking): a client started here gets an in-process server (host mode).
using System.Linq;

namespace UnityEngine.Networking
{
    /// <summary>Starts and stops the in-process server and local client.</summary>
    public class NetworkManager : MonoBehaviour
    {
        /// <summary>The first manager; it lasts across scene loads.</summary>
        public static NetworkManager singleton;

        /// <summary>The server's address (kept, unused in-process).</summary>
        public string networkAddress = "localhost";

        /// <summary>The server's port (kept, unused in-process).</summary>
        public int networkPort = 7777;

        /// <summary>The local client, while one runs.</summary>
        public NetworkClient client;

        /// <summary>Number of players on the server's connections.</summary>
        public int numPlayers
        {
            get { return NetworkServer.connections.Sum(c => c.playerControllers.Count(p => p.gameObject != null)); }
        }

        void Awake()
        {
            if (singleton != null && singleton != this)
            {
                Destroy(gameObject);
                return;
            }
            if (singleton == null)
                NetworkServer.Shutdown();
            singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>Starts the server; it spawns the loaded scene's network objects.</summary>
        public bool StartServer()
        {
            if (NetworkServer.active)
                return false;
            NetworkServer.Start();
            return true;
        }

        /// <summary>Starts the local client (and a server first when none runs); it connects at the next network tick.</summary>
        public NetworkClient StartClient()
        {
            if (client != null)
                return client;
            StartServer();
            client = NetworkClient.local = new NetworkClient();
            return client;
        }

        /// <summary>Starts server and local client.</summary>
        public NetworkClient StartHost()
        {
            return StartClient();
        }

        /// <summary>Stops the server (and the client connected to it).</summary>
        public void StopServer()
        {
            NetworkServer.Shutdown();
            if (client == null)
                return;
            client = null;
            OnStopClient();
        }

        /// <summary>Stops the client and the in-process server it connected to.</summary>
        public void StopClient()
        {
            StopServer();
        }

        /// <summary>Stops server and client.</summary>
        public void StopHost()
        {
            StopServer();
        }

        /// <summary>True while the local client is connected.</summary>
        public bool IsClientConnected()
        {
            return client != null && client.isConnected;
        }

        /// <summary>Loads the scene for server and client.</summary>
        public virtual void ServerChangeScene(string newSceneName)
        {
            Application.LoadLevel(newSceneName);
        }

        /// <summary>Called when the local client stops.</summary>
        public virtual void OnStopClient() { }

        internal virtual void ServerCheckPlayers() { }

        internal virtual void OnServerMessage(NetworkMessage msg) { }
    }
}

namespace UnityEngine.Networking.Match
{
    /// <summary>Matchmaker info (unused).</summary>
    public class MatchInfo { }
}
