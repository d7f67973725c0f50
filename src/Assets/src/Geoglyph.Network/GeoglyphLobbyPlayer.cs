using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Geoglyph.Framework;
using Geoglyph.Game;
using Geoglyph.Session;

namespace Geoglyph.Network
{
    /// <summary>
    /// The lobby player, shown in the PlayersPanel.
    /// </summary>
    public class GeoglyphLobbyPlayer : NetworkLobbyPlayer
    {
        /// <summary>The player's nickname.</summary>
        [SyncVar(hook = "OnNicknameChanged")]
        public string nickname;

        /// <summary>Shows the nickname.</summary>
        public Text nicknameText;

        /// <summary>Shows the ready state by its colour.</summary>
        public Image readyImage;

        /// <summary>
        /// Sends the nickname and, for the session's creator, the game parameters.
        /// </summary>
        public override void OnStartLocalPlayer()
        {
            base.OnStartLocalPlayer();
            CmdSetNickname(SessionData.Instance.LoginToken.nickname);

            if (PersistentSingleton<SessionManager>.Instance.sessionInitClient)
                StartCoroutine(SendGameParameters());
        }

        /// <summary>
        /// Shows the ready colour and tells the lobby whether this player is ready.
        /// </summary>
        public void SetReadyStatus(bool ready, Color color)
        {
            readyImage.color = color;
            if (ready)
                SendReadyToBeginMessage();
            else
                SendNotReadyToBeginMessage();
        }

        private void Update()
        {
            if (transform.parent != null)
                return;

            GameObject panel = GameObject.FindWithTag("PlayersPanel");
            if (panel != null)
                transform.SetParent(panel.transform, false);
        }

        private IEnumerator SendGameParameters()
        {
            while (GameManager.Instance == null)
                yield return null;

            CmdSetGameParameters(SessionData.Instance.GameParameters);
        }

        [Command]
        private void CmdSetNickname(string newNickname)
        {
            nickname = newNickname;
        }

        [Command]
        private void CmdSetGameParameters(GameParameters parameters)
        {
            GameManager.Instance.InitGameParameters(parameters);
        }

        private void OnNicknameChanged(string newNickname)
        {
            nickname = newNickname;
            nicknameText.text = newNickname;
        }
    }
}
