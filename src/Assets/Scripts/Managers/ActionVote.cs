using Geoglyph.Game;
using UnityEngine;

namespace Geoglyph.Votes
{
    public static class ActionVote
    {
        /*
         * These functions are called from the action mode button via proxy/delegate. They are not Cmd calls because they call
         * functions on the corresponding Player object
         */

        // precondition: Exploration Mode has ended and an Vote has been issued
        public static void ProVote()
        {
            var players = GameObject.FindGameObjectsWithTag("Player");
            foreach (var p in players)
            {
                var player = p.GetComponent<Player>();

                if (player.isLocalPlayer)
                {
                    player.CallCmdVoteActionMode(null);
                    break;
                }
            }
        }

        // precondition: Exploration Mode has ended and an Vote has been issued
        public static void ConVote()
        {
            var players = GameObject.FindGameObjectsWithTag("Player");
            foreach (var p in players)
            {
                var player = p.GetComponent<Player>();

                if (player.isLocalPlayer)
                {
                    player.CallCmdVoteStay();
                }
            }
        }
    }
}
