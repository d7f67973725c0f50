/*
 * Keeps one lobby canvas alive across scene loads and sets it up each time it is shown. Awake lets
 * only the first instance survive, since the static flag stays set for the whole process. OnEnable
 * shows the ready toggle and back button outside the "Game" scene and hides them inside it. It
 * then titles the panel and starts a coroutine that rebuilds the players panel layout after one
 * second. The network debug buttons are switched on in Start only for local games.
 */
using UnityEngine;
using UnityEngine.UI;
using Geoglyph.Session;
using Geoglyph.Framework;
using System.Collections;

namespace Geoglyph.Network
{
    public class LobbyCanvasSetup : MonoBehaviour
    {
        /// <summary>
        /// Title Text for the Panel
        /// </summary>
        public Text panelTitle;

        /// <summary>
        /// Handler for the ready player state
        /// </summary>
        public LobbyReadyHandler readyHandler;

        public GameObject backButton;
        
        [Header("Debugging")]
        public GameObject networkControlButtons;
        static LobbyCanvasSetup _instance = null;
        static bool _created = false;
        
        void Awake()
        {
            // The first instance is marked DontDestroyOnLoad. Any later copy, such as one loaded
            // again with the lobby scene, is destroyed at once, so the persistent canvas keeps its
            // references.
            if (!_created)
            {
                UnityEngine.Object.DontDestroyOnLoad(this.gameObject);
                _created = true;
            }
            else
            {
                DestroyImmediate(this.gameObject);
            }
        }

        void Start()
        {
            if (PersistentSingleton<SessionManager>.Instance.localGame)
            {
                networkControlButtons.SetActive(true);
            }
        }

        void OnEnable()
        {
            // Inside the "Game" scene the player can no longer ready up or go back, so both
            // controls are hidden there.
            if (Application.loadedLevelName != "Game")
            {
                this.readyHandler.gameObject.SetActive(true);
                this.backButton.SetActive(true);
            }
            else
            {
                this.readyHandler.gameObject.SetActive(false);
                this.backButton.SetActive(false);
            }

            Debug.Log("LobbyCanvasSetup.OnEnable");

            panelTitle.text = "Lobby";

            StartCoroutine(TriggerRefresh());
        }

        /// <summary>
        /// The one-second delay gives the player entries time to appear before the layout is
        /// rebuilt.
        /// </summary>
        IEnumerator TriggerRefresh()
        {
            yield return new WaitForSeconds(1F);
            this.Refresh();
        }

        void Refresh()
        {
            // This needs an object tagged "PlayersPanel" to exist when it runs. If none is found,
            // g is null and reading its transform throws.
            GameObject g = GameObject.FindWithTag("PlayersPanel");

            UnityEngine.UI.LayoutRebuilder.MarkLayoutForRebuild(g.transform as RectTransform);
        }
    }
}
