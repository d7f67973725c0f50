/*
 * Maps highway tag strings to the four StreetType categories, so each listed tag picks the street
 * group it is built and drawn in.
 */
using System.Collections.Generic;
using UnityEngine;
using Geoglyph.Framework.Triangulator;

namespace Geoglyph.Game
{
   /// <summary>
   /// The default string comparer makes keys case-sensitive, and the indexer throws
   /// KeyNotFoundException for any tag not listed, so use TryGetValue for unlisted tags such as
   /// "bridleway". "construction" is the only key mapped to Unknown.
   /// </summary>
   public static class OpenStreetMaps
   {
      /// <summary>
      /// See: https://wiki.openstreetmap.org/wiki/Map_Features#Highway
      /// </summary>
      public static readonly Dictionary<string, StreetType> OsmStreetTypes = new Dictionary<string, StreetType>
      { 
         { "primary", StreetType.Large },
         { "primary_link", StreetType.Large },
         { "motorway", StreetType.Large },
         { "secondary", StreetType.Large },
         { "trunk", StreetType.Large },
         { "tertiary", StreetType.Small },
         { "unclassified", StreetType.Small },
         { "residential", StreetType.Small },
         { "service", StreetType.Small },
         { "living_street", StreetType.Small },
         { "footway", StreetType.Pedestrian },
         { "path", StreetType.Pedestrian },
         { "cycleway", StreetType.Pedestrian },
         { "track", StreetType.Pedestrian },
         { "steps", StreetType.Pedestrian },
         { "construction", StreetType.Unknown }
      };
   }
}
