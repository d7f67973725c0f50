// Stand-in for UNET's NetworkClient (UnityEngine.Networking): the local client of host mode, connected in-process.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    /// <summary>The process's one local client.</summary>
    public class NetworkClient
    {
        internal static NetworkClient local;
        readonly Dictionary<short, NetworkMessageDelegate> _handlers = new Dictionary<short, NetworkMessageDelegate>();

        /// <summary>True while a client runs in this process.</summary>
        public static bool active { get { return local != null; } }

        /// <summary>The connection to the server (shared with the server side).</summary>
        public NetworkConnection connection { get; } = new NetworkConnection();

        /// <summary>True once connected to the server.</summary>
        public bool isConnected { get; internal set; }

        /// <summary>Sets the handler for messages of that type from the server.</summary>
        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            _handlers[msgType] = handler;
        }

        /// <summary>Hands the message to the server.</summary>
        public bool Send(short msgType, MessageBase msg)
        {
            if (!isConnected || NetworkManager.singleton == null)
                return false;
            NetworkManager.singleton.OnServerMessage(new NetworkMessage { msgType = msgType, conn = connection, message = msg });
            return true;
        }

        /// <summary>Round-trip time in ms: 0 in-process.</summary>
        public int GetRTT()
        {
            return 0;
        }

        internal void Deliver(short msgType, MessageBase msg)
        {
            NetworkMessageDelegate handler;
            if (_handlers.TryGetValue(msgType, out handler))
                handler(new NetworkMessage { msgType = msgType, conn = connection, message = msg });
        }
    }

    /// <summary>A client's connection and its players.</summary>
    public class NetworkConnection
    {
        /// <summary>The connection's players.</summary>
        public List<PlayerController> playerControllers { get; } = new List<PlayerController>();
    }

    /// <summary>One player of a connection.</summary>
    public class PlayerController
    {
        /// <summary>The player's id on its connection.</summary>
        public short playerControllerId;

        /// <summary>The player's object.</summary>
        public GameObject gameObject;
    }

    /// <summary>A message as its handler gets it.</summary>
    public class NetworkMessage
    {
        /// <summary>The message type.</summary>
        public short msgType;

        /// <summary>The connection it came over.</summary>
        public NetworkConnection conn;

        internal MessageBase message;

        /// <summary>The message object that was sent.</summary>
        public T ReadMessage<T>() where T : MessageBase, new()
        {
            return (T)message;
        }
    }

    /// <summary>A message handler.</summary>
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);
}
