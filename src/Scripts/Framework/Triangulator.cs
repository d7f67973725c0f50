/*
 * Triangulates by ear clipping over a list of remaining vertex indices, put in counterclockwise
 * order first. The loop walks consecutive triples, and IsEar accepts one when its corner is convex
 * and no other remaining vertex lies in it. Each cut removes the middle vertex. The collected list
 * is reversed at the end, which flips every triangle's winding.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Geoglyph.Framework.Triangulator
{
    /// <summary>
    /// Triangulates a simple polygon (either winding) by ear clipping.
    /// </summary>
    public class Triangulator
    {
        private readonly Vector2[] _points;

        /// <summary>
        /// Creates a triangulator for the polygon's points, in order.
        /// </summary>
        public Triangulator(Vector2[] polygon)
        {
            _points = polygon;
        }

        /// <summary>
        /// Returns 3 * (n - 2) indices into the polygon, clockwise triangles; fewer when the polygon is degenerate.
        /// </summary>
        public int[] Triangulate()
        {
            var indices = new List<int>();
            int n = _points.Length;
            if (n < 3)
                return indices.ToArray();

            int[] v = new int[n];
            // A positive signed area means counterclockwise, so clockwise input is walked
            // backwards; this lets IsEar test convexity with one sign.
            bool counterClockwise = Area() > 0;
            for (int i = 0; i < n; i++)
                v[i] = counterClockwise ? i : n - 1 - i;

            int remaining = n;
            // Each triple tried without a cut uses one attempt, and a cut restores the budget. Two
            // full rounds with no ear, as in degenerate or self-intersecting polygons, end the
            // loop early with fewer triangles.
            int attempts = 2 * remaining;
            for (int b = remaining - 1; remaining > 2; )
            {
                if (attempts-- <= 0)
                    break;

                // The first triple is (n-1, 0, 1). After a cut, b already indexes the vertex that
                // followed the removed one, and the scan goes on from there.
                int a = b < remaining ? b : 0;
                b = a + 1 < remaining ? a + 1 : 0;
                int c = b + 1 < remaining ? b + 1 : 0;

                if (IsEar(a, b, c, remaining, v))
                {
                    indices.Add(v[a]);
                    indices.Add(v[b]);
                    indices.Add(v[c]);
                    for (int s = b; s < remaining - 1; s++)
                        v[s] = v[s + 1];
                    remaining--;
                    attempts = 2 * remaining;
                }
            }

            indices.Reverse();
            return indices.ToArray();
        }

        private float Area()
        {
            float area = 0;
            for (int p = _points.Length - 1, q = 0; q < _points.Length; p = q++)
                area += _points[p].x * _points[q].y - _points[q].x * _points[p].y;
            return area * 0.5f;
        }

        private bool IsEar(int u, int v, int w, int count, int[] indices)
        {
            Vector2 a = _points[indices[u]];
            Vector2 b = _points[indices[v]];
            Vector2 c = _points[indices[w]];
            // A cross product at or below zero marks a reflex or collinear corner.
            if ((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x) <= Mathf.Epsilon)
                return false;

            for (int p = 0; p < count; p++)
            {
                // InsideTriangle counts points on an edge as inside, so a vertex touching the
                // candidate, or a duplicate of a corner, blocks it.
                if (p != u && p != v && p != w && InsideTriangle(a, b, c, _points[indices[p]]))
                    return false;
            }
            return true;
        }

        private static bool InsideTriangle(Vector2 a, Vector2 b, Vector2 c, Vector2 p)
        {
            return (c.x - b.x) * (p.y - b.y) - (c.y - b.y) * (p.x - b.x) >= 0f
                && (a.x - c.x) * (p.y - c.y) - (a.y - c.y) * (p.x - c.x) >= 0f
                && (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x) >= 0f;
        }
    }
}
