/*
 * Turns a building footprint given as longitude/latitude points into a flat Unity mesh and, when
 * asked, a scene object that carries it. Points are shifted relative to the anchor and scaled to
 * meters, then triangulated. If the first pass returns too few indices, the points are
 * triangulated again in reverse order. The width overload ignores width.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Geoglyph.Location;
using Geoglyph.Framework.Triangulator;

namespace Geoglyph.Game
{
   public class Building : MeshObject
   {
      public Building(Transform parent)
         : base(parent)
      {
      }

      protected override Mesh CreateMesh(List<Vector2> vert, Vector2 anchorPos, float width)
      {
         return CreateMesh(vert, anchorPos);
      }

      protected override Mesh CreateMesh(List<Vector2> vert, Vector2 anchorPos)
      {
         var vectors = new List<Vector2>();

         //Create list of converted vertices
         double meterPerLong = Geodesics.MeterPerLongtitude(anchorPos.y);
         // Meters per degree of longitude is taken once at the anchor's latitude (y) and applied
         // to every point, while latitude uses one constant scale.
         double meterPerLat = Geodesics.MeterPerLatitude();
         foreach (var point in vert)
         {
            Vector2 newPoint = new Vector2();
            newPoint.x = (float)((point.x - anchorPos.x) * meterPerLong);
            newPoint.y = (float)((point.y - anchorPos.y) * meterPerLat);
            vectors.Add(newPoint);
         }

         //Create triangles for building
         Triangulator triangulator = new Triangulator(vectors.ToArray());
         int[] triangles = triangulator.Triangulate();

         //Check for wrong triangulation of building
         if (triangles.Count() < vectors.Count())
         {
            vectors.Reverse();
            triangulator = new Triangulator(vectors.ToArray());
            triangles = triangulator.Triangulate();
         }

         //Create mesh
         Mesh mesh = new Mesh();
         // Each Vector2 converts to a Vector3 with z = 0, so the footprint lies in the local XY
         // plane.
         Vector3[] buildingVertices = new Vector3[vectors.Count];
         for (int i = 0; i < vectors.Count; i++)
            buildingVertices[i] = vectors[i];

         mesh.vertices = buildingVertices.ToArray();
         mesh.triangles = triangles;
         mesh.RecalculateBounds();

         return mesh;
      }

      protected override GameObject CreateGameObject(Mesh mesh)
      {
         GameObject building = new GameObject("Building");
         building.transform.SetParent(Parent.transform);
         building.AddComponent<MeshFilter>().mesh = mesh;
         // The collider uses the same mesh as the filter.
         building.AddComponent<MeshCollider>().sharedMesh = mesh;
         building.AddComponent<MeshRenderer>();
         return building;
      }
   }
}
