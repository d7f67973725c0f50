/*
 * Reads six custom session settings from input fields. When all of them parse, it stores them as
 * the session's GameParameters and switches from the custom-session screen to the range-select
 * screen. If any field fails, it shows a localized dialog and changes nothing.
 */
using Geoglyph.Game;
using Geoglyph.Framework;
using Geoglyph.Session;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

using System.Globalization;

public class CustomSessionNextButton : MonoBehaviour {

    public GameObject customSessionScreen;
    public GameObject rangeSelectScreen;

    public InputField emaSpeed;
    public InputField emaSpawnTime;
    public InputField emasPerSpawn;
    public InputField towerCooldownTime;
    public InputField towersPerPlayer;
    public InputField explorationTime;

    public void OnClick()
    {
        float speed, spawnTime, cooldownTime;
        int emasPerSpawnTime, towersPerPlayerCounter, expTime;
        // All parsing uses the invariant culture, so the decimal separator is always a dot. Float
        // fields also accept thousands separators ("1,000.5" gives 1000.5), but int fields don't,
        // so "1,000" fails there. An empty field also fails. The || chain stops at the first
        // failure.
        if (!float.TryParse(emaSpeed.text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out speed)
            || !float.TryParse(emaSpawnTime.text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out spawnTime)
            || !int.TryParse(emasPerSpawn.text, NumberStyles.Integer, CultureInfo.InvariantCulture, out emasPerSpawnTime)
            || !float.TryParse(towerCooldownTime.text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out cooldownTime)
            || !int.TryParse(towersPerPlayer.text, NumberStyles.Integer, CultureInfo.InvariantCulture, out towersPerPlayerCounter)
            || !int.TryParse(explorationTime.text, NumberStyles.Integer, CultureInfo.InvariantCulture, out expTime))
        {
            InfoDialog.Show(ScriptLocalization.Get("DIALOG_INVALID_SESSION_PARAMETERS"));
            return;
        }
        
        // This replaces any earlier GameParameters object held by the shared SessionData
        // singleton.
        Singleton<SessionData>.Instance.GameParameters = new Geoglyph.Game.GameParameters(speed, spawnTime, emasPerSpawnTime, 
                                                                             cooldownTime,
                                         towersPerPlayerCounter, expTime, "custom",false);
        
        customSessionScreen.SetActive(false);
        rangeSelectScreen.SetActive(true);
    }
}
