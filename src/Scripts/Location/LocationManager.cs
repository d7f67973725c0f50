using Geoglyph.Framework;
using UnityEngine;

namespace Geoglyph.Location
{
    /// <summary>
    /// The device's position from its location service, or a simulated one.
    /// </summary>
    public class LocationManager : Singleton<LocationManager>
    {
        /// <summary>Use the simulated position instead of the device's.</summary>
        public bool simulate;
        /// <summary>The simulated latitude in degrees.</summary>
        public float simulatedLatitude;
        /// <summary>The simulated longitude in degrees.</summary>
        public float simulatedLongitude;
        /// <summary>The horizontal accuracy in metres at which Quality reaches 0.</summary>
        public float maxAccuracy = 50;

        /// <summary>The last fix of the device, with its accuracies.</summary>
        public LocationData lastLocation;

        private Status _status = Status.Off;
        private bool _hasFix;

        /// <summary>The state of the location source.</summary>
        public Status Status
        {
            get { return simulate ? Status.Simulated : _status; }
        }

        /// <summary>The current position.</summary>
        public LocationData Location
        {
            get { return simulate ? new LocationData(simulatedLongitude, simulatedLatitude) : lastLocation; }
        }

        /// <summary>0..1 from the last fix's horizontal accuracy (1 is exact); 0 without a fix.</summary>
        public float Quality
        {
            get { return _hasFix ? Mathf.Clamp01(1 - lastLocation.horizontalAccuracy / maxAccuracy) : 0; }
        }

        void Awake()
        {
            Input.location.Start();
        }

        void Update()
        {
            switch (Input.location.status)
            {
                case LocationServiceStatus.Initializing:
                    _status = Status.Initializing;
                    break;
                case LocationServiceStatus.Running:
                    _status = Status.Running;
                    LocationInfo info = Input.location.lastData;
                    lastLocation = new LocationData(info.longitude, info.latitude);
                    lastLocation.horizontalAccuracy = info.horizontalAccuracy;
                    lastLocation.verticalAccuracy = info.verticalAccuracy;
                    _hasFix = true;
                    break;
                default:
                    _status = Status.Off;
                    break;
            }
        }
    }
}
