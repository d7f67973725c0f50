/*
 * Creates and joins a new hosted session. A click maps the range slider to a sessionRange value
 * and starts a coroutine that waits on the GPS calibration screen. After the player accepts, it
 * records the current location as the session centre and asks the server to create an instance.
 * The callbacks then form a chain: a created instance is waited on until it is ready, and
 * readiness starts the lobby client and loads the Lobby scene. A failure at either step only logs
 * the error and hides the progress dialog.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

using Geoglyph.Django;
using Geoglyph.Session;
using Geoglyph.Framework;
using Geoglyph.Location;
using Geoglyph.Network;
using I2.Loc;


public class RangeSelectStartButton : MonoBehaviour
{
    public Button gpsCalibAccept;
    public Button gpsCalibCancel;

    public GameObject gpsCalibScreen;
    public GameObject mainScreen;
    public GameObject rangeSelectScreen;
    public Slider rangeSlider;

    public void OnClick()
    {
        float rangeSliderValue = rangeSlider.value;

        // Slider values 0, 1 and 2 give 100, 150 and 200. Any other value leaves sessionRange
        // unchanged.
        if (rangeSliderValue == 0)
        {
            Singleton<SessionData>.Instance.GameParameters.sessionRange = 100;
        }
        else if (rangeSliderValue == 1)
        {
            Singleton<SessionData>.Instance.GameParameters.sessionRange = 150;
        }
        else if (rangeSliderValue == 2)
        {
            Singleton<SessionData>.Instance.GameParameters.sessionRange = 200;
        }

        new Geogylph.Framework.AsyncTask.AsyncTask(CreateSession(true));

        Debug.Log("Everything is initialized, check GPS then start session!");
    }

    IEnumerator CreateSession(bool doGpsCalib)
    {
        bool gpsValid = false;
        bool canceled = false;

        if (doGpsCalib)
        {
            gpsCalibAccept.onClick.AddListener(() =>
            {
                LocationManager locMgr = Singleton<LocationManager>.Instance;

                if (locMgr != null)
                {
                    // Accept succeeds with a simulated location, or with a running one whose
                    // Quality is at least 0.3. A Quality of 0.25, for example, is refused with a
                    // dialog and the loop keeps waiting. A null manager does nothing.
                    if (locMgr.Status == Status.Simulated)
                    {
						gpsValid = true;
					}
					else if (locMgr.Status == Status.Running && locMgr.Quality >= 0.3f)
					{
						gpsValid = true;
					}
					else
					{
						InfoDialog.Show(ScriptLocalization.Get("DIALOG_CANT_START_GAME_GPS"));
                    }
                }
            });

            gpsCalibCancel.onClick.AddListener(() =>
            {
                canceled = true;
                
                gpsCalibScreen.SetActive(false);
                rangeSelectScreen.SetActive(false);
                mainScreen.SetActive(true);
            });

            gpsCalibScreen.SetActive(true);
            while (!gpsValid && !canceled)
            {
                yield return new WaitForSeconds(0.5f);
            }
            
            gpsCalibScreen.SetActive(false); 
            // Listeners are cleared once the wait ends, so this run's handlers are not left
            // attached for later clicks.
            gpsCalibCancel.onClick.RemoveAllListeners();
            gpsCalibAccept.onClick.RemoveAllListeners();
        }
        
        if (!canceled)
        {
            ProgressDialog.Show(ScriptLocalization.Get("DIALOG_CREATING_NEW_SESSION"));

            Geoglyph.Framework.PersistentSingleton<SessionManager>.Instance.sessionInitClient = true;

            // The centre comes from the location at the moment the coroutine resumes. It is
            // written into GameParameters before the creation request is sent.
            Geoglyph.Location.LocationData startLocation = Singleton<LocationManager>.Instance.Location;
            Singleton<SessionData>.Instance.GameParameters.sessionCenterLatitude = startLocation.latitude;
            Singleton<SessionData>.Instance.GameParameters.sessionCenterLongitude = startLocation.longitude;
            DjangoService.CreateNewServerInstance(Singleton<SessionData>.Instance.LoginToken.email, startLocation, OnResponseCreation);
        }
    }

    void OnResponseCreation(bool ok, string serverId, string error)
    {
        if (!ok)
        {
            Debug.Log("Couldn't create session:" + error);
            ProgressDialog.Hide();
            return;
        }

        ProgressDialog.Show(ScriptLocalization.Get("DIALOG_WAITING_FOR_SERVER"));
        // The serverId from the creation response identifies which instance to wait for.
        DjangoService.WaitForServerInstanceCreated(serverId, OnServerReady);
    }

    void OnServerReady(bool ok, string error)
    {
        if (!ok)
        {
            Debug.Log("Couldn't get game session:" + error);
            ProgressDialog.Hide();
            return;
        }

        ProgressDialog.Show(ScriptLocalization.Get("DIALOG_JOINING_SESSION"));
        GeoglyphLobbyManager.Instance.DoStartClient();
        ProgressDialog.Hide();
        Application.LoadLevel("Lobby");
    }
}
