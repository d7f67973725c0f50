using System.Globalization;

namespace Geoglyph.Location
{
    /// <summary>
    /// A position on the earth in degrees, with its accuracy in metres.
    /// </summary>
    public struct LocationData
    {
        /// <summary>Degrees east.</summary>
        public float longitude;
        /// <summary>Degrees north.</summary>
        public float latitude;
        /// <summary>Horizontal accuracy in metres.</summary>
        public float horizontalAccuracy;
        /// <summary>Vertical accuracy in metres.</summary>
        public float verticalAccuracy;

        /// <summary>A position without accuracy.</summary>
        public LocationData(float longitude, float latitude)
        {
            this.longitude = longitude;
            this.latitude = latitude;
            horizontalAccuracy = 0;
            verticalAccuracy = 0;
        }

        /// <summary>The position and accuracies, for the logs.</summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(lat {0:0.000000}, lon {1:0.000000}, accuracy h {2} m, v {3} m)",
                latitude, longitude, horizontalAccuracy, verticalAccuracy);
        }
    }
}
