using UnityEngine;

namespace Geoglyph.Framework
{
    /// <summary>
    /// Builds and keeps the flat ring mesh that shows a tower's range.
    /// </summary>
    public static class RingMeshGenerator
    {
        private static Mesh _mesh;

        /// <summary>
        /// Builds the ring in the XY plane: outer radius <paramref name="radius"/>, <paramref name="width"/> wide, of <paramref name="segments"/> quads.
        /// </summary>
        public static void CreateRingMesh(float width, float radius, int segments)
        {
            var vertices = new Vector3[2 * segments];
            var triangles = new int[6 * segments];
            for (int i = 0; i < segments; i++)
            {
                float angle = 2 * Mathf.PI * i / segments;
                var direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);
                vertices[2 * i] = direction * (radius - width);
                vertices[2 * i + 1] = direction * radius;

                int next = (i + 1) % segments;
                int t = 6 * i;
                triangles[t] = 2 * i;
                triangles[t + 1] = 2 * i + 1;
                triangles[t + 2] = 2 * next + 1;
                triangles[t + 3] = 2 * i;
                triangles[t + 4] = 2 * next + 1;
                triangles[t + 5] = 2 * next;
            }

            _mesh = new Mesh();
            _mesh.name = "Ring";
            _mesh.vertices = vertices;
            _mesh.triangles = triangles;
            _mesh.RecalculateBounds();
        }

        /// <summary>
        /// The ring last built; one of width 0.1, radius 1 and 64 segments when none was built.
        /// </summary>
        public static Mesh mesh()
        {
            if (_mesh == null)
            {
                CreateRingMesh(0.1f, 1, 64);
            }
            return _mesh;
        }
    }
}
