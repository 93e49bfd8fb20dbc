/*
 * Runs three boss fights end to end as xUnit tests: the Seamstress, Hasabe & Mami, and NOIZE. Each
 * boss's prefab is built in code, then instantiated, and the player loop is ticked frame by frame
 * through PlayerLoopDriver. Boss sets up the room, a fresh Kyoko, the rumble defs and the camera
 * group, and Fighter builds the shared enemy body. The per-boss builders then fill private fields
 * through Game.Set, before Instantiate wakes the copy. The tests step with RunUntil and assert on
 * FSM states, stamina, health phases and fired events. Each ends with NoExceptions, so any
 * exception Unity logs during the fight fails the test even when every state assertion held.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VALLARIA;
using Xunit;
using Xunit.Abstractions;
using Object = UnityEngine.Object;
using Player = VALLARIA.Player;
using NoizeState = VALLARIA.NOIZE_Controller.NOIZEEntityStates;

// The bosses Hasabe & Mami, the Seamstress and NOIZE: each built as its prefab holds it (entity, states, settings
// data), against Kyoko in the room that Actors (CombatTests.cs) sets up.
public class BossTests2 : IDisposable
{
    /// <summary>
    /// xUnit's output sink for this test; each distinct exception summary is written here as it
    /// first arrives.
    /// </summary>
    readonly ITestOutputHelper _out;
    /// <summary>
    /// Distinct exception summaries in arrival order; NoExceptions asserts the list is empty.
    /// </summary>
    readonly List<string> _errors = new List<string>();

    /// <summary>
    /// xUnit makes a new instance for each test, so the log subscription and the collected errors
    /// belong to one test only.
    /// </summary>
    public BossTests2(ITestOutputHelper output)
    {
        _out = output;
        // From here on, every message Unity logs on the main thread passes through Log until
        // Dispose removes the handler.
        Application.logMessageReceived += Log;
    }

    // The fight's exceptions (coins that earlier fights left, from the boot's plain MoneyObject prefab, aside).
    void Log(string condition, string stack, LogType type)
    {
        // Only LogType.Exception counts, so errors and warnings never fail a test; the drop-coin
        // case is skipped by a substring search over both the message and the stack.
        if (type != LogType.Exception || (condition + stack).Contains("InteractEntity_DropV2"))
            return;
        // The summary is the message's first line plus the first stack line that starts with "at
        // ". If no such line exists, Array.Find yields null, and the concatenation leaves just the
        // message line and a trailing space.
        string[] lines = (condition + "\n" + stack).Split('\n');
        string first = lines[0] + " " + Array.Find(lines, l => l.Trim().StartsWith("at "));
        // The same exception thrown every frame is kept once, so one broken Update records a
        // single entry and writes a single output line.
        if (_errors.Contains(first))
            return;
        _errors.Add(first);
        _out.WriteLine(first);
    }

    /// <summary>
    /// Without this, the static Unity event would keep the finished test's instance subscribed, and
    /// later tests' exceptions would land in its list and output.
    /// </summary>
    public void Dispose()
    {
        Application.logMessageReceived -= Log;
    }

    /// <summary>
    /// Called as the last step of each test, so exceptions from anywhere in the fight are judged
    /// after all state assertions have run.
    /// </summary>
    internal void NoExceptions()
    {
        Assert.Empty(_errors);
    }

    // The room and Kyoko; then the boss T as its prefab holds it, with its stamina, health marks (percent) and
    // defeat event; parts adds what this boss's prefab holds more.
    internal static T Boss<T>(string className, int stamina, float[] marks, Action<GameObject, T> parts) where T : BossBaseEntity
    {
        // Kyoko and the camera group are created before the boss copy is instantiated at the end,
        // so both already exist in the scene when the copy wakes.
        Actors.Room();
        // A fresh run's girls (the attributes outlive scenes: an earlier fight may have levelled Kyoko up).
        for (int i = 0; i < PlayerAttributes.Instance.Players.Length; i++)
            PlayerAttributes.Instance.Players[i] = new PlayerAttributes.Attributes();
        // The boot's RumbleDefs holds a rumble for each event (read when a pad that vibrates is plugged in).
        RumbleDefs rumbles = Singleton<RumbleDefs>.instance;
        // Each public RumbleAttachmentData field still null gets a component on a child named
        // after the field. Fields already set are left alone, so a second Boss call in the same
        // session adds nothing.
        foreach (System.Reflection.FieldInfo field in typeof(RumbleDefs).GetFields())
        {
            if (field.FieldType == typeof(RumbleAttachmentData) && field.GetValue(rumbles) == null)
                field.SetValue(rumbles, Child(rumbles.gameObject, field.Name).AddComponent<RumbleAttachmentData>());
        }
        // Kyoko stands at (0, 0, -2) and the boss copy later at (3, 0, -2): the same depth, three
        // units apart on x.
        Player kyoko = Actors.Player("Kyoko", new Vector3(0f, 0f, -2f));
        // The room's camera group: the two players' slots and the bosses'.
        Cinemachine.CinemachineTargetGroup.Target[] targets = new Cinemachine.CinemachineTargetGroup.Target[4];
        // Only slot 0 is filled; the other three Target entries keep their default values, with no
        // transform.
        targets[0].target = kyoko.transform;
        new GameObject("TargetGroup").AddComponent<Cinemachine.CinemachineTargetGroup>().m_Targets = targets;
        // Fighter returns the component on an uninstantiated prefab; everything set from here to
        // parts is set on that prefab, before the copy at the end is made.
        T boss = Fighter<T>(className, TeamType.Enemy);
        boss.StartingStamina = stamina;
        // The event is named from the class, e.g. "HasabeAndMami_Defeated", which the sisters test
        // later looks up in EventManager.
        Game.Set(boss, "_RCGEvent_OnDeath", Event(className + "_Defeated"));
        // Marks are percentages of stamina: with 400 and { 50, 25 }, the Seamstress test's 250 hit
        // leaves 200, exactly 50%, and she reaches health phase 1.
        Game.Set(boss, "m_PercentageOfHealth", marks);
        // parts runs last on the prefab, so a boss's own setup can overwrite anything set above
        // it.
        parts(boss.gameObject, boss);
        // The prefab stays behind as a template; only the copy, at (3, 0, -2), is returned and
        // fought.
        return Object.Instantiate(boss.gameObject, new Vector3(3f, 0f, -2f), Quaternion.identity).GetComponent<T>();
    }

    // An enemy's prefab: a body with animator, collision shape, team, input, nav agent and the entity T.
    internal static T Fighter<T>(string className, TeamType team) where T : EnemyEnitity
    {
        // All parts go onto this one prefab object; Boss instantiates it, while the schoolgirl and
        // the sisters use it as their prefab or template.
        GameObject prefab = PlayerLoopDriver.CreatePrefab(className);
        prefab.layer = Actors.Body;
        // Gravity is off on the Rigidbody; the sisters get theirs through EntityPhysics instead.
        prefab.AddComponent<Rigidbody>().useGravity = false;
        // With center y 0.5 and height 1, the body box spans y 0 to 1 above the pivot, 0.8 wide
        // and 0.2 deep.
        BoxCollider body = prefab.AddComponent<BoxCollider>();
        body.center = new Vector3(0f, 0.5f, 0f);
        body.size = new Vector3(0.8f, 1f, 0.2f);
        prefab.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        prefab.AddComponent<RalleLio.CollisionShape>();
        prefab.AddComponent<Team>().TeamType = team;
        prefab.AddComponent<EnemyInput>();
        // The sprite sits two levels down, under Avatar/Sprite, and the shadow gets its own
        // SpriteComponent below.
        Child(Child(prefab, "Avatar"), "Sprite").AddComponent<RalleLio.SpriteComponent>().sprite = new Sprite();
        T fighter = prefab.AddComponent<T>();
        fighter.ShadowObject = Child(prefab, "Shadow");
        fighter.ShadowObject.AddComponent<RalleLio.SpriteComponent>().sprite = new Sprite();
        fighter.mNavMeshAgent = prefab.AddComponent<EnemyNavMeshAgent>();
        fighter.ClassName = className;
        fighter.EXPToGive = 0;
        // A fresh default AISetting asset for each fighter, so no two fighters share one.
        fighter._AISetting = ScriptableObject.CreateInstance<AISetting>();
        fighter.CharacterDescription = Actors.Moves(className);
        // One ReactionDescription per ReactionType value, appended in enum order, each with a clip
        // named after the class and reaction, e.g. "NOIZEGetHitBlownback".
        foreach (ReactionType reaction in Enum.GetValues(typeof(ReactionType)))
        {
            ReactionDescription description = ScriptableObject.CreateInstance<ReactionDescription>();
            description.Animation = new AnimationClip { name = className + "GetHit" + reaction };
            fighter.CharacterDescription.ReactionsList.Add(description);
        }
        return fighter;
    }

    // The boss room's announcer, with its KO effect.
    static void Announcer()
    {
        // Created as a plain scene object; the tests call this right before the blows that can
        // beat the boss, and Sisters calls it during setup.
        GameObject announcer = new GameObject("UI_BossFightAnnouncer");
        Game.Set(announcer.AddComponent<UI_BossFightAnnouncer>(), "_vfx_KO", Child(announcer, "KO"));
    }

    /// <summary>
    /// Game.Set is applied to each named field in turn with the same value; Sisters passes null to
    /// clear fields before setting them one by one.
    /// </summary>
    internal static void SetAll(object target, object value, params string[] fields)
    {
        foreach (string field in fields)
            Game.Set(target, field, value);
    }

    /// <summary>
    /// MaxFires is 1, and the NOIZE test checks that its death event's TimesFired is exactly 1.
    /// </summary>
    internal static RCG_Event Event(string name)
    {
        RCG_Event e = ScriptableObject.CreateInstance<RCG_Event>();
        e.EventName = name;
        e.MaxFires = 1;
        return e;
    }

    /// <summary>
    /// SetParent with worldPositionStays false keeps the child's local position at zero, so it sits
    /// at its parent's origin.
    /// </summary>
    internal static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    // A child trigger box on the body's height, on the given layer (a defense collider, a hit zone).
    static BoxCollider Trigger(GameObject parent, string name, int layer)
    {
        GameObject child = Child(parent, name);
        child.layer = layer;
        BoxCollider box = child.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.center = new Vector3(0f, 0.5f, 0f);
        return box;
    }

    /// <summary>
    /// An object holding only T, used for the attack objects NOIZE's controller spawns (riff orb,
    /// spinning axe, portal shockwave, wave).
    /// </summary>
    internal static GameObject Prefab<T>(string name) where T : Component
    {
        GameObject prefab = PlayerLoopDriver.CreatePrefab(name);
        prefab.AddComponent<T>();
        return prefab;
    }

    /// <summary>
    /// The condition is checked before every tick, and at most max single ticks run. The result is
    /// one last check, so an already-true condition returns true with no tick, and true means it
    /// held within max frames. Calls that ignore the result just wait.
    /// </summary>
    internal static bool RunUntil(Func<bool> condition, int max = 600)
    {
        for (int i = 0; i < max && !condition(); i++)
            PlayerLoopDriver.Tick(1);
        return condition();
    }

    // Kyoko's move landing on the boss: what her attack collider hands to the boss's DamageEvent.
    internal static DamageInfo Hit(int damage, ReactionType reaction = ReactionType.Normal)
    {
        // Player slot 0 is Kyoko; her CurrentMove is replaced by the heavy move and stays set
        // after the call. The DamageInfo is read back from that move for her.
        Player kyoko = PlayerManager.Instance.Players[0];
        kyoko.CurrentMove = Actors.Move("KyokoHeavy", damage, reaction);
        return kyoko.CurrentMove.DamageInfo.Get(kyoko);
    }

    // A NOIZE_State asset: what NOIZE does (kind), for how long, with its animation; an attack state calls
    // the controller's coroutine by name with its argument 0.1 s in.
    internal static S Noize<S>(string name, NoizeState kind, float time, bool damageable = true, string call = null, string arg = "") where S : NOIZE_State
    {
        // One new asset per call; S picks a plain, move or attack state, and only the matching
        // extras below are filled.
        S state = ScriptableObject.CreateInstance<S>();
        state.StateName = name;
        state.State = kind;
        state.TimeInState = time;
        state.Damageable = damageable;
        state.Animation = new AnimationClip { name = "NOIZE" + name };
        // A move state gets one 0-to-1 ease curve object shared by all three axes.
        NOIZE_State_Move move = state as NOIZE_State_Move;
        if (move != null)
            move.MoveCurveX = move.MoveCurveY = move.MoveCurveZ = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        // An attack state always calls back 0.1 s in. The argument goes as a string, e.g. Riff
        // passes "2", and the test then expects two riff orbs.
        NOIZE_State_Attack attack = state as NOIZE_State_Attack;
        if (attack != null)
        {
            attack.CallbackName = call;
            attack.CallbackArgument = arg;
            attack.CallbackTime = 0.1f;
        }
        return state;
    }

    /// <summary>
    /// Each sequence is named after its first state's StateName, so every sequence must hold at
    /// least one state, or states[0] throws.
    /// </summary>
    internal static NOIZE_Controller.NOIZE_StatePhases Phase(int number, int repeatsAt, params NOIZE_State[][] sequences)
    {
        NOIZE_Controller.NOIZE_StatePhases phase = new NOIZE_Controller.NOIZE_StatePhases { PhaseNumber = number, RepeatsAt = repeatsAt };
        phase.Sequence = new List<NOIZE_Controller.NOIZE_State_Sequence>();
        foreach (NOIZE_State[] states in sequences)
            phase.Sequence.Add(new NOIZE_Controller.NOIZE_State_Sequence { SequenceName = states[0].StateName, States = states });
        return phase;
    }

    // A scene object built as its prefab holds it: setup fills the component's fields before it awakes.
    internal static T Placed<T>(string name, Vector3 position, Action<GameObject, T> setup) where T : Component
    {
        // setup fills the prefab before Instantiate, so the copy wakes with every field in place.
        // Renaming the copy drops Unity's "(Clone)" suffix, unlike the portal indicator the NOIZE
        // test finds as "PortalIndicator(Clone)".
        GameObject prefab = PlayerLoopDriver.CreatePrefab(name);
        setup(prefab, prefab.AddComponent<T>());
        GameObject placed = Object.Instantiate(prefab, position, Quaternion.identity);
        placed.name = name;
        return placed.GetComponent<T>();
    }

    /// <summary>
    /// The default z of -4.2 is the depth Kyoko is moved to in the Seamstress test, under the
    /// needle hunter.
    /// </summary>
    internal static Transform Point(string name, float x, float y, float z = -4.2f)
    {
        Transform point = new GameObject(name).transform;
        point.position = new Vector3(x, y, z);
        return point;
    }

    /// <summary>
    /// Counts bullet components under the controller whose objects are active, so pooled bullets
    /// that are switched off don't count.
    /// </summary>
    internal static int ActiveBullets(BulletHellController bulletHell)
    {
        return Array.FindAll(bulletHell.GetComponentsInChildren<BulletProjectiles>(), b => b.gameObject.activeSelf).Length;
    }

    // A bullet-hell pattern of the controller's list: one group firing the given pattern component.
    internal static object Pattern(BulletHellPattern_base shape)
    {
        // Both nested types are non-public and reached by reflection; the pattern holds a
        // one-group array whose group fires the given shape, with 0.1 s before the next pattern.
        Type patternType = typeof(BulletHellController).GetNestedType("BulletHellPattern", System.Reflection.BindingFlags.NonPublic);
        Type groupType = typeof(BulletHellController).GetNestedType("SingleBulletVarGroup", System.Reflection.BindingFlags.NonPublic);
        // The true argument lets Activator use a non-public constructor.
        object group = Activator.CreateInstance(groupType, true);
        Game.Set(group, "m_Pattern", shape);
        // The array is created with the nested group type as its element type, so it matches the
        // field it is set into.
        Array groups = Array.CreateInstance(groupType, 1);
        groups.SetValue(group, 0);
        object pattern = Activator.CreateInstance(patternType, true);
        Game.Set(pattern, "allBulletGroup", groups);
        Game.Set(pattern, "fWaitForNext", 0.1f);
        return pattern;
    }

    // A bullet's prefab: the projectile on a body, with its damage setting.
    internal static GameObject Bullet<T>(GameObject vfx) where T : BulletProjectiles
    {
        // A trigger sphere with no gravity, on the enemy team, dealing 5 damage through its
        // ProjectileSetting.
        GameObject bullet = PlayerLoopDriver.CreatePrefab("Bullet");
        bullet.AddComponent<Rigidbody>().useGravity = false;
        bullet.AddComponent<SphereCollider>().isTrigger = true;
        bullet.AddComponent<Team>().TeamType = TeamType.Enemy;
        T projectile = bullet.AddComponent<T>();
        Game.Set(projectile, "mPrefab_VFX_Body", vfx);
        Game.Set(projectile, "mProjectileSetting", Projectile(5));
        return bullet;
    }

    internal static ProjectileSetting Projectile(int damage)
    {
        ProjectileSetting setting = ScriptableObject.CreateInstance<ProjectileSetting>();
        setting.mDamageInfo = new DamageInfo(null, damage, 10f);
        return setting;
    }

    // The Seamstress as her prefab holds her, with the scene's parts: the places she flies to, the bullet hell (its
    // bullets, patterns and needle hunter), the schoolgirls.
    internal static SeamstressEnitity Seamstress(GameObject vfx, RCG_Event onDeath)
    {
        // 400 stamina with marks at 50% and 25%, i.e. 200 and 100.
        SeamstressEnitity seamstress = Boss<SeamstressEnitity>("Seamstress", 400, new[] { 50f, 25f }, (prefab, boss) =>
        {
            prefab.AddComponent<SeamstressInput>();
            SeamstressController controller = prefab.AddComponent<SeamstressController>();
            // Two hurt boxes on the defense layer, one with DefenseCollider and one with the
            // flying variant. The reflection box is on layer 0, two units deep on z, and starts
            // inactive, as does the shield child.
            BoxCollider hurtBox = Trigger(prefab, "DefenseCollider", Actors.Defense);
            hurtBox.gameObject.AddComponent<DefenseCollider>();
            BoxCollider flyingBox = Trigger(prefab, "DefenseColliderFlying", Actors.Defense);
            flyingBox.gameObject.AddComponent<DefenseColliderSeamstressFlying>();
            BoxCollider reflectionBox = Trigger(prefab, "ProjectileReflectionCollider", 0);
            GameObject reflection = reflectionBox.gameObject;
            reflectionBox.size = new Vector3(1f, 1f, 2f);
            reflection.SetActive(false);
            GameObject blocker = Child(prefab, "ReflectionShield");
            blocker.SetActive(false);
            // Casting the first item to object types every tuple's second item as object, so
            // components and GameObjects fit in one array.
            foreach (var field in new[] { ("m_hurtBox", (object)hurtBox), ("m_hurtBox_WhenUnattackable", flyingBox),
                ("m_gameObject_ProjectileReflectionCollider", reflection), ("m_gameObject_ProjectileReflectionCollider_Blocker", blocker),
                ("m_animator", prefab.GetComponent<Animator>()), ("m_SeamstressInput", prefab.GetComponent<SeamstressInput>()),
                ("m_Prefab_VFX_ReflectorShield", vfx), ("m_Prefab_VFX_ReflectorShield_Dissipate", vfx) })
                Game.Set(controller, field.Item1, field.Item2);
            // The entity gets the same two hurt boxes the controller holds.
            Game.Set(boss, "m_hurtBox", hurtBox);
            Game.Set(boss, "m_hurtBox_WhenUnattackable", flyingBox);
            Game.Set(boss, "m_Prefab_VFX_Shadow_Trail", vfx);
            Game.Set(boss, "m_Prefab_VFX_Shadow_Trail_FaceLeft", vfx);
            Game.Set(boss, "mRCG_EventToCallWhenDead", onDeath);
        });
        SeamstressController seamstressController = seamstress.GetComponent<SeamstressController>();
        // The flight targets, set on the instance's controller: x at -4, 0 and 4, y at 5, 3 and 1,
        // all at the default depth -4.2.
        seamstressController.m_transfromFlyTowardsLocation_TopLeft = Point("TopLeft", -4f, 5f);
        seamstressController.m_transfromFlyTowardsLocation_TopCenter = Point("TopCenter", 0f, 5f);
        seamstressController.m_transfromFlyTowardsLocation_TopRight = Point("TopRight", 4f, 5f);
        seamstressController.m_transfromFlyTowardsLocation_CenterLeft = Point("CenterLeft", -4f, 3f);
        seamstressController.m_transfromFlyTowardsLocation_CenterCenter = Point("CenterCenter", 0f, 3f);
        seamstressController.m_transfromFlyTowardsLocation_CenterRight = Point("CenterRight", 4f, 3f);
        seamstressController.m_transfromFlyTowardsLocation_BottomLeft = Point("BottomLeft", -4f, 1f);
        seamstressController.m_transfromFlyTowardsLocation_BottomRight = Point("BottomRight", 4f, 1f);
        // The needle hunter starts inactive at the origin; the test waits for it to switch on
        // before moving Kyoko.
        BulletReflectiveController needle = Placed<BulletReflectiveController>("NeedleHunter", Vector3.zero, (go, n) =>
        {
            go.AddComponent<Rigidbody>().useGravity = false;
            BoxCollider hit = go.AddComponent<BoxCollider>();
            hit.isTrigger = true;
            hit.size = new Vector3(0.3f, 0.3f, 2f);
            n.m_transfrom_2DImage_Parent = Child(go, "Image").transform;
            n.m_transfrom_2DImage = Child(n.m_transfrom_2DImage_Parent.gameObject, "Needle").transform;
            Game.Set(n, "m_Collider_Arrow", hit);
            SetAll(n, vfx, "mPrefab_VFX_Body", "mPrefab_VFX_Appear", "mPrefab_VFX_Disburse", "mPrefab_VFX_Hit_Boss", "mPrefab_VFX_Hit_Wall", "mPrefab_VFX_Hit_Player");
            Game.Set(n, "mProjectileSetting", Projectile(10));
            go.SetActive(false);
        });
        // Forty bullets are pooled. Patterns fill slots 0 (blast), 2 (burst) and 4 (seekers);
        // slots 1 and 3 stay null.
        BulletHellController bulletHell = Placed<BulletHellController>("BulletHell", Vector3.zero, (go, b) =>
        {
            b.m_prefab_Bullets = Bullet<BulletProjectiles>(vfx);
            b.nPoolAmount = 40;
            b.mPrefab_MuzzleVFX = vfx;
            // Both fire locations are the Seamstress copy's transform, so bullets and the needle
            // leave from where she is.
            b.m_FireLocation = b.m_FireLocation_NeedleHunter = seamstress.transform;
            BulletHellPattern_blast blast = Child(go, "Blast").AddComponent<BulletHellPattern_blast>();
            blast.shotNum = 5;
            blast.shotTime = 0f;
            blast.m_EndDelay = 0.2f;
            BulletHellPattern_burst burst = Child(go, "Burst").AddComponent<BulletHellPattern_burst>();
            burst.shotNum = 8;
            burst.vollyTime = 0.1f;
            burst.m_EndDelay = 0.2f;
            BulletHellPattern_delayAimAtTarget seekers = Child(go, "FiveSeekers").AddComponent<BulletHellPattern_delayAimAtTarget>();
            seekers.delayTime = 0.5f;
            seekers.m_EndDelay = 0.2f;
            Type patternType = typeof(BulletHellController).GetNestedType("BulletHellPattern", System.Reflection.BindingFlags.NonPublic);
            Array patterns = Array.CreateInstance(patternType, 5);
            patterns.SetValue(Pattern(blast), 0);
            patterns.SetValue(Pattern(burst), 2);
            patterns.SetValue(Pattern(seekers), 4);
            Game.Set(b, "mAllPattern", patterns);
            Game.Set(b, "m_WarningIcon", Child(go, "Warning"));
            Game.Set(b, "m_BulletReflectiveController", needle);
        });
        Seamstress_SchoolgirlSpawning schoolgirls = Placed<Seamstress_SchoolgirlSpawning>("SchoolgirlSpawning", Vector3.zero, (go, spawner) =>
        {
            // The schoolgirl prefab is Fighter's uninstantiated object, on the enemy team, spawned
            // at x -6 or 6.
            Game.Set(spawner, "_Prefab_SchoolGirl", Fighter<EnemyEnitity>("SchoolGirl", TeamType.Enemy).gameObject);
            Game.Set(spawner, "_SpawnLocationLeft", Point("SchoolgirlLeft", -6f, 0f));
            Game.Set(spawner, "_SpawnLocationRight", Point("SchoolgirlRight", 6f, 0f));
        });
        // Set on the instance's controller, since the controller, bullet hell, needle and spawner
        // all exist only after their Placed calls.
        Game.Set(seamstressController, "m_BulletHellController", bulletHell);
        Game.Set(seamstressController, "m_BulletReflectiveController", needle);
        Game.Set(seamstressController, "_schoolgirlSpawning", schoolgirls);
        return seamstress;
    }

    [Fact]
    public void SeamstressWaitsFiresHerPatternsFallsToHerReflectedNeedleAndIsDefeated()
    {
        // One empty prefab is reused for every VFX slot in this fight.
        GameObject vfx = PlayerLoopDriver.CreatePrefab("Vfx");
        RCG_Event onDeath = Event("Seamstress_Dead");
        SeamstressEnitity seamstress = Seamstress(vfx, onDeath);
        SeamstressController seamstressController = seamstress.GetComponent<SeamstressController>();
        BulletHellController bulletHell = seamstressController.GetBulletHellController();
        BulletReflectiveController needle = (BulletReflectiveController)Game.Get(seamstressController, "m_BulletReflectiveController");
        // Counts the combat manager's enemies whose ClassName is "SchoolGirl", i.e. copies of the
        // spawner's prefab.
        Func<int> schoolgirlCount = () => CombatEnitityMainManager.GetInstance().GetListOfCombatEntity(TeamType.Enemy).FindAll(e => e.ClassName == "SchoolGirl").Count;

        // She waits two seconds, then flies up and runs her patterns: burst, blast, five seekers.
        PlayerLoopDriver.Tick(100);
        // After 100 ticks she is still at her spawn x of 3 and on the ground, inside her wait.
        Assert.Equal(3f, seamstress.transform.position.x);
        Assert.True(seamstress.transform.position.y < 0.1f);
        Assert.True(RunUntil(() => ActiveBullets(bulletHell) > 0, 900));
        // The first volley is the burst's eight shots.
        Assert.Equal(8, ActiveBullets(bulletHell));
        Assert.Equal(0, schoolgirlCount());
        // The current attack index, read by reflection; no schoolgirls appear at 1, and two appear
        // once it reaches 2.
        Func<int> attack = () => (int)Game.Get(seamstressController, "nCurrentAttack");
        Assert.True(RunUntil(() => attack() == 1, 900));
        Assert.Equal(0, schoolgirlCount());
        // Every third round the schoolgirls come.
        Assert.True(RunUntil(() => attack() == 2, 900));
        Assert.Equal(2, schoolgirlCount());

        // After three rounds, the needle hunter: it tracks Kyoko, standing under her, and flies at the throw frame
        // of her animation; Kyoko steps aside, the needle bounces off the floor, back up into her: she falls, dazed.
        Assert.True(RunUntil(() => needle.gameObject.activeSelf, 1800));
        Player kyoko = PlayerManager.Instance.Players[0];
        // Kyoko is put directly under her at z -4.2, the depth of the flight points.
        kyoko.transform.position = new Vector3(seamstress.transform.position.x, 0f, -4.2f);
        Assert.True(RunUntil(() => seamstress.Animator.GetCurrentAnimatorStateInfo(0).IsName("needlehunter"), 300));
        // Once the needlehunter state is current, the throw is called by hand, and two ticks later
        // Kyoko moves three units right, off the needle's path.
        seamstressController.AI_FireReflector_Now();
        PlayerLoopDriver.Tick(2);
        kyoko.transform.position += new Vector3(3f, 0f, 0f);
        Assert.True(RunUntil(() => seamstress.Fsm.IsCurrentState<SeamstressGetHit_HitInAirToFall>(), 300));
        Assert.True(RunUntil(() => seamstress.Fsm.IsCurrentState<SeamstressStandingDazed>(), 600));
        // bStunned is the controller's flag; the dazed state alone doesn't show it.
        Assert.True(seamstressController.bStunned);

        Announcer();
        // On the ground she can be hurt: half off is her next phase; then she is beaten.
        seamstress.DamageEvent(Hit(250));
        Assert.Equal(1, seamstress.m_HealthPhase);
        Assert.Equal(200, seamstress.Stamina);
        // Two more hits of 250 take her past the 25% mark to zero or below.
        seamstress.DamageEvent(Hit(250));
        seamstress.DamageEvent(Hit(250));
        Assert.True(seamstress.Stamina <= 0);
        // Defeat is seen through EventManager, allowing up to 1200 ticks for the death sequence.
        Assert.True(RunUntil(() => EventManager.instance.GetEventCalled(onDeath.EventName) != null, 1200));
        NoExceptions();
    }

    /// <summary>
    /// A spline point from its start and control positions.
    /// </summary>
    static QuadraticSplinePoint SplinePoint(Vector3 start, Vector3 control)
    {
        return new QuadraticSplinePoint { _start = start, controlPoint = control };
    }

    // Hasabe & Mami as their prefab holds them: the two sisters sharing one health, the ring and places of their
    // double-team attacks, the angel hidden in the scene, the boss health bar and the announcer.
    internal static HasabeAndMamiBossEntity Sisters()
    {
        // 1000 shared stamina with marks at 750, 500 and 250.
        GameObject vfx = PlayerLoopDriver.CreatePrefab("Vfx");
        HasabeAndMamiBossEntity sisters = Boss<HasabeAndMamiBossEntity>("HasabeAndMami", 1000, new[] { 75f, 50f, 25f }, (prefab, boss) =>
        {
            boss.bEnableAIChangeState = false;
            Game.Set(boss, "_VALLARIAEvent_BossDefeatFinal", Event("HasabeAndMami_DefeatFinal"));
            boss._AgroCircus_Speed = 1f;
            boss._AgroCircus_Acceleration = 10f;
        });
        // The main entity is moved to z -8 after instantiation, apart from the two sisters at z
        // -2.
        sisters.transform.position = new Vector3(0f, 0f, -8f);
        // The ring the ball rolls along, the places the sisters jump to, and the two sisters themselves.
        QuadraticSpline ring = new GameObject("AgroCircusSpline").AddComponent<QuadraticSpline>();
        // A looping ring through x -4 and x 4 at z -3, bent toward z -1 and z -5; the test expects
        // Mami's x to pass below -3.5 and above 3.5.
        ring.loop = true;
        ring.AddSplinePoint(SplinePoint(new Vector3(-4f, 0f, -3f), new Vector3(0f, 0f, -1f)));
        ring.AddSplinePoint(SplinePoint(new Vector3(4f, 0f, -3f), new Vector3(0f, 0f, -5f)));
        sisters._AgroCircus_Spline = ring;
        Game.Set(sisters, "_Transform_LocationOfStartDoubleTornado", Point("DoubleTornadoStart", 0f, 0f, -2f));
        Game.Set(sisters, "_Transform_LocationOfStartAgroCircus_Air", Point("AgroCircusStart", -4f, 3f, -2f));
        // Each sister has her own 10000 stamina; the test reads the shared health from the main
        // entity's Stamina.
        SubBossBaseEntity[] both = new SubBossBaseEntity[2];
        string[] names = { "Hasabe", "Mami" };
        for (int i = 0; i < 2; i++)
        {
            SubBossBaseEntity sister = Fighter<SubBossBaseEntity>(names[i], TeamType.Enemy);
            sister.StartingStamina = 10000;
            sister._ValueOfCoinsDropped = 0f;
            Game.Set(sister, "_PlayBlinkingDefeat", false);
            sister.EntityPhysics.Gravity = new Vector3(0f, -9.8f, 0f);
            sister.EntityPhysics.GravityScale = 5f;
            sister.EntityPhysics.Drag = new Vector3(10f, 0f, 10f);
            sister.bEnableAIChangeState = false;
            // Hasabe's places are at x -3 and Mami's at x 3; the circus places are 3 up.
            sister._Transform_DoubleTornado = Point(names[i] + "Tornado", i == 0 ? -3f : 3f, 0f, -2f);
            sister._Transform_AgroCircus_Air = Point(names[i] + "Circus", i == 0 ? -3f : 3f, 3f, -2f);
            sister._DoubleTornado_DurationOfStart = 0.5f;
            sister._DoubleTornado_HeightMax = 2f;
            sister._DoubleTornado_DurationOfEachBounceAttack = 0.5f;
            sister._DoubleTornado_BounceAmount = 2;
            sister._DoubleTornado_AnimationCurve = sister._AgroCircus_AnimationCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
            sister._AgroCircus_LoopAmount = 1;
            sister._Collider_Defense = Trigger(sister.gameObject, "DefenseCollider", Actors.Defense);
            sister._Collider_Defense.gameObject.AddComponent<DefenseCollider>();
            // The instance, not the prefab, goes into _Bosses; Hasabe spawns at x -2 and Mami at x
            // 2.
            both[i] = Object.Instantiate(sister.gameObject, new Vector3(i == 0 ? -2f : 2f, 0f, -2f), Quaternion.identity).GetComponent<SubBossBaseEntity>();
        }
        Game.Set(sisters, "_Bosses", both);
        // The angel that rises from the sister who falls first: hidden in the scene until then.
        HasabeAndMamiAngel angelPrefab = Fighter<HasabeAndMamiAngel>("Hasube", TeamType.Enemy);
        angelPrefab.StartingStamina = 10000;
        angelPrefab.bEnableAIChangeState = false;
        angelPrefab._SpawnDuration = angelPrefab._MoveDuration = angelPrefab._WaitAtLocation = 0.5f;
        // Set to 1; the test lands two 10-point hits on the fallen sister before expecting the
        // laser mouth.
        angelPrefab._HowManyGoundhitDeadEnemyUntilFireLaserMouth = 1;
        // Two null VO strings for each of the two fields.
        SetAll(angelPrefab, new string[2], "_Angel_SpawningSFX_VO", "_Angel_gethitSFX_VO");
        SetAll(angelPrefab, new[] { vfx, vfx }, "_vfx_Trail", "_vfx_Dissapear");
        // Both player fields are cleared and then set to components on their own children.
        SetAll(angelPrefab, null, "_vfxPlayer_Trail", "_vfxPlayer_Dissapear");
        Game.Set(angelPrefab, "_vfxPlayer_Trail", Child(angelPrefab.gameObject, "Trail").AddComponent<VfxPlayOnEnableDisable>());
        Game.Set(angelPrefab, "_vfxPlayer_Dissapear", Child(angelPrefab.gameObject, "Dissapear").AddComponent<VfxPlayOnEnableDisable>());
        // Each eye gets its own projectile controller with its own bullet prefab.
        foreach (string eye in new[] { "_LaserEyes", "_LaserEyes_RightEye" })
        {
            AboboProjectileController laser = Child(angelPrefab.gameObject, eye).AddComponent<AboboProjectileController>();
            Game.Set(laser, "m_Prefab_Projectile", Bullet<BulletProjectiles>(vfx));
            Game.Set(angelPrefab, eye, laser);
        }
        Game.Set(angelPrefab, "_LaserEyes_Speed", 5f);
        // The prefab is switched off before copying, so the angel instance starts inactive; the
        // test waits for it to become active.
        angelPrefab.gameObject.SetActive(false);
        HasabeAndMamiAngel angel = Object.Instantiate(angelPrefab.gameObject).GetComponent<HasabeAndMamiAngel>();
        Game.Set(sisters, "_Angel", angel);
        // The boss health bar, which turns to the final bar for the angel.
        UI_HUD_Boss hud = Placed<UI_HUD_Boss>("UI_HUD_Boss", Vector3.zero, (go, bar) =>
        {
            go.AddComponent<CanvasGroup>();
            go.AddComponent<Animator>();
            Game.Set(bar, "_nameText", Child(go, "Name").AddComponent<TMPro.TextMeshProUGUI>());
            SetAll(bar, null, "_fillMask", "_fillMask_Final");
            Game.Set(bar, "_fillMask", Child(go, "Fill").AddComponent<DeformableImage>());
            Game.Set(bar, "_fillMask_Final", Child(go, "FillFinal").AddComponent<DeformableImage>());
            Game.Set(bar, "_GameObject_BarRegular", Child(go, "Bar"));
            Game.Set(bar, "_GameObject_BarFinal", Child(go, "BarFinal"));
        });
        Announcer();
        // The level music is switched to the boss track's event path.
        MusicManager.instance.SwitchLevelMusic("event:/Music/Boss_HasabeAndMami");
        return sisters;
    }

    [Fact]
    public void HasabeAndMamiShareTheirHealthTornadoCircusAndRiseAsAnAngel()
    {
        HasabeAndMamiBossEntity sisters = Sisters();
        SubBossBaseEntity[] both = (SubBossBaseEntity[])Game.Get(sisters, "_Bosses");
        HasabeAndMamiAngel angel = (HasabeAndMamiAngel)Game.Get(sisters, "_Angel");
        UI_HUD_Boss hud = Object.FindObjectOfType<UI_HUD_Boss>();
        // Five ticks after setup both sisters are idle.
        PlayerLoopDriver.Tick(5);
        Assert.True(both[0].Fsm.IsCurrentState<EnemyIdle>());

        // A hit on either sister comes off the one health they share.
        both[0].DamageEvent(Hit(100));
        Assert.Equal(900, sisters.Stamina);
        both[1].DamageEvent(Hit(100));
        Assert.Equal(800, sisters.Stamina);

        // Under three quarters: the double tornado. Both twirl to their places, Hasabe carries Mami and bounces
        // on Kyoko, then both twirl down.
        both[1].DamageEvent(Hit(100));
        Assert.Equal(1, sisters.m_HealthPhase);
        Assert.True(RunUntil(() => both[0].Fsm.IsCurrentState<HAM_DoubleTornado_JumpToLocation>() && both[1].Fsm.IsCurrentState<HAM_DoubleTornado_JumpToLocation>()));
        Assert.True(RunUntil(() => both[0].Fsm.IsCurrentState<Hasabe_DoubleTornado_Attacking>()));
        // Mami's object is off while Hasabe carries her, and back on for the twirl end.
        Assert.False(both[1].gameObject.activeSelf);
        Assert.True(RunUntil(() => both[0].Fsm.IsCurrentState<HAM_DoubleTornado_TwirlEnd>()));
        Assert.True(both[1].gameObject.activeSelf);
        Assert.True(both[1].Fsm.IsCurrentState<HAM_DoubleTornado_TwirlEnd>());
        Assert.True(RunUntil(() => both[0].Fsm.IsCurrentState<EnemyGroggy>()));

        // Under half: the agro circus. Both jump up, Mami carries Hasabe as a ball rolling round the ring's spline,
        // then both are thrown down.
        both[0].DamageEvent(Hit(300));
        Assert.Equal(2, sisters.m_HealthPhase);
        Assert.Equal(500, sisters.Stamina);
        Assert.True(RunUntil(() => both[1].Fsm.IsCurrentState<Mami_AgroCircus_BallRolling>()));
        Assert.False(both[0].gameObject.activeSelf);
        // Start at 0 and widen by Mami's x each tick while she rolls; the frame-count cap keeps
        // the loop from running forever.
        float left = 0f, right = 0f;
        while (both[1].Fsm.IsCurrentState<Mami_AgroCircus_BallRolling>() && Time.frameCount < 100000)
        {
            PlayerLoopDriver.Tick(1);
            left = Mathf.Min(left, both[1].transform.position.x);
            right = Mathf.Max(right, both[1].transform.position.x);
        }
        Assert.True(left < -3.5f && right > 3.5f);
        Assert.True(both[0].gameObject.activeSelf);

        // Under a quarter: the sister hit last falls for good and her angel rises from her; the bar turns final.
        RunUntil(() => both[0].Fsm.IsCurrentState<EnemyIdle>() || both[0].Fsm.IsCurrentState<EnemyLie>());
        // 300 more from 500 crosses the 25% mark, and phase 3 begins.
        both[0].DamageEvent(Hit(300));
        Assert.Equal(3, sisters.m_HealthPhase);
        Assert.True(RunUntil(() => angel.gameObject.activeSelf, 900));
        Assert.True(both[0].Fsm.IsCurrentState<EnemyLie>());
        // The angel must enter her spawn state within five ticks of her object switching on.
        Assert.True(RunUntil(() => angel.Fsm.IsCurrentState<HAMAngel_Spawn>(), 5));
        Assert.True(RunUntil(() => hud.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("SwapToFinalBossHud"), 900));
        // Once the bar's animator reaches that state, the final HUD swap is called by hand.
        hud.SwapToFinalHUD();
        // The angel flies about and fires her laser eyes (at the animation's shot frame).
        Assert.True(RunUntil(() => angel.Fsm.IsCurrentState<HAMAngel_FireLaserEyes>(), 900));
        // The shot frame's call is made by hand once the laser-eyes state is current.
        angel._ANIMATION_FireLaserEyes();
        Assert.NotNull(Object.FindObjectOfType<BulletProjectiles>());
        // Hits on the fallen sister's body bring the laser mouth.
        RunUntil(() => angel.Fsm.IsCurrentState<HAMAngel_WaitAtLocation>());
        // Two 10-point hits on the fallen sister's body, one more than the angel's count of 1.
        both[0].DamageEvent(Hit(10));
        both[0].DamageEvent(Hit(10));
        Assert.True(RunUntil(() => angel.Fsm.IsCurrentState<HAMAngel_FireLaserMouth>(), 900));

        // The last hits on the angel: she goes back into her sister's body, and the sisters are beaten.
        RunUntil(() => angel.Fsm.IsCurrentState<HAMAngel_WaitAtLocation>());
        // 300 on the angel brings the shared stamina on the main entity to zero or below.
        angel.DamageEvent(Hit(300));
        Assert.True(sisters.Stamina <= 0);
        Assert.True(RunUntil(() => angel.Fsm.IsCurrentState<HAMAngel_GoBackIntoBody>(), 900));
        Assert.True(RunUntil(() => !angel.gameObject.activeSelf, 1800));
        // Both the class-named defeat event from Boss and the final defeat event set in Sisters
        // must have fired.
        Assert.NotNull(EventManager.instance.GetEventCalled("HasabeAndMami_Defeated"));
        Assert.NotNull(EventManager.instance.GetEventCalled("HasabeAndMami_DefeatFinal"));
        NoExceptions();
    }

    [Fact]
    public void NoizeStepsThroughItsPhasesAttacksReactsAndDiesInSlowMotion()
    {
        GameObject vfx = PlayerLoopDriver.CreatePrefab("Vfx");
        // Stage and Death are the states built with damageable false; AxeSpin lasts 30 s and Death
        // 100 s.
        NOIZE_State stage = Noize<NOIZE_State>("Stage", NoizeState.Stage, 0.5f, false);
        NOIZE_State dash = Noize<NOIZE_State_Move>("Dash", NoizeState.Dash, 0.5f);
        NOIZE_State riff = Noize<NOIZE_State_Attack>("Riff", NoizeState.Riff, 1f, true, "CoSpawnRiffOrbs", "2");
        // The shockwave state's kind is Slash, and its callback spawns the waves.
        NOIZE_State shock = Noize<NOIZE_State_Attack>("Shockwave", NoizeState.Slash, 1f, true, "CoDoShockwave");
        NOIZE_State axe = Noize<NOIZE_State_Attack>("AxeSpin", NoizeState.AxeSpin, 30f, true, "CoSpawnSpinningAxe");
        NOIZE_State portal = Noize<NOIZE_State_Attack>("Portal", NoizeState.Portal, 1f, true, "CoIndicatePortalEntrance");
        NOIZE_State portalAttack = Noize<NOIZE_State_Attack>("PortalAttack", NoizeState.PortalAttack, 1f, true, "CoDoPortalAttack");
        NOIZE_State tired = Noize<NOIZE_State>("Tired", NoizeState.Tired, 1f);
        NOIZE_State death = Noize<NOIZE_State>("Death", NoizeState.Dead, 100f, false);
        NOIZE_State hitHeavy = Noize<NOIZE_State>("GetHitHeavy", NoizeState.HitReaction, 0.5f);
        NOIZE_State hitNormal = Noize<NOIZE_State>("GetHitNormal", NoizeState.HitReaction, 0.3f);
        RCG_Event onDeath = Event("NOIZE_Dead");
        // 1000 stamina with marks at 750 and 250.
        NOIZE_Entity noize = Boss<NOIZE_Entity>("NOIZE", 1000, new[] { 75f, 25f }, (prefab, boss) =>
        {
            NOIZE_Controller controller = prefab.AddComponent<NOIZE_Controller>();
            Game.Set(controller, "_onDeathEvent", onDeath);
            // Phase one runs the stage sequence, then dash, riff and shockwave; phases two and
            // three each hold a single sequence.
            Game.Set(controller, "_phaseOne", Phase(0, 1, new[] { stage }, new[] { dash, riff, shock }));
            Game.Set(controller, "_phaseTwo", Phase(1, 0, new[] { axe, dash }));
            Game.Set(controller, "_phaseThree", Phase(2, 0, new[] { portal, portalAttack }));
            // The hurt state is Tired, which the test sees before each return to the stage.
            Game.Set(controller, "_hurtState", tired);
            Game.Set(controller, "_stageEnterState", Noize<NOIZE_State_Move>("StageEnter", NoizeState.StageEnter, 0.5f, false));
            Game.Set(controller, "_stageLandState", Noize<NOIZE_State>("StageLand", NoizeState.JumpLand, 0.5f, false));
            Game.Set(controller, "_deathState", death);
            // Both guitar variants share the same states, and the medium reaction reuses the
            // normal state.
            foreach (string guitar in new[] { "HasGuitar", "NoGuitar" })
            {
                Game.Set(controller, "_GetHitNormal_" + guitar, hitNormal);
                Game.Set(controller, "_GetHitMedium_" + guitar, hitNormal);
                Game.Set(controller, "_GetHitHeavy_" + guitar, hitHeavy);
            }
            // The stage's dash points, each next to the other.
            NOIZE_DashPoint left = Child(prefab, "DashLeft").AddComponent<NOIZE_DashPoint>();
            NOIZE_DashPoint right = Child(prefab, "DashRight").AddComponent<NOIZE_DashPoint>();
            left.transform.localPosition = new Vector3(-6f, 0f, 0f);
            foreach (string field in new[] { "_adjacentDashPointsRandom", "_adjacentDashPointAxeGrind" })
            {
                Game.Set(left, field, new[] { right });
                Game.Set(right, field, new[] { left });
            }
            Game.Set(controller, "_dashPositions", new[] { left, right });
            // The attacks' prefabs.
            GameObject orb = Prefab<NOIZE_RiffOrb>("RiffOrb");
            // Two spawn animations and four VFX fields, all using the one VFX prefab.
            Game.Set(orb.GetComponent<NOIZE_RiffOrb>(), "_spawnAnimations", new[] { new NOIZE_RiffOrb.SpawnAnimation(), new NOIZE_RiffOrb.SpawnAnimation() });
            foreach (string field in new[] { "_spawnVFX", "_constantVFX", "_dissolveVFX", "_explodeVFX" })
                Game.Set(orb.GetComponent<NOIZE_RiffOrb>(), field, vfx);
            Game.Set(orb.GetComponent<NOIZE_RiffOrb>(), "Collider", orb.AddComponent<SphereCollider>());
            Game.Set(orb.GetComponent<NOIZE_RiffOrb>(), "_timeAlive", 10f);
            Game.Set(orb.GetComponent<NOIZE_RiffOrb>(), "_moveSpeed", 1f);
            Game.Set(orb.GetComponent<NOIZE_RiffOrb>(), "ShadowObject", Child(orb, "Shadow"));
            Game.Set(controller, "_riffOrb", orb);
            GameObject spinning = Prefab<NOIZE_SpinningAxe>("SpinningAxe");
            spinning.AddComponent<QuadraticSpline>();
            NOIZE_SpinningAxe spin = spinning.GetComponent<NOIZE_SpinningAxe>();
            foreach (string field in new[] { "_spinningVFX", "_landVFX", "_dustVFX" })
                Game.Set(spin, field, vfx);
            Game.Set(spin, "_baseAddedTime", 1f);
            Game.Set(spin, "_launchAnimationTime", 1f);
            foreach (string field in new[] { "_launchXCurve", "_launchYCurve", "_launchZCurve" })
                Game.Set(spin, field, AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
            Game.Set(spin, "Collider", spinning.AddComponent<BoxCollider>());
            Game.Set(spin, "ShadowObject", Child(spinning, "Shadow"));
            Game.Set(spin, "_spriteComponent", spinning.AddComponent<RalleLio.SpriteComponent>());
            Game.Set(spin, "_rendererTransform", Child(spinning, "Renderer").transform);
            Game.Set(controller, "_spinningAxe", spinning);
            Game.Set(controller, "_portalIndicator", PlayerLoopDriver.CreatePrefab("PortalIndicator"));
            GameObject shockwave = Prefab<NOIZE_PortalShockwave>("PortalShockwave");
            shockwave.AddComponent<SphereCollider>();
            GameObject particles = PlayerLoopDriver.CreatePrefab("PortalParticles");
            Child(Child(particles, "Ring"), "Wave").AddComponent<ParticleSystem>();
            shockwave.GetComponent<NOIZE_PortalShockwave>().ShockwaveParticle = particles;
            Game.Set(controller, "_portalShockwaveAttack", shockwave);
            NOIZE_ShockwaveController waves = Child(prefab, "Shockwaves").AddComponent<NOIZE_ShockwaveController>();
            GameObject wave = Prefab<NOIZE_WaveProjectile>("Wave");
            wave.AddComponent<Rigidbody>().useGravity = false;
            Game.Set(waves, "_wavePrefab", wave.GetComponent<NOIZE_WaveProjectile>());
            // Three waves are set; the test waits for six WaveProjectiles to exist.
            Game.Set(waves, "_waves", 3);
            Game.Set(controller, "_shockwaveController", waves);
            Game.Set(controller, "_slowMoTime", 2f);
            // The slow-motion curve eases from 0.2 at time 0 to 1 at time 1; the test checks that
            // timeScale is under 1 after death.
            Game.Set(controller, "_slowMoCurve", AnimationCurve.EaseInOut(0f, 0.2f, 1f, 1f));
            Game.Set(controller, "_slowMoParticles", vfx);
        });
        NOIZE_Controller noizeController = noize.GetComponent<NOIZE_Controller>();
        // The current state's name is read by reflection from the controller.
        Func<string> state = () => ((NOIZE_State)Game.Get(noizeController, "_currentState")).StateName;

        // On stage first, out of reach; then the sequence the data lists: dash, riff (two orbs), shockwave.
        PlayerLoopDriver.Tick(2);
        Assert.Equal("Stage", state());
        Assert.False(noize.CanBeDamaged);
        // On stage NOIZE can't be damaged, so a 100 hit leaves stamina at 1000.
        noize.DamageEvent(Hit(100));
        Assert.Equal(1000, noize.Stamina);
        Assert.True(RunUntil(() => state() == "Dash"));
        Assert.True(RunUntil(() => state() == "Riff"));
        Assert.True(RunUntil(() => Object.FindObjectsOfType<NOIZE_RiffOrb>().Length == 2, 60));
        Assert.True(RunUntil(() => state() == "Shockwave"));
        Assert.True(RunUntil(() => Object.FindObjectsOfType<NOIZE_WaveProjectile>().Length == 6, 120));
        Assert.True(RunUntil(() => state() == "Dash"));

        // Hit reactions by reaction type, then back to what NOIZE was doing.
        noize.DamageEvent(Hit(10, ReactionType.Blownback));
        PlayerLoopDriver.Tick(1);
        Assert.Equal("GetHitHeavy", state());
        noize.DamageEvent(Hit(10, ReactionType.Normal));
        Assert.Equal("GetHitNormal", state());
        Assert.True(RunUntil(() => state() == "Dash" || state() == "Riff", 60));

        // A quarter off: the next guitar state ends in the hurt (tired) state, back on stage and the second phase.
        noize.DamageEvent(Hit(300));
        Assert.Equal(1, noize.m_HealthPhase);
        Assert.True(noize.m_ChangingPhase);
        Assert.True(RunUntil(() => state() == "Tired"));
        Assert.True(RunUntil(() => state() == "StageEnter"));
        Assert.True(RunUntil(() => state() == "StageLand"));
        Assert.True(RunUntil(() => state() == "AxeSpin"));
        Assert.True(RunUntil(() => Object.FindObjectOfType<NOIZE_SpinningAxe>() != null, 60));
        // The axe grinds along the dash points and, back in hand, moves NOIZE on.
        Assert.True(RunUntil(() => state() == "Dash", 300));

        // Past the last mark: the health stops at it and the third phase comes by the stage again: portals.
        RunUntil(() => noize.CanBeDamaged);
        // 2000 would go far past zero, but the stamina stops at the 25% mark: 250.
        noize.DamageEvent(Hit(2000));
        Assert.Equal(250, noize.Stamina);
        Assert.Equal(2, noize.m_HealthPhase);
        Assert.True(RunUntil(() => state() == "Tired"));
        Assert.True(RunUntil(() => state() == "Portal"));
        // Found by name with Unity's "(Clone)" suffix, since the controller's copy isn't renamed.
        Assert.True(RunUntil(() => GameObject.Find("PortalIndicator(Clone)") != null, 60));
        Assert.True(RunUntil(() => Object.FindObjectOfType<NOIZE_PortalShockwave>() != null));

        // Defeat: slow motion, the guitar thrown, the death event, then the announcer's portraits.
        Announcer();
        // The portraits object is given an empty dialog script database.
        PostBossBattleSceneWithPortraits portraits = new GameObject("Portraits").AddComponent<PostBossBattleSceneWithPortraits>();
        Game.Set(portraits, "_scriptDatabase", ScriptableObject.CreateInstance<Data_DialogScriptDatabase>());
        RunUntil(() => noize.CanBeDamaged);
        // The second 2000 hit, once NOIZE is damageable again, takes her from 250 to defeat.
        noize.DamageEvent(Hit(2000));
        PlayerLoopDriver.Tick(2);
        Assert.Equal("Death", state());
        Assert.True(Time.timeScale < 1f);
        // The event fired exactly once, in line with its MaxFires of 1.
        Assert.Equal(1, EventManager.instance.GetEventCalled(onDeath.EventName).TimesFired);
        Assert.NotNull(Object.FindObjectOfType<NOIZE_SpinningAxe>());
        Assert.True(RunUntil(() => (bool)Game.Get(portraits, "_portraitPlayed"), 900));
        NoExceptions();
    }
}
