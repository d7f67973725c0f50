/*
 * Builds a flat strip mesh along a street centreline and wraps it in a Unity object. CreateMesh
 * converts longitude/latitude points into metres around an anchor, estimates a sideways direction
 * at each point, and lays one quad per segment, offset half the width to each side.
 * CreateGameObject then attaches the resulting mesh to a new child of Parent for rendering and
 * collision. The bounds fields carry over between calls on the same instance.
 */
using System;
using Geoglyph.Location;
using System.Collections.Generic;
using Geoglyph.Framework;
using Geoglyph.Game;
using UnityEngine;

namespace Geoglyph.Game
{
    /// <summary>
    /// Custom game object class for street parts in the game world.
    /// Handles the mesh creation and instantiation of street objects.
    /// </summary>
    public class StreetPart : MeshObject {
        /// <summary>
        /// Running bounding box, in metres relative to the anchor, of every converted point this
        /// instance has meshed; the large opposite-signed starting values let the first point
        /// replace them.
        /// </summary>
        private float _maxX = -1000000.0f;
        private float _maxY = -1000000.0f;
        private float _minX = 1000000.0f;
        private float _minY = 1000000.0f;

        public StreetPart(Transform parent) : base(parent) { }

        // Creates a mesh for the street part.
        protected override Mesh CreateMesh(List<Vector2> vert , Vector2 anchorPos)
        {
            // The two-argument overload builds a strip one unit wide.
            return CreateMesh(vert, anchorPos, 1);
        }

        protected override Mesh CreateMesh(List<Vector2> vert, Vector2 anchorPos, float width)
        {
            // Metres per degree of longitude depends on latitude, so the anchor's latitude (y)
            // sets the scale for the whole part; x is longitude and y latitude.
            double meterPerLong = Geodesics.MeterPerLongtitude(anchorPos.y);
            double meterPerLat = Geodesics.MeterPerLatitude();

            List<Vector3> vertices3 = new List<Vector3>();

            foreach (Vector2 v2 in vert)
            {
                // Each point becomes a metre offset from the anchor, and its z is 0 once stored as
                // a Vector3.
                float x = (float)((v2.x - anchorPos.x) * meterPerLong);
                float y = (float)((v2.y - anchorPos.y) * meterPerLat);
                Vector2 convertedVector = new Vector2(x , y);
                vertices3.Add(convertedVector);
            }
            // Bounds only grow here and are never reset, so a second call widens the box from the
            // first.
            foreach (Vector3 v3 in vertices3)
            {
                _minX = Mathf.Min(_minX , v3.x );
                _maxX = Mathf.Max(_maxX , v3.x);
                _minY = Mathf.Min(_minY , v3.y);
                _maxY = Mathf.Max(_maxY , v3.y);
            }

            // Calculate normals (approximates)

            List<Vector2> normal = new List<Vector2>();

            // With n ≥ 3 points this yields exactly n normals: the first segment's normal at i ==
            // 1, an averaged one for each interior point, and the last segment's normal at i ==
            // n-2. For n = 3 the single pass adds all three.
            for (int i = 1; i < vertices3.Count - 1; i++)
            {
                Vector3 prevVert = vertices3[i - 1];
                Vector3 curVert = vertices3[i];
                Vector3 nextVert = vertices3[i + 1];

                // Current curve vector
                Vector3 prevStep = curVert - prevVert;
                // Next curve vector
                Vector3 nextStep = nextVert - curVert;

                // Rotating a step (x, y) to (-y, x) turns it 90° counter-clockwise, giving the
                // sideways direction for that segment.
                Vector2 normalToCurFromPrev = new Vector2(-prevStep.y, prevStep.x);
                normalToCurFromPrev.Normalize();
                Vector2 normalToCurFromNext = new Vector2(-nextStep.y, nextStep.x);
                normalToCurFromNext.Normalize();

                if (i == 1)
                {
                    // Start
                    normal.Add(normalToCurFromPrev);
                }

                // "Average" vector 
                Vector2 midNormalToCur = ((normalToCurFromPrev + normalToCurFromNext) / 2);
                // Example: a step of (1,0) gives normal (0,1), and a next step of (0,1) gives
                // (-1,0). Their average (-0.5,0.5) normalises to about (-0.707,0.707), so the
                // corner is offset diagonally.
                midNormalToCur.Normalize();
                normal.Add(midNormalToCur);

                if (i == vertices3.Count - 2)
                {
                    // End
                    normal.Add(normalToCurFromNext);
                }
            }

            // A two-point line skips the loop above, so both ends share one normal here; with
            // fewer than two points no normals exist and the mesh comes out empty.
            if (vertices3.Count == 2)
            {
                // Straight segment: both ends take its normal
                Vector3 step = vertices3[1] - vertices3[0];
                Vector2 segmentNormal = new Vector2(-step.y, step.x);
                segmentNormal.Normalize();
                normal.Add(segmentNormal);
                normal.Add(segmentNormal);
            }

            // Create new  vectors for calculated mesh data
            List<Vector3> meshVertices = new List<Vector3>();
            List<Vector3> meshNormals = new List<Vector3>();
            List<int> meshTriangles = new List<int>();

            // One quad per segment between points i and i+1, each end pushed ±width/2 along its
            // own normal; adjacent quads do not share vertices, and every normal faces -z.
            for (int i = 0; i < normal.Count - 1; i++)
            {
                Vector3 curVert = vertices3[i];
                Vector3 nextVert = vertices3[i + 1];

                // "left" and "right" are kinda confusing
                Vector2 leftNear = new Vector2(curVert.x, curVert.y) + normal[i] * -width / 2;
                Vector2 rightNear = new Vector2(curVert.x, curVert.y) + normal[i] * width / 2;
                Vector2 rightFar = new Vector2(nextVert.x, nextVert.y) + normal[i + 1] * width / 2;
                Vector2 leftFar = new Vector2(nextVert.x, nextVert.y) + normal[i + 1] * -width / 2;

                meshVertices.Add(new Vector2(leftNear.x, leftNear.y));
                meshNormals.Add(Vector3.back);

                meshVertices.Add(new Vector2(rightNear.x, rightNear.y));
                meshNormals.Add(Vector3.back);

                meshVertices.Add(new Vector2(rightFar.x, rightFar.y));
                meshNormals.Add(Vector3.back);

                meshVertices.Add(new Vector2(leftFar.x, leftFar.y));
                meshNormals.Add(Vector3.back);

                // Index of this quad's first vertex; the triangles (0,1,2) and (0,2,3) split the
                // quad along its near-left to far-right diagonal.
                int lastFour = meshVertices.Count - 4;

                meshTriangles.Add(lastFour);
                meshTriangles.Add(lastFour + 1);
                meshTriangles.Add(lastFour + 2);
                meshTriangles.Add(lastFour);
                meshTriangles.Add(lastFour + 2);
                meshTriangles.Add(lastFour + 3);
            }

            Mesh mesh = new Mesh
            {
                vertices = meshVertices.ToArray(),
                normals = meshNormals.ToArray(),
                triangles = meshTriangles.ToArray()
            };

            return mesh;
        }
        
        /// <summary>
        /// The same mesh feeds both the MeshFilter and the MeshCollider; the MeshRenderer gets no
        /// material here.
        /// </summary>
        protected override GameObject CreateGameObject(Mesh mesh) {
            GameObject w = new GameObject("Street");
            w.transform.SetParent(Parent.transform);
            MeshFilter m = w.AddComponent<MeshFilter>();
            m.mesh = mesh;
            MeshCollider c = w.AddComponent<MeshCollider>();
            c.sharedMesh = mesh;
            MeshRenderer r = w.AddComponent<MeshRenderer>();

            return w;
        }
    }
}
