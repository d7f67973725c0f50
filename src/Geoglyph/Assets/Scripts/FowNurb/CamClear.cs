using UnityEngine;

namespace Geoglyph.Fow
{
    public class CamClear : MonoBehaviour
    {

        // Use this for initialization
        void Start()
        {
            // switch clear flags to fixed color
            Camera clCam = GetComponent<Camera>();

            // pre-rendering
            clCam.clearFlags = CameraClearFlags.SolidColor;
            clCam.Render();

            // stop clearing afterwards
            clCam.clearFlags = CameraClearFlags.Nothing;
        }
    }
}
