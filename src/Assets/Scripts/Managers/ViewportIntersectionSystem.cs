/*
 * Tracks which registered objects lie inside an orthographic camera's view. For objects outside
 * it, it finds where the line from the camera to the object crosses a padded border rectangle.
 * Each LateUpdate it resizes its BoxCollider2D to the visible area and rebuilds the padded
 * corners. It then calls the inside callback for objects within the collider and passes one border
 * point to the outside callback of the others. Handlers add and remove callbacks through the two
 * dictionaries.
 */
using Geoglyph.Game;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Geoglyph.Viewport
{
    [RequireComponent(typeof(BoxCollider2D))]
    [RequireComponent(typeof(Camera))]
    public class ViewportIntersectionSystem : MonoBehaviour
    {
        /// <summary>
        /// Padded border corners in world space, rebuilt every LateUpdate: 0 is bottom-left, 1
        /// bottom-right, 2 top-left and 3 top-right.
        /// </summary>
        private Vector2[] _viewport;

        public Padding ThumbDisplayBorderPadding;

        [System.Serializable]
        public struct Padding
        {
            public float left;
            public float right;
            public float top;
            public float bottom;
        }

        /// <summary>
        /// Keyed by GameObject and created in Awake. Inside callbacks take no argument, while
        /// outside callbacks receive the border point.
        /// </summary>
        public Dictionary<GameObject, VPEnterAction> innerBehaviour;
        public Dictionary<GameObject, VPOutsideAction> outerBehaviour;

        public float updateLatency = 0.1f;

        public delegate void VPEnterAction();

        public delegate void VPOutsideAction(Vector2 pos);

        private void Awake()
        {
            _viewport = new Vector2[4];
            innerBehaviour = new Dictionary<GameObject, VPEnterAction>();
            outerBehaviour = new Dictionary<GameObject, VPOutsideAction>();
        }

        private void LateUpdate()
        {
            if (GameManager.Instance.IsFinished())
            {
                return;
            }

            // orthographicSize is half the view height. Size 5 at aspect 16/9 gives a collider of
            // about 17.78 by 10 world units.
            GetComponent<BoxCollider2D>().size = new Vector2(
                2 * GetComponent<Camera>().orthographicSize * GetComponent<Camera>().aspect,
                GetComponent<Camera>().orthographicSize * 2);

            Vector2 pixelDimension = new Vector2(
                GetComponent<Camera>().pixelWidth,
                GetComponent<Camera>().pixelHeight);
            // Pixel padding is converted to viewport fractions. For example, 96 pixels of left
            // padding on a view 1920 pixels wide moves the left edge in by 0.05.
            _viewport[0] = GetComponent<Camera>().ViewportToWorldPoint(Vector2.zero + new Vector2(ThumbDisplayBorderPadding.left / pixelDimension.x, ThumbDisplayBorderPadding.bottom / pixelDimension.y));
            _viewport[1] = GetComponent<Camera>().ViewportToWorldPoint(Vector2.right + new Vector2(-ThumbDisplayBorderPadding.right / pixelDimension.x, ThumbDisplayBorderPadding.bottom / pixelDimension.y));
            _viewport[2] = GetComponent<Camera>().ViewportToWorldPoint(Vector2.up + new Vector2(ThumbDisplayBorderPadding.left / pixelDimension.x, -ThumbDisplayBorderPadding.top / pixelDimension.y));
            _viewport[3] = GetComponent<Camera>().ViewportToWorldPoint(Vector2.one + new Vector2(-ThumbDisplayBorderPadding.right / pixelDimension.x, -ThumbDisplayBorderPadding.top / pixelDimension.y));

            // The inside test uses the unpadded collider, so an object in the padding strip still
            // counts as inside and gets no marker.
            foreach (var go in innerBehaviour.Keys)
            {
                if (IsInside(go))
                {
                    innerBehaviour[go]();
                }
            }

            var outerObjs = from go in outerBehaviour.Keys
                            where !IsInside(go)
                            select go;
            foreach (var go in outerObjs)
            {
                Vector3 objPos = go.transform.position;
                Vector3 cameraPos = transform.position;

                Vector2[] intersections = CalculateIntersections(cameraPos, objPos);

                float[] distances = CalculateDistances(cameraPos, objPos, intersections);

                if (!IsInside(go))
                {
                    // Picks the edge where the line leaves the rectangle. Take the camera at the
                    // origin, corners at ±8 by ±5 and an object at (20,5). The line y = x/4 meets
                    // the left edge line at (-8,-2) and the bottom edge line at (-20,-5). Since
                    // 8.25 is less than 20.6, a side edge is used. Of (-8,-2) and (8,2), the point
                    // nearer the object, (8,2), is passed on.
                    if (distances[4] < distances[5])
                    {
                        // upper intersection area
                        if (distances[0] < distances[1])
                        {
                            // left point is other rectangle intersection point
                            outerBehaviour[go](intersections[0]);
                        }
                        else
                        {
                            outerBehaviour[go](intersections[1]);
                        }
                    }
                    else
                    {
                        // lower part is other line pair
                        if (distances[3] < distances[2])
                        {
                            outerBehaviour[go](intersections[3]);
                        }
                        else
                        {
                            outerBehaviour[go](intersections[2]);
                        }
                    }
                }
            }
        }

        //// returns the intersection point of two lines, that are specified by points
        //// pointA1 != pointA2 != pointV1 != pointV2
        //// this method solves the linear equation system mulpitcation:
        //// b = A x I
        //// A^-1 x b = I
        //// includes a test, if singular value is 0 and if so adds Vector2.one to the points a1, v1
        //// and calculates the linear equation system again
        private Vector2 ViewportIntersection(Vector2 pointA1, Vector2 pointA2, Vector2 pointV1, Vector2 pointV2)
        {
            // A zero determinant means the lines are parallel, such as an object straight above
            // the camera checked against a side edge. Shifting one point of each line by (1,1)
            // changes both directions. If the lines stay parallel, the determinant is still zero
            // and the division below gives infinity or NaN.
            float determinant = ((pointA1.x - pointA2.x) * (pointV1.y - pointV2.y) - (pointA1.y - pointA2.y) * (pointV1.x - pointV2.x));
            if (determinant == 0)
            {
                pointA1 = pointA1 + Vector2.one;
                pointV1 = pointV1 + Vector2.one;
                determinant = ((pointA1.x - pointA2.x) * (pointV1.y - pointV2.y) - (pointA1.y - pointA2.y) * (pointV1.x - pointV2.x));
            }

            // The lines are treated as unbounded, so the result can lie beyond either pair of
            // points.
            Vector2 intersectionPoint = new Vector2(
                    ((pointA1.x * pointA2.y - pointA1.y * pointA2.x) * (pointV1.x - pointV2.x) - (pointA1.x - pointA2.x) * (pointV1.x * pointV2.y - pointV1.y * pointV2.x)) / determinant,
                    ((pointA1.x * pointA2.y - pointA1.y * pointA2.x) * (pointV1.y - pointV2.y) - (pointA1.y - pointA2.y) * (pointV1.x * pointV2.y - pointV1.y * pointV2.x)) / determinant
                    );

            return intersectionPoint;
        }

        //// calculates the intersections of the camera rectangles with the line from camera to object
        private Vector2[] CalculateIntersections(Vector2 camPos, Vector2 objPos)
        {
            Vector2[] intersections = new Vector2[4];

            // Indices follow the edges: 0 is left, 1 right, 2 top and 3 bottom. LateUpdate relies
            // on this order.
            intersections[0] = ViewportIntersection(camPos, objPos, _viewport[0], _viewport[2]);
            intersections[1] = ViewportIntersection(camPos, objPos, _viewport[1], _viewport[3]);
            intersections[2] = ViewportIntersection(camPos, objPos, _viewport[2], _viewport[3]);
            intersections[3] = ViewportIntersection(camPos, objPos, _viewport[0], _viewport[1]);
            return intersections;
        }

        //// calculates some distances important in the arrow display calculation of out of viewport thumbs
        private float[] CalculateDistances(Vector2 camPos, Vector2 objPos, Vector2[] intersections)
        {
            float[] distances = new float[6];

            distances[0] = Vector2.Distance(intersections[0], objPos);
            distances[1] = Vector2.Distance(intersections[1], objPos);
            distances[2] = Vector2.Distance(intersections[2], objPos);
            distances[3] = Vector2.Distance(intersections[3], objPos);

            // Only the left and bottom crossings are measured from the camera. LateUpdate compares
            // these two to choose between the side pair and the top and bottom pair.
            distances[4] = Vector2.Distance(intersections[0], camPos);
            distances[5] = Vector2.Distance(intersections[3], camPos);

            return distances;
        }

        public bool IsInside(GameObject go)
        {
            // Only the object's pivot position is tested, not its bounds.
            if (gameObject.GetComponent<BoxCollider2D>().OverlapPoint(go.transform.position))
            {
                return true;
            }

            return false;
        }
    }
}
