// Stand-in for UNET's NetworkServer (UnityEngine.Networking): the in-process server of host mode, no transport.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Networking
{
    /// <summary>The server; in this process it shares every object with the local client.</summary>
    public static class NetworkServer
    {
        internal static readonly List<NetworkBehaviour> spawned = new List<NetworkBehaviour>();
        internal static readonly List<NetworkConnection> connections = new List<NetworkConnection>();

        /// <summary>True while the server runs.</summary>
        public static bool active { get; private set; }

        /// <summary>True while the server has a local client (host mode).</summary>
        public static bool localClientActive { get { return active && NetworkClient.active; } }

        /// <summary>Spawns every NetworkBehaviour on the object and its children.</summary>
        public static void Spawn(GameObject obj)
        {
            Spawn(obj, null);
        }

        /// <summary>Forgets the object's behaviours and destroys it.</summary>
        public static void Destroy(GameObject obj)
        {
            var list = Behaviours(obj);
            spawned.RemoveAll(list.Contains);
            Object.Destroy(obj);
        }

        /// <summary>Hands the message to every connected client.</summary>
        public static void SendToAll(short msgType, MessageBase msg)
        {
            // Hands the message only to the one in-process client, and only after the network tick
            // has marked it connected, whereas UNET sends it over every connection the server
            // holds.
            var c = NetworkClient.local;
            if (active && c != null && c.isConnected)
                c.Deliver(msgType, msg);
        }

        /// <summary>Hands the message to the client whose player the object is.</summary>
        public static void SendToClientOfPlayer(GameObject player, short msgType, MessageBase msg)
        {
            var c = NetworkClient.local;
            if (active && c != null && c.isConnected && c.connection.playerControllers.Any(p => p.gameObject == player))
                c.Deliver(msgType, msg);
        }

        /// <summary>Makes the object the connection's player with that id and spawns it.</summary>
        public static bool ReplacePlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            var pc = conn.playerControllers.Find(p => p.playerControllerId == playerControllerId);
            if (pc == null)
                conn.playerControllers.Add(pc = new PlayerController { playerControllerId = playerControllerId });
            else if (pc.gameObject != null)
                foreach (var nb in Behaviours(pc.gameObject))
                    nb.localPlayer = false;
            pc.gameObject = player;
            Spawn(player, conn);
            // Always reports success in this stub, whereas UNET returns false when it cannot
            // replace the player, for instance when the object has no NetworkIdentity.
            return true;
        }

        internal static void Start()
        {
            active = true;
            Engine.NetworkTick -= Tick;
            Engine.NetworkTick += Tick;
            Engine.LevelLoaded -= SceneLoaded;
            Engine.LevelLoaded += SceneLoaded;
            SpawnAll(Object.FindObjectsOfType<NetworkBehaviour>(), null);
        }

        internal static void Shutdown()
        {
            foreach (var go in spawned.Where(nb => nb != null).Select(nb => nb.gameObject).Distinct().ToList())
                Object.Destroy(go);
            spawned.Clear();
            connections.Clear();
            active = false;
            NetworkClient.local = null;
            Engine.NetworkTick -= Tick;
            Engine.LevelLoaded -= SceneLoaded;
        }

        static void Spawn(GameObject obj, NetworkConnection owner)
        {
            // With no active server the object is silently left unspawned, whereas UNET logs an
            // error; behaviours are also found here without any NetworkIdentity on the object,
            // which UNET requires.
            if (active)
                SpawnAll(Behaviours(obj), owner);
        }

        static List<NetworkBehaviour> Behaviours(GameObject obj)
        {
            var list = new List<NetworkBehaviour>(obj.GetComponents<NetworkBehaviour>());
            foreach (Transform child in obj.transform)
                list.AddRange(Behaviours(child.gameObject));
            return list;
        }

        static void SpawnAll(IList<NetworkBehaviour> list, NetworkConnection owner)
        {
            var fresh = list.Where(nb => !nb.spawned).ToList();
            foreach (var nb in fresh)
            {
                nb.spawned = true;
                spawned.Add(nb);
            }
            foreach (var nb in fresh)
                nb.OnStartServer();
            StartOnClient(list, owner);
        }

        static void StartOnClient(IList<NetworkBehaviour> list, NetworkConnection owner)
        {
            var c = NetworkClient.local;
            if (c == null || !c.isConnected)
                return;
            foreach (var nb in list.Where(nb => !nb.clientStarted).ToList())
            {
                nb.clientStarted = true;
                nb.OnStartClient();
            }
            if (owner != c.connection)
                return;
            foreach (var nb in list)
            {
                nb.localPlayer = true;
                nb.OnStartLocalPlayer();
            }
        }

        static void SceneLoaded()
        {
            SpawnAll(Object.FindObjectsOfType<NetworkBehaviour>(), null);
            if (NetworkManager.singleton != null)
                NetworkManager.singleton.ServerCheckPlayers();
        }

        static void Tick()
        {
            var manager = NetworkManager.singleton;
            if (manager == null)
            {
                Shutdown();
                return;
            }
            var c = NetworkClient.local;
            if (c != null && !c.isConnected)
            {
                c.isConnected = true;
                connections.Add(c.connection);
                StartOnClient(spawned.ToList(), null);
                manager.ServerCheckPlayers();
            }
            spawned.RemoveAll(nb => nb == null);
            foreach (var nb in spawned.ToList())
                if (nb != null)
                    nb.CheckHooks();
        }
    }
}
