/*
 * Fetches the map data around a location from the backend and turns it into building outlines and
 * street lines. The coroutine reports a failed request through done; otherwise ParseRegionData
 * indexes nodes by id, then builds each tagged way from them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Geoglyph.Game;
using Geoglyph.Location;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Geoglyph.Django
{
    public static partial class DjangoService
    {
        /// <summary>
        /// Region data: the OpenStreetMap elements around a location, read from the backend.
        /// </summary>
        private static IEnumerator TaskLoadRegionData(LocationData location, Action<bool, RegionData> done)
        {
            // Longitude comes before latitude, each with five decimals and the invariant culture
            // so the separator is a dot, e.g. 8.5 becomes "8.50000".
            string url = djangoSettings.ServerAddress + "region/" + location.longitude.ToString("f5", CultureInfo.InvariantCulture) + "/" + location.latitude.ToString("f5", CultureInfo.InvariantCulture) + "/";

            Debug.Log("Loading region data from " + url);

            WWW www = new WWW(url);
            yield return www;

            if (www.error != null)
            {
                Debug.Log("Could not load region data: " + www.error);
                if (done != null) done(false, null);
                yield break;
            }

            RegionData data = ParseRegionData(JObject.Parse(www.text));
            if (done != null) done(true, data);
        }

        private static RegionData ParseRegionData(JObject osm)
        {
            var data = new RegionData
            {
                Buildings = new List<List<Vector2>>(),
                Streets = new List<List<Vector2>>(),
                StreetTypes = new List<StreetType>()
            };

            // Without an elements array the result holds empty lists, not null.
            JToken elements = osm["elements"];
            if (elements == null)
                return data;

            // Nodes are gathered in a first pass because a way may list ids of nodes that appear
            // after it.
            var nodes = new Dictionary<long, Vector2>();
            foreach (JToken element in elements)
            {
                if ((string)element["type"] == "node")
                    nodes[(long)element["id"]] = new Vector2((float)element["lon"], (float)element["lat"]);
            }

            foreach (JToken element in elements)
            {
                JToken tags = element["tags"];
                if ((string)element["type"] != "way" || tags == null || element["nodes"] == null)
                    continue;

                var points = new List<Vector2>();
                foreach (JToken id in element["nodes"])
                {
                    Vector2 point;
                    // Ids with no node in the data are dropped, so a way can end up with fewer
                    // points than ids.
                    if (nodes.TryGetValue((long)id, out point))
                        points.Add(point);
                }

                if (tags["building"] != null)
                {
                    // A closed outline repeats its first id at the end: ids 1,2,3,1 give four
                    // points, the repeat is removed and the three left make a building.
                    if (points.Count > 1 && (long)element["nodes"].First == (long)element["nodes"].Last)
                        points.RemoveAt(points.Count - 1);
                    if (points.Count >= 3)
                        data.Buildings.Add(points);
                }
                else if (tags["highway"] != null && points.Count >= 2)
                {
                    // Streets and StreetTypes stay parallel, the type at index i belonging to the
                    // street at index i; a way tagged both building and highway counts only as a
                    // building.
                    StreetType type;
                    if (!OpenStreetMaps.OsmStreetTypes.TryGetValue((string)tags["highway"], out type))
                        type = StreetType.Unknown;
                    data.Streets.Add(points);
                    data.StreetTypes.Add(type);
                }
            }

            return data;
        }
    }
}
