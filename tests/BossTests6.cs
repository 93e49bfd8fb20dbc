using System;
using UnityEngine;
using VALLARIA;
using Xunit;
using Object = UnityEngine.Object;
using Player = VALLARIA.Player;
using NoizeState = VALLARIA.NOIZE_Controller.NOIZEEntityStates;
using static BossTests2;

// NOIZE's attacks: the pieces that the controller's states start (guitar strings, speakers, riff orbs, shockwaves,
// the spinning axe, the fans), built as their prefabs hold them, moving through the room and hurting Kyoko.
public class BossTests6 : IDisposable
{
    // The boss fight's builder and its exception log (BossTests2).
    readonly BossTests2 _fight;

    public BossTests6(Xunit.Abstractions.ITestOutputHelper output)
    {
        _fight = new BossTests2(output);
    }

    public void Dispose()
    {
        _fight.Dispose();
    }

    // NOIZE as its prefab holds it, its first phase the given states in turn (the room's
    // parts the test places after it).
    NOIZE_Entity Fight(params NOIZE_State[] states)
    {
        // Health 1000 with marks at 75 and 25.
        return BossTests2.Boss<NOIZE_Entity>("NOIZE", 1000, new[] { 75f, 25f }, (prefab, boss) =>
        {
            NOIZE_Controller controller = prefab.AddComponent<NOIZE_Controller>();
            Game.Set(controller, "_phaseOne", Phase(0, 0, states));
        });
    }

    // An attack's prefab: the piece T on the attack layer, of the enemy team, with its trigger and its damage, and
    // the parts its fields name where it has them (effects, collider, shadow).
    static T Attack<T>(string name, int damage, GameObject vfx) where T : Component
    {
        GameObject prefab = Prefab<T>(name);
        prefab.layer = Actors.Attack;
        prefab.AddComponent<Team>().TeamType = TeamType.Enemy;
        SphereCollider shape = prefab.AddComponent<SphereCollider>();
        shape.isTrigger = true;
        T piece = prefab.GetComponent<T>();
        // A wave projectile takes its damage through a projectile setting; every other piece takes
        // a plain damage info.
        if (piece is NOIZE_WaveProjectile)
            Game.Set(piece, "mProjectileSetting", Projectile(damage));
        else
            Game.Set(piece, "_damageInfo", new DamageInfo(null, damage, 10f));
        string[] effects = { "_idleVFX", "_spawnVFX", "_constantVFX", "_dissolveVFX", "_explodeVFX", "_spinningVFX", "_landVFX", "_dustVFX" };
        foreach (string field in effects)
        {
            // GetField with these flags finds only private fields declared on T itself, not
            // private ones of its base types.
            if (typeof(T).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) != null)
                Game.Set(piece, field, vfx);
        }
        // A piece with a shadow also needs its collider set.
        if (typeof(T).GetField("ShadowObject", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) != null)
        {
            Game.Set(piece, "Collider", shape);
            Game.Set(piece, "ShadowObject", Child(prefab, "Shadow"));
        }
        return piece;
    }

    // A row of the song's tab: "x" on the first string sends a button down it, "o" is a rest.
    static NOIZE_GuitarStringManager.NOIZE_GuitarHeroSongLine Row(string first)
    {
        // One character per string: Row("x") gives the full row "xooooo".
        return new NOIZE_GuitarStringManager.NOIZE_GuitarHeroSongLine { FullRow = first + "ooooo", String1 = first, String2 = "o", String3 = "o", String4 = "o", String5 = "o", String6 = "o" };
    }

    // The stage song: NOIZE's song state raises the speakers and plays the phase's song, whose tab sends buttons
    // down the guitar string; the one that reaches Kyoko hurts her, bursts and plays the riff. Off stage, the speakers go.
    [Fact]
    public void NoizesSongRaisesTheSpeakersAndSendsGuitarStringsThatHurtKyoko()
    {
        GameObject vfx = PlayerLoopDriver.CreatePrefab("Vfx");
        GameObject speakerVfx = PlayerLoopDriver.CreatePrefab("SpeakerVfx");
        speakerVfx.AddComponent<ParticleSystem>();
        NOIZE_GuitarButton button = Attack<NOIZE_GuitarButton>("GuitarButton", 5, vfx);
        Game.Set(button, "_sprite", Child(button.gameObject, "Sprite").AddComponent<RalleLio.SpriteComponent>());
        NOIZE_Entity noize = Fight(Noize<NOIZE_State>("Stage", NoizeState.Stage, 0.2f, false), Noize<NOIZE_State>("StageSong", NoizeState.StageSong, 5f, false),
            Noize<NOIZE_State>("ExitStage", NoizeState.ExitStage, 1f, false));
        // The stage's strings (the first runs along the floor through Kyoko) and speakers, and the song's tab.
        NOIZE_GuitarStringManager songs = Placed<NOIZE_GuitarStringManager>("GuitarStrings", Vector3.zero, (go, manager) =>
        {
            NOIZE_GuitarStringPath path = Child(go, "String1").AddComponent<NOIZE_GuitarStringPath>();
            // The string runs from x 6 to x -6 along z -2.
            Game.Set(path, "_startPosition", Point("StringStart", 6f, 0f, -2f));
            Game.Set(path, "_endPosition", Point("StringEnd", -6f, 0f, -2f));
            NOIZE_Speaker[] speakers = { Child(go, "SpeakerLeft").AddComponent<NOIZE_Speaker>(), Child(go, "SpeakerRight").AddComponent<NOIZE_Speaker>() };
            foreach (NOIZE_Speaker speaker in speakers)
                SetAll(speaker, speakerVfx, "_speakerSpawnVFX", "_speakerDespawnVFX");
            object song = Activator.CreateInstance(typeof(NOIZE_GuitarStringManager).GetNestedType("NOIZE_GuitarSong", System.Reflection.BindingFlags.NonPublic));
            // A rest row, then a row with a button.
            Game.Set(song, "ButtonLayout", new[] { Row("o"), Row("x") });
            Game.Set(song, "SongLength", 20f);
            Game.Set(song, "TimeBetweenButtonRows", 0.5f);
            Game.Set(song, "SpeedOfButtons", 0.25f);
            Game.Set(song, "SongToPlay", "event:/Music/NOIZE_Song0");
            Game.Set(song, "OnPauseRiff", "event:/Music/NOIZE_Riff");
            Game.Set(manager, "_song0", song);
            Game.Set(manager, "_stringPaths", new[] { path });
            Game.Set(manager, "_speakers", speakers);
            Game.Set(manager, "_guitarButtons", new[] { button.gameObject });
            Game.Set(manager, "_buttonSpawnParent", go.transform);
        });
        Game.Set(noize.GetComponent<NOIZE_Controller>(), "_songManager", songs);
        // Kyoko's stamina as her start sets it.
        PlayerLoopDriver.Tick(1);
        Player kyoko = PlayerManager.Instance.Players[0];
        int stamina = kyoko.Stamina;
        NOIZE_Speaker[] stage = songs.GetComponentsInChildren<NOIZE_Speaker>();

        // The song starts and the speakers rise; the tab's rest sends nothing, its next row a button down the string.
        Assert.True(RunUntil(() => Array.TrueForAll(stage, s => s.isActive), 60));
        Assert.Contains("event:/Music/NOIZE_Song0", FMODUnity.RuntimeManager.StartedEvents);
        Assert.True(RunUntil(() => songs.GetComponentInChildren<NOIZE_GuitarButton>() != null, 120));
        NOIZE_GuitarButton sent = songs.GetComponentInChildren<NOIZE_GuitarButton>();
        PlayerLoopDriver.Tick(2);
        // Two ticks after it is sent, the button has just left the string's start at x 6.
        Assert.InRange(sent.transform.position.x, 5f, 5.99f);
        Assert.Equal(-2f, sent.transform.position.z);

        // Along the string it reaches Kyoko: she takes its damage, it bursts and the riff plays.
        Assert.True(RunUntil(() => kyoko.Stamina < stamina, 240));
        // The button deals exactly its 5.
        Assert.Equal(stamina - 5, kyoko.Stamina);
        PlayerLoopDriver.Tick(1);
        // Unity's == reports a destroyed object as null while the C# reference itself remains, so
        // Assert.Null could not tell.
        Assert.True(sent == null);
        Assert.Null(songs.GetComponentInChildren<NOIZE_GuitarButton>());
        Assert.Contains("event:/Music/NOIZE_Riff", FMODUnity.RuntimeManager.PlayedOneShots);

        // NOIZE leaves the stage: the speakers' effects stop.
        Assert.True(RunUntil(() => Array.TrueForAll(stage, s => !((quaveLia.VfxObject)Game.Get(s, "_activeVFX")).Vfx.GetComponent<ParticleSystem>().isPlaying), 600));
        _fight.NoExceptions();
    }

    // The attacks the states call: the riff orb homes in on Kyoko and bursts on her; the slash's shockwaves
    // roll out both ways and the one reaching her hurts her; the axe grinds through her to the next dash point,
    // where NOIZE dashes after it; the axe spin over, the phase's fans come and fly at her.
    [Fact]
    public void NoizesRiffOrbShockwavesAndAxeReachAndHurtKyokoThenItsFansCome()
    {
        GameObject vfx = PlayerLoopDriver.CreatePrefab("Vfx");
        NOIZE_RiffOrb orb = Attack<NOIZE_RiffOrb>("RiffOrb", 7, vfx);
        // The orb rises 1 m over 0.2 s before it chases.
        NOIZE_RiffOrb.SpawnAnimation rise = new NOIZE_RiffOrb.SpawnAnimation { AnimationTime = 0.2f, TargetPosition = Vector3.up, TargetPositionCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f) };
        SetAll(orb, new[] { rise }, "_spawnAnimations");
        // It moves at 4 and lives 4 seconds.
        SetAll(orb, 4f, "_moveSpeed", "_timeAlive");
        NOIZE_WaveProjectile wave = Attack<NOIZE_WaveProjectile>("Wave", 11, vfx);
        // No gravity, so the wave rolls along the floor.
        wave.gameObject.AddComponent<Rigidbody>().useGravity = false;
        NOIZE_SpinningAxe axe = Attack<NOIZE_SpinningAxe>("SpinningAxe", 13, vfx);
        axe.gameObject.AddComponent<QuadraticSpline>();
        SetAll(axe, 1f, "_baseAddedTime", "_dashPointAddedTime");
        // The attacks are done where NOIZE stands (their move curves flat).
        NOIZE_State_Attack[] attacks = { Noize<NOIZE_State_Attack>("Riff", NoizeState.Riff, 2f, true, "CoSpawnRiffOrbs", "1"),
            Noize<NOIZE_State_Attack>("Shockwave", NoizeState.Slash, 2f, true, "CoDoShockwave"), Noize<NOIZE_State_Attack>("AxeSpin", NoizeState.AxeSpin, 30f, true, "CoSpawnSpinningAxe") };
        foreach (NOIZE_State_Attack attack in attacks)
            attack.MoveCurveX = attack.MoveCurveY = attack.MoveCurveZ = new AnimationCurve();
        NOIZE_Entity noize = Fight(Noize<NOIZE_State>("Stage", NoizeState.Stage, 0.2f, false), attacks[0], attacks[1], attacks[2], Noize<NOIZE_State_Move>("Dash", NoizeState.Dash, 0.5f));
        // The scene's side of NOIZE: its shockwave launcher, the stage's two dash points, the first phase's fans.
        NOIZE_Controller controller = noize.GetComponent<NOIZE_Controller>();
        NOIZE_ShockwaveController waves = Child(noize.gameObject, "Shockwaves").AddComponent<NOIZE_ShockwaveController>();
        SetAll(Game.Set(waves, "_wavePrefab", wave), 1, "_waves");
        NOIZE_DashPoint[] points = { Point("DashLeft", -4f, 0f, -2f).gameObject.AddComponent<NOIZE_DashPoint>(), Point("DashRight", 4f, 0f, -2f).gameObject.AddComponent<NOIZE_DashPoint>() };
        // Each dash point's only neighbour, for both random dashes and the axe grind, is the
        // other.
        SetAll(points[0], new[] { points[1] }, "_adjacentDashPointsRandom", "_adjacentDashPointAxeGrind");
        SetAll(points[1], new[] { points[0] }, "_adjacentDashPointsRandom", "_adjacentDashPointAxeGrind");
        GameObject fanPrefab = Boot.Fighter("Fan", TeamType.Enemy);
        // The fan flies at 2 along x.
        Boot.Finish(fanPrefab, fanPrefab.AddComponent<FloatingChasingEntity>(), "Fan", null).mSpeed = new Vector3(2f, 0f, 0f);
        FloatingChasingObjectManager fans = Placed<FloatingChasingObjectManager>("Fans", Vector3.zero, (go, manager) =>
        {
            Game.Set(manager, "_spawnableObjects", new[] { fanPrefab });
            // The fan spawns at x -8, off to the left of the room.
            Child(go, "FanSpawn").AddComponent<FloatingChasingObjectSpawnPoints>().transform.position = new Vector3(-8f, 1f, -2f);
        });
        SetAll(Game.Set(controller, "_shockwaveController", waves), points, "_dashPositions");
        SetAll(controller, new[] { fans }, "_FanSummon_Phase");
        SetAll(Game.Set(controller, "_riffOrb", orb.gameObject), axe.gameObject, "_spinningAxe");
        // Kyoko's stamina as her start sets it.
        PlayerLoopDriver.Tick(1);
        Player kyoko = PlayerManager.Instance.Players[0];
        int stamina = kyoko.Stamina;

        // The riff: one orb flies at Kyoko and bursts on her.
        Assert.True(RunUntil(() => Object.FindObjectOfType<NOIZE_RiffOrb>() != null, 60));
        NOIZE_RiffOrb riffOrb = Object.FindObjectOfType<NOIZE_RiffOrb>();
        Assert.True(RunUntil(() => kyoko.Stamina < stamina, 180));
        // The orb deals 7.
        Assert.Equal(stamina - 7, kyoko.Stamina);
        PlayerLoopDriver.Tick(2);
        // Unity's == again, which sees the destroyed orb.
        Assert.True(riffOrb == null);

        // The slash: a shockwave rolls each way; the left one reaches Kyoko, hurts her and is spent.
        Assert.True(RunUntil(() => Object.FindObjectsOfType<NOIZE_WaveProjectile>().Length == 2, 180));
        NOIZE_WaveProjectile[] rolling = Object.FindObjectsOfType<NOIZE_WaveProjectile>();
        Assert.True(RunUntil(() => kyoko.Stamina < stamina - 7, 120));
        // 7 from the orb plus 11 from the wave makes 18.
        Assert.Equal(stamina - 18, kyoko.Stamina);
        // Exactly one wave is spent, the one that reached her.
        Assert.Single(Array.FindAll(rolling, w => !w.gameObject.activeSelf));
        // The other keeps rolling out past x 4.
        Assert.True(Array.Exists(rolling, w => w.gameObject.activeSelf && w.transform.position.x > 4f));

        // The axe spin: the axe grinds from NOIZE to the far dash point through Kyoko, and NOIZE dashes after it.
        Assert.True(RunUntil(() => Object.FindObjectOfType<NOIZE_SpinningAxe>() != null, 240));
        Assert.True(RunUntil(() => kyoko.Stamina < stamina - 18, 120));
        // Adding the axe's 13 makes 31.
        Assert.Equal(stamina - 31, kyoko.Stamina);
        Assert.True(RunUntil(() => Object.FindObjectOfType<NOIZE_SpinningAxe>() == null, 180));
        // NOIZE ends at the left dash point, x -4.
        Assert.True(RunUntil(() => noize.transform.position.x < -3.9f, 60));

        // The phase's fans were summoned and fly at Kyoko.
        FloatingChasingEntity fan = Object.FindObjectOfType<FloatingChasingEntity>();
        Assert.NotNull(fan);
        float distance = Vector3.Distance(fan.transform.position, kyoko.transform.position);
        PlayerLoopDriver.Tick(30);
        // Over 30 ticks the fan must close on Kyoko by more than 0.5.
        Assert.True(Vector3.Distance(fan.transform.position, kyoko.transform.position) < distance - 0.5f);
        _fight.NoExceptions();
    }
}
