using Geoglyph.Game;
using UnityEngine;

namespace Geoglyph.Medal
{
    /// <summary>
    /// Calculates earned medals by evaluating the ratio of reached drain emas
    /// and total spawned emas.
    /// </summary>
    public struct MedalAward
    {
        /// <summary>
        /// The earned medal.
        /// </summary>
        public readonly Medal earned; 

        /// <summary>
        /// The different medals (Bronze, Silver, Gold, Diamond, Platinum)
        /// with None being no medal at all.
        /// </summary>
        public enum Medal
        {
            Bronze,
            Silver,
            Gold,
            Diamond,
            Platinum,
            None
        }

        public MedalAward(GameStats gameStats)
        {
            float successRatio =
                ((float)(gameStats.totalEmasToSpawn - gameStats.reachedDrainEmas) / (float)gameStats.totalEmasToSpawn);

            if(successRatio < 0.33f){ // 1/3
                this.earned = Medal.None;
            }else if(successRatio < 0.50f){ // 1/2
                this.earned = Medal.Bronze;
            }else if(successRatio < 0.66f){ // 2/3
                this.earned = Medal.Silver;
            }else if(successRatio < 0.75f){ // 3/4
                this.earned = Medal.Gold;
            }else if(successRatio < 0.90f){ // 9/10
                this.earned = Medal.Diamond;
            }else if(successRatio <= 1){
                this.earned = Medal.Platinum;
            }else{
                this.earned = Medal.None;

                Debug.LogWarning("[MedalAward] Invalid success ratio.");
            }
        }
    }
}
