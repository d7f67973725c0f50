/*
 * Once a second, shows the lobby client's round-trip time in milliseconds and tints a symbol
 * between goodColor and badColor. Ticks with no lobby manager or client are skipped, but the loop
 * keeps running.
 */
using System.Collections;
using Geoglyph.Network;
using UnityEngine;
using UnityEngine.UI;

public class NetworkQualitySymbol : MonoBehaviour
{
    [Header("General Settings")]
    public Text pingText;

    public Image pingSymbol;

    [Header("Debug Settings")]
    public bool fakePing;

    public Color goodColor = Color.green;
    public Color badColor = Color.red;
    public float maxBadPing = 1000;
    public float currentDebugPing = 300;

    private void Start()
    {
        StartCoroutine(UpdateQualitySymbol());
    }

    private IEnumerator UpdateQualitySymbol()
    {
        while (true)
        {
            GeoglyphLobbyManager lobbyManager = GeoglyphLobbyManager.Instance;
            if (lobbyManager != null && lobbyManager.client != null)
            {
                float rtt = fakePing ? currentDebugPing : lobbyManager.client.GetRTT();
                pingText.text = (int)rtt + " ms";
                // For example, 300 ms with maxBadPing 1000 gives a factor of 0.3; at or above
                // maxBadPing the symbol is fully badColor because Lerp clamps.
                pingSymbol.color = (Color.Lerp(goodColor, badColor, rtt / maxBadPing));
            }

            yield return new WaitForSeconds(1);
        }
    }
}
