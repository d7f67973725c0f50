/*
 * Samples a cubic Hermite curve through the points and measures it. The constructor evaluates each
 * segment with tangents taken from the neighbouring points. AddSample stores each sample with the
 * running arc length up to it, in two parallel lists. GetPoint uses those lists to find a point by
 * distance, and Mesh builds a strip around the samples once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Geoglyph.Framework.Path
{
    /// <summary>
    /// A cardinal spline through every point, sampled <c>resolution</c> times per segment.
    /// </summary>
    public class Path
    {
        private readonly List<Vector3> _samples = new List<Vector3>();
        private readonly List<float> _lengths = new List<float>();
        private readonly float _thickness;
        private Mesh _mesh;

        /// <summary>
        /// Builds the curve through the points with the given tension (0.5: Catmull-Rom).
        /// </summary>
        public Path(Vector3[] points, float thickness, float tension, int resolution)
        {
            _thickness = thickness;
            // At least one point is needed, since points[last] is read at the end; a single point
            // skips the loop and leaves one sample.
            int last = points.Length - 1;
            resolution = Mathf.Max(1, resolution);

            for (int i = 0; i < last; i++)
            {
                Vector3 p0 = points[i];
                Vector3 p1 = points[i + 1];
                // Each tangent is the chord across the neighbours times tension, with indices
                // clamped at the ends. For points (0,0), (1,0), (3,0) and tension 0.5, the first
                // segment gets m0 = (0.5,0) and m1 = (1.5,0).
                Vector3 m0 = (p1 - points[Mathf.Max(i - 1, 0)]) * tension;
                Vector3 m1 = (points[Mathf.Min(i + 2, last)] - p0) * tension;

                for (int k = 0; k < resolution; k++)
                {
                    // t stops one step short of 1 because each segment's end is the next one's
                    // start; 3 points at resolution 4 give 8 samples here plus the final one, 9 in
                    // all.
                    float t = (float)k / resolution;
                    float t2 = t * t;
                    float t3 = t2 * t;
                    AddSample(p0 * (2 * t3 - 3 * t2 + 1) + m0 * (t3 - 2 * t2 + t) + p1 * (3 * t2 - 2 * t3) + m1 * (t3 - t2));
                }
            }
            AddSample(points[last]);
        }

        /// <summary>
        /// The point at fraction t (0..1) of the curve's length.
        /// </summary>
        public Vector3 GetPoint(float t)
        {
            // A total of 0 (one point, or all samples equal) would leave every segment length 0
            // below, so the first sample is returned instead.
            float total = _lengths[_lengths.Count - 1];
            if (total <= 0f)
                return _samples[0];

            float target = Mathf.Clamp01(t) * total;
            // The cumulative lengths never decrease, so BinarySearch applies; t = 0 and t = 1 hit
            // exactly.
            int index = _lengths.BinarySearch(target);
            if (index >= 0)
                return _samples[index];

            // The complement is the first length above the target, so index is at least 1 and the
            // segment is never 0. Lengths 0, 1, 3 with t = 0.5 give target 1.5, index 2, a quarter
            // of the way from sample 1 to sample 2.
            index = ~index;
            float segment = _lengths[index] - _lengths[index - 1];
            return Vector3.Lerp(_samples[index - 1], _samples[index], (target - _lengths[index - 1]) / segment);
        }

        /// <summary>
        /// A flat strip of the path's thickness along the curve.
        /// </summary>
        public Mesh Mesh
        {
            get
            {
                // Every caller gets the same cached Mesh instance.
                if (_mesh == null)
                    _mesh = CreateMesh();
                return _mesh;
            }
        }

        private void AddSample(Vector3 point)
        {
            int count = _samples.Count;
            _lengths.Add(count == 0 ? 0f : _lengths[count - 1] + Vector3.Distance(_samples[count - 1], point));
            _samples.Add(point);
        }

        private Mesh CreateMesh()
        {
            int count = _samples.Count;
            var vertices = new Vector3[count * 2];
            var triangles = new List<int>();

            for (int i = 0; i < count; i++)
            {
                Vector3 direction = _samples[Mathf.Min(i + 1, count - 1)] - _samples[Mathf.Max(i - 1, 0)];
                // The offset is perpendicular in the XY plane, with z dropped, and half the
                // thickness long. Where the neighbouring samples coincide it is zero, and both
                // vertices fall on the sample.
                Vector3 side = new Vector3(-direction.y, direction.x, 0f).normalized * (_thickness / 2f);
                vertices[2 * i] = _samples[i] - side;
                vertices[2 * i + 1] = _samples[i] + side;

                // Samples i and i + 1 span vertices 2i to 2i+3, cut into two triangles; n samples
                // give 2(n - 1) triangles.
                if (i < count - 1)
                    triangles.AddRange(new[] { 2 * i, 2 * i + 1, 2 * i + 2, 2 * i + 1, 2 * i + 3, 2 * i + 2 });
            }

            var mesh = new Mesh();
            mesh.vertices = vertices;
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
