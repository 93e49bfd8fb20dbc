using UnityEngine;
using VALLARIA;
using Xunit;

// What EnemyTests and EnemyTests2 leave: a summoned assist's attack, and an NPC's walk to its waypoint.
// The room, the girl and the thug's prefab are built as EnemyTests builds them (its helpers), the moves as Actors builds them.
public class EnemyTests3 : System.IDisposable
{
    /// <summary>
    /// Each test gets its own EnemyTests fixture, so the room its helpers build is torn down by
    /// that fixture's Dispose.
    /// </summary>
    readonly EnemyTests _room = new EnemyTests();

    public void Dispose()
    {
        // This undoes the Actors.Layers(true) of the assist test before the room's own teardown
        // runs.
        Actors.Layers(false);
        _room.Dispose();
    }

    // The project's collision layers on a fighter: its body, its defense, its attack and grab colliders.
    static void Layers(GameObject fighter)
    {
        fighter.layer = Actors.Body;
        // The throw collider shares the attack layer with the attack collider.
        foreach ((string part, int layer) in new[] { ("DefenseCollider", Actors.Defense), ("AttackCollider", Actors.Attack), ("ThrowCollider", Actors.Attack) })
        {
            Transform child = fighter.transform.Find(part);
            // A missing part is skipped, so a fighter without a throw or defense collider still
            // gets its other layers.
            if (child != null)
                child.gameObject.layer = layer;
        }
    }

    // The recruit saved for the girl is summoned: it jumps in beside her, its jump links (RecruitJumpInFinish) to its
    // assist charge, which carries it into the enemy and hits it, not her; then it jumps off and the recruit cools down.
    [Fact]
    public void SummonedAssistChargesIntoTheEnemyAndHitsIt()
    {
        const CombatEnitityMainManager.EnemyClassType thugType = CombatEnitityMainManager.EnemyClassType.MaleThug;
        MoveDescription jump = Actors.Move("ThugJump", 0);
        // The 40 is the amount the enemy is asserted to lose to the charge.
        ChargeMoveDescription charge = Actors.Move<ChargeMoveDescription>("ThugAssistCharge", 40);
        charge.ChargeSpeed = 8f;
        // With a speed of 8 for 1 s, the charge has room to carry the assist the more than 2 units
        // asserted below.
        charge.AttackDuration = 1f;
        ComboMove landed = new ComboMove { ToMove = charge };
        // The jump links to the charge only once RecruitJumpInFinishCondition holds, that is, when
        // the jump-in has finished.
        landed.Conditions.Add(ScriptableObject.CreateInstance<RecruitJumpInFinishCondition>());
        jump.ComboList.Add(landed);
        GameObject prefab = EnemyTests.EnemyPrefab("Thug", thugType);
        prefab.GetComponent<EnemyEnitity>().CharacterDescription = Actors.Moves("Thug", jump, charge);
        BoxCollider hitbox = EnemyTests.Child<BoxCollider>(prefab, "AttackCollider");
        hitbox.isTrigger = true;
        // The box sits 0.6 in front of the body and stays off until Actors.Hitbox switches it on,
        // as the charge's clip would.
        hitbox.center = new Vector3(0.6f, 1f, 0f);
        hitbox.size = new Vector3(0.8f, 0.6f, 0.5f);
        hitbox.enabled = false;
        // The layers are set on the prefab, so every summoned copy carries them.
        Layers(prefab);

        // The girl's save holds the thug as her recruit (the last room's girls leave and save first).
        Game.Scene("World_1_Hallway");
        // The recruit's health of 3 is asserted again at the end: the assist comes back with it
        // unchanged.
        PersistentData.Instance.PlayerRecruit.Set("Kyoko", new PlayerRecruit.data { _EnemyType = (int)thugType, _Health = 3 });
        _room.Room("World_1_Hallway", PlayerCharacters.Kyoko);
        Actors.Layers(true);
        _room.Lend(RecruitAndAssistManager.Instance, "mAllSummonInfo", new[] { new RecruitAndAssistManager.SummonInfo
        {
            // The assist is summoned 1 unit to the girl's right, which is why its landing spot is
            // checked at 0.5 to 1.5 from her. It cools down for 2 s.
            mEnemyType = thugType, mWhomToSummon = prefab, mWhereToSummonRelativeToPlayer = new Vector3(1f, 0f, 0f), mCoolDownDuration = 2f,
            Variants = new[] { new RecruitAndAssistManager.VariantInfo { VariantType = CharacterVariationTypes.Variation1, VariationName = "Thug" } },
        } });
        Player player = PlayerManager.Instance.PlayerOne;
        Layers(player.gameObject);
        EnemyEnitity enemy = EnemyTests.Thug(new Vector3(5f, 0f, 0f));
        Layers(enemy.gameObject);
        PlayerLoopDriver.Tick(2);
        // With its brain off, the enemy stands at x 5 and waits for the charge.
        enemy.FsmAIBrain.enabled = false;
        Assert.Equal(thugType, player._playerRecruit.GetEnemyClassType());

        EnemyTests.Press("Recruit", () => player._playerRecruit._EnemySummon != null);
        EnemyEnitity assist = player._playerRecruit._EnemySummon;
        Assert.NotNull(assist);
        for (int i = 0; i < 120 && !assist.Fsm.IsCurrentState<EnemyChargeAttack>(); i++)
            PlayerLoopDriver.Tick(1);
        Assert.True(assist.Fsm.IsCurrentState<EnemyChargeAttack>());
        Assert.Same(charge, assist.CurrentMove);
        // The landing x is kept so the charge's travel can be measured from it.
        float landedAt = assist.transform.position.x;
        Assert.InRange(landedAt - player.transform.position.x, 0.5f, 1.5f);

        // The charge's clip switches its attack collider on.
        Actors.Hitbox(assist, true);
        // This waits up to 60 frames for the first loss of the enemy's stamina.
        for (int i = 0; i < 60 && enemy.Stamina == enemy.StartingStamina; i++)
            PlayerLoopDriver.Tick(1);
        Assert.True(assist.transform.position.x - landedAt > 2f);
        Assert.Equal(enemy.StartingStamina - 40, enemy.Stamina);
        // The girl's stamina is untouched: the assist's hitbox does not hit its own side.
        Assert.Equal(player.StartingStamina, player.Stamina);

        // The assist jumps off and is destroyed. A destroyed object compares equal to null, which
        // ends the wait.
        for (int i = 0; i < 300 && assist != null; i++)
            PlayerLoopDriver.Tick(1);
        Assert.True(assist == null);
        Assert.Equal(PlayerRecruit.RecruitState.OnCooldown, player._playerRecruit.State);
        Assert.Equal(3, player._playerRecruit.mAssistHealth);
    }

    // An NPC walks to the free waypoint it claims: its walk clip's root motion carries it there (a grounded NPC takes no
    // velocity), facing the way it walks, and it stops on the spot once there.
    [Fact]
    public void NpcWalksToItsWaypointByTheWalkClipsRootMotion()
    {
        _room.Room("World_1_Hallway", PlayerCharacters.Kyoko);
        GameObject prefab = EnemyTests.EnemyPrefab<NPCEntity>("Student", CombatEnitityMainManager.EnemyClassType.Nothing);
        // SpecialWayPoint is the action that makes the NPC claim a waypoint and walk to it.
        prefab.GetComponent<NPCEntity>()._WhatActionDoesNPCTake = NPCEntity.NPC_Actions.SpecialWayPoint;
        Animator animator = prefab.GetComponent<Animator>();
        // Only root motion moves the NPC. The walk clip's average speed of 1.5 along x is what
        // carries it; the idle clip has none.
        animator.applyRootMotion = true;
        animator.runtimeAnimatorController.animationClips = new[] { new AnimationClip { name = "StudentIdle" },
            new AnimationClip { name = "StudentWalk", averageSpeed = new Vector3(1.5f, 0f, 0f) } };
        GameObject route = new GameObject("NPC_WayPoints");
        // The route stays inactive until its Bench waypoint is placed, so the controller starts
        // with that waypoint already there.
        route.SetActive(false);
        EnemyTests.Child<NPC_WayPoint_SingleLocation>(route, "Bench").transform.position = new Vector3(2f, 0f, 0f);
        route.AddComponent<NPC_WayPointsMainController>();
        route.SetActive(true);
        NPCEntity npc = Object.Instantiate(prefab, new Vector3(6f, 0f, 0f), Quaternion.identity).GetComponent<NPCEntity>();
        // The bench is at x 2 and the NPC starts at x 6, so it must walk 4 units to the left.
        npc.Facing.FaceLeft();

        bool walked = false;
        // The loop ends only on idle after a walk. The idle it starts in does not count, since
        // walked is set only once EnemyWalk has been seen.
        for (int i = 0; i < 600 && !(walked && npc.Fsm.IsCurrentState<EnemyIdle>()); i++)
        {
            PlayerLoopDriver.Tick(1);
            walked |= npc.Fsm.IsCurrentState<EnemyWalk>();
        }
        Assert.True(walked);
        Assert.True(npc.Fsm.IsCurrentState<EnemyIdle>());
        Assert.InRange(npc.transform.position.x, 1.5f, 2.5f);
        // 120 more frames in which it must not drift off the bench.
        PlayerLoopDriver.Tick(120);
        Assert.InRange(npc.transform.position.x, 1.5f, 2.5f);
        Assert.IsType<NPC_AI_StandStill>(npc.FsmAIBrain.GetCurrentState());
    }
}
