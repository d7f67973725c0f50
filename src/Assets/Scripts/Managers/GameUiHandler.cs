/*
 * Drives the in-game HUD. It switches between the exploration and action panels, shows tower
 * count, stats and score, swaps the main and overview cameras, cycles the map camera mode and
 * tints its button, and sends tower-spawn requests to the local player's network command.
 * ShowExplorationPanel starts UpdateTimer, which repeats about once a second, counts down to a
 * wall-clock deadline and increments the counter read through TimeElapsedSinceActionMode. Start
 * must run before SetMapViewMode, because it caches the button image that method tints.
 */
using Geoglyph.Network;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Geoglyph.Medal;

namespace Geoglyph.Game
{
    public class GameUiHandler : MonoBehaviour
    {
        public GameObject explorationModePanel;
        public GameObject actionModePanel;

        public Text numberTowersExplMode;
        public Text remainingExplorationTime;
        public Text numberTowersActionMode;
        public Text killedEmas;
        public Text missedEmas;
        public Text score;

        public GameObject overviewCam;
        public GameObject mainCam;

        public GameObject buttonSpawnTower;
        public GameObject buttonMapViewMode;
        /// <summary>
        /// Image on the first child of buttonMapViewMode, cached in Start and recolored by
        /// SetMapViewMode.
        /// </summary>
        Image buttonMapViewModeImage;

        /// <summary>
        /// UpdateTimer adds one on each call, which happens about once per second, so this
        /// approximates seconds counted since the timer started; nothing here resets it.
        /// </summary>
        private float timeElapsedSinceActionMode = 0;

        public float TimeElapsedSinceActionMode
        {
            get
            {
                return timeElapsedSinceActionMode;
            }
        }

        /// <summary>
        /// Deadline in DateTime ticks (100 ns units), set by StartExplorationTimer and read by
        /// UpdateTimer.
        /// </summary>
        private long endTimeTicks;

        void Start()
        {
            // Assumes buttonMapViewMode has at least one child that carries an Image.
            buttonMapViewModeImage = buttonMapViewMode.transform.GetChild(0).gameObject.GetComponent<Image>();
        }

        public void SetNumberTowers(int numberTowers)
        {
            Debug.Log("GameUiHandler.SetNumberTowers to " + numberTowers);
            // Both panels get the same count, so either panel shows the current value after a
            // switch.
            numberTowersExplMode.text = numberTowers.ToString();
            numberTowersActionMode.text = numberTowers.ToString();
        }

        public void UpdateStatsDisplay()
        {
            Debug.Log("GameUiHandler.UpdateStatsDisplay");
            // Shown as killed over total, for example "3/10".
            killedEmas.text = GameManager.Instance.gameStats.killedEmas.ToString() + "/" + GameManager.Instance.gameStats.totalEmasToSpawn.ToString();
            missedEmas.text = GameManager.Instance.gameStats.reachedDrainEmas.ToString();
        }

        public void SetScore(string newScore)
        {
            // The localized LABEL_SCORE text is used as a format pattern, with newScore filling
            // its {0} slot.
            score.text = string.Format(ScriptLocalization.Get("LABEL_SCORE", false, 0), newScore);
        }

        public void ShowActionPanel()
        {
            // Stats are refreshed before the panel becomes visible so it does not open with old
            // values.
            UpdateStatsDisplay();
            explorationModePanel.SetActive(false);
            actionModePanel.SetActive(true);
        }

        public void ShowExplorationPanel()
        {
            // The countdown length comes from the game parameters, in seconds.
            StartExplorationTimer(GameManager.Instance.gameParameters.explorationTime);
            explorationModePanel.SetActive(true);
            actionModePanel.SetActive(false);
        }

        public void ButtonToggleOverviewMap()
        {
            // Each object's active state is flipped, so if the two cameras start in opposite
            // states exactly one stays active; the two buttons are flipped the same way.
            mainCam.SetActive(!mainCam.activeSelf);
            overviewCam.SetActive(!overviewCam.activeSelf);
            buttonMapViewMode.SetActive(!buttonMapViewMode.activeSelf);
            buttonSpawnTower.SetActive(!buttonSpawnTower.activeSelf);
        }

        public void ButtonSpawnTower()
        {
            // Treats the first player controller on the lobby client's connection as the local
            // player, so that controller must already exist.
            GameObject player = GeoglyphLobbyManager.Instance.client.connection.playerControllers[0].gameObject;

            player.GetComponent<Player>().CallCmdSpawnTower();

            Debug.Log("GameUiHandler.SpawnObject!");
        }

        public void ButtonSwitchMapViewMode()
        {
            CameraController camCon = Camera.main.GetComponent<CameraController>();

            // DRAG goes to FOLLOW, FOLLOW goes to COMPASS, and COMPASS goes back to FOLLOW, so
            // this button can leave DRAG but never returns to it; any other mode is left
            // unchanged.
            if (camCon.cameraMode == CameraController.CameraMode.DRAG)
            {
                camCon.cameraMode = CameraController.CameraMode.FOLLOW;
            }
            else if (camCon.cameraMode == CameraController.CameraMode.FOLLOW)
            {
                camCon.cameraMode = CameraController.CameraMode.COMPASS;
            }
            else if (camCon.cameraMode == CameraController.CameraMode.COMPASS)
            {
                camCon.cameraMode = CameraController.CameraMode.FOLLOW;
            }

            // Recolors the button to match the mode just chosen.
            SetMapViewMode(camCon.cameraMode);
        }

        public void SetMapViewMode(CameraController.CameraMode camMode)
        {
            // A mode not listed here leaves the color as it was.
            if (camMode == CameraController.CameraMode.FOLLOW)
            {
                buttonMapViewModeImage.color = GameTheming.mapViewModeButtonColorCentered;
            }
            else if (camMode == CameraController.CameraMode.DRAG)
            {
                buttonMapViewModeImage.color = GameTheming.mapViewModeButtonColorNotCentered;
            }
            else if (camMode == CameraController.CameraMode.COMPASS)
            {
                buttonMapViewModeImage.color = GameTheming.mapViewModeButtonColorCompass;
            }
        }

        private void StartExplorationTimer(int seconds)
        {
            InvokeRepeating("UpdateTimer", 0.0f, 1.0f);
            // The deadline is the current time plus the given seconds; for example, 120 gives a
            // deadline two minutes ahead.
            endTimeTicks = System.DateTime.Now.AddSeconds(seconds).Ticks;
        }

        private void UpdateTimer()
        {
            // Remaining time in ticks, clamped to zero once the deadline has passed so the display
            // stops at 00 : 00.
            long diff = endTimeTicks - System.DateTime.Now.Ticks;

            if (diff < 0)
            {
                diff = 0;
            }

            System.TimeSpan t = new System.TimeSpan(diff);
            // Two-digit minutes and seconds; for example, 125 seconds left shows "02 : 05".
            remainingExplorationTime.text = string.Format("{0:00} : {1:00}", t.Minutes, t.Seconds);

            timeElapsedSinceActionMode++;
        }
    }
}
