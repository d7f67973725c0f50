// The jobs of the game, played through the host against the backend stand-in as a player would.
using System.Diagnostics;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace Geoglyph.Tests;

/// <summary>
/// Plays the game end to end by writing text commands to a host process and asserting on what it
/// prints. The commands are tap, type, set, gps, touch, wait and show. The static helpers build the
/// command scripts, and Shows, Number and At pick values out of each `show` dump. Some tests also
/// call the backend's HTTP routes directly, either to seed state or to check what the game stored.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Metres per degree of latitude on a sphere of radius 6371000 m, about 111195 m. Gps divides
    /// metre offsets by this to get degrees.
    /// </summary>
    const double MeterPerDegree = 6371000 * Math.PI / 180;
    /// <summary>
    /// Logs in with whatever the login fields already hold, which after Register or a saved prefs
    /// directory are the email and "pw". It then accepts the warning dialog and waits half a second
    /// so that later commands see the next screen.
    /// </summary>
    const string Login = "tap LoginButton\ntap WarningAccept\nwait 0.5\n";
    /// <summary>
    /// Custom pairs these names by position with its space-separated values. A missing value leaves
    /// its field untyped. An empty value, as from a leading space, types nothing into that field.
    /// </summary>
    static readonly string[] CustomFields = { "EmaSpeed", "EmaSpawnTime", "EmasPerSpawn", "TowerCooldown", "TowersPerPlayer", "ExplorationTime" };

    /// <summary>
    /// Eight hex characters from a fresh GUID. Emails and nicknames built from it stay unique, so
    /// repeated runs against one backend don't collide on "already registered".
    /// </summary>
    static string Id() => Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Names in backend URLs are sent as URL-escaped Base64 of their UTF-8 bytes. The escaping is
    /// needed because Base64 output may contain '+', '/' and '=', which would otherwise be read as
    /// URL syntax.
    /// </summary>
    static string Esc(string text) => Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(text)));

    /// <summary>
    /// Blocks on the request. A non-success status makes GetStringAsync fault, so .Result throws
    /// and the calling test fails.
    /// </summary>
    static string Get(string path)
    {
        using var http = new HttpClient();
        return http.GetStringAsync(GameRun.Backend + path).Result;
    }

    /// <summary>
    /// Reads the "score" field that the backend holds for this email.
    /// </summary>
    static int StoredScore(string email) => (int)JsonNode.Parse(Get($"user/score/0/0/{Esc(email)}/"))["score"];

    /// <summary>
    /// Always uses the password "pw". The Registration test shows that a successful register leaves
    /// the login form filled with the email and password, which is what lets Account append Login
    /// directly.
    /// </summary>
    static string Register(string email, string nick) =>
        $"tap OpenRegisterButton\ntype RegisterEmail {email}\ntype RegisterNickname {nick}\ntype RegisterPassword pw\ntap RegisterButton\ntap InfoDialogOk\n";

    /// <summary>
    /// Registers a fresh user and logs in, ending at the main menu.
    /// </summary>
    static string Account(string email, string nick) => Register(email, nick) + Login;

    /// <summary>Custom parameters "speed spawnTime emasPerSpawn cooldown towers exploration".</summary>
    static string Custom(string values) => "tap DifficultyCustom\ntap DifficultyNextButton\n"
        + string.Concat(CustomFields.Zip(values.Split(' '), (f, v) => $"type Custom{f} {v}\n")) + "tap CustomNextButton\n";

    /// <summary>From the main menu: a new session (difficulty screen input, range) at the OSM centre, ready, into the game.</summary>
    static string Session(string difficulty, int range = 0) =>
        $"tap NewSessionButton\n{difficulty}set RangeSlider {range}\ntap StartSessionButton\ngps 47.37 8.54\nwait 0.5\ntap GpsCalibAccept\nwait 1\ntap ReadyButton\nwait 1\n";

    /// <summary>
    /// Turns a metre offset from the session centre (x east, y north) into a gps command. The
    /// latitude step is y / MeterPerDegree and the longitude step is x / (MeterPerDegree · cos
    /// 47.37°). For example, y = 22 adds about 0.0001978° of latitude, and x = 1 adds about
    /// 0.0000133° of longitude. The invariant culture keeps '.' as the decimal separator, and F7
    /// gives roughly centimetre resolution.
    /// </summary>
    static string Gps(double x, double y) => string.Format(CultureInfo.InvariantCulture, "gps {0:F7} {1:F7}\n",
        47.37 + y / MeterPerDegree, 8.54 + x / (MeterPerDegree * Math.Cos(47.37 * Math.PI / 180)));

    /// <summary>The output of each `show`.</summary>
    static string[] Shows(string output) => output.Split("> show\n").Skip(1).Select(s => s.Split("\n> ")[0]).ToArray();

    /// <summary>
    /// The (?m) flag anchors the name at the start of a line, so "Score" does not match inside
    /// "GameOverSoloScore: ". An optional "Score: " prefix after the colon is skipped. With no
    /// match the captured group is empty and int.Parse throws, so the test fails. The name is not
    /// regex-escaped.
    /// </summary>
    static int Number(string show, string name) => int.Parse(Regex.Match(show, "(?m)^" + name + @": (?:Score: )?(-?\d+)").Groups[1].Value);

    /// <summary>The positions of the objects shown as `what at (x, y)`.</summary>
    static List<(float X, float Y)> At(string show, string what) => Regex.Matches(show, Regex.Escape(what) + @" at \((-?[\d.]+), (-?[\d.]+)\)")
        .Select(m => (float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture))).ToList();

    /// <summary>
    /// Distance from the game origin. The Exploration test shows that the origin is where the
    /// player stands at the session centre.
    /// </summary>
    static float Distance((float X, float Y) p) => MathF.Sqrt(p.X * p.X + p.Y * p.Y);

    /// <summary>A host that takes commands one batch at a time.</summary>
    sealed class Live : IDisposable
    {
        /// <summary>
        /// The host's redirected stdin and stdout act as the command and reply channel.
        /// </summary>
        readonly Process _host;

        public Live(string backend, params string[] args) => _host = GameRun.StartHost(null, backend, args);

        /// <summary>
        /// Each call waits up to 100 ms for the host to exit, so polling this costs that much while
        /// the host is still running.
        /// </summary>
        public bool Ended => _host.WaitForExit(100);

        /// <summary>Runs the commands and returns what the host printed meanwhile.</summary>
        public string Do(string commands)
        {
            // The host echoes each command as a "> command" line. Appending "wait 0" gives a line
            // that marks the end of this batch's output.
            var text = new StringBuilder();
            // Trimming first means no blank command line is sent before the marker. Once the host
            // has exited, the write throws IOException and the batch returns empty output.
            try { _host.StandardInput.Write(commands.TrimEnd('\n') + "\nwait 0\n"); }
            catch (IOException) { return ""; }
            // Each line gets one minute; a timeout makes .Result throw instead of hanging the
            // test. The loop also stops at end of stream. The marker line itself is left out of
            // the result.
            for (string line; (line = _host.StandardOutput.ReadLineAsync().WaitAsync(TimeSpan.FromMinutes(1)).Result) != null && line != "> wait 0";)
                text.Append(line).Append('\n');
            return text.ToString();
        }

        public void Dispose()
        {
            // Only a host that is still running is killed; one that ended on its own is left
            // alone.
            if (!_host.HasExited)
                _host.Kill();
        }
    }

    [Fact]
    public void Registration()
    {
        // A fresh prefs directory is used so that the final Play, which reuses it, sees only what
        // this registration saved.
        string id = Id(), email = id + "@x.com", prefs = Directory.CreateTempSubdirectory("prefs").FullName;
        var s = Shows(GameRun.Play($"""
            tap OpenRegisterButton
            type RegisterEmail {email}
            type RegisterPassword pw
            tap RegisterButton
            show
            tap InfoDialogOk
            type RegisterNickname {new string('n', 21)}
            tap RegisterButton
            show
            tap InfoDialogOk
            type RegisterNickname N{id}
            tap RegisterButton
            show
            tap InfoDialogOk
            tap OpenRegisterButton
            type RegisterPassword other
            tap RegisterButton
            show
            """, prefs));
        // Registering without a nickname is rejected, then a 21-character nickname, then the valid
        // one succeeds. Registering the same email again is refused.
        Assert.Contains("Please enter your email, a nickname and a password.", s[0]);
        Assert.Contains("The nickname must not be longer than 20 characters.", s[1]);
        Assert.Contains("You have been registered.", s[2]);
        // A successful registration fills the login form with the email and password.
        Assert.Contains($"LoginEmail: {email}\nLoginPassword: pw", s[2]);
        Assert.Contains("Email already registered.", s[3]);
        // A new host given the same prefs directory shows that the login fields were saved.
        Assert.Contains($"LoginEmail: {email}\nLoginPassword: pw", GameRun.Play("show", prefs));
    }

    [Fact]
    public void LogIn()
    {
        // Login is tried first with an empty password, then with a wrong one, then with "pw".
        string email = Id() + "@x.com", prefs = Directory.CreateTempSubdirectory("prefs").FullName;
        var s = Shows(GameRun.Play(Register(email, "Ann") + """
            type LoginPassword
            tap LoginButton
            show
            tap InfoDialogOk
            type LoginPassword wrong
            tap LoginButton
            tap WarningAccept
            wait 0.5
            show
            tap InfoDialogOk
            type LoginPassword pw
            """ + "\n" + Login + "show", prefs));
        Assert.Contains("Please enter your email and password.", s[0]);
        Assert.Contains("Wrong email or password.", s[1]);
        // A wrong password keeps the player on the Login level even after the warning is accepted.
        Assert.Contains("level: Login", s[1]);
        Assert.Contains("level: MainMenu", s[2]);

        Assert.Contains($"LoginEmail: {email}\nLoginPassword: pw", GameRun.Play("show", prefs));

        // A second backend reporting version 999 is started. It is killed in the finally block so
        // that it does not outlive the test when an assertion fails.
        string newer = GameRun.StartBackend(out var backend, "--version", "999");
        try
        {
            // Against that backend the login is refused with a version message, and the player
            // stays on Login.
            var v = Shows(GameRun.Play($"type LoginEmail {email}\ntype LoginPassword pw\n{Login}show", null, newer))[0];
            Assert.Contains("A newer version (999) is available; you have version 112.", v);
            Assert.Contains("level: Login", v);
        }
        finally
        {
            backend.Kill();
        }
    }

    [Fact]
    public void LogOut()
    {
        // The short wait lets the logout finish before the screen is dumped.
        var s = Shows(GameRun.Play(Account(Id() + "@x.com", "Ann") + "tap LogoutButton\nwait 0.2\nshow"))[0];
        Assert.Contains("level: Login", s);
        Assert.Contains("LoginButton: [button]", s);
    }

    [Fact]
    public void Difficulty()
    {
        // Dumps the exploration screen, then skips exploration through the game menu.
        const string skip = "show\ntap MoreButton\ntap SkipExplorationButton\n";
        // Uses the preselected difficulty with range 0. The timer prefix "09 : 5" means the clock
        // is just under ten minutes. After 46 s, exactly one enemy is between 90 and 100 m from
        // the centre.
        var easy = Shows(GameRun.Play(Account(Id() + "@x.com", "Ann") + Session("tap DifficultyNextButton\n", 0) + skip + "wait 46\nshow"));
        Assert.Contains("ExplorationTowers: 2", easy[0]);
        Assert.Contains("ExplorationTime: 09 : 5", easy[0]);
        float d = Distance(At(easy[1], "Enemy").Single());
        Assert.InRange(d, 90, 100);

        // The leading space makes the first split value empty, so CustomEmaSpeed stays blank and
        // the form is rejected. The test then dismisses the dialog, types speed 0.01 and
        // continues.
        string noSpeed = Custom(" 1 1 1 4 30") + "show\ntap InfoDialogOk\ntype CustomEmaSpeed 0.01\ntap CustomNextButton\n";
        var custom = Shows(GameRun.Play(Account(Id() + "@x.com", "Ann") + Session(noSpeed, 2) + skip + "wait 1.5\nshow"));
        Assert.Contains("CustomNextButton: [button]", custom[0]);
        Assert.Contains("InfoDialogText: Please enter a number in every field.", custom[0]);
        // These lines reflect the custom values: four towers per player, a 30 s exploration
        // showing "00 : 2", and range slider 2. With range 2 the enemy lies 190 to 200 m out.
        Assert.Contains("ExplorationTowers: 4", custom[1]);
        Assert.Contains("ExplorationTime: 00 : 2", custom[1]);
        Assert.InRange(Distance(At(custom[2], "Enemy").Single()), 190, 200);
    }

    [Fact]
    public void CreateSession()
    {
        string nick = "N" + Id();
        // The first GpsCalibAccept comes with no fix at all. The next comes with a fix at accuracy
        // 40, and both are refused. Only accuracy 5 reaches the lobby.
        var s = Shows(GameRun.Play(Account(Id() + "@x.com", nick) + """
            tap NewSessionButton
            tap DifficultyNextButton
            tap StartSessionButton
            tap GpsCalibAccept
            show
            tap InfoDialogOk
            gps 47.37 8.54 40
            tap GpsCalibAccept
            show
            tap InfoDialogOk
            gps 47.37 8.54 5
            tap GpsCalibAccept
            wait 2
            show
            """));
        Assert.Contains("Can't start the game right now: the GPS signal is too weak.", s[0]);
        Assert.Contains("Can't start the game right now: the GPS signal is too weak.", s[1]);
        Assert.Contains("level: MainMenu", s[1]);
        Assert.Contains("level: Lobby", s[2]);
        Assert.Contains($"LobbyPlayerName: {nick}", s[2]);
        // The backend's list of instances at the same coordinates names the creator's nickname.
        Assert.Contains($"\"user\":\"{nick}\"", Get("server/getinstances/8.54/47.37/?format=json"));
    }

    [Fact]
    public void JoinSession()
    {
        string creator = "C" + Id(), nick = "N" + Id();
        // Seeds a session directly on the backend under another name, so that the game has
        // something to join.
        Get($"server/createinstance/8.54/47.37/{Esc(creator)}/?format=json");
        var s = Shows(GameRun.Play(Account(Id() + "@x.com", nick) + """
            gps 1 1
            tap JoinSessionButton
            tap GpsCalibAccept
            wait 1
            show
            gps 47.37 8.54
            tap RefreshSessionsButton
            tap GpsCalibAccept
            wait 1
            show
            tap SessionEntry
            wait 1
            show
            """));
        // From position 1, 1 nothing is near. After moving to the centre and refreshing, the
        // seeded session is listed, and tapping it joins its lobby.
        Assert.Contains("No sessions nearby.", s[0]);
        Assert.Contains($"SessionEntryText: {creator}'s session (", s[1]);
        Assert.Contains("level: Lobby", s[2]);
        Assert.Contains($"LobbyPlayerName: {nick}", s[2]);
    }

    [Fact]
    public void GpsScreen()
    {
        var s = Shows(GameRun.Play(Account(Id() + "@x.com", "Ann") + """
            tap GpsButton
            show
            gps 47.37 8.54 40
            wait 0.5
            show
            gps 47.3712 8.5402 5
            wait 0.5
            show
            tap GpsInfoButton
            show
            """));
        // With no fix the screen waits. At accuracy 40 it reports 19% and a poor signal; at
        // accuracy 5 it reports 90% and that GPS works. The info button hides the coordinates.
        Assert.Contains("GpsStatus: Initializing", s[0]);
        Assert.Contains("GpsUnknown: Waiting for a GPS fix.", s[0]);
        Assert.Contains("GpsHAccuracy: 40", s[1]);
        Assert.Contains("GpsStatus: Running 19%", s[1]);
        Assert.Contains("GpsBadQuality: The GPS signal is poor.", s[1]);
        Assert.Contains("GpsLongitude: 8.5402000\nGpsLatitude: 47.3712000\nGpsHAccuracy: 5", s[2]);
        Assert.Contains("GpsStatus: Running 90%", s[2]);
        Assert.Contains("GpsWorks: GPS works.", s[2]);
        Assert.DoesNotContain("GpsLatitude", s[3]);
    }

    [Fact]
    public void Settings()
    {
        // Language index 1 and the music toggle are changed. The refused session start that
        // follows already prints in German.
        string email = Id() + "@x.com", prefs = Directory.CreateTempSubdirectory("prefs").FullName;
        var s = Shows(GameRun.Play(Account(email, "Ann") + """
            tap SettingsButton
            show
            set LanguageDropdown 1
            tap MusicToggle
            tap SettingsBackButton
            tap NewSessionButton
            tap DifficultyNextButton
            tap StartSessionButton
            tap GpsCalibAccept
            show
            """, prefs));
        Assert.Contains("LanguageDropdown: English\nMusicToggle: [on]", s[0]);
        Assert.Contains("Das Spiel kann gerade nicht starten: Das GPS-Signal ist zu schwach.", s[1]);

        // A second host with the same prefs shows the German texts and the saved settings before
        // any settings screen is opened.
        s = Shows(GameRun.Play("type LoginPassword\ntap LoginButton\nshow\ntap InfoDialogOk\ntype LoginPassword pw\n" + Login + "tap SettingsButton\nshow", prefs));
        Assert.Contains("Bitte gib deine E-Mail und dein Passwort ein.", s[0]);
        Assert.Contains("LanguageDropdown: German\nMusicToggle: [off]", s[1]);
    }

    [Fact]
    public void LocalLobby()
    {
        // Registers the account directly on the backend; the lobby scene, started with --scene
        // Lobby, shows it as "Dev" after hosting.
        Get($"register/0/0/{Esc("Dev")}/{Esc("dev@devlogin.example")}/{Esc("dev")}/");
        var s = Shows(GameRun.Play("wait 0.5\nshow\ntap HostButton\nwait 0.5\nshow\ntap ReadyButton\nwait 1\nshow", null, null, "--scene", "Lobby"));
        // The scene first offers Host, Server and Client and lists no player. Hosting adds the
        // player, and Ready leads to the Game level with exactly one player marker.
        Assert.Contains("HostButton: [button]\nServerButton: [button]\nClientButton: [button]", s[0]);
        Assert.DoesNotContain("LobbyPlayerName", s[0]);
        Assert.Contains("level: Lobby", s[1]);
        Assert.Contains("LobbyPlayerName: Dev", s[1]);
        Assert.Contains("level: Game", s[2]);
        Assert.Single(At(s[2], "Player Dev"));
    }

    [Fact]
    public void MapWithoutRegionDataStillStartsTheExploration()
    {
        // This test starts its own backend so that it can kill it mid-session.
        string backend = GameRun.StartBackend(out var process);
        using var game = new Live(backend);
        // Removing the Ready steps leaves the game in the lobby while the backend is still
        // running.
        game.Do(Account(Id() + "@x.com", "Ann") + Session(Custom("50 2 3 1 3 600")).Replace("tap ReadyButton\nwait 1\n", ""));
        // Waiting for the exit ensures the backend is gone before Ready asks for region data.
        process.Kill();
        process.WaitForExit();
        string s = game.Do("tap ReadyButton\nwait 1\nshow");
        // The region load fails, yet the exploration timer still starts.
        Assert.Contains("Failed loading region data.", s);
        Assert.Contains("ExplorationTime: 09 : 5", s);
    }

    [Fact]
    public void Exploration()
    {
        string nick = "N" + Id();
        // Makes 25 points on a 100 m circle in 15° steps (π/12). Point 0 is at (100, 0) and point
        // 6 at (0, 100); point 24 repeats point 0, which closes the loop.
        var circle = string.Concat(Enumerable.Range(0, 25).Select(i => Gps(100 * Math.Cos(i * Math.PI / 12), 100 * Math.Sin(i * Math.PI / 12))));
        // The player starts at the centre and walks 22 m north. After 2.5 s the player walks the
        // circle, and then exploration is skipped.
        var s = Shows(GameRun.Play(Account(Id() + "@x.com", nick) + Session(Custom("50 2 3 1 3 600")) + "show\n" + Gps(0, 22)
            + "wait 2.5\nshow\n" + circle + "wait 0.1\nshow\ntap MoreButton\ntap SkipExplorationButton\nwait 0.2\nshow"));
        Assert.Equal((0f, 0f), At(s[0], "Player " + nick).Single());
        Assert.Contains("ExplorationTime: 09 : 5", s[0]);
        Assert.Equal(0, Number(s[0], "Score"));
        // The player marker follows the GPS move to about (0, 22) and is scored 40 to 46 for it.
        var (x, y) = At(s[1], "Player " + nick).Single();
        Assert.Equal(0, x);
        Assert.InRange(y, 21, 23);
        int walked = Number(s[1], "Score");
        Assert.InRange(walked, 40, 46);
        Assert.Contains("NotificationText: A spawn point was revealed!", s[2]);
        // Walking the circle reveals a spawn point worth at least 250 more points.
        Assert.True(Number(s[2], "Score") >= walked + 250);
        // After skipping, the kill counter uses EmasPerSpawn 3 and the exploration timer is gone.
        Assert.Contains("KilledEmas: 0/3", s[3]);
        Assert.DoesNotContain("ExplorationTime", s[3]);
    }

    [Fact]
    public void ActionMode()
    {
        // Speed 20, two EMAs per spawn and a 10 s exploration. After 13 s the first enemy is 50 to
        // 100 m out. One second later it is 15 to 25 m closer, which matches a speed of 20 m per
        // second within ±5 m.
        var s = Shows(GameRun.Play(Account(Id() + "@x.com", "Ann") + Session(Custom("20 2 2 1 3 10"))
            + "wait 13\nshow\nwait 1\nshow\nwait 4\nshow\nwait 4\nshow"));
        Assert.Contains("ActionTowers: 3\nKilledEmas: 0/2\nMissedEmas: 0", s[0]);
        float first = Distance(At(s[0], "Enemy")[0]);
        Assert.InRange(first, 50, 100);
        Assert.InRange(Distance(At(s[1], "Enemy")[0]), first - 25, first - 15);
        // With no towers placed, both EMAs reach the drain within the next 8 s.
        Assert.Contains("MissedEmas: 1", s[2]);
        Assert.Contains("NotificationText: An EMA reached the drain!", s[2]);
        Assert.Contains("KilledEmas: 0/2\nMissedEmas: 2", s[3]);
    }

    [Fact]
    public void Towers()
    {
        // Allows two towers per player with a 10 s exploration.
        var s = Shows(GameRun.Play(Account(Id() + "@x.com", "Ann") + Session(Custom("50 2 3 1 2 10")) + """
            tap SpawnTowerButton
            show
            tap SpawnTowerButton
            show
            gps 47.37045 8.54
            wait 0.5
            tap SpawnTowerButton
            show
            tap SpawnTowerButton
            show
            gps 47.37 8.54
            wait 20
            show
            """));
        // The first tower stands at the origin, leaving one. A second one at the same spot is
        // refused as too close.
        Assert.Equal((0f, 0f), At(s[0], "Tower A").Single());
        Assert.Contains("ExplorationTowers: 1", s[0]);
        Assert.Contains("NotificationText: Too close to another scanner.", s[1]);
        Assert.DoesNotContain("Tower B", s[1]);
        // 47.37045 is 0.00045° north, about 0.00045 × 111195 ≈ 50 m, hence y between 49 and 51.
        // That used the last tower, so a third is refused.
        Assert.InRange(At(s[2], "Tower B").Single().Y, 49, 51);
        Assert.Contains("ExplorationTowers: 0", s[2]);
        Assert.Contains("TowerName: A\nTowerSpeed: x0", s[2]);
        Assert.Contains("NotificationText: No scanners available.", s[3]);
        Assert.DoesNotContain("Tower C", s[3]);
        // Back at the centre, the two towers neutralize all three EMAs within 20 s.
        Assert.Contains("KilledEmas: 3/3\nMissedEmas: 0", s[4]);
        Assert.True(Number(s[4], "Score") >= 400);
    }

    [Fact]
    public void Treasures()
    {
        // Uses Live so that the test can poll the running game every 2 s.
        using var game = new Live(null);
        // Speed 0.3 and one EMA per spawn.
        game.Do(Account(Id() + "@x.com", "Ann") + Session(Custom("0.3 2 1 1 3 10")) + "tap MoreButton\ntap SkipExplorationButton");
        string s = "";
        // Waits up to 62 polls (about 124 s) for the first treasure.
        for (int i = 0; i < 62 && !s.Contains("Treasure at"); i++)
            s = game.Do("wait 2\nshow");
        Assert.Contains("NotificationText: A treasure appeared!", s);
        var first = At(s, "Treasure").Single();
        int waited = 0;
        // Measures how long the first treasure stays at its position. The 2 s polling step gives a
        // 56 to 62 s window.
        for (; waited < 70 && At(s, "Treasure").Contains(first); waited += 2)
            s = game.Do("wait 2\nshow");
        Assert.InRange(waited, 56, 62);
        for (int i = 0; i < 62 && !s.Contains("Treasure at"); i++)
            s = game.Do("wait 2\nshow");
        // Treasure coordinates are metres from the centre, so they feed Gps directly and put the
        // player on the treasure.
        var (x, y) = At(s, "Treasure").Single();
        Assert.Contains("ActionTowers: 3", s);
        s = game.Do(Gps(x, y) + "wait 0.5\nshow\nwait 1\nshow");
        Assert.Contains("NotificationText: You collected a scanner!", s);
        // Collecting the treasure adds one scanner, 3 → 4, removes the marker, and scores at least
        // 350, read from the batch's second show.
        Assert.Contains("ActionTowers: 4", s);
        Assert.DoesNotContain("Treasure at", s);
        Assert.True(Number(Shows(s)[1], "Score") >= 350);
    }

    [Fact]
    public void GameOver()
    {
        // Both games reuse one prefs directory, so the second game needs only Login.
        string email = Id() + "@x.com", prefs = Directory.CreateTempSubdirectory("prefs").FullName;
        const string play = "tap MoreButton\ntap SkipExplorationButton\nwait 600\nshow";
        // Medium difficulty with one tower placed at the centre, then ten minutes of play.
        var won = Shows(GameRun.Play(Account(email, "Ann") + Session("tap DifficultyMedium\ntap DifficultyNextButton\n") + "tap SpawnTowerButton\n" + play, prefs))[0];
        Assert.Contains("GameOverTitle: Victory\nGameOverText: You kept the EMAs away from the drain.", won);
        Assert.Contains("GameOverNeutralized: 10\nGameOverPenRate: 0 %\nGameOverScannersUsed: 1", won);
        Assert.Contains("MedalPlatinum: platinum", won);
        int solo = Number(won, "GameOverSoloScore"), bonus = Number(won, "GameOverDifficultyBonus");
        int live = Number(won, "GameOverStrategyScore") + Number(won, "GameOverExplorationScore") + Number(won, "GameOverTacticScore");
        // The difficulty bonus is a tenth of the three partial scores, rounded down or one lower.
        // For example, live 1234 gives a bonus of 122 or 123, and solo is live plus the bonus.
        Assert.InRange(bonus, live / 10 - 1, live / 10);
        Assert.Equal(live + bonus, solo);
        // The backend stores the solo score for the email.
        Assert.Equal(solo, StoredScore(email));

        // The preselected difficulty with no tower loses every EMA. The stored score afterwards
        // still equals the earlier solo score.
        var lost = Shows(GameRun.Play(Login + Session("tap DifficultyNextButton\n") + play, prefs))[0];
        Assert.Contains("GameOverTitle: Defeat\nGameOverText: Too many EMAs reached the drain.", lost);
        Assert.Contains("GameOverNeutralized: 0\nGameOverPenRate: 100 %", lost);
        Assert.Contains("MedalNone: none", lost);
        Assert.Equal(solo, StoredScore(email));
    }

    [Fact]
    public void Pings()
    {
        // Only the touch with the extra argument 2 produces the ping notice, and the notice is
        // gone 5 s later.
        var s = Shows(GameRun.Play(Account(Id() + "@x.com", "Pia") + Session(Custom("50 2 3 1 3 600"))
            + "touch 300 300\nwait 0.1\nshow\ntouch 300 300 2\nwait 0.1\nshow\nwait 5\nshow"));
        Assert.DoesNotContain("pinged", s[0]);
        Assert.Contains("Pia pinged a location.", s[1]);
        Assert.DoesNotContain("pinged", s[2]);
    }

    [Fact]
    public void GameMenu()
    {
        string email = Id() + "@x.com", nick = "N" + Id();
        var s = Shows(GameRun.Play(Account(email, nick) + Session(Custom("50 2 3 1 3 600")) + """
            tap MoreButton
            show
            tap LobbyButton
            show
            tap MapButton
            show
            tap MoreButton
            tap MenuDropDown
            tap BackToMenuNoProgressButton
            show
            tap ConfirmDialogCancel
            tap MenuDropDown
            tap BackToMenuButton
            show
            tap ConfirmDialogOk
            wait 0.5
            show
            tap NewSessionButton
            tap DifficultyNextButton
            tap StartSessionButton
            tap GpsCalibAccept
            wait 1
            show
            tap LobbyBackButton
            wait 0.5
            show
            """ + "\n" + Session(Custom("50 2 3 1 3 600")) + "show"));
        // The open menu shows the nickname and email and swaps MoreButton for MapButton. The
        // in-game lobby view has no Ready button.
        Assert.Contains($"MenuNickname: {nick}\nMenuEmail: {email}\nSkipExplorationButton: [button]", s[0]);
        Assert.Contains("MapButton: [button]", s[0]);
        Assert.DoesNotContain("MoreButton", s[0]);
        Assert.Contains($"LobbyTitle: Lobby\nLobbyPlayerName: {nick}", s[1]);
        Assert.DoesNotContain("MenuNickname", s[1]);
        Assert.DoesNotContain("ReadyButton", s[1]);
        Assert.DoesNotContain("LobbyTitle", s[2]);
        Assert.DoesNotContain("MenuNickname", s[2]);
        // The two leave options ask different questions. Cancelling the first keeps the player in
        // Game, and confirming the second returns to MainMenu.
        Assert.Contains("ConfirmDialogText: Leave the game? Your progress will be lost.", s[3]);
        Assert.Contains("level: Game", s[4]);
        Assert.Contains("ConfirmDialogText: Leave the game and go back to the menu?", s[4]);
        Assert.Contains("level: MainMenu", s[5]);
        // A new lobby offers Ready and Back. Back returns to a menu with no lobby left on screen,
        // and a later session still reaches Game.
        Assert.Contains("level: Lobby\nLobbyTitle: Lobby\nReadyButton: [button]\nLobbyBackButton: [button]", s[6]);
        Assert.Contains("level: MainMenu", s[7]);
        Assert.DoesNotContain("Lobby", s[7]);
        Assert.Contains("level: Game", s[8]);

        var quit = Shows(GameRun.Play(Account(Id() + "@x.com", "Ann") + Session(Custom("50 2 3 1 3 600"))
            + "tap MoreButton\ntap MenuDropDown\ntap QuitButton\nshow\ntap ConfirmDialogOk\nshow"));
        // Only one show is captured, because confirming quit ends the run before the second show
        // echoes.
        Assert.Contains("ConfirmDialogText: Leave the game? Your progress will be lost.", Assert.Single(quit));
    }

    [Fact]
    public void ServerInstance()
    {
        // Creates a backend instance and keeps its id for the state queries.
        string id = (string)JsonNode.Parse(Get($"server/createinstance/8.54/47.37/{Esc(Id())}/?format=json"))["server"]["id"];
        int State() => (int)JsonNode.Parse(Get($"server/getinstancestate/{id}/?format=json"))["result"];
        // Sets the instance state to 3 before the server starts. Once started, the server reports
        // state 2, and after shutdown it reports 4.
        Get($"server/update/{id}/3");
        // One port receives commands and the other serves the game.
        int comport = GameRun.FreePort(), port = GameRun.FreePort();
        using var server = new Live(null, "--server", "--port", port.ToString(), "--sessionid", "default", "--serverid", id, "--comport", comport.ToString());
        string log = server.Do("wait 1\nshow");
        Assert.Contains($"[Server] Listening for commands on port {comport}", log);
        Assert.Contains($"[Server] Started game server {id} on port {port}", log);
        Assert.Contains("level: Lobby", log);
        Assert.Equal(2, State());

        // Sends the newline-terminated shutdown command to the command port and closes the
        // connection.
        using (var client = new TcpClient("127.0.0.1", comport))
            client.GetStream().Write("shutdown\n"u8);
        // Polls for the exit for at most about 20 s, 1 s per batch plus 100 ms per Ended check.
        for (int i = 0; i < 20 && !server.Ended; i++)
            server.Do("wait 1");
        Assert.True(server.Ended);
        Assert.Equal(4, State());
    }
}
