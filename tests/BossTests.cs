using System;
using System.Collections.Generic;
using UnityEngine;
using VALLARIA;
using Xunit;
using Xunit.Abstractions;
using Object = UnityEngine.Object;
using Player = VALLARIA.Player;

// The bosses' fights (Abobo, Misuzu, Sabuko, Yamada): each boss built as its prefab holds it, against Kyoko,
// in the room that Actors (CombatTests.cs) sets up; the AI's attacks, animation events called where the
// animations fire them, Kyoko's hits through the phases, and the defeat with what it updates.
public class BossTests : IDisposable
{
    readonly ITestOutputHelper _out;
    readonly List<string> _errors = new List<string>();
    Player _kyoko;

    public BossTests(ITestOutputHelper output)
    {
        _out = output;
    }

    public void Dispose()
    {
        Application.logMessageReceived -= Log;
    }

    // Exceptions the engine logs while the fight runs (the loop catches them as Unity does).
    void Log(string condition, string stack, LogType type)
    {
        if (type == LogType.Exception)
        {
            string[] lines = (condition + "\n" + stack).Split('\n');
            string first = lines[0] + " " + Array.Find(lines, l => l.Trim().StartsWith("at "));
            if (!_errors.Contains(first))
                _errors.Add(first);
        }
    }

    // The room, Kyoko, and the boss T as its prefab holds it: body, animator, collision shape, team, input,
    // AI settings, its RCG_Event for the defeat and the health marks (percent) of its phase changes.
    internal T Fight<T>(string className, int stamina, float[] phaseMarks, Action<GameObject, T> prefabParts = null) where T : BossBaseEntity
    {
        Actors.Room();
        Application.logMessageReceived += Log;
        GameplayTweaks.instance.DamageText = GameplayTweaks.instance.DamageText_B = false;
        Player kyoko = _kyoko = Actors.Player("Kyoko", new Vector3(0f, 0f, -2f));
        GameObject prefab = PlayerLoopDriver.CreatePrefab(className);
        prefab.layer = Actors.Body;
        Rigidbody body = prefab.AddComponent<Rigidbody>();
        body.useGravity = false;
        body.constraints = RigidbodyConstraints.FreezeRotation;
        BoxCollider collider = prefab.AddComponent<BoxCollider>();
        collider.center = new Vector3(0f, 0.5f, 0f);
        collider.size = new Vector3(0.8f, 1f, 0.2f);
        prefab.AddComponent<Animator>();
        prefab.AddComponent<RalleLio.CollisionShape>();
        prefab.AddComponent<Team>().TeamType = TeamType.Enemy;
        prefab.AddComponent<EnemyInput>();
        Child(Child(prefab, "Avatar"), "Sprite").AddComponent<RalleLio.SpriteComponent>().sprite = new Sprite();
        GameObject shadow = Child(prefab, "Shadow");
        shadow.AddComponent<RalleLio.SpriteComponent>().sprite = new Sprite();
        T boss = prefab.AddComponent<T>();
        boss.ShadowObject = shadow;
        boss.mNavMeshAgent = prefab.AddComponent<EnemyNavMeshAgent>();
        prefab.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        boss.ClassName = className;
        boss.StartingStamina = stamina;
        boss.EXPToGive = 0;
        boss._PlayBlinkingDefeat = false;
        boss._AISetting = ScriptableObject.CreateInstance<AISetting>();
        boss._AISetting.AIAttackDetails_QuickCombo.Weight = 1f;
        boss.sfx_PhaseChange = new[] { "event:/VO/" + className + "/Phase1", "event:/VO/" + className + "/Phase2", "event:/VO/" + className + "/Phase3" };
        boss.CharacterDescription = Actors.Moves(className);
        RCG_Event onDeath = ScriptableObject.CreateInstance<RCG_Event>();
        onDeath.EventName = className + "_Defeated";
        onDeath.MaxFires = 1;
        Game.Set(boss, "_RCGEvent_OnDeath", onDeath);
        Game.Set(boss, "m_PercentageOfHealth", phaseMarks);
        if (prefabParts != null)
            prefabParts(prefab, boss);
        T fighter = Object.Instantiate(prefab, new Vector3(3f, 0f, -2f), Quaternion.identity).GetComponent<T>();
        // The room's music, announcer (with its KO effect) and camera group (the two players' slots and the boss).
        MusicManager.instance.SwitchLevelMusic("event:/Music/Boss_" + className, 0f);
        GameObject announcer = new GameObject("UI_BossFightAnnouncer");
        Game.Set(announcer.AddComponent<UI_BossFightAnnouncer>(), "_vfx_KO", Child(announcer, "KO"));
        new GameObject("TargetGroup").AddComponent<Cinemachine.CinemachineTargetGroup>().m_Targets = new[]
        {
            new Cinemachine.CinemachineTargetGroup.Target { target = kyoko.transform, weight = 1f },
            new Cinemachine.CinemachineTargetGroup.Target(),
            new Cinemachine.CinemachineTargetGroup.Target { target = fighter.transform, weight = 1f },
        };
        return fighter;
    }

    internal static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    // The boss's CharacterDescription: its idle and walk, from which the AI's Special input leads to the first
    // move and its Heavy input to the second.
    internal static void MovesFromIdle(BossBaseEntity boss, params MoveDescription[] moves)
    {
        List<MoveDescription> all = new List<MoveDescription>(moves);
        foreach (string from in new[] { "Idle", "Walk" })
        {
            MoveDescription stance = ScriptableObject.CreateInstance<MoveDescription>();
            stance.name = boss.ClassName + from;
            for (int i = 0; i < moves.Length; i++)
            {
                ComboMove combo = new ComboMove { ToMove = moves[i] };
                combo.Conditions.Add(new InputCondition(i == 0 ? ComboInputs.Special : ComboInputs.Heavy));
                stance.ComboList.Add(combo);
            }
            all.Add(stance);
        }
        boss.CharacterDescription = Actors.Moves(boss.ClassName, all.ToArray());
    }

    internal static YamadaSpecialMoveDescription YamadaMove(string name, YamadaSpecialMoveDescription.SpecialMove special)
    {
        YamadaSpecialMoveDescription move = ScriptableObject.CreateInstance<YamadaSpecialMoveDescription>();
        move.name = name;
        move.SpecialMoveToPerform = special;
        return move;
    }

    // Listening for the boss's defeat event, the achievement the scene hands out; then Kyoko's last hit. The
    // defeat plays out, fires the event (kept in the slot's save data), counts the boss clobbered, logs
    // "BossDefeat" with the boss's name, and time runs at its normal speed again.
    void Defeat(BossBaseEntity boss, AchievementTracker.AchievementList achievement, int frames = 1800)
    {
        RCG_Event onDeath = (RCG_Event)Game.Get(boss, "_RCGEvent_OnDeath");
        GameObject listen = new GameObject("BossDefeatAchievement");
        AchievementAccessor accessor = listen.AddComponent<AchievementAccessor>();
        Game.Set(accessor, "_achievement", achievement);
        Game.Set(accessor, "_percentTowardComplete", 1f);
        RCG_EventListener.RCG_EventConditional onEvent = new RCG_EventListener.RCG_EventConditional
        {
            Event = onDeath,
            CallOnEnable = new UnityEngine.Events.UnityEvent(),
            CallIfAvailable = new UnityEngine.Events.UnityEvent(),
            CallIfNotAvailable = new UnityEngine.Events.UnityEvent(),
            CallOnEvent = new UnityEngine.Events.UnityEvent(),
        };
        onEvent.CallOnEvent.AddListener(accessor.AchievementGet);
        Game.Set(listen.AddComponent<RCG_EventListener>(), "_events", new[] { onEvent });
        uint clobbered = PersistentData.Instance.BossesClobbered;
        // The AchievementTracker prefab lists every achievement.
        if (AchievementTracker.Instance.AllAchievements.Length < (int)AchievementTracker.AchievementList.Count)
            AchievementTracker.Instance.AllAchievements = Array.ConvertAll(new int[(int)AchievementTracker.AchievementList.Count],
                i => new AchievementTracker.Achievement());
        Run(2);

        boss.DamageEvent(Hit(boss.Stamina + 100));
        Assert.True(boss.Stamina <= 0);
        Assert.True(RunUntil(() => EventManager.instance.GetEventCalled(onDeath.EventName) != null, frames));
        Run(120);
        Assert.Equal(1, EventManager.instance.GetEventCalled(onDeath.EventName).TimesFired);
        Assert.True(PersistentData.Instance.PeekEventSystemDataValue(onDeath.EventName));
        Assert.Equal(1f, AchievementTracker.Instance.GetAchievementPercentComplete(achievement));
        Assert.Equal(clobbered + 1, PersistentData.Instance.BossesClobbered);
        Assert.Contains(GoogleAnalyticsV4.Hits, h => h.Category == "BossDefeat" && h.Label == boss.ClassName);
        Assert.Equal(1f, Time.timeScale);
    }

    void Run(int frames)
    {
        PlayerLoopDriver.Tick(frames);
    }

    // Frames until the condition holds (at most max frames); whether it came.
    internal static bool RunUntil(Func<bool> condition, int max = 600)
    {
        for (int i = 0; i < max && !condition(); i++)
            PlayerLoopDriver.Tick(1);
        return condition();
    }

    internal void Done()
    {
        foreach (string e in _errors)
            _out.WriteLine(e);
        Assert.Empty(_errors);
    }

    // Kyoko's move landing on the boss: what her attack collider hands to the boss's DamageEvent.
    DamageInfo Hit(int damage)
    {
        Player kyoko = _kyoko;
        kyoko.CurrentMove = Actors.Move("KyokoHeavy", damage);
        return kyoko.CurrentMove.DamageInfo.Get(kyoko);
    }

    // Yamada's prefab: the matter crusher, force field, storm and worm chi he holds, and his two specials.
    internal static void YamadaParts(GameObject prefab, YamadaEntity boss)
    {
        GameObject crusher = Child(prefab, "YamadaMatterCrusher");
        YamadaMatterCrusherController crushers = crusher.AddComponent<YamadaMatterCrusherController>();
        foreach (YamadaMatterCrusherHandler.eMatterCrusherSide side in new[] { YamadaMatterCrusherHandler.eMatterCrusherSide.Left, YamadaMatterCrusherHandler.eMatterCrusherSide.Right })
        {
            GameObject half = PlayerLoopDriver.CreatePrefab("MatterCrusher" + side);
            YamadaMatterCrusherHandler handler = half.AddComponent<YamadaMatterCrusherHandler>();
            handler.MatterCrusherSide = side;
            handler._MatterCrusherPrefab = PlayerLoopDriver.CreatePrefab("MatterCrusherArt");
            if (side == YamadaMatterCrusherHandler.eMatterCrusherSide.Left)
                crushers.MatterCrusherLeftPrefab = half;
            else
                crushers.MatterCrusherRightPrefab = half;
        }
        crushers.MatterCrusherHitPrefab = PlayerLoopDriver.CreatePrefab("MatterCrusherHit");
        Game.Set(boss, "_yamadaMatterCrusherController", crushers);
        YamadaForceFieldObjectCircle field = Child(prefab, "ForceField").AddComponent<YamadaForceFieldObjectCircle>();
        field._Target = prefab.transform;
        field._TransformOriginPosition = Child(field.gameObject, "Origin").transform;
        field._TransformToSpin = Child(field._TransformOriginPosition.gameObject, "Spin").transform;
        Game.Set(boss, "_yamadaForceFieldObjectCircle", field);
        GameObject storm = Child(prefab, "Storm");
        storm.AddComponent<Animator>();
        Game.Set(storm.AddComponent<YamadaStormController>(), "_stormAnimation", new AnimationClip { name = "YamadaStorm" });
        Game.Set(boss, "_yamadaStormController", storm.GetComponent<YamadaStormController>());
        boss.mAllAttackToIgnore = new AI_MoveToAttackRange.AttackType[3];
        // The worm chi: its head (a trail), the detectors it leaves along its path, their explosion.
        YamadaWormChiController chi = Child(prefab, "WormChi").AddComponent<YamadaWormChiController>();
        chi.WormChiTrail = PlayerLoopDriver.CreatePrefab("WormChiTrail").AddComponent<YamadaWormChiHandler>();
        GameObject detector = PlayerLoopDriver.CreatePrefab("WormChiDetector");
        detector.AddComponent<SphereCollider>().isTrigger = true;
        chi.WormChiDetector = detector.AddComponent<YamadaWormChiDetector>();
        chi.WormChiExplosion = PlayerLoopDriver.CreatePrefab("WormChiExplosion");
        Game.Set(chi.WormChiExplosion.AddComponent<Hazard>(), "_damageInfo", new DamageInfo(null, 10));
        Game.Set(boss, "_yamadaWormChiController", chi);
        MovesFromIdle(boss,
            YamadaMove("YamadaMatterCrusher_Start", YamadaSpecialMoveDescription.SpecialMove.MatterCrusher),
            YamadaMove("YamadaWormChi_Start", YamadaSpecialMoveDescription.SpecialMove.WormChi_Start));
    }

    [Fact]
    public void YamadaCrushesSendsWormChiTauntsBringsTheStormAndIsDefeated()
    {
        YamadaEntity yamada = Fight<YamadaEntity>("Yamada", 1000, new[] { 66f, 33f }, YamadaParts);
        Run(30);
        Assert.True(yamada.Fsm.IsCurrentState<EnemyIdle>());

        // The AI's special: the matter crusher closes its two halves on Kyoko.
        yamada.ForceAttack(AI_MoveToAttackRange.AttackType.Special);
        Run(3);
        Assert.True(yamada.Fsm.IsCurrentState<YamadaMatterCrusher_Start>());
        yamada._ANIMATION_MatterCrusher_Start();
        Assert.Equal(2, Object.FindObjectsOfType<YamadaMatterCrusherHandler>().Length);
        yamada._ANIMATION_MatterCrusher_Slam();
        Run(60);
        Assert.Empty(Object.FindObjectsOfType<YamadaMatterCrusherHandler>());
        Assert.NotNull(GameObject.Find("MatterCrusherHit(Clone)"));
        Assert.True(yamada.Fsm.IsCurrentState<EnemyIdle>());
        Assert.Equal(1, yamada.nNumberOfTaunts);

        // The AI's heavy: the worm chi snakes to Kyoko and bursts on her; Yamada ends the attack.
        yamada.ForceAttack(AI_MoveToAttackRange.AttackType.Heavy);
        Run(3);
        Assert.True(yamada.Fsm.IsCurrentState<YamadaWormChi_Start>());
        yamada._ANIMATION_WormChi_Start();
        YamadaWormChiController chi = yamada.GetComponentInChildren<YamadaWormChiController>();
        Assert.True(chi.IsActive());
        Assert.True(RunUntil(() => !chi.IsActive()));
        Assert.True(Vector3.Distance(GameObject.Find("WormChiTrail(Clone)").transform.position, _kyoko.transform.position) < 1.5f);
        Assert.True(RunUntil(() => yamada.Fsm.IsCurrentState<YamadaWormChi_End>()));
        // Its explosions deal the worm chi's damage, all under one hit.
        Hazard[] blasts = Array.FindAll(Object.FindObjectsOfType<Hazard>(true), h => h.GetDamageInfo(null).DamageAmount == chi.ExplosionDamageToPlayer);
        Assert.True(blasts.Length > 1);
        Assert.All(blasts, h => Assert.Equal(blasts[0].HitId, h.HitId));
        Assert.True(RunUntil(() => yamada.Fsm.IsCurrentState<EnemyIdle>()));
        Assert.Equal(2, yamada.nNumberOfTaunts);

        // Three more matter crushers: after his fifth attack he taunts.
        for (int attack = 3; attack <= 5; attack++)
        {
            yamada.ForceAttack(AI_MoveToAttackRange.AttackType.Special);
            Assert.True(RunUntil(() => yamada.Fsm.IsCurrentState<YamadaMatterCrusher_Start>()));
            Assert.True(RunUntil(() => !yamada.Fsm.IsCurrentState<YamadaMatterCrusher_Start>()));
        }
        Assert.True(RunUntil(() => yamada.Fsm.IsCurrentState<YamadaTauntAfterAttack>(), 10));
        Assert.Equal(0, yamada.nNumberOfTaunts);
        Assert.True(RunUntil(() => yamada.Fsm.IsCurrentState<EnemyIdle>()));

        // A third of its health off: the first phase change plays, then the fight goes on.
        yamada.DamageEvent(Hit(400));
        Run(2);
        Assert.Equal(1, yamada.m_HealthPhase);
        Assert.True(RunUntil(() => yamada.Fsm.IsCurrentState<YamadaPhaseChange>()));
        Assert.True(RunUntil(() => yamada.Fsm.IsCurrentState<EnemyIdle>()));
        Assert.True(yamada.FsmAIBrain.enabled);

        // The second mark: the storm phase change, and the storm over the room.
        yamada.DamageEvent(Hit(400));
        Assert.True(RunUntil(() => yamada.Fsm.IsCurrentState<YamadaPhaseChangeStorm>()));
        Assert.Equal(2, yamada.m_HealthPhase);
        Assert.True(yamada.GetComponentInChildren<YamadaStormController>().animator.GetCurrentAnimatorStateInfo(0).IsName("YamadaStorm"));
        Assert.True(RunUntil(() => yamada.Fsm.IsCurrentState<EnemyIdle>()));

        Defeat(yamada, AchievementTracker.AchievementList.DefeatingtheDarkArts);
        Assert.True(RunUntil(() => yamada.Fsm.IsCurrentState<Boss_DefeatLoop>()));
        Done();
    }

    [Fact]
    public void MisuzuTacklesTurnsAtTheWallBreaksAPillarFallsAsAMeteorRoarsAtHerMarksAndIsDefeated()
    {
        // Her phases at the marks her code names: 80% and 20% of her stamina.
        MisuzuEntity misuzu = Fight<MisuzuEntity>("Misuzu", 1000, new[] { 80f, 20f }, (prefab, boss) =>
        {
            GameObject tackle = Child(prefab, "TackleCollider");
            BoxCollider reach = tackle.AddComponent<BoxCollider>();
            reach.isTrigger = true;
            reach.center = new Vector3(0f, 0.5f, 0f);
            reach.size = new Vector3(1.6f, 1f, 0.4f);
            tackle.AddComponent<CollisionResponse>();
            Game.Set(boss, "_Phase3_vfx_Smoking", Child(prefab, "Smoking"));
            boss.mfMeteor_JumpSpeed = boss.mfMeteor_FallSpeed = 20f;
            boss.mfMeteor_AirTime = 1f;
            boss.mAnimationCurve_AirMoving = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
            Game.Set(boss, "mfMeteor_MissDizzyTime", 1f);
        });
        // Its tackle collider answers as the prefab wires it: turn at the room's walls, break into pillars.
        CollisionResponse tackleResponse = misuzu.GetComponentInChildren<CollisionResponse>();
        tackleResponse.m_Action_Collision.AddListener(misuzu.Tackle_TriggerEnter);
        tackleResponse.m_Action_Collision.AddListener(misuzu.CollisionResponse_SholderTackleToPillar);
        tackleResponse.m_Action_OnTrigger_Exit.AddListener(misuzu.Tackle_TriggerExit);
        // The room: the turn-around walls at both ends and a breakable pillar to the right.
        foreach (float x in new[] { -10f, 14f })
        {
            GameObject wall = new GameObject(x < 0f ? "LeftCollisionRunningTurnAround" : "RightCollisionRunningTurnAround");
            wall.transform.position = new Vector3(x, 0f, -2f);
            BoxCollider area = wall.AddComponent<BoxCollider>();
            area.isTrigger = true;
            area.size = new Vector3(8f, 4f, 10f);
        }
        GameObject pillar = new GameObject("Pillar");
        pillar.transform.position = new Vector3(7.5f, 0f, -2f);
        pillar.AddComponent<BoxCollider>().size = new Vector3(1f, 3f, 1f);
        pillar.AddComponent<MisuzuSinglePillar>()._MainObject = pillar;
        RCG_Event broken = ScriptableObject.CreateInstance<RCG_Event>();
        broken.EventName = "Misuzu_Pillar0_Broken";
        broken.MaxFires = 1;
        Game.Set(misuzu, "tackle_GameObjectOfBreakablePillar", new[] { pillar });
        Game.Set(misuzu, "_EventCallsForBreakPillar", new[] { broken });
        Run(30);
        Assert.True(misuzu.Fsm.IsCurrentState<EnemyIdle>());

        // The shoulder tackle: a taunt, the charge left at Kyoko (past the wall), a turn at the wall, back right at
        // her (now before the pillar), past her and into the pillar.
        Player kyoko = _kyoko;
        kyoko.transform.position = new Vector3(-8f, 0f, -2f);
        misuzu.StartSholderTackle();
        Assert.True(RunUntil(() => misuzu.Fsm.IsCurrentState<Misuzu_ShoulderTackle_Running>()));
        Assert.Equal(-1, misuzu.mnDirectionToChase_SholderTackle);
        Assert.True(RunUntil(() => misuzu.Fsm.IsCurrentState<Misuzu_ShoulderTackle_Turning>()));
        Assert.Equal(1, misuzu.mnDirectionToChase_SholderTackle);
        Assert.True(misuzu.transform.position.x < -4f);
        kyoko.transform.position = new Vector3(5f, 0f, -2f);
        Assert.True(RunUntil(() => !pillar.activeSelf, 1200));
        Assert.True(misuzu.transform.position.x > 6f);
        Assert.True(RunUntil(() => misuzu.Fsm.IsCurrentState<Misuzu_ShoulderTackle_CollideWithPillarLie>()));
        Assert.True(RunUntil(() => misuzu.Fsm.IsCurrentState<EnemyIdle>(), 1200));

        // The meteor: up out of sight, across to Kyoko, down beside her; missing her leaves her dizzy a while.
        misuzu.ForceMeteorAttack();
        Assert.True(RunUntil(() => misuzu.Fsm.IsCurrentState<Misuzu_Meteor_ChaseInAir>()));
        Assert.True(misuzu.transform.position.y > 10f);
        Assert.True(RunUntil(() => misuzu.Fsm.IsCurrentState<Misuzu_Meteor_Landing>()));
        Assert.True(Mathf.Abs(misuzu.transform.position.x - _kyoko.transform.position.x) < 1.5f);
        Assert.True(RunUntil(() => misuzu.Fsm.IsCurrentState<Misuzu_Meteor_Landing_Missed_Loop>()));
        Assert.True(RunUntil(() => misuzu.Fsm.IsCurrentState<EnemyIdle>()));

        // Above the 80% mark nothing changes; a hit past it stops at the mark and she roars into her second phase;
        // past 20% likewise into her third.
        misuzu.DamageEvent(Hit(150));
        Assert.Equal(0, misuzu.m_HealthPhase);
        Assert.InRange(misuzu.Stamina, 801, 999);
        Assert.True(RunUntil(() => misuzu.Fsm.IsCurrentState<EnemyIdle>(), 1200));
        Assert.InRange(misuzu.healthByValue[0], 799, 800);
        Assert.InRange(misuzu.healthByValue[1], 199, 200);
        foreach (int mark in misuzu.healthByValue)
        {
            misuzu.DamageEvent(Hit(700));
            Assert.Equal(mark, misuzu.Stamina);
            Assert.True(misuzu.m_bChangingPhase);
            Assert.True(RunUntil(() => misuzu.Fsm.IsCurrentState<Misuzu_GetupRoar>(), 1200));
            Assert.True(RunUntil(() => !misuzu.m_bChangingPhase && misuzu.Fsm.IsCurrentState<EnemyIdle>(), 1200));
        }
        Assert.Equal(2, misuzu.m_HealthPhase);

        Defeat(misuzu, AchievementTracker.AchievementList.SoMetal);
        Assert.True(RunUntil(() => misuzu.Fsm.IsCurrentState<Boss_DefeatLoop>()));
        Assert.NotNull(EventManager.instance.GetEventCalled("Misuzu_Pillar0_Broken"));
        Done();
    }

    // Abobo's prefab: the room's debris controller, the camera his attacks check, his auto-attack hitbox.
    internal static void AboboParts(GameObject prefab, AboboEntity boss)
    {
        // The room's debris: small rocks fall from the ceiling (away from Abobo) while he breathes in.
        boss.m_DebrisController = Child(prefab, "Debris").AddComponent<AboboDebrisController>();
        Game.Set(boss.m_DebrisController, "mTransformToIgnoreDrop", prefab.transform);
        Game.Set(boss.m_DebrisController, "mWhereNotToDropFarFromPlayer_RoomArea_Min", new Rect(-6f, -5f, 6f, -1f));
        Data_WeaponItem_OOS rockData = ScriptableObject.CreateInstance<Data_WeaponItem_OOS>();
        rockData.name = "AboboSmallRock";
        rockData._DamageInfo = rockData._DamageInfo_Thrown = new DamageInfo(null, 5, 10f);
        // The small rock is a weapon prefab as CombatTests' Actors builds them.
        Game.Set(boss.m_DebrisController, "mPrefab_SmallRockThrowObject", typeof(Actors)
            .GetMethod("WeaponPrefab", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
            .MakeGenericMethod(typeof(AboboStage_SmallRockObject)).Invoke(null, new object[] { "AboboSmallRock", rockData, false }));
        GameObject camera = new GameObject("Camera");
        camera.transform.position = new Vector3(3f, -2f, -10f);
        Game.Set(boss, "mTransform_Camera", camera.transform);
        Game.Set(boss, "m_AutoAttackHitbox", Child(prefab, "AutoAttack"));
        boss.mAllAttackToIgnore = new AI_MoveToAttackRange.AttackType[1];
    }

    [Fact]
    public void AboboBreaksTheWorldBreathesInAtHisPhasesAndIsDefeated()
    {
        AboboEntity abobo = Fight<AboboEntity>("Abobo", 1000, new[] { 66f, 33f }, AboboParts);
        Run(30);
        Assert.True(abobo.Fsm.IsCurrentState<EnemyIdle>());

        // The first mark: his phase change, then the world breaker.
        abobo.DamageEvent(Hit(400));
        Assert.Equal(1, abobo.m_HealthPhase);
        Assert.True(RunUntil(() => abobo.Fsm.IsCurrentState<Abobo_PhaseChange>()));
        Assert.False(abobo.CanGetHit());
        Assert.True(RunUntil(() => abobo.Fsm.IsCurrentState<Abobo_WorldBreaker>()));
        Assert.True(abobo.CanGetHit());
        Assert.True(abobo.IsDoingWorldBreaker());
        Assert.True(RunUntil(() => abobo.FsmAIBrain.IsCurrentState<AI_Abobo_WaitUntilRocks>()));

        // The second mark: the phase change again, then the big breath.
        abobo.TurnOffWorldBreaker_Operating(); // no big rocks come down in this room: the rock round is over
        abobo.DamageEvent(Hit(400));
        Assert.Equal(2, abobo.m_HealthPhase);
        Assert.True(RunUntil(() => abobo.Fsm.IsCurrentState<Abobo_PhaseChange>()));
        Assert.True(RunUntil(() => abobo.Fsm.IsCurrentState<Abobo_BigBreathStart>()));
        // His big breath draws Kyoko in.
        Assert.True(RunUntil(() => abobo.Fsm.IsCurrentState<Abobo_BigBreathLoop>()));
        float gap = Mathf.Abs(abobo.transform.position.x - _kyoko.transform.position.x);
        Run(30);
        Assert.True(Mathf.Abs(abobo.transform.position.x - _kyoko.transform.position.x) < gap - 0.5f);
        Assert.True(RunUntil(() => Object.FindObjectsOfType<AboboStage_SmallRockObject>().Length > 0, 120));

        Defeat(abobo, AchievementTracker.AchievementList.ARealWorkout);
        Assert.True(RunUntil(() => abobo.Fsm.IsCurrentState<Boss_DefeatLoop>()));
        Done();
    }

    // What Sabuko's prefab holds: her dragon inferno, the top of the door she leaps to, her phases' forms, the fish
    // stream, and the room's fish rain.
    internal static void SabukoParts(GameObject prefab, SabukoEntity boss)
    {
        boss._DragonInferno_Side = Child(prefab, "DragonInfernoSide").AddComponent<FloatingChasingObjectManager>();
        boss._DragonInferno_Front = Child(prefab, "DragonInfernoFront").AddComponent<FloatingChasingObjectManager>();
        GameObject door = new GameObject("TopOfDoor");
        door.transform.position = new Vector3(0f, 3f, 0f);
        Game.Set(boss, "_ChangePhase_TopOfDoor", door.transform);
        boss._ChangePhase_MoveCurveX = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
        boss._ChangePhase_MoveCurveY = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
        boss._ChangePhase_MoveCurveZ = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
        boss.mAllPhaseChangeSetting = new[]
        {
            new SabukoEntity.PhaseChangeSettings { mForm = SabukoEntity.Forms.Rabbit },
            new SabukoEntity.PhaseChangeSettings { mForm = SabukoEntity.Forms.Fish },
            new SabukoEntity.PhaseChangeSettings { mForm = SabukoEntity.Forms.Dragon },
        };
        boss.mAllAttackToIgnore = new AI_MoveToAttackRange.AttackType[4];
        RCG_Event beaten = ScriptableObject.CreateInstance<RCG_Event>();
        beaten.EventName = "RCG_Event_BossDefeatFinal";
        beaten.MaxFires = 1;
        Game.Set(boss, "_RCGEvent_BossDefeatFinal", beaten);
        boss._fishStreamController = Child(prefab, "FishStream").AddComponent<FishStreamController>();
        boss._fishStreamController.m_BodyMaterialToSet = new Material((Shader)null);
        // The room's fish rain: its pool of fish bullets.
        FishRainController rain = new GameObject("FishRain").AddComponent<FishRainController>();
        rain.m_prefab_Bullets = PlayerLoopDriver.CreatePrefab("FishBullet");
        rain.m_prefab_Bullets.AddComponent<Rigidbody>().useGravity = false;
        rain.m_prefab_Bullets.AddComponent<BulletProjectiles>();
        rain.nPoolAmount = 8;
        rain.m_FireLocation = rain.transform;
    }

    [Fact]
    public void SabukoTeleportsRainsFishChangesFormAtHerPhasesAndIsDefeated()
    {
        SabukoEntity sabuko = Fight<SabukoEntity>("Sabuko", 1000, new[] { 75f, 50f, 25f }, SabukoParts);
        Run(30);
        Assert.True(sabuko.Fsm.IsCurrentState<EnemyIdle>());

        // Kyoko runs off: Sabuko teleports out and in again beside her.
        _kyoko.transform.position = new Vector3(-7f, 0f, -2f);
        Assert.True(RunUntil(() => sabuko.Fsm.IsCurrentState<SabukoTeleportOut>()));
        Assert.True(RunUntil(() => sabuko.Fsm.IsCurrentState<SabukoTeleportIn>()));
        Assert.InRange(sabuko.transform.position.x, -6.5f, -5.5f);
        Assert.True(RunUntil(() => sabuko.Fsm.IsCurrentState<EnemyIdle>()));

        sabuko.DamageEvent(Hit(300));
        Assert.Equal(1, sabuko.m_HealthPhase);
        // Each mark: the phase change, a leap to the top of the door, a taunt there, back down and into her next form.
        SabukoEntity.Forms[] forms = { SabukoEntity.Forms.Rabbit, SabukoEntity.Forms.Fish };
        for (int phase = 1; phase <= 2; phase++)
        {
            if (phase > 1)
                sabuko.DamageEvent(Hit(250));
            Assert.Equal(phase, sabuko.m_HealthPhase);
            Assert.True(RunUntil(() => sabuko.Fsm.IsCurrentState<SabukoPhaseChange>()));
            Assert.True(RunUntil(() => sabuko.Fsm.IsCurrentState<SabukoTauntOnTopOfDoor>()));
            Assert.True(RunUntil(() => sabuko.Fsm.IsCurrentState<SabukoChangeFormLong>()));
            Assert.Equal(forms[phase - 1], sabuko._currentForm);
            Assert.True(RunUntil(() => sabuko.Fsm.IsCurrentState<EnemyIdle>() || sabuko.Fsm.IsCurrentState<EnemyWalk>()));
        }

        // In Fish form her attack rains fish (its animation fires them); while they fly she holds back her heavy.
        sabuko._ANIMATION_FireFishRain();
        FishRainController fishRain = Object.FindObjectOfType<FishRainController>();
        Assert.True(fishRain.IsAnyBulletsActive());
        sabuko.SetAttackToIgnore();
        Assert.Equal(AI_MoveToAttackRange.AttackType.Heavy, sabuko.mAllAttackToIgnore[0]);

        // The last mark: the boss bar swaps to her final bar (the HUD's animation calls SwapToFinalHUD), and the
        // Dragon form.
        GameObject bar = new GameObject("UI_HUD_Boss");
        bar.AddComponent<CanvasGroup>();
        Animator barAnimator = bar.AddComponent<Animator>();
        UI_HUD_Boss hud = bar.AddComponent<UI_HUD_Boss>();
        Game.Set(hud, "_nameText", Child(bar, "Name").AddComponent<TMPro.TextMeshProUGUI>());
        foreach (string part in new[] { "", "_Final" })
        {
            GameObject barPart = Child(bar, "Bar" + part);
            Game.Set(hud, "_fillMask" + part, barPart.AddComponent<DeformableImage>());
            Game.Set(hud, part == "" ? "_GameObject_BarRegular" : "_GameObject_BarFinal", barPart);
        }
        Run(2);
        Assert.Equal("Sabuko", ((TMPro.TextMeshProUGUI)Game.Get(hud, "_nameText")).text);
        PersistentData.Instance.SpeedruniestCompletion = 360000U;
        sabuko.DamageEvent(Hit(250));
        Assert.Equal(3, sabuko.m_HealthPhase);
        Assert.True(RunUntil(() => sabuko.Fsm.IsCurrentState<SabukoPhaseChange>()));
        Assert.False(fishRain.IsAnyBulletsActive());
        Assert.True(barAnimator.GetCurrentAnimatorStateInfo(0).IsName("SwapToFinalBossHud"));
        hud.SwapToFinalHUD();
        Assert.True(hud.transform.Find("Bar_Final").gameObject.activeSelf);
        Assert.Equal(0.235f, sabuko.BossStaminaPercentage);
        Assert.True(RunUntil(() => sabuko.Fsm.IsCurrentState<SabukoChangeFormLong>(), 1800));
        Assert.Equal(SabukoEntity.Forms.Dragon, sabuko._currentForm);
        Assert.True(RunUntil(() => sabuko.Fsm.IsCurrentState<EnemyIdle>() || sabuko.Fsm.IsCurrentState<EnemyWalk>(), 1800));

        // Her defeat also keeps the run's time as the speediest completion.
        Defeat(sabuko, AchievementTracker.AchievementList.AByeBye);
        Assert.NotNull(EventManager.instance.GetEventCalled("RCG_Event_BossDefeatFinal"));
        Assert.InRange(PersistentData.Instance.SpeedruniestCompletion, 1U, (uint)Singleton<SessionManager>.instance.TimePlayedThisRun);
        Done();
    }
}
