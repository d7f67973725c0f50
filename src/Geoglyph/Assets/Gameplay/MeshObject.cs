/*
 * Base for objects built from 2D outlines. Create runs the subclass's CreateMesh, optionally wraps
 * the result in a GameObject, and returns itself so calls can be chained. Mesh and Object start
 * null. The color properties read and write through them, returning null or doing nothing while
 * they are absent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Geoglyph.Game
{
   public abstract class MeshObject : IMeshObject
   {
      protected abstract GameObject CreateGameObject(Mesh mesh);
      protected abstract Mesh CreateMesh(List<Vector2> vert, Vector2 anchorPos);
      protected abstract Mesh CreateMesh(List<Vector2> vert, Vector2 anchorPos, float width);

      public MeshObject(Transform parent)
      {
         Parent = parent;
         Mesh = null;
         Object = null;
      }

      public Transform Parent { get; private set; }
      public Mesh Mesh { get; protected set; }
      public GameObject Object { get; protected set; }

      public Color? MaterialColor
      {
         get
         {
            if (Object)
               return Object.GetComponent<MeshRenderer>().material.color;
            return null;
         }
         set
         {
            // When Object exists, a null value fails the cast to Color and throws.
            if (Object)
               Object.GetComponent<MeshRenderer>().material.color = (Color)value;
         }
      }
      public Color? VertexColor
      {
         get
         {
            // Only the first vertex is read, since the setter paints every vertex the same color.
            if (Mesh && Mesh.colors32.Length > 0)
               return (Color)Mesh.colors32[0];
            return null;
         }
         set
         {
            if (Mesh)
            {
               // The array has one entry per vertex, to match the vertex count Unity expects for
               // mesh colors.
               Color32[] colors = new Color32[Mesh.vertexCount];
               for (int i = 0; i < Mesh.vertexCount; ++i)
                  colors[i] = (Color32)value;

               Mesh.colors32 = colors;
            }
         }
      }

      public IMeshObject Create(List<Vector2> vertices, Vector2 anchorPosition, bool meshOnly = true)
      {
         Mesh = CreateMesh(vertices, anchorPosition);
         // With the default meshOnly = true, no GameObject is made and Object keeps whatever value
         // it already had.
         if (!meshOnly)
            Object = CreateGameObject(Mesh);

         return this;
      }

      public IMeshObject Create(List<Vector2> vertices, Vector2 anchorPosition, float width, bool meshOnly = true)
      {
         Mesh = CreateMesh(vertices, anchorPosition, width);
         if (!meshOnly)
            Object = CreateGameObject(Mesh);

         return this;
      }
   }
}
