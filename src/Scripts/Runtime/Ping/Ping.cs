/*
 * Pulses the object's local scale between its starting size and that size multiplied by maxScale.
 * Awake derives both ends, then starts an endless coroutine that lerps up over halfCycleTime
 * seconds and back down.
 */
using UnityEngine;

namespace Geoglyph.Ping
{
    public class Ping : MonoBehaviour
    {
        private Vector3 _startScale;
        private Vector3 _endScale;

        public Vector2 maxScale = new Vector2(1.5f, 1.5f);
        public float halfCycleTime = 1f;

        private void Awake()
        {
            _startScale = transform.localScale;
            // maxScale becomes a Vector3 with z of 0, so start (2,2,1) gives end (4,4,0)... wait,
            // (3,3,0).
            _endScale = Vector3.Scale(_startScale, maxScale);
            StartCoroutine (AnimatePing(halfCycleTime));
        }

        private System.Collections.IEnumerator AnimatePing(float halfCycleTime)
        {
            float elapsed = 0.0f;

            while (true)
            {
                while (elapsed < halfCycleTime)
                {
                    transform.localScale = Vector3.Lerp (_startScale, _endScale, elapsed / halfCycleTime);

                    elapsed += Time.deltaTime;
                    yield return null;
                }

                // Elapsed carries over between phases, and Lerp clamps any overshoot or negative
                // leftover.
                while (elapsed >= 0f)
                {
                    transform.localScale = Vector3.Lerp(_startScale, _endScale, elapsed / halfCycleTime);

                    elapsed -= Time.deltaTime;
                    yield return null;
                }
            }
            // ReSharper disable once IteratorNeverReturns
        }
    }
}
