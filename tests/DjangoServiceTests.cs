// DjangoService against the backend stand-in: the calls no game script makes, its parsing and its error paths.
using Geoglyph.Django;
using Geoglyph.Framework;
using Geoglyph.Game;
using Geoglyph.Location;
using Geoglyph.Network;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Geoglyph.Tests;

public class DjangoServiceTests : EngineTest
{
    /// <summary>
    /// Place passed to LoadRegionData, both when region data is expected and when the backend
    /// cannot be reached.
    /// </summary>
    static readonly LocationData Centre = new LocationData(8.54f, 47.37f);

    /// <summary>
    /// A GUID in "N" format has 32 hex digits, so the address is 40 characters long and the
    /// nickname is the GUID's first ten digits.
    /// </summary>
    static string Nick(string email) => email.Substring(0, 10);

    /// <summary>Registers a new user through DjangoService and stores a score for it.</summary>
    static string NewUser(int score = -1)
    {
        // A fresh GUID gives an address that no earlier test has registered in the shared backend.
        string email = Guid.NewGuid().ToString("N") + "@test.ch";
        // Call steps frames until the callback fires; only the success flag is checked, and the
        // second callback value is ignored.
        Assert.True(Call<bool>(done => DjangoService.RegisterPlayer(email, Nick(email), "secret", (ok, _) => done(ok))));
        // The default of -1 skips storing a score; any score of 0 or more, including 0, is sent.
        if (score >= 0)
            Assert.True(Call<bool>(done => DjangoService.TransmitScore(email, score, done)));
        return email;
    }

    /// <summary>
    /// Turns the pairs into tuples so Assert.Equal compares them by value.
    /// </summary>
    static IEnumerable<(string, int)> Entries(IEnumerable<Pair<string, int>> list) => list.Select(p => (p.First, p.Second));

    [Fact]
    public void HighscoreListsTheBestFirst()
    {
        // These scores sit far above the 500,000,000 range the neighbour test uses, so these two
        // users are expected at the top of the shared list.
        string best = NewUser(2_000_000_000), second = NewUser(1_999_999_999);
        var (ok, list) = Call<(bool, List<Pair<string, int>>)>(done => DjangoService.RetrieveHighscore((o, l) => done((o, l))));
        Assert.True(ok);
        // Only the first two entries are compared, because the list may hold more users.
        Assert.Equal(new[] { (Nick(best), 2_000_000_000), (Nick(second), 1_999_999_999) }, Entries(list).Take(2));
    }

    [Fact]
    public void ScoreEnvironmentGivesTheScoreWithItsNeighbours()
    {
        // Three consecutive scores make above and below the direct neighbours of me.
        string above = NewUser(500_000_002), me = NewUser(500_000_001), below = NewUser(500_000_000);
        var (ok, score, better, worse) = Call<(bool, int, List<Pair<string, int>>, List<Pair<string, int>>)>(
            done => DjangoService.RetrieveScoreEnvironment(me, (o, s, b, w) => done((o, s, b, w))));
        Assert.Equal((true, 500_000_001), (ok, score));
        // The first entry of better is the nearest higher score, and the first entry of worse is
        // the nearest lower one.
        Assert.Equal((Nick(above), 500_000_002), Entries(better).First());
        Assert.Equal((Nick(below), 500_000_000), Entries(worse).First());
    }

    [Fact]
    public void ValidatePlayerAcceptsOnlyTheIdOfTheLogin()
    {
        string email = NewUser();
        // The second callback value is the id that ValidatePlayer checks next.
        var (ok, id, nick) = Call<(bool, string, string)>(done => DjangoService.LoginPlayer(email, "secret", (o, i, n) => done((o, i, n))));
        Assert.Equal((true, Nick(email)), (ok, nick));
        Assert.True(Call<bool>(done => DjangoService.ValidatePlayer(email, id, done)));
        // Appending "0" makes an id that differs from the login's id, and that id must be
        // rejected.
        Assert.False(Call<bool>(done => DjangoService.ValidatePlayer(email, id + "0", done)));
    }

    [Fact]
    public void SessionConfigurationsComeFromTheBackendAndFallBackToTheLocalOne()
    {
        var names = Call<List<string>>(done => DjangoService.LoadSessionConfigs(done));
        Assert.Contains("default", names);
        // The backend's names come first and the local configuration is appended last.
        Assert.Equal("local", names.Last());
        string Name(string config) => (string)Call<JObject>(done => DjangoService.LoadConfiguration(config, done))["name"];
        // An unknown name falls back to the local configuration, as "local" itself does.
        Assert.Equal(("default", "local", "local"), (Name("default"), Name("local"), Name("unknown")));
    }

    [Fact]
    public void ReportedServerErrorFailsTheWaitAndHidesTheInstance()
    {
        new GameObject("Lobby").AddComponent<GeoglyphLobbyManager>();
        var where = new LocationData(-70.123f, -33.456f);
        var (created, id, _) = Call<(bool, string, string)>(done => DjangoService.CreateNewServerInstance("host@test.ch", where, (o, i, e) => done((o, i, e))));
        Assert.True(created);
        (bool, string) Wait() => Call<(bool, string)>(done => DjangoService.WaitForServerInstanceCreated(id, (o, e) => done((o, e))));
        // Before the report, waiting for the instance succeeds with no error message.
        Assert.Equal((true, null), Wait());

        DjangoService.ReportServerError(id);
        // ReportServerError takes no callback, so one frame is stepped to let the frame's web
        // phase wait for its request.
        Engine.Step(Dt);
        Assert.Equal((false, "Sorry, the server currently has some issues."), Wait());
        var (found, sessions, _) = Call<(bool, JObject, string)>(done => DjangoService.RetrieveSessions(where, (o, s, e) => done((o, s, e))));
        Assert.True(found);
        // Each session's value holds server.id, and the reported instance must no longer be listed
        // at that place.
        Assert.DoesNotContain(sessions.Properties(), p => (string)p.Value["server"]["id"] == id);
    }

    [Fact]
    public void ErrorAnswersReachTheCallbacks()
    {
        var (ready, error) = Call<(bool, string)>(done => DjangoService.WaitForServerInstanceCreated("unknown", (o, e) => done((o, e))));
        Assert.False(ready);
        // WWW turns a status of 400 or more into an error that starts with the code.
        Assert.Contains("404", error);
        // An email with no registered user gives a score of -1.
        Assert.Equal(-1, Call<int>(done => DjangoService.RetrieveScore("nobody@test.ch", done)));
    }

    [Fact]
    public void ClosedPortGivesFailuresAndFallbacks()
    {
        // Django is static and shared by every later test, so its address is restored in finally.
        string address = Django.ServerAddress;
        // FreePort releases the port it found, so nothing is expected to listen there and every
        // request fails.
        Django.ServerAddress = "http://127.0.0.1:" + GameRun.FreePort() + "/";
        try
        {
            var (ok, message, _) = Call<(bool, string, string)>(done => DjangoService.LoginPlayer("a@test.ch", "pw", (o, m, n) => done((o, m, n))));
            Assert.Equal((false, "Could not login. Please check your network connection."), (ok, message));
            Assert.Equal(new[] { "local" }, Call<List<string>>(done => DjangoService.LoadSessionConfigs(done)));
            Assert.False(Call<bool>(done => DjangoService.LoadRegionData(Centre, (o, _) => done(o))));
        }
        finally
        {
            Django.ServerAddress = address;
        }
    }

    [Fact]
    public void RegionDataHoldsBuildingsAndTypesStreetsByTheirHighwayTag()
    {
        var (ok, data) = Call<(bool, RegionData)>(done => DjangoService.LoadRegionData(Centre, (o, r) => done((o, r))));
        Assert.True(ok);
        // The expected values are computed from Osm/town.json beside the test program.
        var osm = JObject.Parse(File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "Osm", "town.json")))["elements"];
        // Maps each node id to a point with longitude as x and latitude as y.
        var nodes = osm.Where(e => (string)e["type"] == "node").ToDictionary(e => (long)e["id"], e => new Vector2((float)e["lon"], (float)e["lat"]));
        Assert.Equal(osm.Count(e => e["tags"]?["building"] != null), data.Buildings.Count);
        // The first point of each building differs from the last, so the closing point is not
        // repeated.
        Assert.All(data.Buildings, b => Assert.NotEqual(b[0], b[^1]));

        var types = new Dictionary<string, StreetType>
        {
            ["primary"] = StreetType.Large, ["residential"] = StreetType.Small,
            ["footway"] = StreetType.Pedestrian, ["bridleway"] = StreetType.Unknown
        };
        // The "" fallback covers elements without tags or without a highway tag, which would
        // otherwise put a null key into ContainsKey.
        var ways = osm.Where(e => types.ContainsKey((string)e["tags"]?["highway"] ?? "")).ToList();
        Assert.NotEmpty(ways);
        foreach (var way in ways)
        {
            var points = way["nodes"].Select(id => nodes[(long)id]).ToList();
            // Finds the street with exactly the way's points in order; FindIndex gives -1 when no
            // street matches.
            int i = data.Streets.FindIndex(s => s.SequenceEqual(points));
            Assert.Equal(types[(string)way["tags"]["highway"]], data.StreetTypes[i]);
        }
    }
}
