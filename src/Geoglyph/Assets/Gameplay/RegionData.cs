/*
 * Plain container for a region's building outlines, street lines and street types.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Geoglyph.Game
{
   public class RegionData
   {
      public List<List<Vector2>> Buildings;
      public List<List<Vector2>> Streets;
      public List<StreetType> StreetTypes;
   }
}
