// Shared start for the in-process tests: an empty engine, the backend for DjangoService, frame stepping, a GameManager.
using System.Runtime.CompilerServices;
using Geoglyph.Django;
using Geoglyph.Game;
using Geoglyph.Session;
using Geoglyph.Votes;
using UnityEngine;
using Xunit;

namespace Geoglyph.Tests;

/// <summary>Each test starts with an empty engine (no objects, no network); DjangoService talks to the run's backend.</summary>
public abstract class EngineTest
{
    protected const float Dt = 0.05f;

    /// <summary>The settings object DjangoService read when its type initialized.</summary>
    protected static readonly DjangoSettings Django;

    /// <summary>
    /// The address must be set before DjangoService's type initializer reads these settings.
    /// RunClassConstructor runs that initializer now, not at some later first use.
    /// </summary>
    static EngineTest()
    {
        Django = SessionData.Instance.DjangoSettings;
        Django.ServerAddress = GameRun.Backend;
        RuntimeHelpers.RunClassConstructor(typeof(DjangoService).TypeHandle);
    }

    protected EngineTest()
    {
        Engine.Reset();
        Engine.Step(0);
        // Layer 8 is named again for every test, right after the reset.
        Engine.SetLayerName(8, "Obstacles");
    }

    protected static void Run(float seconds)
    {
        // Rounding rather than truncating keeps float error from dropping a frame. For example,
        // 0.3 s / 0.05 gives 6 frames even if the quotient is just below 6.
        for (int i = (int)Math.Round(seconds / Dt); i > 0; i--)
            Engine.Step(Dt);
    }

    protected static void Until(Func<bool> done, int frames = 400)
    {
        for (int i = 0; i < frames && !done(); i++)
            Engine.Step(Dt);
        // done is checked again after the loop, so a call that finishes on the last frame still
        // passes. The default 400 frames is 20 s of game time.
        Assert.True(done(), "not reached in " + frames + " frames");
    }

    /// <summary>Starts a call that reports through a callback and steps frames until it did.</summary>
    protected static T Call<T>(Action<Action<T>> start)
    {
        T result = default;
        bool done = false;
        // The callback may fire synchronously inside start; done is then already true and Until
        // steps no frame.
        start(r => { result = r; done = true; });
        Until(() => done);
        return result;
    }

    /// <summary>A GameManager (not spawned: its SyncVar hooks stay quiet) with its VoteManager.</summary>
    protected static GameManager NewGameManager(GameParameters parameters)
    {
        var gm = new GameObject("GameManager").AddComponent<GameManager>();
        gm.gameParameters = parameters;
        gm.voteManager = gm.gameObject.AddComponent<VoteManager>();
        return gm;
    }

    /// <summary>An EMA (not spawned) at the given place.</summary>
    protected static EmaHandler NewEma(Vector3 at)
    {
        // The object is kept inactive until the particle systems are assigned, then activated at
        // 315.
        var go = new GameObject("Ema", typeof(CircleCollider2D)) { tag = "Enemy" };
        go.SetActive(false); // Awake needs the particle systems
        go.transform.position = at;
        var ema = go.AddComponent<EmaHandler>();
        ema.mainParticleSystem = new GameObject("Main", typeof(ParticleSystem), typeof(MeshRenderer));
        ema.imploParticleSystem = new GameObject("Implo", typeof(ParticleSystem), typeof(MeshRenderer));
        go.SetActive(true);
        return ema;
    }
}
