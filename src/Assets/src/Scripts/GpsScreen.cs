/*
 * Shows live location data while the screen is active. OnEnable and OnDisable start and stop a
 * coroutine by its string name. The coroutine polls the LocationManager singleton about fifteen
 * times a second. It fills the accuracy, coordinate and status texts and feeds the quality
 * indicator. It then calls UpdateMessageText, which picks exactly one status message object from
 * the manager's status and quality.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Geoglyph.Location;
using Geoglyph.Framework;
using System;
using System.Globalization;
using System.Collections.Generic;

public class GpsScreen : MonoBehaviour {

    public float maxAccuracy = 30;

    public Text txtLongitude;
    public Text txtLatitude;
    public Text txthAccuracy;
    public Text txtvAccuracy;
    public Text txtLastUpdateDuration;
    public Text txtAvgUpdateDuration;
    public Text txtStatus;
    public Text txtCurrentUpdateDuration;
    public Text txtNetStatus;

    public GameObject infoContent;
    public GameObject messageContent;

    public GameObject txtBadQuality;
    public GameObject txtGPSOff;
    public GameObject txtGPSInitializing;
    public GameObject txtProgressAnimation;
    public GameObject txtUnknown;
    public GameObject txtItWorks;

    public QualityIndicator qualityIndicator;

    /// <summary>
    /// Shows or hides the detail panel. Each call inverts its own active state.
    /// </summary>
    public void ToggleDisplay()
    {
        infoContent.SetActive(!infoContent.activeSelf);
    }


    /// <summary>
    /// Quality 0.3 splits running into working and bad signal. For example, Running at 0.25 shows
    /// the bad quality message, and at 0.3 shows the working one. Simulated counts as working. Any
    /// other status shows the unknown message. The initializing and progress objects are hidden in
    /// every branch.
    /// </summary>
    void UpdateMessageText()
    {
        LocationManager locationManager = Singleton<LocationManager>.Instance;

        if (locationManager.Status == Status.Off)
        {
            txtBadQuality.SetActive(false);
            txtGPSOff.SetActive(true);
            txtGPSInitializing.SetActive(false);
            txtProgressAnimation.SetActive(false);
            txtUnknown.SetActive(false);
            txtItWorks.SetActive(false);
        }
        else if (locationManager.Status == Status.Simulated)
        {
            txtBadQuality.SetActive(false);
            txtGPSOff.SetActive(false);
            txtGPSInitializing.SetActive(false);
            txtProgressAnimation.SetActive(false);
            txtUnknown.SetActive(false);
            txtItWorks.SetActive(true);
        }
        else if (locationManager.Status == Status.Running && locationManager.Quality >= 0.3f)
        {
            txtBadQuality.SetActive(false);
            txtGPSOff.SetActive(false);
            txtGPSInitializing.SetActive(false);
            txtProgressAnimation.SetActive(false);
            txtUnknown.SetActive(false);
            txtItWorks.SetActive(true);
        }
        else if(locationManager.Status == Status.Running && locationManager.Quality < 0.3f)
        {
            txtBadQuality.SetActive(true);
            txtGPSOff.SetActive(false);
            txtGPSInitializing.SetActive(false);
            txtProgressAnimation.SetActive(false);
            txtUnknown.SetActive(false);
            txtItWorks.SetActive(false);
        }
        else{
            txtBadQuality.SetActive(false);
            txtGPSOff.SetActive(false);
            txtGPSInitializing.SetActive(false);
            txtProgressAnimation.SetActive(false);
            txtUnknown.SetActive(true);
            txtItWorks.SetActive(false);
        }
    }

    void OnEnable()
    {
        // The coroutine is started by name so that StopCoroutine with the same string can stop it
        // in OnDisable.
        StartCoroutine("UpdateInfo");
    }

    void OnDisable()
    {
        StopCoroutine("UpdateInfo");
    }

    IEnumerator UpdateInfo()
    {
        while (true)
        {
            LocationManager locationManager = Singleton<LocationManager>.Instance;
            // Fields are only updated when the singleton exists, but the loop keeps waiting either
            // way.
            if (locationManager != null)
            {
                txthAccuracy.text = locationManager.Location.horizontalAccuracy.ToString(CultureInfo.InvariantCulture);
                txtvAccuracy.text = locationManager.Location.verticalAccuracy.ToString(CultureInfo.InvariantCulture);
                // The "##0.0000000" format gives seven decimal places.
                txtLongitude.text = locationManager.Location.longitude.ToString("##0.0000000");
                txtLatitude.text = locationManager.Location.latitude.ToString("##0.0000000");

                if (locationManager.Status == Status.Running)
                {
                    // Quality is truncated to a whole percent. For example, 0.734 becomes 73, so
                    // the text reads "Running 73%".
                    txtStatus.text = locationManager.Status + " " + (int)(locationManager.Quality * 100) + "%";
                }
                else
                {
                    txtStatus.text = locationManager.Status.ToString();
                }

                //Animate qualityIndicator
                float quality = locationManager.Status == Status.Off ? 0 : locationManager.Quality;
                // Off forces the quality to zero. The random ±0.02 added on each tick makes the
                // indicator flicker around the real value.
                qualityIndicator.percentage = quality + UnityEngine.Random.Range(-0.02f, 0.02f);
            
                UpdateMessageText();
            }

            // A wait of 1/15 second gives about fifteen refreshes per second.
            yield return new WaitForSeconds(1f / 15f);
        }
    }
}
