/*
 * Keeps a running score for one player while a game runs, and works out ranked end scores after
 * it. RunScoreGeneration starts two loops that run every _updateTime seconds until GameManager
 * reports the game finished. One loop adds the distance moved to the exploration or the tactical
 * counter, depending on the current mode. The other turns all counters into per-category scores,
 * sums them into LiveScore and copies that to the Player component. OnScoreAction raises event
 * counters between ticks, and they count from the next update. After the game, CalculateBonus
 * gives averaged bonuses from a list of live scores, which CalculateEndScores then adds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Geoglyph.Game;
using Geogylph.Framework.AsyncTask;
using UnityEngine;

namespace Geoglyph.Score
{
    public class ScoreSystem
    {
        private GameObject _player;
        /// <summary>
        /// Seconds between ticks of both loops, so counters and LiveScore change at most once per
        /// second.
        /// </summary>
        private int _updateTime = 1;

        /**
         * Structs for the different score categories
         */
        private ExplorationScore _explorationScore;

        private TacticalScore _tacticScore;
        private StrategicScore _strategyScore;

        private InterScores _interScore;
        /// <summary>
        /// The player may be null, and CaptureMovement then records no movement.
        /// </summary>
        public ScoreSystem(GameObject player)
        {
            _player = player;

            _explorationScore.exploMovement = 0;
            _explorationScore.spRevelations = 0;
            _explorationScore.treasures = 0;

            _tacticScore.actionMovement = 0;
            _tacticScore.assists = 0;

            _strategyScore.shotEmas = 0;
            _strategyScore.assists = 0;

        }

        /// <summary>
        /// Any value set here is replaced on the next tick of UpdateClientInformation.
        /// </summary>
        public InterScores InterScore
        {
            get { return _interScore; }
            set { _interScore = value; }
        }
        /**
         * Score which is a sum of all intermediate scores
         */
        public int LiveScore
        {
            get;
            private set;
        }

        public void RunScoreGeneration()
        {
            // Both loops run side by side and share the counter structs: one writes movement and
            // the other reads it.
            new Geogylph.Framework.AsyncTask.AsyncTask(CaptureMovement(), true);
            new Geogylph.Framework.AsyncTask.AsyncTask(UpdateClientInformation(), true);
        }

        private IEnumerator CaptureMovement()
        {
            // The last sampled position; movement is the distance from it to the current position
            // at each tick.
            Vector2 positionTrack = Vector2.zero;

            if (_player != null)
            {
                positionTrack = _player.transform.position;
            }

            while (!GameManager.Instance.IsFinished())
            {
                if (GameManager.Instance.IsExplorationMode())
                {
                    // Take movement of player into account
                    if (_player != null)
                    {
                        // Vector2.Distance uses only x and y, so z depth changes add nothing. The
                        // result is cut to an int on every tick, so moving 0.9 units in a second
                        // adds 0.
                        _explorationScore.exploMovement += (int)Vector2.Distance(_player.transform.position, positionTrack);
                    }
                }
                else if(GameManager.Instance.IsActionMode())
                {
                    if (_player != null)
                    {
                        _tacticScore.actionMovement += (int)Vector2.Distance(_player.transform.position, positionTrack);
                    }
                }

                // The position is resampled in every mode, so movement made outside exploration
                // and action mode is never counted later.
                if(_player != null){
                    positionTrack = _player.transform.position;
                }

                yield return new WaitForSeconds(_updateTime);
            }

        }

        /**
         * Score action includes all the actions that need to trigger the score system
         */
        public enum ScoreAction
        {
            EmaAssist,
            EmaShot,
            Spawnpoint,
            Treasure
        }

        /**
        * On a score action we invoke the event that increments a certain variable
        */
        public void OnScoreAction(ScoreAction a){
           // Only counters change here; the points they are worth appear in LiveScore at the next
           // update tick.
           switch (a)
           {
                case ScoreSystem.ScoreAction.EmaAssist:
                    _tacticScore.assists++;                    
                    break;

				case ScoreSystem.ScoreAction.EmaShot:
                    _strategyScore.shotEmas++;
                    break;

			   case ScoreSystem.ScoreAction.Spawnpoint:
                    _explorationScore.spRevelations++;
                    break;

                case ScoreSystem.ScoreAction.Treasure:
                    _explorationScore.treasures++;
                    break;
			}
        }

        /**
        * This routine updates the live score and the score in the network
        */
        private IEnumerator UpdateClientInformation()
        {
            while (!GameManager.Instance.IsFinished())
            {
                // All three category scores are rebuilt from the raw counters on every tick, not
                // added to, so changes to the bounties in gameParameters apply to the whole game
                // so far.
                _interScore.explorationScore = CalcExploScore(_explorationScore.exploMovement, _explorationScore.spRevelations, _explorationScore.treasures);
                _interScore.tacticScore = CalcTacticalScore(_tacticScore.actionMovement, _tacticScore.assists);
                _interScore.strategyScore = CalcStrategicScore(_strategyScore.shotEmas);

                LiveScore = _interScore.explorationScore + _interScore.tacticScore + _interScore.strategyScore;

                // The network score is written only when the player object carries a Player
                // component.
                Player ps = _player.GetComponent<Player>();

                if (ps != null)
                {
                    ps.Networkscore = LiveScore;
                }

                yield return new WaitForSeconds(_updateTime);
            }
        }

        /**
         * CalcTaticalScore calculates the tactical score dependent on the assistance and the movement of the player in combat
         */
        private int CalcTacticalScore(int actionMovement, int assists)
        {
            // Movement points are scaled by the natural log of assists plus 2: no assists give a
            // factor of about 0.69, one assist about 1.10, three assists about 1.61. No action
            // movement gives 0 whatever the assists.
            return (int)(GameManager.Instance.gameParameters.actionMovementBounty * actionMovement
                        * GameManager.Instance.gameParameters.assistanceMultiplicator * Mathf.Log(assists + 2));
        }

        /**
         * CalcExploScore calculates the exploration score dependent on the players' movement as well as the number of spawnpoint discoveries and treasure instances
         */
        private int CalcExploScore(int expoMovement, int spRevelations, int treasures)
        {
            // A plain weighted sum in which each counter earns its own bounty.
            return GameManager.Instance.gameParameters.explorationMovementBounty * expoMovement
                    + GameManager.Instance.gameParameters.spawnpointRevelationBounty * spRevelations
                    + GameManager.Instance.gameParameters.treasureBounty * treasures;
        }

        /**
         * CalcStrategicScore calculates the strategic score dependent on the number of denied EMAs
         */
        private int CalcStrategicScore(int shotEmas)
        {
            return GameManager.Instance.gameParameters.emaDeniedBounty * shotEmas;
        }

        /**
         * Difficulty Score + Social = RankedScore
         */
        private float CalcDifficultyMultiplicator(GameParameters p)
        {
            // Unknown configurations give -1, which makes the difficulty bonus negative: a score
            // of 100 gives (int)(-100) - 100 = -200.
            switch (p.configuration)
            {
                case "custom":
                    return 1f;

                case "easy":
                    return 1f;

                case "medium":
                    return 1.1f;

                case "hard":
                    return 1.3f;

                default:
                    return -1f;
            }
        }

        private float CalcSocialMultiplicator(int playerCount)
        {
            // 1 player gives 1, 2 players give 1.2, 3 to 6 give 1.3, and 7 or more give 1.5. A
            // count of 0 or below falls into the "< 3" branch.
            if (playerCount == 1)
            {
                return 1f;
            }
            else if (playerCount < 3)
            {
                return 1.2f;
            }
            else if (playerCount < 7)
            {
                return 1.3f;
            }
            else if (playerCount >= 7)
            {
                return 1.5f;
            }

            return 0f;
        }

        private int CalcDifficultyBonus(List<int> liveScores, float difficultyMult)
        {
            int temp = 0;

            foreach (int entry in liveScores)
            {
                // This adds only the extra points the multiplier gives. Scores 100 and 200 with
                // 1.1 add 10 + 20 = 30, which is averaged below to 15.
                temp += (int)(entry * difficultyMult) - entry;
            }    
            // Integer division truncates the average, and the list must not be empty.
            temp /= liveScores.Count;   
            return temp;
        }
        
        private int CalcSocialBonus(List<int> liveScores, float socialMult)
        {
            int temp = 0;
            foreach (int entry in liveScores)
            {
                // Same method as the difficulty bonus. Two players give 1.2, so scores 100 and 200
                // add 20 + 40 = 60 and average 30.
                temp += (int)(entry * socialMult) - entry;
            }
            temp /= liveScores.Count;   
            return temp;
        }

        private int CalcRankedSoloScore(int liveScore, int difficultyBonus)
        {
            // The solo score gets the difficulty bonus only; the social bonus counts just for the
            // team score.
            return liveScore + difficultyBonus;
        }

        private int CalcRankedTeamScore(List<int> liveScores, float difficultyBonus, float socialBonus )
        {
            int temp = 0;

            foreach (int entry in liveScores)
            {
                // Each score gets both bonuses before the average is taken. Scores 100 and 200
                // with bonuses 15 and 30 give (145 + 245) / 2 = 195.
                temp += (int)(entry + difficultyBonus + socialBonus);
            }    
            temp /= liveScores.Count;   
            return temp;
        }

        /// <summary>
        /// The list holds the live scores of all players, and its length is used as the player
        /// count.
        /// </summary>
        public Bonus CalculateBonus(List<int> players){

            Bonus temp = new Bonus();

            float difficultyMult = CalcDifficultyMultiplicator(GameManager.Instance.gameParameters);

            temp.difficultyBonus = CalcDifficultyBonus(players, difficultyMult);

            float socialMult = CalcSocialMultiplicator(players.Count());

            temp.socialBonus = CalcSocialBonus(players, socialMult);

            return temp;
        }

        /// <summary>
        /// Call CalculateBonus first, on the same list. soloRanked uses this instance's own
        /// LiveScore, not the list.
        /// </summary>
        public EndScores CalculateEndScores(List<int> players, Bonus bonus)
        {
            return new EndScores()
            {
                soloRanked = CalcRankedSoloScore(LiveScore, bonus.difficultyBonus),
                teamRanked = CalcRankedTeamScore(players, bonus.difficultyBonus, bonus.socialBonus)
            };
        }

        /**
         * Structs for the intermediate score that are later added up for the final score
         */
        public struct ExplorationScore
        {
            /// <summary>
            /// Distance units summed over exploration-mode ticks.
            /// </summary>
            public int exploMovement;
            public int spRevelations;
            public int treasures;
        }

        public struct TacticalScore
        {
            /// <summary>
            /// Distance units summed over action-mode ticks.
            /// </summary>
            public int actionMovement;
            public int assists;
        }

        public struct StrategicScore
        {
            public int shotEmas;
            public int assists;
        }

        /// <summary>
        /// Per-category points, each rebuilt from the counters on every update tick.
        /// </summary>
        public struct InterScores
        {
            public int explorationScore;
            public int tacticScore;
            public int strategyScore;
        }

        public struct Bonus
        {
            public int socialBonus;
            public int difficultyBonus;
        }

        public struct EndScores
        {
            public int soloRanked;
            public int teamRanked;
        }
    }
}
