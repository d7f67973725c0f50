/*
 * A background thread accepts connections on the loopback port and queues every received line,
 * trimmed, under a lock on the queue. Update, called on the main thread, drains that queue. A
 * "shutdown" line reports the shutdown through DjangoService and quits in its callback; other
 * lines are only logged. Update is harmless before Start or with port 0, as the queue stays empty.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Geoglyph.Django;
using UnityEngine;

namespace Geoglyph.Session
{
    /// <summary>
    /// Receives line commands from the backend that manages this server instance, on 127.0.0.1.
    /// </summary>
    public class DjangoThread
    {
        private readonly int _port;
        private readonly Queue<string> _commands = new Queue<string>();
        private TcpListener _listener;

        /// <summary>Listens on the port once started; port 0 listens to nothing.</summary>
        public DjangoThread(int port)
        {
            _port = port;
        }

        /// <summary>
        /// Starts listening on a background thread.
        /// </summary>
        public void Start()
        {
            if (_port == 0)
            {
                return;
            }
            _listener = new TcpListener(IPAddress.Loopback, _port);
            _listener.Start();
            Debug.Log("[Server] Listening for commands on port " + _port);
            // A background thread does not keep the process alive after quit.
            new Thread(Listen) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Runs the commands that arrived; called on the main thread every frame.
        /// </summary>
        public void Update()
        {
            while (true)
            {
                string command;
                lock (_commands)
                {
                    // The lock is held only to dequeue, so handling a command never blocks the
                    // listener thread.
                    if (_commands.Count == 0)
                        return;
                    command = _commands.Dequeue();
                }
                // The match is exact and case-sensitive after trimming; a blank line ends up
                // logged as an unknown command.
                if (command == "shutdown")
                {
                    Debug.Log("[Server] Shutdown requested");
                    // Each "shutdown" line starts its own report, and Quit runs only in the
                    // report's callback.
                    DjangoService.ReportShutdown(SessionData.Instance.CommandLineArgs.serverId, () => Application.Quit());
                }
                else
                {
                    Debug.Log("[Server] Unknown command: " + command);
                }
            }
        }

        private void Listen()
        {
            while (true)
            {
                // Clients are served one at a time: the next connection is accepted only after
                // this one reaches the end of its stream or fails with an IOException.
                using (TcpClient client = _listener.AcceptTcpClient())
                {
                    try
                    {
                        var reader = new StreamReader(client.GetStream());
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            lock (_commands)
                            {
                                _commands.Enqueue(line.Trim());
                            }
                        }
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }
    }
}
