/*
 * Keeps the music toggle in step with a saved "music" preference (1 on, 0 off) and mutes or
 * unmutes the AudioManager when the toggle changes.
 */
using Geoglyph.Framework;
using UnityEngine;
using UnityEngine.UI;

public class ToggleMusic : MonoBehaviour
{
    public Toggle musicToggle;

    void Awake()
    {
        if (PlayerPrefs.HasKey("music"))
        {
            // Without a saved key, the toggle keeps its scene default.
            musicToggle.isOn = PlayerPrefs.GetInt("music") == 1;
        }
    }

    public void OnToggleMusic(bool isOn)
    {
        Singleton<AudioManager>.Instance.Mute(!isOn);

        PlayerPrefs.SetInt("music", isOn ? 1 : 0);
        PlayerPrefs.Save();
    }
}
