/*
 * Shows player pings on every client. The server calls SendPing with a world position and
 * nickname, and each client's OnPingReceived spawns a marker at that spot and a localized text
 * line naming the player. Both vanish after timeToDisplay seconds. The number of markers on screen
 * is capped by maxPingsToDisplay.
 */
using Geoglyph.Layers;
using Geoglyph.Network;
using I2.Loc;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Geoglyph.Ping
{
    public class PingSystem : NetworkBehaviour
    {
        private const short PingMsgType = 1004;

        [Header("Settins")]
        public GameObject pingPrefab;
        public GameObject pingTextPrefab;
        public RectTransform pingPanel;

        public ZLayers zLayer = ZLayers.Ping;
        [Range(0,10)]
        public int maxPingsToDisplay = 3;
        public float timeToDisplay = 5.0f;

        /// <summary>
        /// Markers currently alive; raised per shown ping and lowered when its delayed destroy
        /// runs.
        /// </summary>
        private int _pingCount;

        /// <summary>
        /// Send a message to all current client
        /// </summary>
        public static void SendPing(Vector3 worldPos, string nickname)
        {
            PingMessage msg = new PingMessage
            {
                worldPos = worldPos,
                nickname = nickname
            };

            NetworkServer.SendToAll(PingMsgType, msg);
        }

        /// <summary>
        ///  Registers a new handler to the local client
        /// </summary>
        public override void OnStartClient()
        {
            GeoglyphLobbyManager lobbyManager = GeoglyphLobbyManager.Instance;

            if (lobbyManager != null && lobbyManager.client != null)
            {
                lobbyManager.client.RegisterHandler(PingMsgType, OnPingReceived);
            }
        }

        // Main Handler - displays the incoming ping
        private void OnPingReceived(NetworkMessage netMsg)
        {
           // Pings over the cap are dropped without being read. With a cap of 3, a fourth ping
           // inside five seconds is ignored until the first marker goes.
           if (_pingCount >= maxPingsToDisplay)
           {
               return;
           }

           PingMessage message = netMsg.ReadMessage<PingMessage>();

           // The z coordinate comes from the layer enum's integer value, which sets the marker's
           // depth.
           GameObject ping = Instantiate(pingPrefab, new Vector3(message.worldPos.x, message.worldPos.y, (int)zLayer),Quaternion.identity);
           ping.transform.SetParent(gameObject.transform, true);

           // Only the marker is destroyed through the coroutine, since that is what lowers the
           // counter; the text line uses a plain timed Destroy.
           StartCoroutine(DelayedDestroy(ping, timeToDisplay));

           GameObject pingText = Instantiate(pingTextPrefab, Vector3.zero, Quaternion.identity);
           string text = ScriptLocalization.Get("NOTIFICATION_PING_MESSAGE");

           // Format notification
           pingText.GetComponent<Text>().text = string.Format(text, message.nickname);
           pingText.transform.SetParent(pingPanel, false);
               
           Destroy(pingText, timeToDisplay);

           _pingCount++;
        }

        private System.Collections.IEnumerator DelayedDestroy(GameObject ping, float time)
        {
            yield return new WaitForSeconds (time);

            Destroy(ping);
            _pingCount--;
        }
    }
}
