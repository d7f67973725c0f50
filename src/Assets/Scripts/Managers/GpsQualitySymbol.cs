/*
 * Once a second, shows the larger of the last location fix's horizontal and vertical accuracy in
 * metres, and tints a symbol from goodColor toward badColor in proportion to it. The loop stops
 * for good as soon as no LocationManager instance is found.
 */
using System.Collections;
using Geoglyph.Location;
using Geoglyph.Network;
using UnityEngine;
using UnityEngine.UI;

public class GpsQualitySymbol : MonoBehaviour
{
    [Header("General Settings")]
    public Text accuracyText;
    public Image accuracySymbol;

    [Header("Debug Settings")]
    public bool fakeAccuracy;
    public Color goodColor = Color.green;
    public Color badColor = Color.red;
    public float maxBadAccuracy = 30;
    [Range(1, 30)]
    public float horizontalAccuracy = 5;
    [Range(1, 30)]
    public float verticalAccuracy = 5;

    void Start()
    {
        StartCoroutine(UpdateQualitySymbol());
    }

    IEnumerator UpdateQualitySymbol()
    {
        while (true)
        {
            LocationManager locManager = Geoglyph.Framework.Singleton<LocationManager>.Instance;
            if (!locManager)
            {
                yield break;
            }

            // When fakeAccuracy is set, the inspector values replace the real fix.
            float hAcc = fakeAccuracy ? horizontalAccuracy : locManager.lastLocation.horizontalAccuracy;
            float vAcc = fakeAccuracy ? verticalAccuracy : locManager.lastLocation.verticalAccuracy;

            // The worse of the two values wins and is truncated; for example, 5.7 and 12.3 give
            // 12.
            int accuracy = (int) Mathf.Max(hAcc, vAcc);
            accuracyText.text = accuracy + " m";

            // Lerp clamps its factor to 0..1, so with maxBadAccuracy at 30, 12 m sits 0.4 of the
            // way to badColor and 30 m or more is fully badColor.
            accuracySymbol.color = (Color.Lerp(goodColor, badColor, accuracy / maxBadAccuracy));

            yield return new WaitForSeconds(1);
        }
    }
}
