/*
 * Moves the player on from the difficulty screen. Custom goes to the custom session screen. The
 * preset toggles store parameters in SessionData and open range selection.
 */
using UnityEngine;
using UnityEngine.UI;
using Geoglyph.Session;
using Geoglyph.Framework;

public class DifficultyNextButton : MonoBehaviour
{
    public Toggle toggleCustom;
    public Toggle toggleEasy;
    public Toggle toggleMedium;
    public Toggle toggleHard;
    
    public GameObject difficultyScreen;
    public GameObject customSessionScreen;
    public GameObject rangeSelectScreen; 

    public void OnClick()
    {
        // Custom returns early, so GameParameters is left unchanged for the custom screen to fill
        // in.
        if (toggleCustom.isOn)
        {
            customSessionScreen.SetActive(true);
            difficultyScreen.SetActive(false);
            return;
        }

        // The checks are independent. If several toggles are on, the last match wins (hard over
        // medium over easy). If none is on, the previous parameters stay.
        if (toggleEasy.isOn)
        {
            Singleton<SessionData>.Instance.GameParameters = Geoglyph.Game.GameParameters.easy;
        }
        if (toggleMedium.isOn)
        {
            Singleton<SessionData>.Instance.GameParameters = Geoglyph.Game.GameParameters.medium;
        }
        if (toggleHard.isOn)
        {
            Singleton<SessionData>.Instance.GameParameters = Geoglyph.Game.GameParameters.hard;
        }

        difficultyScreen.SetActive(false);
        rangeSelectScreen.SetActive(true);    
    }
}
