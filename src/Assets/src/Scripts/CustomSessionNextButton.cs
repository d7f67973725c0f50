using Geoglyph.Game;
using Geoglyph.Framework;
using Geoglyph.Session;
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
        float speed = float.Parse(emaSpeed.text, CultureInfo.InvariantCulture);
        float spawnTime = float.Parse(emaSpawnTime.text, CultureInfo.InvariantCulture);
        int emasPerSpawnTime = int.Parse(emasPerSpawn.text, CultureInfo.InvariantCulture);
        float cooldownTime = float.Parse(towerCooldownTime.text, CultureInfo.InvariantCulture);
        int towersPerPlayerCounter = int.Parse(towersPerPlayer.text, CultureInfo.InvariantCulture);
        int expTime= int.Parse(explorationTime.text, CultureInfo.InvariantCulture);
        
        Singleton<SessionData>.Instance.GameParameters = new Geoglyph.Game.GameParameters(speed, spawnTime, emasPerSpawnTime, 
                                                                             cooldownTime,
                                         towersPerPlayerCounter, expTime, "custom",false);
        
        customSessionScreen.SetActive(false);
        rangeSelectScreen.SetActive(true);
    }
}
