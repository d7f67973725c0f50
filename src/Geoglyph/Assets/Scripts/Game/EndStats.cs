/*
 * Builds an end-of-game snapshot for one player from the shared game stats, the game canvas timer
 * and the score systems of all objects tagged Player. The constructor copies counts and the
 * player's intermediate scores first, then gathers everyone's live scores to derive bonuses and
 * ranked scores.
 */
using UnityEngine;
using Geoglyph.Medal;
using System.Collections.Generic;
using Geoglyph.Score;

namespace Geoglyph.Game
{
    /// <summary>
    /// Contains statistical end of game data
    /// </summary>
    public struct EndStats
    {
        public int neutralizedEmas;
        public float penRate;
        public int scannersUsed;
        public float timePlayed;
        public int soloScore;
        public int tacticScore;
        public int exploScore;
        public int stratScore;
        public MedalAward medal;
        public int teamScore;
        public int difficultyBonus;
        public int socialBonus;
        public int reachedDrainEmas;
        public int totalEmasToSpawn;

        public EndStats(GameStats gameStats, GameObject player)
        {
            this.neutralizedEmas = gameStats.killedEmas;
            this.reachedDrainEmas = gameStats.reachedDrainEmas;
            this.totalEmasToSpawn = gameStats.totalEmasToSpawn;
            // This is the fraction of planned emas that reached the drain: for example, 3 of 12
            // gives 0.25. With a zero total, float division yields NaN or infinity rather than
            // throwing.
            penRate = (float)reachedDrainEmas / (float)totalEmasToSpawn;
            scannersUsed = gameStats.totalTowersSpawned;
            timePlayed = GameObject.FindWithTag("GameCanvas").GetComponent<GameUiHandler>().TimeElapsedSinceActionMode;
            tacticScore = player.GetComponent<Player>().scoreSystem.InterScore.tacticScore;
            exploScore = player.GetComponent<Player>().scoreSystem.InterScore.explorationScore;
            stratScore = player.GetComponent<Player>().scoreSystem.InterScore.strategyScore;
            medal = new MedalAward(GameManager.Instance.gameStats);

            // These are live scores from every tagged player, in the order FindGameObjectsWithTag
            // returns them.
            List<int> scores = new List<int>();
            GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
            foreach(GameObject cPlayer in players)
            {
                // add live score
                scores.Add(cPlayer.GetComponent<Player>().scoreSystem.LiveScore);
            }
            // The bonus comes before the end scores because CalculateEndScores takes it as input,
            // together with the same score list.
            ScoreSystem.Bonus bonus = player.GetComponent<Player>().scoreSystem.CalculateBonus(scores);
            difficultyBonus = bonus.difficultyBonus;
            socialBonus = bonus.socialBonus;
            ScoreSystem.EndScores scoreboard = player.GetComponent<Player>().scoreSystem.CalculateEndScores(scores, bonus);
            soloScore = scoreboard.soloRanked;
            teamScore = scoreboard.teamRanked;
        }
    }
}
