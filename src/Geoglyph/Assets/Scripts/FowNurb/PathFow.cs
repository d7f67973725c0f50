/*
 * Once at Start, passes the world-space bounds size of the assigned fow plane to this object's
 * material as the _Bounds shader vector.
 */
using UnityEngine;

namespace Geoglyph.Fow
{
    [RequireComponent(typeof(MeshRenderer))]
    public class PathFow : MonoBehaviour
    {
        [Header("Fow Plane")]
        public MeshRenderer fowPlane;

        void Start()
        {
            // set the bounds for this specific nurb
            MeshRenderer renderer = this.GetComponent<MeshRenderer>();
            Vector3 bounds = fowPlane.bounds.size; 
            // Reading material gives this renderer its own material instance, so the value affects
            // only this object.
            renderer.material.SetVector("_Bounds", bounds);
        }
    }
}
