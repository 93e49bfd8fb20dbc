using UnityEngine;
using VALLARIA;
using Xunit;
using Xunit.Abstractions;

// Sabuko's attacks that send something out: her sword, her rabbit mirages, her water stream and her fish grenades,
// each started by her state as the AI's input leads to it, then flying (or, for the mirages, coming and going) and
// hurting Kyoko. She is built as BossTests builds her (its Fight and SabukoParts), with what these attacks add to her
// prefab and the room.
public class BossTests4 : System.IDisposable
{
    /// <summary>
    /// BossTests builds the fight and its room; this class only adds what Sabuko's sending attacks
    /// need on top of it.
    /// </summary>
    readonly BossTests _fight;

    public BossTests4(ITestOutputHelper output)
    {
        _fight = new BossTests(output);
    }

    public void Dispose()
    {
        _fight.Dispose();
        Actors.Leave();
    }

    static Player Kyoko
    {
        // Kyoko is always the first player; every assertion on damage reads her stamina.
        get { return PlayerManager.Instance.Players[0]; }
    }

    // Sabuko against Kyoko; her AI's Special input leads to the first move, its Heavy input to the second; parts adds
    // what these attacks use.
    SabukoEntity Sabuko(MoveDescription special, MoveDescription heavy, System.Action<GameObject, SabukoEntity> parts)
    {
        SabukoEntity sabuko = _fight.Fight<SabukoEntity>("Sabuko", 1000, new[] { 75f, 50f, 25f }, (prefab, boss) =>
        {
            BossTests.SabukoParts(prefab, boss);
            boss._AllBlockableAttacks = new MoveDescription[0];
            // Gravity and drag act on her body while she leaps; drag works only on x and z, so
            // nothing slows her fall.
            boss.EntityPhysics.Gravity = new Vector3(0f, -9.8f, 0f);
            boss.EntityPhysics.GravityScale = 5f;
            boss.EntityPhysics.Drag = new Vector3(10f, 0f, 10f);
            BossTests.MovesFromIdle(boss, special, heavy);
            // parts runs last, after her moves are set, so anything it sets overrides what
            // SabukoParts set before it.
            parts(prefab, boss);
        });
        // The room's manager hands her Kyoko as her target.
        Assert.True(BossTests.RunUntil(() => sabuko._target != null, 120));
        // The tests force her attacks from idle, so she must be idle before she is handed back.
        Assert.True(sabuko.Fsm.IsCurrentState<EnemyIdle>());
        return sabuko;
    }

    // A move of hers that turns her to her target.
    static T Aimed<T>(T move) where T : MoveDescription
    {
        move.FaceTarget = true;
        return move;
    }

    // One of her special moves (the state her code starts for it), aimed at her target.
    static SabukoSpecialMoveDescription Special(string name, SabukoSpecialMoveDescription.SpecialMove special)
    {
        SabukoSpecialMoveDescription move = Actors.Move<SabukoSpecialMoveDescription>(name, 0);
        move.SpecialMoveToPerform = special;
        return Aimed(move);
    }

    // A water stream arch as the room holds it, hidden until summoned: its start, apex and end, its head (a kinematic
    // trigger that runs along the arch), the collision boxes along the arch (where the editor's button placed them),
    // its splashes, team and damage (a knockdown that throws its victim out of the water).
    static WaterStreamArch Arch()
    {
        GameObject prefab = PlayerLoopDriver.CreatePrefab("WaterStreamArch");
        prefab.AddComponent<Team>().TeamType = TeamType.Enemy;
        WaterStreamArch arch = prefab.AddComponent<WaterStreamArch>();
        // Start (-2, 0, 0), apex (0, 2, 0) and end (2, 0, 0): the arch spans 4 m and rises 2 m at
        // its middle.
        arch._halfArch = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        arch._pointStart = BossTests.Child(prefab, "Start");
        arch._pointStart.transform.localPosition = new Vector3(-2f, 0f, 0f);
        arch._pointApex = BossTests.Child(prefab, "Apex");
        arch._pointApex.transform.localPosition = new Vector3(0f, 2f, 0f);
        arch._pointEnd = BossTests.Child(prefab, "End");
        arch._pointEnd.transform.localPosition = new Vector3(2f, 0f, 0f);
        arch._movingPoint_Start = BossTests.Child(prefab, "Head");
        // A trigger reports contacts only when one side has a rigidbody; kinematic, so the arch's
        // code moves the head and physics does not.
        arch._movingPoint_Start.AddComponent<Rigidbody>().isKinematic = true;
        arch._movingPoint_Start.AddComponent<SphereCollider>().isTrigger = true;
        arch._movingPoint_End = BossTests.Child(prefab, "Tail");
        foreach (string splash in new[] { "_vfx_Start", "_vfx_End", "_vfx_Start_HitGround", "_vfx_Start_HitWall" })
        {
            Game.Set(arch, splash, BossTests.Child(prefab, splash));
            ((GameObject)Game.Get(arch, splash)).SetActive(false);
        }
        GameObject[] boxes = new GameObject[8];
        for (int i = 0; i < boxes.Length; i++)
        {
            boxes[i] = BossTests.Child(prefab, "Box" + i);
            boxes[i].AddComponent<BoxCollider>().isTrigger = true;
            boxes[i].AddComponent<WaterStreamCollisionBox>();
        }
        // Collisions and the boxes are set before SetCollisionLocation below, which places these
        // boxes along the arch.
        Game.Set(arch, "_EnableCollisions", true);
        Game.Set(arch, "_AllCollisions", boxes);
        // Damage 5; standing or in the air, the victim is knocked down and pushed (5, 6) out of
        // the water.
        ProjectileSetting water = BossTests2.Projectile(5);
        foreach (AttackReaction reaction in new[] { water.mDamageInfo.StandReaction, water.mDamageInfo.InAirReaction })
        {
            reaction.ReactionType = ReactionType.Knockdown;
            reaction.PushImpulse = new Vector2(5f, 6f);
        }
        Game.Set(arch, "mProjectileSetting", water);
        arch.SetCollisionLocation();
        // The prefab is made inactive before it is copied, so the copy starts hidden and its Awake
        // waits until it is summoned.
        prefab.SetActive(false);
        return Object.Instantiate(prefab).GetComponent<WaterStreamArch>();
    }

    // Her sword attack throws a sword at the animation's throw frame: it flies at Kyoko and hurts her. Her rabbit
    // mirage: she phases out, copies of her phase in at the room's other mirage spots and stand there while she waits
    // at hers; then the copies fade away as she dashes at Kyoko.
    [Fact]
    public void SabukoThrowsHerSwordAtKyokoAndHerRabbitMiragesComeAndGoAsSheDashes()
    {
        SabukoEntity sabuko = Sabuko(Special("SabukoRabbitMirage", SabukoSpecialMoveDescription.SpecialMove.RabbitMirage),
            Aimed(Actors.Move("SabukoSwordThrow", 0)), (prefab, boss) =>
        {
            AboboProjectileController sword = BossTests.Child(prefab, "SwordProjectile").AddComponent<AboboProjectileController>();
            // Half a metre above her and flying at 8 on x; the assertion below only needs the
            // sword's x to fall.
            sword.transform.localPosition = new Vector3(0f, 0.5f, 0f);
            sword.vec3_velocity = new Vector3(8f, 0f, 0f);
            Game.Set(sword, "m_Prefab_Projectile", BossTests2.Bullet<Sabuko_Sword_Projectile>(PlayerLoopDriver.CreatePrefab("SwordVfx")));
            Game.Set(boss, "_SwordProjectile", sword);
            // The room's eight mirage spots, each a hidden copy of her (two rows, each spot across from spot 7 - i).
            GameObject spots = new GameObject("RabbitMirageLocations");
            spots.AddComponent<RabbitMirageLocationController>();
            for (int i = 0; i < 8; i++)
            {
                GameObject copy = BossTests.Child(spots, "Mirage" + i);
                // x is -3, -1, 1 or 3 from i % 4 and z is 0 for the first row or -4 for the
                // second: spot 5 sits at (-1, 0, -4).
                copy.transform.position = new Vector3(-3f + 2f * (i % 4), 0f, i < 4 ? 0f : -4f);
                // The effect stays off while hidden; the test expects it on while a copy stands
                // and off again once she dashes.
                copy.AddComponent<VfxPlayOnEnableDisable>().enabled = false;
                Animator animator = copy.AddComponent<Animator>();
                SabukoMirageSingle mirage = copy.AddComponent<SabukoMirageSingle>();
                mirage.Animator = animator;
                mirage._shadow = BossTests.Child(copy, "Shadow");
                copy.SetActive(false);
            }
            boss._vfxPrefab_PlayAtPhasingIn = boss._vfxPrefab_PlayAtPhasingIn_Flip = PlayerLoopDriver.CreatePrefab("MiragePhasing");
            // One second at her spot before she dashes out.
            boss.mRabbitMirage_WaitTime = 1f;
            // The move her dash out of the mirage plays.
            boss.CharacterDescription.MovesList.Add(Actors.Move("SabukoRabbitMirage_AttackLoop", 5));
            // Run again now that the move list holds the attack loop move.
            boss.CharacterDescription.OnEnable();
        });
        Player kyoko = Kyoko;
        int stamina = kyoko.Stamina;

        // Heavy leads to the sword throw.
        sabuko.ForceAttack(AI_MoveToAttackRange.AttackType.Heavy);
        Assert.True(BossTests.RunUntil(() => sabuko.Fsm.IsCurrentState<EnemyAttack>(), 10));
        // The animation's throw frame, called by hand.
        sabuko._ANIMATION_FireSwordProjectile();
        Sabuko_Sword_Projectile thrown = Object.FindObjectOfType<Sabuko_Sword_Projectile>();
        float x = thrown.transform.position.x;
        PlayerLoopDriver.Tick(3);
        // Within three ticks the sword's x must have dropped by more than 0.2.
        Assert.True(thrown.transform.position.x < x - 0.2f);
        Assert.True(BossTests.RunUntil(() => kyoko.Stamina < stamina, 60));
        // Once it has hit her, the sword is put away.
        Assert.False(thrown.gameObject.activeSelf);
        Assert.True(BossTests.RunUntil(() => sabuko.Fsm.IsCurrentState<EnemyIdle>()));

        // Special leads to the rabbit mirage.
        sabuko.ForceAttack(AI_MoveToAttackRange.AttackType.Special);
        Assert.True(BossTests.RunUntil(() => sabuko.Fsm.IsCurrentState<Sabuko_RabbitMarage_TeleportOut>(), 10));
        Assert.True(BossTests.RunUntil(() => sabuko.Fsm.IsCurrentState<Sabuko_RabbitMarageTeleportIn>()));
        SabukoMirageSingle[] mirages = Object.FindObjectOfType<RabbitMirageLocationController>().GetComponentsInChildren<SabukoMirageSingle>(true);
        SabukoMirageSingle[] copies = System.Array.FindAll(mirages, m => m.gameObject.activeSelf);
        // Seven of the eight spots show a copy; the one left hidden is hers.
        Assert.Equal(7, copies.Length);
        Transform hers = System.Array.Find(mirages, m => !m.gameObject.activeSelf).transform;
        Assert.True(Vector3.Distance(sabuko.transform.position, hers.position) < 0.5f);
        Assert.True(BossTests.RunUntil(() => sabuko.Fsm.IsCurrentState<Sabuko_RabbitMarageWaiting>()));
        // Two ticks so the copies' animators reach their idle state.
        PlayerLoopDriver.Tick(2);
        foreach (SabukoMirageSingle copy in copies)
        {
            Assert.True(copy.Animator.GetCurrentAnimatorStateInfo(0).IsName("SabukoRabbitMirage_Idle_Fake"));
            Assert.True(copy.GetComponent<VfxPlayOnEnableDisable>().enabled);
        }

        Assert.True(BossTests.RunUntil(() => sabuko.Fsm.IsCurrentState<Sabuko_RabbitMarageAttackLoop>()));
        // The copies' effects go off as the dash starts, before the copies hide.
        Assert.True(System.Array.TrueForAll(copies, m => !m.GetComponent<VfxPlayOnEnableDisable>().enabled));
        Assert.True(BossTests.RunUntil(() => System.Array.TrueForAll(copies, m => !m.gameObject.activeSelf)));
        float gap = Vector3.Distance(sabuko.transform.position, kyoko.transform.position);
        PlayerLoopDriver.Tick(30);
        // Over 30 ticks her dash must close the gap to Kyoko by more than 0.3.
        Assert.True(Vector3.Distance(sabuko.transform.position, kyoko.transform.position) < gap - 0.3f);
        Assert.True(BossTests.RunUntil(() => sabuko.Fsm.IsCurrentState<Sabuko_RabbitMarageAttackEnd>()));
        Assert.True(BossTests.RunUntil(() => sabuko.Fsm.IsCurrentState<EnemyIdle>()));
        _fight.Done();
    }

    // Her fish stream: at the animation's frame the stream arches from her and comes down on Kyoko (four steps ahead),
    // hurting her; a second stream starts on her; both then drain away. Her fish rain: she leaps up to the rain's spot
    // and at the animation's frame throws eight fish grenades that fall, bounce on the floor and hurt Kyoko.
    [Fact]
    public void SabukoWaterStreamArchesOntoKyokoAndHerFishGrenadesFallBounceAndHitHer()
    {
        GameObject vfx = PlayerLoopDriver.CreatePrefab("FishVfx");
        WaterStreamArch[] arches = new WaterStreamArch[2];
        FishRainController rain = null;
        SabukoEntity sabuko = Sabuko(Special("SabukoFishStream", SabukoSpecialMoveDescription.SpecialMove.FishStream),
            Special("SabukoFishRain", SabukoSpecialMoveDescription.SpecialMove.FishRain), (prefab, boss) =>
        {
            arches[0] = Arch();
            arches[1] = Arch();
            // Both arches are fired; the second starts where the first came down.
            boss._fishStreamController._WaterStreamArch = arches;
            boss._fishStreamController._howManyToFire = 2;
            // The room's fish rain throws fish grenades from above the room's middle, where she leaps to.
            rain = Object.FindObjectOfType<FishRainController>();
            rain.m_prefab_Bullets = BossTests2.Bullet<GrenadeProjectile>(vfx);
            rain.transform.position = new Vector3(0f, 3f, -2f);
            // She leaps to the rain's own position, which is why she must end within 0.1 of it.
            rain.mTransform_JumpLocation = rain.transform;
            rain.mCurve_JumpY = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
            rain._DistanceAwayFromCenter = 0.5f;
            Game.Set(rain, "m_Speed", new Vector3(2f, 2f, 2f));
        });
        Player kyoko = Kyoko;
        int stamina = kyoko.Stamina;

        sabuko.ForceAttack(AI_MoveToAttackRange.AttackType.Special);
        Assert.True(BossTests.RunUntil(() => sabuko.Fsm.IsCurrentState<Sabuko_FishStream>(), 10));
        // Four metres off on -x, the arch's own span from start to end.
        kyoko.transform.position = sabuko.transform.position + new Vector3(-4f, 0f, 0f);
        // The animation's fire frame, called by hand.
        sabuko._ANIMATION_FireFishstream();
        Assert.True(arches[0].gameObject.activeSelf);
        Transform head = arches[0]._movingPoint_Start.transform;
        // The highest point is taken every tick, since the head passes the 2 m apex before it
        // comes down on Kyoko.
        float highest = 0f;
        Assert.True(BossTests.RunUntil(() =>
        {
            highest = Mathf.Max(highest, head.position.y);
            return kyoko.Stamina < stamina;
        }, 300));
        Assert.True(highest > 1f);
        // The head ends within 1 m of Kyoko's x.
        Assert.True(Mathf.Abs(head.position.x - kyoko.transform.position.x) < 1f);
        Assert.True(BossTests.RunUntil(() => arches[1].gameObject.activeSelf, 120));
        // The second stream starts on Kyoko, within 0.5 m.
        Assert.True(Mathf.Abs(arches[1]._pointStart.transform.position.x - kyoko.transform.position.x) < 0.5f);
        Assert.True(BossTests.RunUntil(() => !arches[0].gameObject.activeSelf && !arches[1].gameObject.activeSelf, 900));
        // The stream knocks her down, so she must be back on her feet before the next attack.
        Assert.True(BossTests.RunUntil(() => sabuko.Fsm.IsCurrentState<EnemyIdle>() && kyoko.Fsm.IsCurrentState<PlayerIdle>()));

        // Same z as the rain's spot (-2), 2.5 m to one side of it.
        kyoko.transform.position = new Vector3(-2.5f, 0f, -2f);
        stamina = kyoko.Stamina;
        sabuko.ForceAttack(AI_MoveToAttackRange.AttackType.Heavy);
        Assert.True(BossTests.RunUntil(() => sabuko.Fsm.IsCurrentState<Sabuko_FishRain_JumpingUp>(), 10));
        Assert.True(BossTests.RunUntil(() => sabuko.Fsm.IsCurrentState<Sabuko_FishRain_DoingAttack>(), 120));
        Assert.True(Vector3.Distance(sabuko.transform.position, rain.transform.position) < 0.1f);
        sabuko._ANIMATION_FireFishRain();
        GrenadeProjectile[] fish = Object.FindObjectsOfType<GrenadeProjectile>();
        // One throw sends all eight grenades.
        Assert.Equal(8, fish.Length);
        Assert.True(BossTests.RunUntil(() => kyoko.Stamina < stamina, 180));
        Assert.True(BossTests.RunUntil(() => System.Array.Exists(fish, f => f.m_BounceCountBeforeDestroy < 3)));
        // Up to 900 ticks for every grenade to bounce out and go.
        Assert.True(BossTests.RunUntil(() => !rain.IsAnyBulletsActive(), 900));
        _fight.Done();
    }
}
