using UnityEngine;
using UnityEngine.UI;

namespace Geoglyph.Location
{
    /// <summary>
    /// Shows a quality of 0..1 as the fill of an image.
    /// </summary>
    public class QualityIndicator : MonoBehaviour
    {
        /// <summary>The image whose fill shows the quality.</summary>
        public Image fill;

        /// <summary>The quality shown, clamped to 0..1.</summary>
        public float percentage
        {
            get { return fill.fillAmount; }
            set { fill.fillAmount = Mathf.Clamp01(value); }
        }
    }
}
