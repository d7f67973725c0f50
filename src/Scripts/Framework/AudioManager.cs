using System.Collections;
using UnityEngine;

namespace Geoglyph.Framework
{
    /// <summary>
    /// Plays the looping music and the one-shot sounds of the game.
    /// </summary>
    public class AudioManager : Singleton<AudioManager>
    {
        private AudioSource _music;
        private AudioSource _sounds;

        void Awake()
        {
            _music = gameObject.AddComponent<AudioSource>();
            _music.loop = true;
            _sounds = gameObject.AddComponent<AudioSource>();
        }

        /// <summary>
        /// Plays the clip as looping music, fading it in over fadeTime seconds.
        /// </summary>
        public void PlayMusic(AudioClip clip, float fadeTime)
        {
            StopAllCoroutines();
            _music.clip = clip;
            _music.volume = 0;
            _music.Play();
            StartCoroutine(FadeIn(fadeTime));
        }

        /// <summary>
        /// Plays the clip once, over the music.
        /// </summary>
        public void PlaySound(AudioClip clip)
        {
            if (clip != null)
            {
                _sounds.PlayOneShot(clip);
            }
        }

        /// <summary>
        /// Mutes or unmutes the music.
        /// </summary>
        public void Mute(bool mute)
        {
            _music.mute = mute;
        }

        private IEnumerator FadeIn(float fadeTime)
        {
            for (float t = 0; t < fadeTime; t += Time.deltaTime)
            {
                _music.volume = t / fadeTime;
                yield return null;
            }
            _music.volume = 1;
        }
    }
}
