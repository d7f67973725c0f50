// View rules in process: camera modes and the map-view button, the player trail, the danger bar, the music toggle.
using System.Reflection;
using Geoglyph.Framework;
using Geoglyph.Game;
using Lean;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Mode = CameraController.CameraMode;

namespace Geoglyph.Tests;

/// <summary>
/// Checks the view-side behaviour in the in-process engine: camera follow, drag, pinch and compass
/// modes with the map-view button colours, player trail points, danger-bar thumbs, and the music
/// toggle that persists through PlayerPrefs. The tests drive input through LeanTouch and Input
/// fields, advance frames with Engine.Step and Run, and compare positions and sizes with worked
/// values.
/// </summary>
public class ViewTests : EngineTest
{
    [Fact]
    public void CameraFollowsUntilADragAndTheButtonCyclesTheModesWithTheirColours()
    {
        var cc = NewCamera();
        var ui = new GameObject("GameCanvas") { tag = "GameCanvas" }.AddComponent<GameUiHandler>();
        ui.buttonMapViewMode = new GameObject("ViewMode");
        var icon = new GameObject("Icon", typeof(Image)).GetComponent<Image>();
        icon.transform.SetParent(ui.buttonMapViewMode.transform);
        var player = new GameObject("P");
        player.transform.position = new Vector3(10, 0, 0);
        cc.RegisterPlayer(player);

        Engine.Step(Dt);
        // One step moves the camera a tenth of the way from x = 0 toward the player at x = 10.
        Assert.Equal(new Vector3(1, 0, -10), cc.transform.position);
        LeanTouch.DragDelta = new Vector2(48, 0); // 0.5 world units: the size is clamped to MinSize 10
        Run(0.5f);
        Assert.Equal(0.5f, cc.transform.position.x, 4);
        // A drag switches the camera to DRAG mode and sets the icon to the not-centered colour.
        Assert.Equal((Mode.DRAG, GameTheming.mapViewModeButtonColorNotCentered), (cc.cameraMode, icon.color));

        (Mode, Color) Click()
        {
            ui.ButtonSwitchMapViewMode();
            return (cc.cameraMode, icon.color);
        }
        Color centered = GameTheming.mapViewModeButtonColorCentered;
        // Each click switches mode and recolours the icon; FOLLOW goes to COMPASS and then back to
        // FOLLOW.
        Assert.Equal(new[] { (Mode.FOLLOW, centered), (Mode.COMPASS, GameTheming.mapViewModeButtonColorCompass), (Mode.FOLLOW, centered) }, new[] { Click(), Click(), Click() });
        Engine.Step(Dt);
        // Following resumes from 0.5: 0.5 + (10 - 0.5) * 0.1 = 1.45.
        Assert.Equal(1.45f, cc.transform.position.x, 4);
    }

    [Fact]
    public void PinchZoomsWithinTheLimitsAndCompassModeTurnsTowardTheHeading()
    {
        var cc = NewCamera();
        var cam = cc.GetComponent<Camera>();
        cam.orthographicSize = 30;
        float Pinch(float scale)
        {
            LeanTouch.PinchScale = scale;
            Engine.Step(Dt);
            return cam.orthographicSize;
        }
        // The size is divided by the pinch scale and clamped: 30 / 2 = 15, then 7.5 becomes the
        // minimum 10, and 80 becomes the maximum 60.
        Assert.Equal(new[] { 15f, 10f, 60f }, new[] { Pinch(2), Pinch(2), Pinch(0.125f) });

        cc.cameraMode = Mode.COMPASS;
        Input.compass.trueHeading = 90;
        // Five seconds give the camera time to turn to the opposite of the 90-degree heading.
        Run(5);
        Assert.Equal(-90f, cam.transform.localEulerAngles.z, 1);
    }

    [Fact]
    public void TrailLaysItsNewestPointWhereTheWalkerMovedPastTheDensity()
    {
        NewGameManager(GameParameters.debug);
        new GameObject("PlayerTracks");
        var walker = new GameObject("Walker", typeof(SpriteRenderer));
        walker.transform.position = new Vector3(3, 0, 0);
        var trail = walker.AddComponent<PlayerTrail>();
        trail.mask = Engine.NewPrefab("Point", typeof(SpriteRenderer));
        Engine.Step(Dt);
        var points = (LinkedList<GameObject>)typeof(PlayerTrail).GetField("_go", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(trail);
        Vector2 Point(int i) => points.ElementAt(i).transform.position;

        // A move of 0.9 units lays no new point, so the first point stays at (3, 0).
        walker.transform.position = new Vector3(3.9f, 0, 0);
        Run(0.5f);
        Assert.Equal(new Vector2(3, 0), Point(0));
        walker.transform.position = new Vector3(5, 0, 0);
        Run(0.25f);
        // After the move to x = 5, the newest point sits at the head of the list, and the list is
        // expected to hold 20 entries.
        Assert.Equal((new Vector2(5, 0), new Vector2(3, 0), 20), (Point(0), Point(1), points.Count));
        Run(25); // standing still: a point fades each second after 20 s
        // Five seconds past the 20 s mark remove about five points, leaving 15, with one point of
        // slack on each side.
        Assert.InRange(points.Count, 14, 16);
    }

    [Fact]
    public void DangerBarPlacesAThumbPerEnemyByPathProgressInActionModeOnly()
    {
        var gm = NewGameManager(GameParameters.debug);
        gm.gameStats.totalEmasToSpawn = 1;
        var bar = new GameObject("DangerBar", typeof(RectTransform));
        ((RectTransform)bar.transform).rect = new Rect(0, 0, 200, 20);
        bar.AddComponent<DangerMapper>().emaThumbPrefab = Engine.NewPrefab("Thumb");
        EmaHandler a = NewEma(Vector3.zero), b = NewEma(Vector3.zero);
        a.Network_pathProgress = 0.25f;
        b.Network_pathProgress = 0.5f;
        float[] Thumbs() => Enumerable.Range(0, bar.transform.childCount).Select(i => bar.transform.GetChild(i).localPosition.x).ToArray();

        // Outside action mode, no thumbs are placed.
        Run(0.2f);
        Assert.Empty(Thumbs());
        gm.EnterActionMode();
        Engine.Step(Dt);
        // Each thumb sits at x = -progress * 200, the bar width: 0.25 gives -50 and 0.5 gives
        // -100.
        Assert.Equal(new[] { -50f, -100f }, Thumbs());
        b.Network_pathProgress = 1;
        Engine.Step(Dt);
        Assert.Equal(new[] { -50f, -200f }, Thumbs());
        // The destroyed EMA's thumb is expected to disappear, leaving only the one at the end of
        // the bar.
        UnityEngine.Object.Destroy(a.gameObject);
        Run(0.1f);
        Assert.Equal(new[] { -200f }, Thumbs());
    }

    [Fact]
    public void MusicToggleMutesTheMusicAndTheNextStartRemembersIt()
    {
        // The stored value 1 means music on, so the first toggle starts unmuted.
        PlayerPrefs.SetInt("music", 1);
        PlayerPrefs.Save();
        var toggle = NewMusicToggle();
        Assert.False(Music().mute);
        toggle.isOn = false;
        Assert.True(Music().mute);

        // The mute written when the toggle was switched off must survive the reset for the new
        // toggle to start muted.
        Engine.Reset(); // a new start: the prefs are read back from their file
        toggle = NewMusicToggle();
        Assert.True(Music().mute);
        toggle.isOn = true;
        // Switching the toggle on unmutes the music and stores 1 again.
        Assert.Equal((false, 1), (Music().mute, PlayerPrefs.GetInt("music")));
    }

    /// <summary>
    /// The first AudioSource on the AudioManager singleton is treated as the music source.
    /// </summary>
    static AudioSource Music() => Singleton<AudioManager>.Instance.GetComponents<AudioSource>()[0];

    // A music toggle, on, wired as the main menu does before it wakes.
    static Toggle NewMusicToggle()
    {
        var toggle = new GameObject("MusicToggle").AddComponent<Toggle>();
        // isOn is set before the listener is added, so this does not call OnToggleMusic.
        toggle.isOn = true;
        toggle.gameObject.SetActive(false);
        var t = toggle.gameObject.AddComponent<ToggleMusic>();
        t.musicToggle = toggle;
        toggle.onValueChanged.AddListener(t.OnToggleMusic);
        toggle.gameObject.SetActive(true);
        return toggle;
    }

    static CameraController NewCamera()
    {
        var cc = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<CameraController>();
        // The camera starts at z = -10, which the follow assertions expect to stay unchanged.
        cc.transform.position = new Vector3(0, 0, -10);
        return cc;
    }
}
