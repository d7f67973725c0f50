/*
 * Gives one GameObject an off-screen marker. It registers OnInside and OnOutside with the
 * ViewportIntersectionSystem, which calls them each LateUpdate. The marker is created on first
 * use, moved to the reported border point, and hidden when the object is back in view.
 */
using UnityEngine;

namespace Geoglyph.Viewport
{
    public class ViewportIntersectionHandler : MonoBehaviour
    {
        public GameObject thumbPrefab;
        public ViewportIntersectionSystem viewport;

        private GameObject _thumb;

        public Geoglyph.Layers.ZLayers zLayer = Geoglyph.Layers.ZLayers.ViewportThumbs;

        /// <summary>
        /// The ContainsKey guards stop Dictionary.Add from throwing on a duplicate key. The
        /// viewport's Awake must already have created both dictionaries.
        /// </summary>
        private void OnEnable()
        {
            if (!(viewport.innerBehaviour.ContainsKey(this.gameObject)))
            {
                viewport.innerBehaviour.Add(gameObject, OnInside);
            }
            if (!(viewport.outerBehaviour.ContainsKey(this.gameObject)))
            {
                viewport.outerBehaviour.Add(gameObject, OnOutside);
            }
        }

        private void OnDisable()
        {
            if (viewport.innerBehaviour.ContainsKey(this.gameObject))
            {
                viewport.innerBehaviour.Remove(gameObject);
            }
            if (viewport.outerBehaviour.ContainsKey(this.gameObject))
            {
                viewport.outerBehaviour.Remove(gameObject);
            }
        }

        private void OnDestroy()
        {
            // The marker is a separate object, so it is removed here together with its owner.
            if (_thumb != null)
            {
                Destroy(_thumb);
            }
        }

        public virtual void OnOutside(Vector2 pos)
        {
            // Skips NaN positions, which can come from a zero determinant in the system's
            // line-intersection math, and leaves the marker where it was.
            if (float.IsNaN(pos.x) || float.IsNaN(pos.y))
            {
                return;
            }

            if (_thumb != null)
            {
                _thumb.transform.position = new Vector3(pos.x, pos.y, (int)zLayer);
                if (!_thumb.activeSelf)
                {
                    _thumb.SetActive(true);
                }
            }
            else
            {
                // The first call creates the marker with no parent at the border point, taking z
                // from the zLayer value. Later calls reuse it.
                _thumb = Instantiate(thumbPrefab, new Vector3(pos.x, pos.y, (int)zLayer), Quaternion.identity);
            }
        }

        public virtual void OnInside()
        {
            if (_thumb != null)
            {
                _thumb.SetActive(false);
            }
        }
    }
}
