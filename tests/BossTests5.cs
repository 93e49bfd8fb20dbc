using System;
using UnityEngine;
using VALLARIA;
using Xunit;
using Player = VALLARIA.Player;

// The later parts of the Seamstress's and Hasabe & Mami's fights, built by BossTests2's builders, against Kyoko.
public class BossTests5 : IDisposable
{
    // BossTests2 keeps the fight's exceptions.
    readonly BossTests2 _fight;

    public BossTests5(Xunit.Abstractions.ITestOutputHelper output)
    {
        _fight = new BossTests2(output);
    }

    public void Dispose()
    {
        _fight.Dispose();
    }

    // Kyoko's last hit came from the object named.
    static bool HitBy(string name)
    {
        // There is no last hit before Kyoko is first struck, so each link is checked before the
        // name is read.
        DamageInfo last = PlayerManager.Instance.Players[0].VictimReaction.GetAttackDamageInfo();
        return last != null && last.Attacker != null && last.Attacker.GetGameObject().name == name;
    }

    // A hit that knocks a girl down and passes over one already hit or lying.
    static DamageInfo Knockdown(int damage)
    {
        // It passes over a girl already in her hit state, and a whiff passes over one lying down.
        DamageInfo info = new DamageInfo(null, damage, 10f) { DoNotHurtPlayerInHitState = true };
        info.StandReaction.ReactionType = info.InAirReaction.ReactionType = ReactionType.Knockdown;
        info.GroundedReaction.ReactionType = ReactionType.Whiff;
        return info;
    }

    // A trigger box on the attack layer, across the given span.
    static BoxCollider AttackBox(GameObject go, Vector3 center, Vector3 size)
    {
        go.layer = Actors.Attack;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.center = center;
        box.size = size;
        return box;
    }

    // Her needle stitches as the scene holds them (hidden until she shoots them): one needle that flies 12 m across
    // the room (its head hurts) and the thread it leaves, which bursts into flame along its length.
    static NeedleStichsController Stitches(GameObject vfx)
    {
        // One damage asset serves both parts: 10 from the needle's head, 20 from the burst.
        SeamstressThreadDamageInfo damage = ScriptableObject.CreateInstance<SeamstressThreadDamageInfo>();
        damage.mDamageInfo_ArrowHead = Knockdown(10);
        damage.mDamageInfo_OnBurst = Knockdown(20);
        GameObject disburse = PlayerLoopDriver.CreatePrefab("Disburse");
        BossTests2.Child(disburse, "Sort").AddComponent<RalleLio.SortProxy>();
        // At z -4.2 the needle crosses the room from x -6 to x 6, 12 m at 12 a second.
        return BossTests2.Placed<NeedleStichsController>("NeedleStichs", new Vector3(-6f, 0.3f, -4.2f), (go, stitches) =>
        {
            go.AddComponent<Team>().TeamType = TeamType.Enemy;
            NeedleStichBullet stitch = BossTests2.Child(go, "Stitch").AddComponent<NeedleStichBullet>();
            GameObject movable = BossTests2.Child(stitch.gameObject, "Movable");
            GameObject head = BossTests2.Child(movable, "ArrowHead");
            AttackBox(head, Vector3.zero, new Vector3(0.4f, 0.2f, 0.3f));
            Game.Set(head.AddComponent<NeedleStich_NeedleAttack>(), "_ThreadDamageInfo", damage);
            GameObject thread = BossTests2.Child(stitch.gameObject, "Thread");
            thread.AddComponent<Rigidbody2D>();
            // The thread's own 2D box starts switched off.
            thread.AddComponent<BoxCollider2D>().enabled = false;
            GameObject burning = BossTests2.Child(stitch.gameObject, "ThreadCollision");
            // Centre 6 and length 12 make the box cover local x from 0 to 12, the whole path of
            // the needle.
            AttackBox(burning, new Vector3(6f, 0f, 0f), new Vector3(12f, 0.2f, 0.3f));
            Game.Set(burning.AddComponent<NeedleStich_TreadAttack>(), "_ThreadDamageInfo", damage);
            // Hidden until the thread is set on fire.
            burning.SetActive(false);
            // Each private field is set by name with its value, the value boxed to object so all
            // the pairs share one tuple type.
            foreach (var field in new[] { ("m_WarningCurve", (object)AnimationCurve.EaseInOut(0f, 0f, 1f, 1f)),
                ("m_Action_StateChange", new NeedleStichBullet.StateChange2DObjectEvent()), ("m_transformMovable", movable.transform),
                ("m_transformArrowHead", head.transform), ("m_transformArrowHead_VFX_Forward", head.transform),
                ("m_transformArrowHead_VFX_Backward", head.transform), ("m_transformArrowImage", BossTests2.Child(head, "Image").transform),
                ("mSpriteComponent_Thread", thread.AddComponent<RalleLio.SpriteComponent>()), ("m_SpriteThead", thread.AddComponent<SpriteRenderer>()),
                ("m_rigidbody2d_thread", thread.GetComponent<Rigidbody2D>()), ("m_boxCollider_line", thread.GetComponent<BoxCollider2D>()),
                ("m_spriteComponent_Warning", BossTests2.Child(stitch.gameObject, "Warning").AddComponent<RalleLio.SpriteComponent>()),
                ("m_GameObject_Thread_Collision", burning), ("m_Prefab_Thread_Warning", vfx), ("m_Prefab_Thread_Projectile", vfx),
                ("m_Prefab_Thread_Projectile_NeedleOnly", vfx), ("m_Prefab_NeedleWallHit", vfx), ("m_Prefab_Disburse", disburse),
                ("m_fSpeed", 12f), ("m_WarningDuration", 0.5f) })
                Game.Set(stitch, field.Item1, field.Item2);
            stitches.mGradientBeforeDisburse = new Gradient();
            NeedleStichsController.SingleStichBulletData across = new NeedleStichsController.SingleStichBulletData { m_fDistanceToMove = 12f };
            Game.Set(stitches, "m_GroupOfSingleStichData", new[] { new NeedleStichsController.GroupOfStichBulletPositionAndRotation { mSitchData = new[] { across } } });
            // Three seconds before the fire, one second alight, half a second to burn away.
            Game.Set(stitches, "m_fWaitSecondsBeforeSetOnFire", 3f);
            Game.Set(stitches, "m_fSetOnFireDuration", 1f);
            Game.Set(stitches, "m_fBurnAwayDuration", 0.5f);
            Game.Set(stitches, "_DamageInfo", damage);
            Game.Set(stitches, "allNeedleStichbullet", new[] { stitch });
            // Inactive, so the test can tell from activeSelf when she shoots it.
            go.SetActive(false);
        });
    }

    // Past each health mark the Seamstress laughs and changes her round of attacks: the second phase opens with her
    // needle stitches (the needle's head and then its burning thread hurt Kyoko) and the snake, the third with the
    // stitches again and the flower; the schoolgirls come at every third round, whatever the phase.
    [Fact]
    public void SeamstressLaterPhasesBringNeedleStitchesSnakeAndFlowerAndSchoolgirlsEveryThirdRound()
    {
        GameObject vfx = PlayerLoopDriver.CreatePrefab("Vfx");
        SeamstressEnitity seamstress = BossTests2.Seamstress(vfx, BossTests2.Event("Seamstress_Dead"));
        SeamstressController controller = seamstress.GetComponent<SeamstressController>();
        BulletHellController bulletHell = controller.GetBulletHellController();
        // The scene's other parts: her later patterns in the bullet hell (flower 3, snake 5), the needle
        // stitches, the pincushion managers and the dialog box she gloats in.
        Array patterns = (Array)Game.Get(bulletHell, "mAllPattern");
        // Six slots so that the flower (3) and snake (5) fit; Array.Copy throws if the scene's
        // list is longer than six.
        Array all = Array.CreateInstance(patterns.GetType().GetElementType(), 6);
        Array.Copy(patterns, all, patterns.Length);
        BulletHellPattern_flower flower = BossTests2.Child(bulletHell.gameObject, "Flower").AddComponent<BulletHellPattern_flower>();
        flower.directions = 4;
        flower.m_nBulletPerBurst = 2;
        flower.m_nAmountOfBurst = 1;
        // A single burst has no gaps between bursts.
        flower.m_nInnerGapBetweenBurst = new int[0];
        flower.m_EndDelay = 0.2f;
        BulletHellPattern_delayAimAtTarget snake = BossTests2.Child(bulletHell.gameObject, "Snake").AddComponent<BulletHellPattern_delayAimAtTarget>();
        snake.delayTime = 0.5f;
        snake.m_EndDelay = 0.2f;
        all.SetValue(BossTests2.Pattern(flower), 3);
        all.SetValue(BossTests2.Pattern(snake), 5);
        Game.Set(bulletHell, "mAllPattern", all);
        NeedleStichsController stitches = Stitches(vfx);
        Game.Set(controller, "m_needleStichsController", stitches);
        Game.Set(controller, "m_FloatingChasingObjectManager", new GameObject("Pincushions").AddComponent<FloatingChasingObjectManager>());
        Game.Set(controller, "m_FloatingChasingObjectManager_CreateFour", new GameObject("PincushionsFour").AddComponent<FloatingChasingObjectManager>());
        BossTests2.Placed<UI_DialogSystem>("UI_DialogSystem", Vector3.zero, (go, dialogs) =>
        {
            Game.Set(dialogs, "_characterText", BossTests2.Child(go, "Text").AddComponent<TMPro.TextMeshProUGUI>());
            Game.Set(dialogs, "_characters", ScriptableObject.CreateInstance<Data_CharacterTickerDatabase>());
        });
        // Her attack index and phase are private and read by reflection.
        Func<int> attack = () => (int)Game.Get(controller, "nCurrentAttack");
        Func<int> phase = () => (int)Game.Get(controller, "mPhase");
        // Schoolgirls are counted among the enemy team's entities by class name.
        Func<int> schoolgirls = () => CombatEnitityMainManager.GetInstance().GetListOfCombatEntity(TeamType.Enemy).FindAll(e => e.ClassName == "SchoolGirl").Count;
        Player kyoko = PlayerManager.Instance.Players[0];

        // Her first round; a hit in the air past half her health: she laughs, and the second phase opens with the stitches.
        Assert.True(BossTests2.RunUntil(() => attack() == 0, 900));
        seamstress.DamageEvent(BossTests2.Hit(210));
        // One hit takes her past the first health mark.
        Assert.Equal(1, seamstress.m_HealthPhase);
        Assert.True(BossTests2.RunUntil(() => phase() == 1, 900));
        Assert.True(BossTests2.RunUntil(() => stitches.gameObject.activeSelf, 900));
        // The new phase restarts her round at its first attack.
        Assert.Equal(0, attack());
        // On the needle's line (z -4.2), in its path.
        kyoko.transform.position = new Vector3(0f, 0f, -4.2f);
        int hp = kyoko.Stamina;
        Assert.True(BossTests2.RunUntil(() => kyoko.Stamina < hp, 120));
        // The head strikes first, then the thread burns.
        Assert.True(HitBy("ArrowHead"));
        hp = kyoko.Stamina;
        Assert.True(BossTests2.RunUntil(() => kyoko.Stamina < hp, 300));
        Assert.True(HitBy("ThreadCollision"));
        // Too early in the rounds for schoolgirls.
        Assert.Equal(0, schoolgirls());
        // The snake; with it the third round since the start, and the schoolgirls.
        Assert.True(BossTests2.RunUntil(() => attack() == 1, 900));
        int bullets = BossTests2.ActiveBullets(bulletHell);
        Assert.True(BossTests2.RunUntil(() => BossTests2.ActiveBullets(bulletHell) > bullets, 300));
        // The third round brings two schoolgirls.
        Assert.Equal(2, schoolgirls());

        // Past the last mark: the third phase opens with the stitches again, then the flower.
        seamstress.DamageEvent(BossTests2.Hit(100));
        Assert.Equal(2, seamstress.m_HealthPhase);
        Assert.True(BossTests2.RunUntil(() => phase() == 2, 900));
        Assert.True(BossTests2.RunUntil(() => stitches.gameObject.activeSelf, 900));
        Assert.Equal(0, attack());
        Assert.True(BossTests2.RunUntil(() => attack() == 1, 900));
        bullets = BossTests2.ActiveBullets(bulletHell);
        Assert.True(BossTests2.RunUntil(() => BossTests2.ActiveBullets(bulletHell) > bullets, 300));
        // The fight must end this test with no exceptions logged.
        _fight.NoExceptions();
    }

    // Hasabe & Mami's double team comes again at set points of each phase's health, not only as a phase opens: past
    // the first phase's midway mark the double tornado again (both twirl to their places, Hasabe takes Mami up, bounces
    // and both twirl down); past the second's, the tornado, as the circus came last. The angel's laser eyes hit Kyoko,
    // and standing under her Kyoko brings the laser mouth down on herself.
    [Fact]
    public void HasabeAndMamiDoubleTeamAgainAtMidPhaseMarksAndTheAngelsLasersHitKyoko()
    {
        HasabeAndMamiBossEntity sisters = BossTests2.Sisters();
        // One extra double team in each of the second and third phases, at half that phase's
        // health.
        Game.Set(sisters, "_Phase2_DoubleTeam", new[] { 0.5f });
        Game.Set(sisters, "_Phase3_DoubleTeam", new[] { 0.5f });
        // The two sisters and the angel are private fields of the entity.
        SubBossBaseEntity[] both = (SubBossBaseEntity[])Game.Get(sisters, "_Bosses");
        HasabeAndMamiAngel angel = (HasabeAndMamiAngel)Game.Get(sisters, "_Angel");
        // The angel floats (no gravity on her body); her laser mouth is a move of her moves asset, its box switched on
        // by the animation at the shot frame.
        foreach (string mouth in new[] { "HasubeLaserMouth", "MamiAngelLaserMouth" })
            angel.CharacterDescription.MovesList.Add(Actors.Move(mouth, 30, ReactionType.Knockdown));
        // Run again now that the list holds the mouth moves.
        angel.CharacterDescription.OnEnable();
        angel.EntityPhysics.GravityScale = 0f;
        // Centred 1 m below her and 3.5 m tall, so it spans local y from -2.75 to 0.75; it stays
        // off until the shot frame.
        AttackBox(BossTests2.Child(angel.gameObject, "AttackCollider"), new Vector3(0f, -1f, 0f), new Vector3(1f, 3.5f, 0.5f)).enabled = false;
        Player kyoko = PlayerManager.Instance.Players[0];
        Func<bool> tornado = () => both[0].Fsm.IsCurrentState<HAM_DoubleTornado_JumpToLocation>() && both[1].Fsm.IsCurrentState<HAM_DoubleTornado_JumpToLocation>();
        Func<bool> groggy = () => both[0].Fsm.IsCurrentState<EnemyGroggy>();
        // Five ticks for the sisters to settle before the first hit.
        PlayerLoopDriver.Tick(5);

        // The first phase's own tornado; then a hit past its midway mark: the tornado again.
        both[0].DamageEvent(BossTests2.Hit(300));
        Assert.True(BossTests2.RunUntil(groggy, 1800));
        // This hit to Mami crosses the midway mark, not the phase.
        both[1].DamageEvent(BossTests2.Hit(150));
        Assert.Equal(1, sisters.m_HealthPhase);
        Assert.True(BossTests2.RunUntil(tornado));
        Assert.True(BossTests2.RunUntil(() => both[0].Fsm.IsCurrentState<Hasabe_DoubleTornado_Join>()));
        // Mami is hidden while Hasabe carries her.
        Assert.False(both[1].gameObject.activeSelf);
        Assert.True(BossTests2.RunUntil(groggy, 1800));

        // The second phase opens with the circus; past its midway mark, the tornado.
        both[0].DamageEvent(BossTests2.Hit(150));
        Assert.Equal(2, sisters.m_HealthPhase);
        Assert.True(BossTests2.RunUntil(() => both[1].Fsm.IsCurrentState<Mami_AgroCircus_BallRolling>()));
        // Hasabe must be back and idle before the next hit counts.
        Assert.True(BossTests2.RunUntil(() => both[0].gameObject.activeSelf && both[0].Fsm.IsCurrentState<EnemyIdle>(), 1800));
        both[0].DamageEvent(BossTests2.Hit(150));
        Assert.Equal(2, sisters.m_HealthPhase);
        Assert.True(BossTests2.RunUntil(tornado));
        Assert.True(BossTests2.RunUntil(groggy, 1800));

        // Past the last mark the angel rises; her laser eyes hit Kyoko.
        both[0].DamageEvent(BossTests2.Hit(150));
        Assert.Equal(3, sisters.m_HealthPhase);
        UI_HUD_Boss hud = UnityEngine.Object.FindObjectOfType<UI_HUD_Boss>();
        Assert.True(BossTests2.RunUntil(() => hud.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("SwapToFinalBossHud"), 1800));
        // Called by hand, in the animation's place.
        hud.SwapToFinalHUD();
        kyoko.transform.position = new Vector3(0f, 0f, -3f);
        Assert.True(BossTests2.RunUntil(() => angel.Fsm.IsCurrentState<HAMAngel_FireLaserEyes>(), 900));
        int hp = kyoko.Stamina;
        angel._ANIMATION_FireLaserEyes();
        Assert.True(BossTests2.RunUntil(() => kyoko.Stamina < hp, 300));
        // Unity names an instantiated copy after its prefab with "(Clone)" added.
        Assert.True(HitBy("Bullet(Clone)"));
        // Kyoko keeps under her: the laser mouth, whose box hits her.
        Assert.True(BossTests2.RunUntil(() =>
        {
            // She keeps moving, so Kyoko is put under her every tick.
            kyoko.transform.position = new Vector3(angel.transform.position.x, 0f, angel.transform.position.z);
            return angel.Fsm.IsCurrentState<HAMAngel_FireLaserMouth>();
        }, 1800));
        hp = kyoko.Stamina;
        // The box goes on here as the animation would at the shot frame.
        Actors.Hitbox(angel, true);
        Assert.True(BossTests2.RunUntil(() => kyoko.Stamina < hp, 60));
        Assert.True(HitBy(angel.name));
        _fight.NoExceptions();
    }
}
