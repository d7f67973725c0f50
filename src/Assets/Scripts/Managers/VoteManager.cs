/*
 * Counts server-side yes votes to leave exploration for action mode. An initiator's vote opens a
 * round at one yes and asks the other clients through an RPC; their answers come back as further
 * yes votes without an initiator, or as a quit that closes the round. When the yes count reaches
 * the number of connected players, the round resets and action mode starts.
 */
using Geoglyph.Game;
using I2.Loc;
using UnityEngine;
using UnityEngine.Networking;

namespace Geoglyph.Votes
{
    /// <summary>
    /// Counts the votes to skip exploration (server side).
    /// </summary>
    public class VoteManager : NetworkBehaviour
    {
        private bool _voteOpen;
        private int _yesVotes;

        /// <summary>
        /// A yes vote; with an initiator it opens the vote and asks the other players.
        /// </summary>
        [Server]
        public void OnActionModeVote(GameObject initiator)
        {
            if (!GameManager.Instance.IsExplorationMode())
                return;

            if (initiator != null)
            {
                // A second initiator while a round is open is ignored, so one round runs at a
                // time.
                if (_voteOpen)
                    return;
                _voteOpen = true;
                _yesVotes = 1;
                Debug.Log("[Server] Vote for action mode opened by " + initiator.name);
            }
            else if (_voteOpen)
            {
                _yesVotes++;
                Debug.Log("[Server] Vote for action mode: " + _yesVotes + " yes");
            }
            else
            {
                return;
            }

            // With 3 players, the initiator counts 1 and two more yes votes make 3, so the vote
            // passes; a lone player passes at once and is never asked.
            if (_yesVotes >= NetworkManager.singleton.numPlayers)
            {
                _voteOpen = false;
                _yesVotes = 0;
                Debug.Log("[Server] Vote for action mode passed");
                GameManager.Instance.EnterActionMode();
            }
            else if (initiator != null)
            {
                // Only the opening vote asks the others; later yes votes just count.
                RpcAskVote(initiator);
            }
        }

        /// <summary>
        /// A no vote: ends the vote.
        /// </summary>
        [Server]
        public void OnActionVoteQuit()
        {
            if (!_voteOpen)
                return;

            _voteOpen = false;
            _yesVotes = 0;
            Debug.Log("[Server] Vote for action mode rejected");
        }

        [ClientRpc]
        private void RpcAskVote(GameObject initiator)
        {
            Player localPlayer = GameManager.Instance.LocalPlayer;
            // Runs on every client; the initiator's own client is skipped because its yes is
            // already counted.
            if (localPlayer != null && localPlayer.gameObject != initiator)
                ConfirmDialog.Show(ScriptLocalization.Get("DIALOG_VOTE_ACTION_MODE"), ActionVote.ProVote, ActionVote.ConVote);
        }
    }
}
