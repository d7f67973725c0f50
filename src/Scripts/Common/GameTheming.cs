/*
 * Static palette for towers, shots, player halos and map view buttons. Each value is written as
 * Color32 bytes and converted implicitly to a float Color by dividing each channel by 255, so an
 * alpha of 194 becomes about 0.76. The fields are static and not readonly, so an assignment
 * anywhere changes the colour for every reader. Unity does not serialize static fields, so the
 * Serializable attribute does not expose them.
 */
using System;
using UnityEngine;

namespace Geoglyph.Game
{
    [Serializable]
    public class GameTheming
    {
        public static Color towerColorProgressBarNotShooting = new Color32(255, 255, 255, 255);
        public static Color towerColorProgressBarShooting = new Color32(248, 255, 186, 255);

        public static Color towerColorShotPulse = new Color32(230, 63, 136, 194);
        /// <summary>
        /// Leading zeros are plain decimal in C#, so 041 is alpha 41, about 0.16.
        /// </summary>
        public static Color towerColorShotInner = new Color32(230, 63, 63, 041);
        public static Color towerColorShotOuter = new Color32(63, 230, 209, 088);

        /// <summary>
        /// Pulse and inner match the shot colours exactly; only the outer colour differs.
        /// </summary>
        public static Color towerColorPulse = new Color32(230, 63, 136, 194);
        public static Color towerColorInner = new Color32(230, 63, 63, 041);
        public static Color towerColorOuter = new Color32(76, 63, 230, 017);

        public static Color shotColorStart = new Color32(255, 255, 255, 050);
        public static Color shotColorMid = new Color32(255, 255, 255, 255);
        /// <summary>
        /// Alpha 0 makes the shot fully transparent at its end.
        /// </summary>
        public static Color shotColorEnd = new Color32(255, 255, 255, 000);

        public static Color localPlayerHaloColor = new Color32(0, 255, 202, 094);

        /// <summary>
        /// All six halo colours share alpha 94, about 0.37.
        /// </summary>
        public static Color playerHaloColor1 = new Color32(178, 255, 0, 94);
        public static Color playerHaloColor2 = new Color32(0, 255, 33, 94);
        public static Color playerHaloColor3 = new Color32(0, 234, 255, 94);
        public static Color playerHaloColor4 = new Color32(255, 0, 121, 94);
        public static Color playerHaloColor5 = new Color32(255, 174, 0, 94);
        public static Color playerHaloColor6 = new Color32(125, 0, 255, 94);

        public static Color mapViewModeButtonColorCentered = new Color32(2, 164, 118, 255);
        public static Color mapViewModeButtonColorNotCentered = new Color32(113, 113, 113, 255);
        public static Color mapViewModeButtonColorCompass = new Color32(167, 17, 17, 255);
    }
}
