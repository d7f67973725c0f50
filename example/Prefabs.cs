// The game's prefabs as assets outside every scene: players, tower, shot, EMA, spawn point, treasure, screens, dialogs.
using Geoglyph.Game;
using Geoglyph.Network;
using Geoglyph.Viewport;
using UnityEngine;
using UnityEngine.UI;

namespace Geoglyph.Host
{
    /// <summary>
    /// Holds every prefab in a static field for the level builders. Create must run before any
    /// level is built, which Program does before loading the first scene.
    /// </summary>
    static class Prefabs
    {
        /// <summary>
        /// Each field stays null until Create assigns it.
        /// </summary>
        public static GameObject Player, LobbyPlayer, Tower, Shot, Ema, SpawnPoint, Treasure, GameOver, Notification;
        public static GameObject Ping, PingText, EmaThumb, SessionEntry, NoSessions;

        public static void Create()
        {
            // Ui.Assets stays true for every object Create builds and is set back to false at its
            // end, before any level is built.
            Ui.Assets = true;
            EmaThumb = Ui.Obj(null, "EmaThumb", typeof(Image));
            Notification = Ui.Obj(null, "Notification", typeof(Image));
            Ui.Image(Notification, "NotificationIcon");
            Ui.Text(Notification, "NotificationText");
            Ping = Ui.Obj(null, "Ping", typeof(SpriteRenderer));
            // The type is written in full because, inside this class, the name Ping refers to the
            // static field and not to the component type.
            Ui.Add<Geoglyph.Ping.Ping>(Ping);
            // PingText and NoSessions are kept as the GameObject of their text, not as the Text
            // component.
            PingText = Ui.Text(null, "PingText").gameObject;
            SessionEntry = Ui.Obj(null, "SessionEntry", typeof(Button));
            Ui.Text(SessionEntry, "SessionEntryText");
            NoSessions = Ui.Text(null, "NoSessionsText", "No sessions nearby.").gameObject;
            // Order matters here. CreateTower sets Tower, which CreatePlayers hands to Player as
            // towerPrefab. Below, Ema is built before SpawnPoint, which takes it as enemyPrefab.
            Dialogs();
            CreateTower();
            CreatePlayers();

            // The EMA's collider has radius 1 and, unlike the colliders from Trigger, is not set
            // to be a trigger.
            Ema = Ui.Obj(null, "Ema", typeof(CircleCollider2D));
            Ema.tag = "Enemy";
            Ema.GetComponent<CircleCollider2D>().radius = 1;
            Ui.Add<EmaHandler>(Ema, e =>
            {
                // Both particle objects are children of the EMA, each with a ParticleSystem and a
                // MeshRenderer.
                e.imploParticleSystem = Ui.Obj(Ema, "ImploParticles", typeof(ParticleSystem), typeof(MeshRenderer));
                e.mainParticleSystem = Ui.Obj(Ema, "MainParticles", typeof(ParticleSystem), typeof(MeshRenderer));
            });

            // The spawn point's own sprite and its overview icon both start disabled, and its
            // trigger radius is 15.
            SpawnPoint = Ui.Obj(null, "SpawnPoint", typeof(SpriteRenderer));
            SpawnPoint.GetComponent<SpriteRenderer>().enabled = false;
            Trigger(SpawnPoint, 15);
            var icon = Ui.Obj(SpawnPoint, "SpawnOverviewIcon", typeof(SpriteRenderer));
            icon.tag = "Overview Icon";
            icon.GetComponent<SpriteRenderer>().enabled = false;
            Ui.Add<SpawnPoint>(SpawnPoint, s =>
            {
                s.enemyPrefab = Ema;
                s.overviewIcon = icon;
            });

            // Treasure is tagged Treasure, which Program.Show uses to list it with its position.
            // Its trigger has radius 5.
            Treasure = Ui.Obj(null, "Treasure", typeof(SpriteRenderer));
            Treasure.tag = "Treasure";
            Trigger(Treasure, 5);
            Ui.Add<TreasureHandler>(Treasure);

            // The game over screen holds a back-to-menu button, thirteen score texts and six medal
            // texts, from none to platinum.
            GameOver = Ui.Obj(null, "GameOver");
            Ui.Button<ButtonBackToMenu>(GameOver, "GameOverBackButton", b => b.OnClick);
            Ui.Add<GameOver>(GameOver, g =>
            {
                g.gameOverTitle = Ui.Text(GameOver, "GameOverTitle");
                g.gameOverText = Ui.Text(GameOver, "GameOverText");
                g.timePlayed = Ui.Text(GameOver, "GameOverTimePlayed");
                g.neutralized = Ui.Text(GameOver, "GameOverNeutralized");
                g.penRate = Ui.Text(GameOver, "GameOverPenRate");
                g.scannersUsed = Ui.Text(GameOver, "GameOverScannersUsed");
                g.soloScore = Ui.Text(GameOver, "GameOverSoloScore");
                g.teamScore = Ui.Text(GameOver, "GameOverTeamScore");
                g.expScore = Ui.Text(GameOver, "GameOverExplorationScore");
                g.tactScore = Ui.Text(GameOver, "GameOverTacticScore");
                g.straScore = Ui.Text(GameOver, "GameOverStrategyScore");
                g.difficultyBonus = Ui.Text(GameOver, "GameOverDifficultyBonus");
                g.socialBonus = Ui.Text(GameOver, "GameOverSocialBonus");
                // Each medal is stored as the GameObject of a text carrying the medal's name.
                g.None = Ui.Text(GameOver, "MedalNone", "none").gameObject;
                g.Bronze = Ui.Text(GameOver, "MedalBronze", "bronze").gameObject;
                g.Silver = Ui.Text(GameOver, "MedalSilver", "silver").gameObject;
                g.Gold = Ui.Text(GameOver, "MedalGold", "gold").gameObject;
                g.Diamond = Ui.Text(GameOver, "MedalDiamond", "diamond").gameObject;
                g.Platinum = Ui.Text(GameOver, "MedalPlatinum", "platinum").gameObject;
            });
            Ui.Assets = false;
        }

        /// <summary>
        /// Adds a trigger CircleCollider2D with the given radius. The radii used are 15 for the
        /// spawn point, 5 for treasure, 1 for the player and 20 for the tower.
        /// </summary>
        static void Trigger(GameObject go, float radius)
        {
            var c = Ui.Add<CircleCollider2D>(go);
            c.radius = radius;
            c.isTrigger = true;
        }

        /// <summary>
        /// Each dialog is registered with Engine.RegisterPrefab under a path, unlike the other
        /// prefabs, which are only held in fields.
        /// </summary>
        static void Dialogs()
        {
            var info = Ui.Obj(null, "InfoDialog");
            Ui.Add<InfoDialog>(info, d =>
            {
                d.messageText = Ui.Text(info, "InfoDialogText");
                d.okButton = Ui.Button(info, "InfoDialogOk");
            });
            Engine.RegisterPrefab("Prefabs/Dialogs/InfoDialog", info);

            var progress = Ui.Obj(null, "ProgressDialog");
            Ui.Add<ProgressDialog>(progress, d => d.messageText = Ui.Text(progress, "ProgressDialogText"));
            Engine.RegisterPrefab("Prefabs/Dialogs/ProgressDialog", progress);

            var confirm = Ui.Obj(null, "ConfirmDialog");
            Ui.Add<ConfirmDialog>(confirm, d =>
            {
                d.messageText = Ui.Text(confirm, "ConfirmDialogText");
                d.okButton = Ui.Button(confirm, "ConfirmDialogOk");
                d.cancelButton = Ui.Button(confirm, "ConfirmDialogCancel");
            });
            Engine.RegisterPrefab("Prefabs/Dialogs/ConfirmDialog", confirm);

            // The action countdown is an animation: a blank placeholder.
            Engine.RegisterPrefab("Prefabs/Dialogs/CountdownDialog", Ui.Obj(null, "CountdownDialog"));
        }

        static void CreatePlayers()
        {
            // The lobby player is tagged LobbyPlayer and gets a nickname text and a ready image.
            LobbyPlayer = Ui.Obj(null, "LobbyPlayer");
            LobbyPlayer.tag = "LobbyPlayer";
            Ui.Add<GeoglyphLobbyPlayer>(LobbyPlayer, p =>
            {
                p.nicknameText = Ui.Text(LobbyPlayer, "LobbyPlayerName");
                p.readyImage = Ui.Image(LobbyPlayer, "LobbyPlayerReady");
            });

            // The trail point and the player thumb are prefabs of their own, referenced by
            // PlayerTrail and ViewportIntersectionHandler and kept in no field.
            var trailPoint = Ui.Obj(null, "TrailPoint", typeof(SpriteRenderer));
            var thumb = Ui.Obj(null, "PlayerThumb", typeof(SpriteRenderer));
            Player = Ui.Obj(null, "Player", typeof(SpriteRenderer));
            Player.tag = "Player";
            // The player's trigger radius is 1, the smallest of the four triggers.
            Trigger(Player, 1);
            var icons = Ui.Obj(Player, "PlayerIcons");
            var overview = Ui.Obj(Player, "PlayerOverviewIcon", typeof(SpriteRenderer));
            overview.tag = "Overview Icon";
            Ui.Add<PlayerTrail>(Player, t => t.mask = trailPoint);
            // The viewport intersection handler is added disabled.
            Ui.Add<ViewportIntersectionHandler>(Player, v =>
            {
                v.thumbPrefab = thumb;
                v.enabled = false;
            });
            // The player's three sprites are children of PlayerIcons, and the local player colour
            // is green.
            Ui.Add<Player>(Player, p =>
            {
                p.towerPrefab = Tower;
                p.playerSprite = Ui.Obj(icons, "PlayerSprite", typeof(SpriteRenderer));
                p.otherPlayerSprite = Ui.Obj(icons, "OtherPlayerSprite", typeof(SpriteRenderer));
                p.playerHalo = Ui.Obj(icons, "PlayerHalo", typeof(SpriteRenderer));
                p.overviewIcon = overview;
                p.newScannerRange = Ui.Obj(Player, "NewScannerRange", typeof(MeshFilter), typeof(MeshRenderer));
                // The nickname is a TextMesh, which Program.Content reads for show output.
                p.nicknameText = Ui.Obj(Player, "PlayerNickname", typeof(TextMesh)).GetComponent<TextMesh>();
                p.localPlayerColor = Color.green;
            });
        }

        static void CreateTower()
        {
            // Shot is built first because TowerHandler takes it as shotPrefab.
            Shot = Ui.Obj(null, "Shot", typeof(LineRenderer), typeof(SpriteRenderer));
            Ui.Add<ShotHandler>(Shot);

            Tower = Ui.Obj(null, "Tower");
            Tower.tag = "Tower";
            // The tower's trigger radius is 20, the largest here.
            Trigger(Tower, 20);
            var creationBar = Ui.Obj(Tower, "CreationBar", typeof(SpriteRenderer));
            var range = Ui.Obj(Tower, "TowerRange");
            // All of TowerHandler's underscore fields are children of the tower; the halo and
            // circle sit under TowerRange and the inner bar under CreationBar.
            Ui.Add<TowerHandler>(Tower, t =>
            {
                t.shotSound = new AudioClip();
                t.shotPrefab = Shot;
                t._towerName = Ui.Obj(Tower, "TowerName", typeof(TextMesh));
                t._speedText = Ui.Obj(Tower, "TowerSpeed", typeof(TextMesh));
                t._creationBar = creationBar;
                t._creationBarInner = Ui.Obj(creationBar, "CreationBarInner", typeof(SpriteRenderer));
                t._cooldownProgress = Ui.Obj(Tower, "CooldownProgress", typeof(MeshRenderer));
                t._energizeProgress = Ui.Obj(Tower, "EnergizeProgress", typeof(SpriteRenderer));
                t._rangeObject = range;
                t._rangeHalo = Ui.Obj(range, "RangeHalo", typeof(MeshRenderer));
                t._rangeCircle = Ui.Obj(range, "RangeCircle", typeof(MeshFilter), typeof(MeshRenderer));
                t._shotBlur = Ui.Obj(Tower, "ShotBlur", typeof(SpriteRenderer));
            });
        }
    }
}
