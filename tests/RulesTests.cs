// Game rules in process: off-screen markers, scores and medals, game modes and round end, towers, votes, location, EMA sync.
using System.Reflection;
using Geoglyph.Game;
using Geoglyph.Layers;
using Geoglyph.Location;
using Geoglyph.Medal;
using Geoglyph.Score;
using Geoglyph.Session;
using Geoglyph.Viewport;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Object = UnityEngine.Object;

namespace Geoglyph.Tests;

/// <summary>
/// Runs game rules inside the in-process engine and checks their outcomes with concrete numbers:
/// off-screen markers, live and end scores with their bonuses, medals, the mode sequence, treasure
/// timing, tower cycles, action votes, location status and EMA state sync. Each test builds only
/// the objects it needs: a game manager from a preset, host networking via StartHost, and players
/// or towers from the helpers at the end. Time advances through Engine.Step and Run, so the
/// asserted timings are multiples of Dt. Private reads non-public fields by reflection where no
/// public accessor exists.
/// </summary>
public class RulesTests : EngineTest
{
    [Fact]
    public void OffScreenTargetShowsItsThumbAtTheViewEdgeAndHidesItInside()
    {
        NewGameManager(GameParameters.debug);
        var cam = new GameObject("Main Camera");
        cam.transform.position = new Vector3(0, 0, -10);
        var view = cam.AddComponent<PlayerViewportSystem>();
        cam.GetComponent<Camera>().orthographicSize = 30; // the view: 33.75 x 60 (1080 x 1920 pixels)
        var target = new GameObject("Other");
        // The object stays inactive while the handler is added, so in Unity its Awake and OnEnable
        // wait until thumbPrefab and viewport are set.
        target.SetActive(false);
        var marker = target.AddComponent<ViewportIntersectionHandler>();
        marker.thumbPrefab = Engine.NewPrefab("Thumb");
        marker.viewport = view;
        target.SetActive(true);

        // The camera sits at the origin, so the ray to (100, 20) leaves the view at the right edge
        // x = 16.875, where y = 20 * 16.875 / 100 = 3.375.
        target.transform.position = new Vector3(100, 20, 0);
        Engine.Step(Dt);
        var thumb = GameObject.Find("Thumb(Clone)");
        Assert.True(Vector3.Distance(new Vector3(16.875f, 3.375f, (float)ZLayers.ViewportThumbs), thumb.transform.position) < 1e-3f);

        // (5, 5) lies inside the view, so the thumb is expected to be deactivated rather than
        // destroyed; the later asserts reuse the same object.
        target.transform.position = new Vector3(5, 5, 0);
        Engine.Step(Dt);
        Assert.False(thumb.activeSelf);

        // The mirrored target checks the left edge with the same scaling and that the thumb turns
        // back on.
        target.transform.position = new Vector3(-100, -20, 0);
        Engine.Step(Dt);
        Assert.True(thumb.activeSelf);
        Assert.True(Vector3.Distance(new Vector3(-16.875f, -3.375f, (float)ZLayers.ViewportThumbs), thumb.transform.position) < 1e-3f);
    }

    [Fact]
    public void LiveScoreSumsExplorationTacticAndStrategy()
    {
        var walker = new GameObject("Walker");
        StartHost(walker);
        var gm = NewGameManager(GameParameters.easy);
        // With one EMA the map can start, and the walker's score generation runs in exploration
        // mode.
        gm.gameStats.totalEmasToSpawn = 1;
        gm.InitializedPlayerMap();
        var score = new ScoreSystem(walker);
        score.RunScoreGeneration();

        // (30, 40) is 50 units from the origin.
        walker.transform.position = new Vector3(30, 40, 0);
        score.OnScoreAction(ScoreSystem.ScoreAction.Spawnpoint);
        score.OnScoreAction(ScoreSystem.ScoreAction.Treasure);
        score.OnScoreAction(ScoreSystem.ScoreAction.EmaShot);
        // Slightly over a second of frames passes before the intermediate scores are read.
        Run(1.2f);
        // The expected exploration total is 700, and the EMA shot alone gives the 200 strategy
        // points.
        Assert.Equal(2 * 50 + 250 + 350, score.InterScore.explorationScore);
        Assert.Equal(200, score.InterScore.strategyScore);

        gm.EnterActionMode();
        // The walker moves again in action mode, but exploration is expected to stay at 700.
        walker.transform.position = new Vector3(30, 50, 0);
        score.OnScoreAction(ScoreSystem.ScoreAction.EmaAssist);
        Run(1f);
        // The tactic formula gives 1 * 10 * 2 * ln 3, about 21.97, truncated to 21 by the cast.
        Assert.Equal((int)(1 * 10 * 2f * Mathf.Log(3)), score.InterScore.tacticScore);
        Assert.Equal(700, score.InterScore.explorationScore);
        // The live score is the sum of the three parts: 700 + 21 + 200 = 921.
        Assert.Equal(700 + 21 + 200, score.LiveScore);
    }

    [Theory]
    [InlineData("easy", 1, 0, 0)]
    [InlineData("custom", 2, 0, 200)]
    [InlineData("medium", 3, 100, 300)]
    [InlineData("hard", 6, 300, 300)]
    [InlineData("easy", 7, 0, 500)]
    public void BonusesFollowDifficultyAndPlayerCount(string preset, int players, int difficulty, int social)
    {
        // Any preset name not matched, such as "custom", falls back to the debug parameters.
        NewGameManager(preset switch
        {
            "easy" => GameParameters.easy,
            "medium" => GameParameters.medium,
            "hard" => GameParameters.hard,
            _ => GameParameters.debug
        });
        // Every player scores 1000, so only the preset and the player count vary between rows.
        var bonus = new ScoreSystem(null).CalculateBonus(Enumerable.Repeat(1000, players).ToList());
        Assert.Equal((difficulty, social), (bonus.difficultyBonus, bonus.socialBonus));
    }

    [Fact]
    public void EndScoresAddTheBonusesToSoloAndTeamScores()
    {
        NewGameManager(GameParameters.hard);
        var score = new ScoreSystem(new GameObject("P"));
        // The EMA shot supplies the 200 strategy points that form the solo score before bonuses.
        score.OnScoreAction(ScoreSystem.ScoreAction.EmaShot);
        score.RunScoreGeneration();
        var bonus = new ScoreSystem.Bonus { difficultyBonus = 225, socialBonus = 150 };
        // Both bonuses together add 375 to each team score: 1000 + 375 = 1375 and 500 + 375 = 875,
        // averaged to 1125.
        var end = score.CalculateEndScores(new List<int> { 1000, 500 }, bonus);
        Assert.Equal((200 + 225, (1375 + 875) / 2), (end.soloRanked, end.teamRanked));
    }

    [Theory]
    [InlineData(100, 68, MedalAward.Medal.None)]
    [InlineData(100, 67, MedalAward.Medal.Bronze)]
    [InlineData(2, 1, MedalAward.Medal.Silver)]
    [InlineData(100, 34, MedalAward.Medal.Gold)]
    [InlineData(4, 1, MedalAward.Medal.Diamond)]
    [InlineData(10, 1, MedalAward.Medal.Platinum)]
    public void MedalFollowsTheShareKeptFromTheDrain(int total, int reached, MedalAward.Medal medal)
    {
        // The medal follows the share that reached the drain: 68% earns none, 67% bronze, 50%
        // silver, 34% gold, 25% diamond and 10% platinum.
        Assert.Equal(medal, new MedalAward(new GameStats { totalEmasToSpawn = total, reachedDrainEmas = reached }).earned);
    }

    [Fact]
    public void ModesGoFromMapsToExplorationToActionToFinished()
    {
        StartHost(new GameObject("P"));
        var parameters = GameParameters.debug;
        parameters.explorationTime = 2;
        var gm = NewGameManager(parameters);
        gm.gameStats.totalEmasToSpawn = 2;
        // Before the player map is initialized, the game is not yet in exploration.
        Assert.False(gm.IsExplorationMode());
        gm.InitializedPlayerMap();
        Assert.True(gm.IsExplorationMode());
        // With explorationTime 2, the game is still exploring at 1.9 s and has switched to action
        // after 2.1 s.
        Run(1.9f);
        Assert.True(gm.IsExplorationMode());
        Run(0.2f);
        Assert.True(gm.IsActionMode());

        // With two EMAs in total, one kill leaves the round in action mode, and the second EMA
        // reaching the base is expected to finish it.
        gm.EmaKilled();
        Run(0.1f);
        Assert.True(gm.IsActionMode());
        gm.EmaReachedBase();
        Engine.Step(Dt);
        Assert.True(gm.IsFinished());
    }

    [Fact]
    public void TreasureTimerSpawnsATreasureWithinTheSessionRange()
    {
        var gm = NewGameManager(GameParameters.debug);
        gm.treasurePrefab = Engine.NewPrefab("Treasure");
        // With equal minimum and maximum, the treasure timer fires at 1 s, between the 0.9 s and
        // 1.3 s checks.
        gm.minTreasureSpawnTime = gm.maxTreasureSpawnTime = 1;
        gm.gameStats.totalEmasToSpawn = 1;
        gm.EnterActionMode();
        Run(0.9f);
        Assert.Null(GameObject.Find("Treasure(Clone)"));
        Run(0.4f);
        var p = GameObject.Find("Treasure(Clone)").transform.position;
        float range = SessionData.Instance.GameParameters.sessionRange;
        Assert.True(Math.Abs(p.x) <= range && Math.Abs(p.y) <= range && p.z == (float)ZLayers.Treasure);
    }

    [Fact]
    public void TowerBuildsCoolsDownShootsAndScoresOwnerAndHelpers()
    {
        StartHost();
        // A tagged TowerCollector object is put in the scene for the tower code to find by tag.
        new GameObject("TowerCollector") { tag = "TowerCollector" };
        var gm = NewGameManager(GameParameters.debug); // build 5 s, cooldown 20 s, shot 1.5 s
        var owner = NewPlayer(Vector3.zero, 1);
        // The helper at x = 5 is inside the tower's radius of 20, and the player at x = 50 is
        // outside it.
        var helper = NewPlayer(new Vector3(5, 0, 0));
        var away = NewPlayer(new Vector3(50, 0, 0));
        var gone = NewPlayer(new Vector3(-5, 0, 0));
        var ema = NewEma(new Vector3(2, 0, 0));
        owner.CmdSpawnTower();
        var tower = Object.FindObjectOfType<TowerHandler>();
        Engine.Step(Dt);
        // The destroyed player never fires a trigger exit, and the speed checks below expect it no
        // longer to count as in range.
        Object.Destroy(gone.gameObject); // leaves with no exit trigger

        var seen = new List<(string State, float Time)>();
        // The loop records each state change together with the time it happened, so the state
        // order and durations can be checked after 240 steps.
        for (int i = 1; i <= 240; i++)
        {
            Engine.Step(Dt);
            string state = Private(tower, "towerState").ToString();
            if (seen.Count == 0 || seen[^1].State != state)
                seen.Add((state, i * Dt));
        }
        Assert.Equal(new[] { "BUILD", "IDLE", "COOLDOWN", "ENERGIZE", "SHOOT", "COOLDOWN" }, seen.Select(s => s.State));
        // Two players in range halve the 5 s build time to about 2.5 s.
        Assert.InRange(seen[1].Time, 2.45f, 2.65f); // two players in range: twice the speed
        // With two players, cooldown runs at three times the speed: 20 / 3 is about 6.67 s.
        Assert.InRange(seen[3].Time - seen[2].Time, 6.6f, 6.8f); // cooldown at (players + 1) times the speed

        Assert.True(ema == null);
        Assert.Equal(1, gm.gameStats.killedEmas);
        // Only the owner gets the 200 strategy points for the kill, while the owner and the helper
        // in range each get one assist.
        Assert.Equal((200, 0), (owner.scoreSystem.InterScore.strategyScore, helper.scoreSystem.InterScore.strategyScore));
        // The tactic score's assist count is read from a private field.
        int Assists(Player p) => ((ScoreSystem.TacticalScore)Private(p.scoreSystem, "_tacticScore")).assists;
        Assert.Equal((1, 1, 0), (Assists(owner), Assists(helper), Assists(away)));
    }

    [Fact]
    public void SpawningATowerNeedsTwiceTheRangeFromTheOthers()
    {
        NewGameManager(GameParameters.debug); // tower range 20
        var player = NewPlayer(Vector3.zero, 2);
        int Towers() => GameObject.FindGameObjectsWithTag("Tower").Length;

        // The first tower is built at the origin; 39 units away is less than twice the range of
        // 20, so the second request is rejected.
        player.CmdSpawnTower();
        player.transform.position = new Vector3(39, 0, 0);
        player.CmdSpawnTower();
        Assert.Equal(1, Towers());
        // At 41 units the distance exceeds 40, so a second tower is built with the player's second
        // available tower.
        player.transform.position = new Vector3(41, 0, 0);
        player.CmdSpawnTower();
        Assert.Equal(2, Towers());
    }

    [Fact]
    public void VoteEntersActionOnlyInExplorationWhenEveryPlayerSaysYes()
    {
        var a = new GameObject("A");
        StartHost(a, new GameObject("B"));
        var gm = NewGameManager(GameParameters.debug);
        var votes = gm.voteManager;

        // This vote is cast before the map is initialized and is expected not to count, so the
        // single vote after initialization leaves exploration in place.
        votes.OnActionModeVote(a);
        gm.InitializedPlayerMap();
        gm.InitializedPlayerMap();
        votes.OnActionModeVote(null);
        Assert.True(gm.IsExplorationMode());

        votes.OnActionModeVote(a);
        Assert.True(gm.IsExplorationMode());
        // Quitting the vote is expected to drop the pending vote, so the next single vote does not
        // complete it.
        votes.OnActionVoteQuit();
        votes.OnActionModeVote(null);
        Assert.True(gm.IsExplorationMode());

        // Two votes in a row after the quit cover both connected players and switch the game to
        // action mode.
        votes.OnActionModeVote(a);
        votes.OnActionModeVote(null);
        Assert.True(gm.IsActionMode());
    }

    [Fact]
    public void LocationStatusAndQualityFollowTheDevice()
    {
        var location = LocationManager.Instance;
        Input.location.Stop();
        Engine.Step(Dt);
        // A stopped device reports Off with zero quality.
        Assert.Equal((Status.Off, 0f), (location.Status, location.Quality));

        Input.location.Start();
        // The fix has an accuracy of 80, and the expected quality remains 0 while the status
        // becomes Running.
        Input.location.Fix(47.37f, 8.54f, 80);
        Engine.Step(Dt);
        Assert.Equal((Status.Running, 0f), (location.Status, location.Quality));

        // Simulation overrides the device status and coordinates without another step.
        location.simulate = true;
        location.simulatedLatitude = 1;
        location.simulatedLongitude = 2;
        Assert.Equal((Status.Simulated, 1f, 2f), (location.Status, location.Location.latitude, location.Location.longitude));
    }

    [Fact]
    public void EmaStateRoundTripsThroughSerialization()
    {
        StartHost();
        var source = NewEma(Vector3.zero);
        source.NetworkdeathAnimationStarted = true;
        source.Network_pathProgress = 0.25f;
        // Serializes one EMA and deserializes into a fresh EMA; with forceAll the full state is
        // written, otherwise only changed fields are written.
        EmaHandler Receive(EmaHandler from, bool forceAll)
        {
            var writer = new NetworkWriter();
            Assert.True(from.OnSerialize(writer, forceAll));
            var to = NewEma(Vector3.zero);
            to.OnDeserialize(new NetworkReader(writer), forceAll);
            return to;
        }

        var all = Receive(source, true);
        Assert.Equal((true, 0.25f), (all.IsDying(), all.PathProgress));
        var dirty = Receive(source, false);
        Assert.Equal((true, 0.25f), (dirty.IsDying(), dirty.PathProgress));
        // Receiving a dying state through the changed-fields path also starts the receiver's
        // implosion particles.
        Assert.True(dirty.imploParticleSystem.GetComponent<ParticleSystem>().isPlaying);

        var walking = NewEma(Vector3.zero);
        // A fresh EMA with nothing changed writes nothing and returns false.
        Assert.False(walking.OnSerialize(new NetworkWriter(), false));
        walking.Network_pathProgress = 0.5f;
        var moved = Receive(walking, false);
        Assert.Equal((false, 0.5f), (moved.IsDying(), moved.PathProgress));
    }

    /// <summary>
    /// Reads a non-public instance field by name; if the field does not exist, GetField returns
    /// null and the call throws NullReferenceException.
    /// </summary>
    static object Private(object o, string field) =>
        o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(o);

    /// <summary>Server and local client in this process, the given objects the connection's players.</summary>
    static void StartHost(params GameObject[] players)
    {
        // The step after StartHost lets the host's local client connect before players are
        // attached to its connection.
        var net = new GameObject("Network").AddComponent<NetworkManager>();
        net.StartHost();
        Engine.Step(Dt);
        // Each object becomes a player on the local connection, and its index is used as the short
        // controller id.
        for (short i = 0; i < players.Length; i++)
            NetworkServer.ReplacePlayerForConnection(net.client.connection, players[i], i);
    }

    /// <summary>A player object (not spawned) with a running score system and a tower prefab.</summary>
    static Player NewPlayer(Vector3 at, int towers = 0)
    {
        var go = new GameObject("Player", typeof(CircleCollider2D)) { tag = "Player" };
        go.transform.position = at;
        var player = go.AddComponent<Player>();
        player.towerPrefab = TowerPrefab();
        player.availableTowers = towers;
        player.scoreSystem = new ScoreSystem(go);
        player.scoreSystem.RunScoreGeneration();
        return player;
    }

    /// <summary>
    /// Parenting with worldPositionStays false keeps the part's local position at the parent's
    /// origin.
    /// </summary>
    static GameObject Part(GameObject parent, string name, params Type[] components)
    {
        var go = Engine.NewPrefab(name, components);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static GameObject TowerPrefab()
    {
        var tower = Engine.NewPrefab("Tower", typeof(CircleCollider2D));
        tower.tag = "Tower";
        var range = tower.GetComponent<CircleCollider2D>();
        // The trigger radius of 20 is the tower range used in the tests: the in-range checks and
        // the 40-unit spacing rule.
        range.radius = 20;
        range.isTrigger = true;
        var t = tower.AddComponent<TowerHandler>();
        t.shotPrefab = Engine.NewPrefab("Shot", typeof(LineRenderer), typeof(SpriteRenderer), typeof(ShotHandler));
        // Every child reference the tower handler uses is filled with a stub part that carries
        // only the components listed here.
        t._towerName = Part(tower, "Name", typeof(TextMesh));
        t._speedText = Part(tower, "Speed", typeof(TextMesh));
        t._creationBar = Part(tower, "Bar");
        t._creationBarInner = Part(t._creationBar, "Inner");
        t._cooldownProgress = Part(tower, "Cooldown", typeof(MeshRenderer));
        t._energizeProgress = Part(tower, "Energize");
        t._rangeObject = Part(tower, "Range");
        t._rangeHalo = Part(t._rangeObject, "Halo", typeof(MeshRenderer));
        t._rangeCircle = Part(t._rangeObject, "Circle", typeof(MeshFilter), typeof(MeshRenderer));
        t._shotBlur = Part(tower, "Blur", typeof(SpriteRenderer));
        return tower;
    }
}
