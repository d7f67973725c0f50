// The MainMenu level as the scene holds it: main, difficulty, custom, range, GPS calibration, join, GPS and settings screens.
using Geoglyph.Location;
using UnityEngine;
using UnityEngine.UI;

namespace Geoglyph.Host
{
    /// <summary>
    /// Builds the eight menu screens on one canvas, then gives each screen its buttons. Screens
    /// used from more than one place, such as GPS calibration and range select, are created before
    /// anything references them.
    /// </summary>
    static class MainMenuLevel
    {
        public static void Build()
        {
            var canvas = Ui.Root("MenuCanvas");
            // Only the main screen is built without false as the last argument.
            var main = Ui.Panel(canvas, "MainScreen");
            var difficulty = Ui.Panel(canvas, "DifficultyScreen", false);
            var custom = Ui.Panel(canvas, "CustomSessionScreen", false);
            var range = Ui.Panel(canvas, "RangeSelectScreen", false);
            var join = Ui.Panel(canvas, "JoinSessionScreen", false);
            var gps = Ui.Panel(canvas, "GpsScreen", false);
            var settings = Ui.Panel(canvas, "SettingsScreen", false);
            var calib = Ui.Panel(canvas, "GpsCalibScreen", false);

            // Each navigation button switches from main to its target screen, and each back button
            // below makes the reverse switch.
            Ui.Button(main, "NewSessionButton", Ui.Switch(difficulty, main));
            Ui.Button(main, "JoinSessionButton", Ui.Switch(join, main));
            Ui.Button(main, "GpsButton", Ui.Switch(gps, main));
            Ui.Button(main, "SettingsButton", Ui.Switch(settings, main));
            Ui.Button<LogoutButton>(main, "LogoutButton", b => b.OnClick);

            // The calibration accept and cancel buttons are created once and handed to both the
            // range-select start button and the join-session handler, so starting and joining
            // share one calibration screen.
            Ui.Text(calib, "GpsCalibText", "Wait for a good GPS signal, then accept.");
            var calibAccept = Ui.Button(calib, "GpsCalibAccept");
            var calibCancel = Ui.Button(calib, "GpsCalibCancel");

            // The four toggles are grouped, and Easy is the only one starting true. Indices 0 to 3
            // of toggles follow the order the toggles are listed here.
            var toggles = Ui.Group(Ui.Toggle(difficulty, "DifficultyEasy", true), Ui.Toggle(difficulty, "DifficultyMedium", false),
                Ui.Toggle(difficulty, "DifficultyHard", false), Ui.Toggle(difficulty, "DifficultyCustom", false));
            // The next button receives all three screens it may lead to or leave: difficulty,
            // custom session and range select.
            Ui.Button<DifficultyNextButton>(difficulty, "DifficultyNextButton", b => b.OnClick, b =>
            {
                b.toggleEasy = toggles[0];
                b.toggleMedium = toggles[1];
                b.toggleHard = toggles[2];
                b.toggleCustom = toggles[3];
                b.difficultyScreen = difficulty;
                b.customSessionScreen = custom;
                b.rangeSelectScreen = range;
            });
            Ui.Button(difficulty, "DifficultyBackButton", Ui.Switch(main, difficulty));

            // Each custom field starts with the text given as the third argument, for example
            // "2.5" for EMA speed and "60" for exploration time. The fields are handed to
            // CustomSessionNextButton as input fields, not numbers.
            var speed = Ui.Input(custom, "CustomEmaSpeed", "2.5");
            var spawnTime = Ui.Input(custom, "CustomEmaSpawnTime", "20");
            var perSpawn = Ui.Input(custom, "CustomEmasPerSpawn", "7");
            var cooldown = Ui.Input(custom, "CustomTowerCooldown", "20");
            var towers = Ui.Input(custom, "CustomTowersPerPlayer", "5");
            var exploration = Ui.Input(custom, "CustomExplorationTime", "60");
            Ui.Button<CustomSessionNextButton>(custom, "CustomNextButton", b => b.OnClick, b =>
            {
                b.customSessionScreen = custom;
                b.rangeSelectScreen = range;
                b.emaSpeed = speed;
                b.emaSpawnTime = spawnTime;
                b.emasPerSpawn = perSpawn;
                b.towerCooldownTime = cooldown;
                b.towersPerPlayer = towers;
                b.explorationTime = exploration;
            });
            Ui.Button(custom, "CustomBackButton", Ui.Switch(difficulty, custom));

            // The slider is taken as its Slider component, which is the form
            // RangeSelectStartButton receives.
            var slider = Ui.Obj(range, "RangeSlider", typeof(Slider)).GetComponent<Slider>();
            Ui.Button<RangeSelectStartButton>(range, "StartSessionButton", b => b.OnClick, b =>
            {
                b.gpsCalibAccept = calibAccept;
                b.gpsCalibCancel = calibCancel;
                b.gpsCalibScreen = calib;
                b.mainScreen = main;
                b.rangeSelectScreen = range;
                b.rangeSlider = slider;
            });
            // Back from range select always returns to the difficulty screen.
            Ui.Button(range, "RangeBackButton", Ui.Switch(difficulty, range));

            var content = Ui.Obj(join, "SessionsContent");
            // JoinSession gets the content object with both the entry prefab and the no-sessions
            // text prefab, plus the main, session and calibration screens.
            var joinSession = Ui.Add<JoinSession>(join, j =>
            {
                j.sessionsContent = content;
                j.joinSessionPrefab = Prefabs.SessionEntry;
                j.textPrefab = Prefabs.NoSessions;
                j.sessionScreen = join;
                j.mainScreen = main;
                j.gpsCalibScreen = calib;
                j.gpsCalibAccept = calibAccept;
                j.gpsCalibCancel = calibCancel;
            });
            // The refresh button calls the JoinSession instance's handler, so it is created after
            // that component.
            Ui.Button(join, "RefreshSessionsButton", joinSession.OnRefreshClicked);
            Ui.Button(join, "JoinBackButton", Ui.Switch(main, join));

            // Info and message groups are separate children of the GPS screen; GpsScreen receives
            // them as infoContent and messageContent.
            var info = Ui.Obj(gps, "GpsInfo");
            var messages = Ui.Obj(gps, "GpsMessages");
            var fill = Ui.Image(gps, "GpsQuality");
            var gpsScreen = Ui.Add<GpsScreen>(gps, s =>
            {
                s.txtLongitude = Ui.Text(info, "GpsLongitude");
                s.txtLatitude = Ui.Text(info, "GpsLatitude");
                s.txthAccuracy = Ui.Text(info, "GpsHAccuracy");
                s.txtvAccuracy = Ui.Text(info, "GpsVAccuracy");
                s.txtStatus = Ui.Text(info, "GpsStatus");
                s.txtLastUpdateDuration = Ui.Text(info, "GpsLastUpdate");
                s.txtAvgUpdateDuration = Ui.Text(info, "GpsAvgUpdate");
                s.txtCurrentUpdateDuration = Ui.Text(info, "GpsCurrentUpdate");
                s.txtNetStatus = Ui.Text(info, "GpsNetStatus");
                s.infoContent = info;
                s.messageContent = messages;
                // Each status message is a text that Message deactivates before returning, so all
                // six start hidden.
                s.txtBadQuality = Message(messages, "GpsBadQuality", "The GPS signal is poor.");
                s.txtGPSOff = Message(messages, "GpsOff", "GPS is off.");
                s.txtGPSInitializing = Message(messages, "GpsInitializing", "GPS is starting...");
                s.txtProgressAnimation = Message(messages, "GpsProgress", "...");
                s.txtUnknown = Message(messages, "GpsUnknown", "Waiting for a GPS fix.");
                s.txtItWorks = Message(messages, "GpsWorks", "GPS works.");
                // The quality indicator is added to the fill image's own object and gets that same
                // image as its fill.
                s.qualityIndicator = Ui.Add<QualityIndicator>(fill.gameObject, q => q.fill = fill);
            });
            Ui.Button(gps, "GpsInfoButton", gpsScreen.ToggleDisplay);
            Ui.Button(gps, "GpsBackButton", Ui.Switch(main, gps));

            var language = Ui.Obj(settings, "LanguageDropdown", typeof(Dropdown)).GetComponent<Dropdown>();
            // The language handler sits on the dropdown's own object and listens to the dropdown's
            // value changes.
            language.onValueChanged.AddListener(Ui.Add<DropdownLanguage>(language.gameObject).OnValueChanged);
            var music = Ui.Toggle(settings, "MusicToggle", true);
            // Music starts on, and the toggle handler keeps a reference to its own toggle.
            music.onValueChanged.AddListener(Ui.Add<ToggleMusic>(music.gameObject, t => t.musicToggle = music).OnToggleMusic);
            Ui.Button(settings, "SettingsBackButton", Ui.Switch(main, settings));
        }

        /// <summary>
        /// Creates a text under parent with the given content and returns its GameObject already
        /// deactivated.
        /// </summary>
        static GameObject Message(GameObject parent, string name, string text)
        {
            var go = Ui.Text(parent, name, text).gameObject;
            go.SetActive(false);
            return go;
        }
    }
}
