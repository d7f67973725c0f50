/*
 * Fills a game-over screen. SetGameOverStats writes each statistic into its UI Text and switches
 * on one medal object, and SetGameOverTitle and SetGameOverText set the heading and the message.
 * Awake hides all six medal objects first, so only the medal that a later stats call reveals is
 * visible. Text fields are skipped when unassigned, but the medal objects are used without null
 * checks and must all be set in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameOver : MonoBehaviour
{
    /// <summary>
    /// Values passed to SetGameOverStats. timePlayed is in seconds, and penRate is a fraction where
    /// 1 means 100 percent.
    /// </summary>
    public struct GameOverStats
    {
        public float timePlayed;
        public float penRate;
        public int neutralizedEmas;
        public int scannersUsed;
        public int soloScore;
        public int teamScore;
        public Geoglyph.Medal.MedalAward medal;
        public int tacticScore;
        public int exploScore;
        public int stratScore;
        public int difficultyBonus;
        public int socialBonus;
    }

    /// <summary>
    /// There is one object per medal tier. SetGameOverStats activates the one that matches the
    /// awarded medal, and None is also the fallback for unknown values.
    /// </summary>
    [Header("Medals")]
    public GameObject None;

    public GameObject Bronze;
    public GameObject Silver;
    public GameObject Gold;
    public GameObject Diamond;
    public GameObject Platinum;

    [Header("Texts")]
    public Text gameOverText;

    public Text gameOverTitle;
    public Text timePlayed;
    public Text neutralized;
    public Text penRate;
    public Text scannersUsed;
    public Text soloScore;
    public Text teamScore;
    public Text expScore;
    public Text tactScore;
    public Text straScore;
    public Text difficultyBonus;
    public Text socialBonus;

    /// <summary>
    /// Medal objects are only switched on in SetGameOverStats and never switched off there, so this
    /// is the only place they are hidden.
    /// </summary>
    private void Awake()
    {
        None.SetActive(false);
        Bronze.SetActive(false);
        Silver.SetActive(false);
        Gold.SetActive(false);
        Diamond.SetActive(false);
        Platinum.SetActive(false);
    }

    public void SetGameOverStats(GameOverStats stats)
    {
        if (timePlayed != null)
        {
            // Minutes are not rolled into hours. For example, 3725 seconds gives TotalMinutes
            // 62.08, which is cast to 62, and Seconds 5, so it shows as 62:05.
            var t = System.TimeSpan.FromSeconds(stats.timePlayed);
            timePlayed.text = string.Format("{0}:{1:00}", (int)t.TotalMinutes, t.Seconds);
        }
        if (neutralized != null)
        {
            neutralized.text = string.Format("{0}", stats.neutralizedEmas);
        }
        if (penRate != null)
        {
            // Scales the fraction to a percentage and truncates toward zero, so 0.456 shows as 45
            // %.
            penRate.text = string.Format("{0} %", (int) (stats.penRate * 100f));
        }
        if (scannersUsed != null)
        {
            scannersUsed.text = string.Format("{0}", stats.scannersUsed);
        }
        if (soloScore != null)
        {
            soloScore.text = string.Format("{0}", stats.soloScore);
        }
        if (expScore != null)
        {
            expScore.text = string.Format("{0}", stats.exploScore);
        }
        if (tactScore != null)
        {
            tactScore.text = string.Format("{0}", stats.tacticScore);
        }
        if (straScore != null)
        {
            straScore.text = string.Format("{0}", stats.stratScore);
        }
        if (teamScore != null)
        {
            teamScore.text = string.Format("{0}", stats.teamScore);
        }
        if (difficultyBonus != null)
        {
            difficultyBonus.text = string.Format("{0}", stats.difficultyBonus);
        }
        if (socialBonus != null)
        {
            socialBonus.text = string.Format("{0}", stats.socialBonus);
        }
        switch (stats.medal.earned)
        {
            case Geoglyph.Medal.MedalAward.Medal.None:
                None.SetActive(true);
                break;

            case Geoglyph.Medal.MedalAward.Medal.Bronze:
                Bronze.SetActive(true);
                break;

            case Geoglyph.Medal.MedalAward.Medal.Silver:
                Silver.SetActive(true);
                break;

            case Geoglyph.Medal.MedalAward.Medal.Gold:
                Gold.SetActive(true);
                break;

            case Geoglyph.Medal.MedalAward.Medal.Diamond:
                Diamond.SetActive(true);
                break;

            case Geoglyph.Medal.MedalAward.Medal.Platinum:
                Platinum.SetActive(true);
                break;

            // Reached for any enum value outside the six cases. It falls back to the None medal
            // and logs a warning, so a medal is still shown.
            default:
                None.SetActive(true);
                Debug.LogWarning("No medal has been assigned.");
                break;
        }
    }

    public void SetGameOverText(string message)
    {
        if (gameOverText != null)
        {
            gameOverText.text = message;
        }
    }

    public void SetGameOverTitle(string message)
    {
        if (gameOverTitle != null)
        {
            gameOverTitle.text = message;
        }
    }
}
