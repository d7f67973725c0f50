/*
 * Lists joinable sessions near the player's location. Enabling the component or pressing refresh
 * starts a coroutine that holds the GPS calibration screen open. It waits until the player accepts
 * with a running or simulated location, or cancels. It then asks the server for sessions around
 * that location. The response fills the content panel with one button per session, or with a
 * single text item when there are none. Clicking a session's button points the lobby manager at
 * that session's server and loads the Lobby scene. Disabling the component clears the list.
 */
using Geoglyph.Django;
using Geoglyph.Location;
using Geoglyph.Session;
using Geoglyph.Network;
using Geoglyph.Framework;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking.Match;
using Geogylph.Framework.AsyncTask;
using I2.Loc;

public class JoinSession : MonoBehaviour
{
	public GameObject sessionsContent;
	public GameObject joinSessionPrefab;
	public GameObject textPrefab;
	public GameObject sessionScreen;
	public GameObject mainScreen;
    public GameObject gpsCalibScreen;
    public Button gpsCalibAccept;
    public Button gpsCalibCancel;

    public void OnRefreshClicked()
    {
        // Old entries are removed before a new request so that results don't pile up. Destroy
        // takes effect at the end of the frame.
        foreach(Transform child in this.sessionsContent.transform)
        {
            GameObject.Destroy(child.gameObject);
        }

        new AsyncTask(RequestSessions(true));
    }

	void OnEnable()
	{
        new AsyncTask(RequestSessions(true));
	}

    void OnDisable()
    {
        foreach (Transform child in this.sessionsContent.transform)
        {
            GameObject.Destroy(child.gameObject);
        }
    }

    IEnumerator RequestSessions(bool doGpsCalib)
    {
        // Both flags are captured by the button listeners below. The loop polls them every half
        // second.
        bool gpsValid = false;
        bool canceled = false;

        if (doGpsCalib)
        {
            gpsCalibAccept.onClick.AddListener(() =>
            {
                if (Singleton<LocationManager>.Instance.Status == Status.Running || Singleton<LocationManager>.Instance.Status == Status.Simulated)
                {
                    gpsValid = true;
                }
                else
                {
                    InfoDialog.Show("Can't start the game right now, no GPS signal.");
                }
            });

            gpsCalibCancel.onClick.AddListener(() =>
            {
                canceled = true;

                gpsCalibScreen.SetActive(false);
                sessionScreen.SetActive(false);
                mainScreen.SetActive(true);
            });

            gpsCalibScreen.SetActive(true);
            while (!gpsValid && !canceled)
            {
                yield return new WaitForSeconds(0.5f);
            }

            gpsCalibScreen.SetActive(false);
            // Clearing the listeners once the wait ends stops this run's handlers from firing
            // during a later run, which adds its own.
            gpsCalibCancel.onClick.RemoveAllListeners();
            gpsCalibAccept.onClick.RemoveAllListeners();
        }
        
        // A cancel has already sent the player back to the main screen, so no request is made.
        if (!canceled)
        {
            ProgressDialog.Show(ScriptLocalization.Get("DIALOG_SEARCHING_SESSIONS"));
            DjangoService.RetrieveSessions(Singleton<LocationManager>.Instance.Location, OnResponseSessions);
        }
    }

    void OnResponseSessions(bool ok, JObject serverList, string message)
    {
        if (!ok)
        {
            // On failure, the server message is logged and shown, and the list is left empty.
            Debug.Log(message);
            ProgressDialog.Hide();
            InfoDialog.Show(message);
            return;
        }

        if (serverList.Count > 0)
        {
            for (int i = 0; i < serverList.Count; i++)
            {
                GameObject myGameObject = Instantiate(joinSessionPrefab);

                myGameObject.transform.SetParent(this.sessionsContent.transform, false);

                // Entries are read by the keys "0" to Count - 1, so the object must be keyed by
                // consecutive indices starting at zero. Because data is declared inside the loop,
                // each button's listener keeps its own session.
                JToken data = serverList[i.ToString()];
                string user = (string)data["session"]["user"];
                string createdAt = (string)data["session"]["createdAt"];
                myGameObject.GetComponentInChildren<Text>().text = string.Format("{0}\'s session ({1})", user, createdAt);

                myGameObject.GetComponent<Button>().onClick.AddListener(() =>
                {
                    GeoglyphLobbyManager.Instance.networkAddress = (string)data["server"]["ip"];
                    // Address and port must be set before DoStartClient so that the client
                    // connects to this session's server.
                    GeoglyphLobbyManager.Instance.networkPort = (int)data["server"]["port"];
                    GeoglyphLobbyManager.Instance.DoStartClient();
                    Application.LoadLevel("Lobby");
                });
            }
        }
        else
        {
            GameObject myGameObject = Instantiate(textPrefab);
            myGameObject.transform.SetParent(this.sessionsContent.transform, false);
        }

        ProgressDialog.Hide();
    }
}
