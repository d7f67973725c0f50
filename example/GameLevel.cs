// The Game level as the scene holds it: cameras, map and fog plane, HUD, game menu, notifications, pings, collectors.
using Geoglyph.Game;
using Geoglyph.Notification;
using Geoglyph.Ping;
using Geoglyph.Viewport;
using UnityEngine;
using UnityEngine.UI;

namespace Geoglyph.Host
{
    /// <summary>
    /// Builds the Game scene's objects in one pass. Each component is configured inside its Ui.Add
    /// callback using objects created earlier in this method, so the creation order below is what
    /// lets each reference be filled.
    /// </summary>
    static class GameLevel
    {
        public static void Build()
        {
            // The main camera sits at z = -10, in front of the map plane at z = 0. The camera
            // controller and the viewport system are on the same object.
            var cam = Ui.Root("Main Camera", "MainCamera");
            cam.transform.position = new Vector3(0, 0, -10);
            Ui.Add<Camera>(cam).orthographicSize = 30;
            Ui.Add<CameraController>(cam);
            Ui.Add<PlayerViewportSystem>(cam);
            // A second camera at the same position, with orthographicSize 250 against the main
            // camera's 30, frames about 250 / 30 ≈ 8.3 times the height. It is handed to the HUD
            // below as overviewCam.
            var overview = Ui.Root("OverviewCamera", null, false);
            overview.transform.position = new Vector3(0, 0, -10);
            Ui.Add<Camera>(overview).orthographicSize = 250;

            // The fog plane is a hand-built quad 800 units on a side, centred on the origin. Its
            // renderer is kept in fogRenderer because the Map configuration needs it.
            var fog = Ui.Root("FoW Plane", "FoW Plane");
            var quad = new Mesh();
            quad.vertices = new[] { new Vector3(-400, -400, 0), new Vector3(400, -400, 0), new Vector3(400, 400, 0), new Vector3(-400, 400, 0) };
            // The two triangles share the diagonal from vertex 0 (-400, -400) to vertex 2 (400,
            // 400), and together they cover the whole square.
            quad.triangles = new[] { 0, 2, 1, 0, 3, 2 };
            // Bounds are recomputed after the vertices are set so they span the full ±400 extent.
            quad.RecalculateBounds();
            Ui.Add<MeshFilter>(fog).mesh = quad;
            var fogRenderer = Ui.Add<MeshRenderer>(fog);

            // The map gets three spawn points from the shared SpawnPoint prefab, which
            // Prefabs.Create must already have built. It also gets blank materials for paths,
            // buildings and each street kind.
            Ui.Add<Map>(Ui.Root("Map", "Map"), m =>
            {
                m.spawnPointCount = 3;
                m.spawnPointPrefab = Prefabs.SpawnPoint;
                m.fogPlane = fogRenderer;
                m.pathMaterial = new Material();
                m.buildingMaterial = new Material();
                m.smallStreetsMaterial = new Material();
                m.largeStreetsMaterial = new Material();
                m.pedestrianStreetsMaterial = new Material();
                m.unknownStreetsMaterial = new Material();
            });

            var canvas = Ui.Root("GameCanvas", "GameCanvas");
            // The exploration and action panels come first because the danger bar and the HUD
            // counter texts are parented to them.
            var exploration = Ui.Panel(canvas, "ExplorationPanel", false);
            var action = Ui.Panel(canvas, "ActionPanel", false);
            var score = Ui.Text(canvas, "Score");
            // Both buttons exist before the GameUiHandler does, so their click listeners can only
            // be attached after the handler is added.
            var spawn = Ui.Obj(canvas, "SpawnTowerButton", typeof(Button));
            var viewMode = Ui.Obj(canvas, "MapViewModeButton", typeof(Button));
            Ui.Image(viewMode, "MapViewModeIcon");
            var overviewButton = Ui.Button(canvas, "OverviewMapButton");
            var danger = Ui.Rect(action, "DangerBar", 600, 40);
            Ui.Add<DangerMapper>(danger, d => d.emaThumbPrefab = Prefabs.EmaThumb);
            // The texts for towers, time, kills and misses are created inside the callback, each
            // under the mode panel it belongs to.
            var hud = Ui.Add<GameUiHandler>(canvas, h =>
            {
                h.explorationModePanel = exploration;
                h.actionModePanel = action;
                h.numberTowersExplMode = Ui.Text(exploration, "ExplorationTowers");
                h.remainingExplorationTime = Ui.Text(exploration, "ExplorationTime");
                h.numberTowersActionMode = Ui.Text(action, "ActionTowers");
                h.killedEmas = Ui.Text(action, "KilledEmas");
                h.missedEmas = Ui.Text(action, "MissedEmas");
                h.score = score;
                h.overviewCam = overview;
                h.mainCam = cam;
                h.buttonSpawnTower = spawn;
                h.buttonMapViewMode = viewMode;
            });
            // The listeners are attached after Ui.Add returns the handler, since the delegates
            // need the hud instance.
            spawn.GetComponent<Button>().onClick.AddListener(hud.ButtonSpawnTower);
            viewMode.GetComponent<Button>().onClick.AddListener(hud.ButtonSwitchMapViewMode);
            overviewButton.onClick.AddListener(hud.ButtonToggleOverviewMap);
            // The notification and ping panels are created on the canvas here, but they are only
            // handed to their systems after the menu is built.
            var notifications = Ui.Obj(canvas, "NotificationPanel");
            var pings = Ui.Rect(canvas, "PingPanel", 600, 300);
            var gpsQuality = Ui.Obj(canvas, "GpsQuality", typeof(Image));
            // The GPS and network indicators each use the Image on their own object as the symbol,
            // with a child text for the reading.
            Ui.Add<GpsQualitySymbol>(gpsQuality, g =>
            {
                g.accuracyText = Ui.Text(gpsQuality, "GpsAccuracyText");
                g.accuracySymbol = gpsQuality.GetComponent<Image>();
            });
            var netQuality = Ui.Obj(canvas, "NetworkQuality", typeof(Image));
            Ui.Add<NetworkQualitySymbol>(netQuality, n =>
            {
                n.pingText = Ui.Text(netQuality, "NetworkPingText");
                n.pingSymbol = netQuality.GetComponent<Image>();
            });

            // The game menu is a separate root object; its handler is independent of the HUD.
            BuildMenu();

            Ui.Add<NotificationSystem>(Ui.Root("NotificationSystem"), n =>
            {
                n.displayPanel = notifications;
                n.notificationPrefab = Prefabs.Notification;
                n.scannerSprite = new Sprite();
            });
            Ui.Add<PingSystem>(Ui.Root("PingSystem"), p =>
            {
                p.pingPrefab = Prefabs.Ping;
                p.pingTextPrefab = Prefabs.PingText;
                // The ping system takes the RectTransform of the 600 by 300 ping panel, not its
                // GameObject.
                p.pingPanel = pings.GetComponent<RectTransform>();
            });
            // No components are added to these two roots here; only their names and, for the
            // first, its tag are given.
            Ui.Root("TowerCollector", "TowerCollector");
            Ui.Root("PlayerTracks");
            Ui.Add<SceneLoadedWorkaround>(Ui.Root("SceneLoadedWorkaround"));
        }

        /// <summary>The in-game menu: more / map / lobby, the vote, back to the menu and quit.</summary>
        static void BuildMenu()
        {
            // The menu root is tagged GameMenu and also passed to the vote button as its
            // menuCanvas.
            var menu = Ui.Root("GameMenu", "GameMenu");
            var bar = Ui.Obj(menu, "GameMenuButtons");
            var more = Ui.Panel(menu, "MorePanel", false);
            var nickname = Ui.Text(more, "MenuNickname");
            var email = Ui.Text(more, "MenuEmail");
            // Ui.Button<T> returns the component, so .gameObject is taken because the menu handler
            // stores the vote button as an object.
            var vote = Ui.Button<ButtonSkipExploration>(more, "SkipExplorationButton", b => b.OnClick, b => b.menuCanvas = menu).gameObject;
            var dropDown = Ui.Button<DropDownMenu>(more, "MenuDropDown", d => d.OnClick);
            // The dropdown's button panel is assigned in the same statement that creates it, so
            // the three buttons below go into a panel the dropdown already holds.
            var buttons = dropDown.buttons = Ui.Panel(more, "MenuButtons", false);
            Ui.Button<ButtonBackToMenu>(buttons, "BackToMenuButton", b => b.OnClick);
            // Two of the three buttons in the panel also receive the panel itself.
            Ui.Button<ButtonBackToMenuNoProgress>(buttons, "BackToMenuNoProgressButton", b => b.OnClick, b => b.buttons = buttons);
            Ui.Button<ButtonQuit>(buttons, "QuitButton", b => b.OnClick, b => b.buttons = buttons);

            var moreButton = Ui.Button(bar, "MoreButton");
            var mapButton = Ui.Button(bar, "MapButton");
            // The map button starts inactive, which leaves only more and lobby visible in the bar.
            mapButton.gameObject.SetActive(false);
            var lobbyButton = Ui.Button(bar, "LobbyButton");
            // GameMenuButtons gets the more panel and the three bar buttons as objects. The click
            // listeners are attached only after it exists.
            var menuButtons = Ui.Add<GameMenuButtons>(bar, b =>
            {
                b.morePanel = more;
                b.moreButton = moreButton.gameObject;
                b.mapButton = mapButton.gameObject;
                b.lobbyButton = lobbyButton.gameObject;
            });
            moreButton.onClick.AddListener(menuButtons.OnMoreClick);
            mapButton.onClick.AddListener(menuButtons.OnMapClick);
            lobbyButton.onClick.AddListener(menuButtons.OnLobbyClick);
            // The menu handler shares the more panel with GameMenuButtons and gets the nickname,
            // email and vote button that sit inside it.
            Ui.Add<GameMenuHandler>(menu, h =>
            {
                h.nickname = nickname;
                h.email = email;
                h.morePanel = more;
                h.voteButton = vote;
            });
        }
    }
}
