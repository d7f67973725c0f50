/*
 * Shows short on-screen notices that the server triggers on clients. The server calls Send with a
 * Type, which goes out as an integer network message, to everyone or to one player's client. Each
 * client registers OnNotificationReceived on start; the handler replaces whatever notice is
 * showing with a new prefab instance, plays a sound and fills in localized text. A single
 * restartable timer clears the panel displayTime seconds after the latest notice.
 */
using Geoglyph.Framework;
using System.Collections;
using Geogylph.Framework.AsyncTask;
using I2.Loc;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.UI;

namespace Geoglyph.Notification
{
    public class NotificationSystem : NetworkBehaviour
    {
        /// <summary>
        /// Network message id used by both the senders and the client handler; it must not clash
        /// with other custom ids such as the ping system's 1004.
        /// </summary>
        private const short DisplayNotificationMsgType = 1003;

        [Header("References")]
        public GameObject displayPanel;
        public GameObject notificationPrefab;

        [Header("Icon Sprites")]
        public Sprite scannerSprite;

        [Header("Settings")]
        [Range(0 , 10)]
        public float displayTime = 3;

        public Color bgColor = new Color(1.0f, 1.0f, 1.0f, 0.8f);
        public Color iconColor = new Color(0.34f, 0.65f, 0.09f, 1.0f);

        [SerializeField] private AudioClip _notificationSound;

        /// <summary>
        /// The pending clear timer; only the one started by the most recent notification may run.
        /// </summary>
        private AsyncTask _clearTask;
        
        public enum Type
        {
            NoScannersAvailable = 0,
            ScannerToClose = 1,
            EmaReachedDrain = 2,
            SpawnRevealed = 3,
            TreasureAppeared = 4,
            ScannerCollected = 5,
            NoPathsFound = 6
        };

        /// <summary>
        /// Send a custom message to all current client
        /// </summary>
        public static void Send(Type type)
        {
            // The enum value travels as a plain int and is cast back to Type on the client.
            var msg = new IntegerMessage {
                value = (int) type
            };
            
            NetworkServer.SendToAll(DisplayNotificationMsgType , msg);
        }

        /// <summary>
        /// Sends a custom message to a specific client
        /// </summary>
        public static void Send(GameObject playerGo , Type type)
        {
            var msg = new IntegerMessage {
                value = (int) type
            };

            // Only the connection that owns playerGo receives this message.
            NetworkServer.SendToClientOfPlayer(playerGo , DisplayNotificationMsgType , msg);
        }

        /// <summary>
        ///  Registers a new handler to the local client
        /// </summary>
        public override void OnStartClient()
        {
            // Registration happens only if the network manager already has a client; otherwise
            // this object never shows notifications.
            var client = NetworkManager.singleton.client;

            if (client != null)
            {
                client.RegisterHandler(DisplayNotificationMsgType, OnNotificationReceived);
            }
        }

        // Handler for displaying a new notification to the user
        private void OnNotificationReceived(NetworkMessage message)
        {
            // At most one notice is shown at a time: earlier ones are removed before the new one
            // is added.
            foreach (Transform child in displayPanel.transform)
            {
                Destroy(child.gameObject);
            }


            if (_clearTask == null) {
                _clearTask = new AsyncTask(ClearNotifications (), false);
                _clearTask.Start();
            }
            else
            {
                // Stopping the old timer keeps it from clearing the new notice early; each notice
                // then stays a full displayTime.
                _clearTask.Stop();
                _clearTask = new AsyncTask(ClearNotifications(), false);
                _clearTask.Start();
            }

            var msg = message.ReadMessage<IntegerMessage>();
            var notification = Instantiate(notificationPrefab);
            // Passing false makes the notice take the panel's layout rather than keep a world
            // position.
            notification.transform.SetParent(displayPanel.transform, false);
            
            Singleton<AudioManager>.Instance.PlaySound(_notificationSound);

            // Get text and icon component
            var iconImage = notification.transform.GetChild(0).GetComponent<Image>();
            // The prefab is expected to have its icon Image as child 0, the Text as child 1, and a
            // background Image on the root.
            var textUi = notification.transform.GetChild(1).GetComponent<Text>();
            var bgImage = notification.GetComponent<Image>();

            iconImage.color = iconColor;
            bgImage.color = bgColor;

            iconImage.sprite = scannerSprite;

            // Values outside the enum match no case, so the prefab's default text stays.
            switch ((Type) msg.value)
            {
                case Type.NoScannersAvailable:
                    textUi.text = ScriptLocalization.Get("NOTIFICATION_NO_SCANNERS_AVAILABLE");
                    break;
                case Type.ScannerToClose:
                    textUi.text = ScriptLocalization.Get("NOTIFICATION_SCANNER_TO_CLOSE");
                    break;
                case Type.EmaReachedDrain:
                    textUi.text = ScriptLocalization.Get("NOTIFICATION_EMA_REACHED_DRAIN");
                    break;
                case Type.SpawnRevealed:
                    textUi.text = ScriptLocalization.Get("NOTIFICATION_SPAWNPOINT_REVEALED");
                    break;
                case Type.ScannerCollected:
                    textUi.text = ScriptLocalization.Get("NOTIFICATION_SCANNER_COLLECTED");
                    break;
                case Type.TreasureAppeared:
                    textUi.text = ScriptLocalization.Get("NOTIFICATION_A_TREASURE_APPEARED");
                    break;
                case Type.NoPathsFound:
                    textUi.text = ScriptLocalization.Get("NOTIFICATION_NO_PATHS_FOUND");
                    break;
            }
        }

        // Clear all notifications after @displayTime
        private IEnumerator ClearNotifications() {
            // Removes every child of the panel, including any notice added after this timer
            // started.
            yield return new WaitForSeconds(displayTime);

            foreach (Transform child in displayPanel.transform) {
                Destroy(child.gameObject);
            }
        }
    }
}
