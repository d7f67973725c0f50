// The map from the backend's region data, and the geometry under it: path finding, triangulation, paths, distances.
using Geoglyph.AStar;
using Geoglyph.Django;
using Geoglyph.Framework.Triangulator;
using Geoglyph.Game;
using Geoglyph.Location;
using UnityEngine;
using Xunit;
using Path = Geoglyph.Framework.Path.Path;

namespace Geoglyph.Tests;

/// <summary>
/// Runs the map build, path finder, triangulator, path and geodesic code in-process, using the
/// EngineTest helpers NewGameManager, Until and Call.
/// </summary>
public class MapTests : EngineTest
{
    /// <summary>
    /// Casts a 20-unit ray along +z from z = -10 through the point. It hits only Obstacles-layer
    /// colliders, so any obstacle mesh lying in the z = 0 plane under that x, y counts.
    /// </summary>
    static bool Blocked(Vector3 v) =>
        Physics.Raycast(new Vector3(v.x, v.y, -10), Vector3.forward, 20, LayerMask.GetMask("Obstacles"));

    [Fact]
    public void MapBuildsTheRegionAndPathsGoAroundBuildingsToTheCentre()
    {
        var parameters = GameParameters.debug;
        parameters.sessionCenterLatitude = 47.37f;
        parameters.sessionCenterLongitude = 8.54f;
        NewGameManager(parameters);
        var map = new GameObject("Map").AddComponent<Map>();
        map.OnStartServer();
        var buildings = map.transform.Find("Buildings");
        // The buildings collider is added later, so the test waits for it.
        Until(() => buildings.GetComponent<MeshCollider>() != null);
        // Fetches the same region data directly so that the mesh can be checked against it.
        var region = Call<RegionData>(done => DjangoService.LoadRegionData(new LocationData(8.54f, 47.37f), (_, r) => done(r)));
        var mesh = buildings.GetComponent<MeshCollider>().sharedMesh;
        // A building with k corners gives k − 2 triangles of 3 indices each. A 5-corner building,
        // for example, gives 9 indices.
        Assert.Equal(region.Buildings.Sum(b => 3 * (b.Count - 2)), mesh.triangles.Length);
        var corners = region.Buildings.SelectMany(b => b).Select(p => new Vector2(
            (p.x - 8.54f) * Geodesics.MeterPerLongtitude(47.37f), (p.y - 47.37f) * Geodesics.MeterPerLatitude())).ToList();
        // The mesh's minimum and maximum x and y must match the corners converted to metres from
        // the centre, within 0.1 m.
        foreach (var pick in new Func<IEnumerable<float>, float>[] { Enumerable.Min, Enumerable.Max })
        {
            Assert.InRange(pick(mesh.vertices.Select(v => v.x)) - pick(corners.Select(v => v.x)), -0.1f, 0.1f);
            Assert.InRange(pick(mesh.vertices.Select(v => v.y)) - pick(corners.Select(v => v.y)), -0.1f, 0.1f);
        }
        for (int type = 0; type < 4; type++)
        {
            // A street of c points has c − 1 segments, each drawn as a 4-vertex quad. A 3-point
            // street, for example, adds 8 vertices to its type's mesh.
            int quads = region.Streets.Where((_, i) => (int)region.StreetTypes[i] == type).Sum(street => street.Count - 1);
            Assert.NotEqual(0, quads);
            var streets = map.transform.Find("Streets").Find(((StreetType)type).ToString());
            Assert.Equal(4 * quads, streets.GetComponent<MeshFilter>().mesh.vertices.Length);
        }

        var finder = map.GetComponent<PathFinder>();
        float range = parameters.sessionRange, size = finder.cellSize;
        var cells = finder.GetCellsInRadius(range);
        int n = (int)(range / size);
        var grid = Enumerable.Range(-n, 2 * n + 1).SelectMany(x => Enumerable.Range(-n, 2 * n + 1).Select(y => new Vector3(x * size, y * size, 0)));
        // Compares against every lattice point of spacing cellSize within the range. Fewer cells
        // means some were dropped as blocked.
        Assert.True(cells.Count < grid.Count(v => v.magnitude <= range), "no cell lies in a building");

        int detours = 0;
        // Cells come sorted by distance, so these five are the farthest.
        foreach (var cell in cells.Skip(cells.Count - 5))
        {
            var path = finder.FindPath(cell.WorldPosition, Vector3.zero);
            Assert.Equal((cell.WorldPosition, Vector3.zero), (path[0], path[^1]));
            Assert.DoesNotContain(path, Blocked);
            // Samples the straight line from the origin to the cell at 100 points; any blocked
            // sample counts it as a detour.
            if (Enumerable.Range(0, 100).Any(k => Blocked(cell.WorldPosition * (k / 100f))))
                detours++;
        }
        Assert.True(detours > 0, "no straight way from a far cell crosses a building");
    }

    static void Wall(float x0, float y0, float x1, float y1)
    {
        // A flat rectangle collider in the z = 0 plane on layer 8.
        var wall = new GameObject("Wall") { layer = 8 };
        wall.AddComponent<MeshCollider>().sharedMesh = new Mesh
        {
            vertices = new[] { new Vector3(x0, y0, 0), new Vector3(x1, y0, 0), new Vector3(x1, y1, 0), new Vector3(x0, y1, 0) },
            triangles = new[] { 0, 1, 2, 0, 2, 3 }
        };
    }

    static PathFinder Finder()
    {
        var finder = new GameObject("Finder").AddComponent<PathFinder>();
        finder.cellSize = 1;
        finder.gridRadius = 10;
        return finder;
    }

    [Fact]
    public void PathFinderAvoidsBlockedCellsAndReportsNoWay()
    {
        Wall(-0.4f, -10.5f, 0.4f, 5.5f); // blocks x = 0 for y <= 5
        var finder = Finder();
        // Radius 3 holds 29 lattice points: 7 on x = 0, 5 each on x = ±1 and ±2, and 1 each on x =
        // ±3. The wall removes the 7 on x = 0, leaving 22.
        var cells = finder.GetCellsInRadius(3);
        Assert.Equal(29 - 7, cells.Count);
        Assert.True(cells.Zip(cells.Skip(1)).All(p => p.First.WorldPosition.magnitude <= p.Second.WorldPosition.magnitude));

        var path = finder.FindPath(new Vector3(-5, 0, 0), new Vector3(5, 0, 0));
        Assert.Equal((new Vector3(-5, 0, 0), new Vector3(5, 0, 0)), (path[0], path[^1]));
        Assert.DoesNotContain(path, Blocked);
        // The path must cross x = 0 above the wall's top at 5.5, so its highest point is exactly
        // the row y = 6.
        Assert.Equal(6f, path.Max(p => p.y));
        // A start inside the wall has no path.
        Assert.Null(finder.FindPath(Vector3.zero, new Vector3(5, 0, 0)));

        // With the second wall the x = 0 column is blocked beyond the grid radius of 10, so no
        // crossing remains.
        Wall(-0.4f, 5.5f, 0.4f, 10.5f);
        Assert.Null(Finder().FindPath(new Vector3(-5, 0, 0), new Vector3(5, 0, 0)));
    }

    static Vector2 V(float x, float y) => new Vector2(x, y);

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TriangulatorCoversConvexAndConcavePolygonsInEitherWinding(bool reversed)
    {
        var square = new[] { V(0, 0), V(2, 0), V(2, 2), V(0, 2) };
        // A 3 × 3 square with a 1 × 2 notch, so its area is 9 − 2 = 7.
        var u = new[] { V(0, 0), V(3, 0), V(3, 3), V(2, 3), V(2, 1), V(1, 1), V(1, 3), V(0, 3) };
        foreach (var (polygon, area) in new[] { (square, 4f), (u, 7f) })
        {
            var points = reversed ? polygon.Reverse().ToArray() : polygon;
            int[] t = new Triangulator(points).Triangulate();
            Assert.Equal(3 * (points.Length - 2), t.Length);
            float sum = 0;
            for (int i = 0; i < t.Length; i += 3)
            {
                Vector2 a = points[t[i]], b = points[t[i + 1]], c = points[t[i + 2]];
                // Half the cross product of ab and ac; a negative value means clockwise. Triangles
                // must come out clockwise in either input winding, and their areas must sum to the
                // polygon's area.
                float signed = ((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x)) / 2;
                Assert.True(signed < 0, "a triangle is not clockwise");
                sum -= signed;
            }
            Assert.Equal(area, sum, 4);
        }
    }

    [Fact]
    public void TriangulatorGivesNoTrianglesForDegeneratePolygons()
    {
        // Two points, or three on a line, yield no triangles.
        Assert.Empty(new Triangulator(new[] { V(0, 0), V(1, 0) }).Triangulate());
        Assert.Empty(new Triangulator(new[] { V(0, 0), V(1, 0), V(2, 0) }).Triangulate());
    }

    [Fact]
    public void PathRunsFromFirstToLastPointAndIsHalfwayByLength()
    {
        var path = new Path(new[] { Vector3.zero, new Vector3(2, 0, 0), new Vector3(10, 0, 0) }, 0.5f, 0.5f, 20);
        Assert.Equal(Vector3.zero, path.GetPoint(0));
        Assert.Equal(new Vector3(10, 0, 0), path.GetPoint(1));
        // Halfway means by length, x = 5 on the 10-unit polyline, not by point index, which would
        // give x = 2.
        Assert.True(Vector3.Distance(new Vector3(5, 0, 0), path.GetPoint(0.5f)) < 1e-3f);
    }

    [Fact]
    public void GeodesicsGiveKnownDistances()
    {
        var paris = new LocationData(2.3522f, 48.8566f);
        var london = new LocationData(-0.1278f, 51.5074f);
        Assert.InRange(Geodesics.GeodeticDistance(paris, london), 343_000f, 344_200f);
        Assert.InRange(Geodesics.MeterPerLatitude(), 111_150f, 111_250f);
        // A degree of longitude at 60° is about half a latitude degree, since cos 60° = 0.5.
        Assert.InRange(Geodesics.MeterPerLongtitude(60), 55_550f, 55_650f);
    }
}
