using System;
using UnityEngine;
using VALLARIA;
using Xunit;
using Xunit.Abstractions;
using Player = VALLARIA.Player;

// What BossTests leaves of Abobo's and Yamada's fights: Abobo's rock round (debris from the ceiling, a big rock that
// he super-jumps to, or walks to when near, picks up and throws), his super jump out of a corner, and Yamada's force field shots.
// The bosses come from BossTests' fight builder and prefab parts.
public class BossTests3 : IDisposable
{
    readonly BossTests _fight;

    public BossTests3(ITestOutputHelper output)
    {
        // Each test builds its fight through a fresh BossTests, which disposes it with this class.
        _fight = new BossTests(output);
    }

    public void Dispose()
    {
        _fight.Dispose();
    }

    static Player Kyoko
    {
        get { return PlayerManager.Instance.Players[0]; }
    }

    // A big ceiling rock as the room holds it: the warning spot, the part that falls (hurting what it lands on), the part
    // that lies on the ground with the spot Abobo takes rocks from, and the two places beside it where he stands to do so.
    static AboboRock CeilingRock(GameObject rockForAbobo)
    {
        GameObject root = new GameObject("AboboRock");
        AboboRock rock = root.AddComponent<AboboRock>();
        GameObject body = BossTests.Child(root, "Rock");
        GameObject start = BossTests.Child(body, "StartFall");
        // The fall starts 12 above the rock and lasts m_FallDuration, 0.5 seconds.
        start.transform.localPosition = new Vector3(0f, 12f, 0f);
        GameObject falling = BossTests.Child(body, "RockToFall");
        falling.layer = Actors.Attack;
        falling.AddComponent<Rigidbody>().isKinematic = true;
        MeshCollider fallShape = falling.AddComponent<MeshCollider>();
        fallShape.isTrigger = true;
        GameObject grounded = BossTests.Child(body, "Grounded");
        BoxCollider groundShape = grounded.AddComponent<BoxCollider>();
        groundShape.center = new Vector3(0f, 0.5f, 0f);
        GameObject spot = BossTests.Child(body, "PickupLocation");
        spot.layer = Actors.Interactables;
        spot.AddComponent<Rigidbody>().isKinematic = true;
        BoxCollider spotShape = Actors.Trigger(spot, new Vector3(0f, 0.5f, 0f), new Vector3(2f, 1f, 1f));
        AboboRockLocationPickup pickup = spot.AddComponent<AboboRockLocationPickup>();
        // The pickup's collider is the spot's trigger, not the grounded rock's box.
        Game.Set(pickup, "_collider", spotShape);
        Game.Set(pickup, "_prefab_RockForAbobo", rockForAbobo);
        Game.Set(rock, "myGameObject", body);
        Game.Set(rock, "m_StartFallPosition", start.transform);
        Game.Set(rock, "m_DamageInfo", new DamageInfo(null, 100, 10f));
        Game.Set(rock, "m_TransformRockToFall", falling.transform);
        Game.Set(rock, "m_ColliderRockToFall", fallShape);
        Game.Set(rock, "m_RigidbodyRockToFall", falling.GetComponent<Rigidbody>());
        Game.Set(rock, "m_SpriteComponent_Grounded", grounded.AddComponent<RalleLio.SpriteComponent>());
        Game.Set(rock, "m_Collider_Grounded", groundShape);
        Game.Set(rock, "m_RockPickupLocation", spot);
        Game.Set(rock, "m_FallDuration", 0.5f);
        Game.Set(rock, "m_WaitTimeBeforeFall", 0.5f);
        foreach (string vfx in new[] { "mVFX_Landed", "mVFX_Disberse", "mVFX_DisberseInAir", "mVFX_WarningDropLocation" })
        {
            // "mVFX_" is five characters, so "mVFX_Landed" gives the prefab "AboboRockLanded".
            GameObject effect = PlayerLoopDriver.CreatePrefab("AboboRock" + vfx.Substring(5));
            effect.AddComponent<RalleLio.SortProxy>();
            Game.Set(rock, vfx, effect);
        }
        rock.mLocations = new[] { BossTests.Child(root, "LeftSide").transform, BossTests.Child(root, "RightSide").transform };
        // At ±1.2 he stands just outside the 2-wide pickup spot, whose edges are at ±1.
        rock.mLocations[0].localPosition = new Vector3(-1.2f, 0f, 0f);
        rock.mLocations[1].localPosition = new Vector3(1.2f, 0f, 0f);
        return rock;
    }

    // The rock Abobo picks up from a big ceiling rock: a heavy two-handed weapon, thrown fast and hard.
    static GameObject BigRockForAbobo()
    {
        Data_WeaponItem_OOS bigRock = ScriptableObject.CreateInstance<Data_WeaponItem_OOS>();
        bigRock.name = "AboboBigRock";
        bigRock.WeaponType = WeaponType.TwoHanded;
        bigRock.WeaponAnimationNamePrefix = "AboboBigRock";
        bigRock.WeaponVelocity = 12f;
        // Both damage infos share one value, so the 50 the throw test expects does not depend on
        // which one the throw uses.
        bigRock._DamageInfo = bigRock._DamageInfo_Thrown = new DamageInfo(null, 50, 10f);
        return Actors.WeaponPrefab<AboboStage_BigRockObject>("AboboBigRock", bigRock, true);
    }

    // Abobo's prefab: his reach for what lies in front of him, and where he holds what he picks up.
    static void AboboHands(GameObject prefab, AboboEntity boss)
    {
        boss.PickupAttach = BossTests.Child(prefab, "PickupAttach").transform;
        boss.PickupAttach.localPosition = new Vector3(0.3f, 1f, 0f);
        GameObject reach = BossTests.Child(prefab, "InteractableEntityCollider");
        reach.layer = Actors.Detect;
        Actors.Trigger(reach, new Vector3(0f, 0.5f, 0f), new Vector3(1f, 1f, 0.6f));
        Game.Set(reach.AddComponent<InteractableEntityCollider>(), "_playerInput", prefab.GetComponent<EnemyInput>());
    }

    // The world breaker's slam (its animation calls it) drops debris from the ceiling, which hurts Kyoko; then a big rock
    // comes down across the room. Abobo super-jumps to it (off the ground, landing beside it), picks a rock up (his
    // pickup animation attaches it), and throws it (his throw animation lets go): it flies at Kyoko and hurts her.
    [Fact]
    public void AboboBringsDownTheCeilingJumpsToTheRockAndThrowsItAtKyoko()
    {
        GameObject rockForAbobo = BigRockForAbobo();
        AboboEntity abobo = _fight.Fight<AboboEntity>("Abobo", 1000, new[] { 66f, 33f }, (prefab, boss) =>
        {
            BossTests.AboboParts(prefab, boss);
            // The small rocks drop at their thrown speed, over this small room (Kyoko stands in it).
            Weapon smallRock = ((GameObject)Game.Get(boss.m_DebrisController, "mPrefab_SmallRockThrowObject")).GetComponent<Weapon>();
            smallRock.GetWeaponData().WeaponVelocity = 12f;
            Game.Set(boss.m_DebrisController, "mWhereNotToDropFarFromPlayer_RoomArea_Min", new Rect(-1f, -2.2f, 1f, -1.8f));
            Game.Set(boss, "m_CameraVFXController", BossTests.Child(prefab, "CameraVFX").AddComponent<CameraVFXController>());
            AboboHands(prefab, boss);
            // A linear 0→1 curve (tangents 1), so his rise tracks the jump's time evenly.
            boss._SuperJumpToRock_CurveY = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
        });
        // The room's ceiling: one place a big rock falls on, far to the left.
        AboboRock rock = CeilingRock(rockForAbobo);
        AboboRockFallLocation place = new GameObject("RockFallLocation").AddComponent<AboboRockFallLocation>();
        place.transform.position = new Vector3(-6f, 0f, -2f);
        abobo.m_DebrisController.m_AllRockToDrop = new[] { rock };
        abobo.m_DebrisController.m_AllDropLocation = new[] { new AboboDebrisController.ArrayAboboRockFallLocation { m_RockFallLocation = new[] { place } } };
        PlayerLoopDriver.Tick(30);
        Player kyoko = Kyoko;
        // Baseline taken after the 30 settling ticks; any drop later comes from the debris.
        int stamina = kyoko.Stamina;

        abobo.SetAttempt_Worldbreaker(); // as his special-attack timer does
        Assert.True(BossTests.RunUntil(() => abobo.Fsm.IsCurrentState<Abobo_WorldBreaker>()));
        abobo._Animation_WorldBreakerSlamGround();
        Assert.True(BossTests.RunUntil(() => kyoko.Stamina < stamina, 180));
        Assert.True(BossTests.RunUntil(() => rock.IsOn(), 600));

        Assert.True(BossTests.RunUntil(() => abobo.Fsm.IsCurrentState<Abobo_SuperJumpToRock>()));
        Assert.True(BossTests.RunUntil(() => abobo.transform.position.y > 4f, 120));
        Assert.True(BossTests.RunUntil(() => abobo.Fsm.IsCurrentState<EnemyIdle>(), 180));
        // The rock falls at x −6, and its sides sit 1.2 either way, at −7.2 or −4.8. This range
        // accepts only the side nearer his start.
        Assert.InRange(abobo.transform.position.x, -5.5f, -4f);
        Assert.True(abobo.transform.position.y < 0.1f);

        Assert.True(BossTests.RunUntil(() => abobo.Fsm.IsCurrentState<EnemyPickupObject>(), 300));
        Assert.IsType<AboboStage_BigRockObject>(abobo.PickupObject);
        Assert.False(rock.IsOn());
        // AttachPickup and ThrowPickup are his animation events, called directly here.
        abobo.AttachPickup();
        Assert.True(BossTests.RunUntil(() => abobo.Fsm.IsCurrentState<EnemyObjectThrow>(), 300));
        // Re-read after the debris hit, so the check below counts only the thrown rock.
        stamina = kyoko.Stamina;
        abobo.ThrowPickup();
        Assert.Null(abobo.PickupObject);
        Assert.True(BossTests.RunUntil(() => kyoko.Stamina < stamina, 120));
        // The big rock's held and thrown damage are the same 50, and the baseline was taken just
        // before the throw, so the loss is this rock alone.
        Assert.Equal(stamina - 50, kyoko.Stamina);
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerGetHit>());
        _fight.Done();
    }

    // A big rock comes down a short walk from Abobo: he walks to it (no super jump), picks it up (his pickup animation
    // attaches it), holds it ready to throw and throws it (his throw animation lets go): it leaves his hands.
    [Fact]
    public void AboboWalksToANearRockPicksItUpAndThrowsIt()
    {
        AboboEntity abobo = _fight.Fight<AboboEntity>("Abobo", 1000, new[] { 66f, 33f }, (prefab, boss) =>
        {
            BossTests.AboboParts(prefab, boss);
            AboboHands(prefab, boss);
            boss.EntityPhysics.Drag = new Vector3(10f, 0f, 10f); // his body stops when he stops walking
        });
        // The room's ceiling: one place a big rock falls on, a few steps to his right.
        AboboRock rock = CeilingRock(BigRockForAbobo());
        AboboRockFallLocation place = new GameObject("RockFallLocation").AddComponent<AboboRockFallLocation>();
        place.transform.position = new Vector3(7.5f, 0f, -2f);
        abobo.m_DebrisController.m_AllRockToDrop = new[] { rock };
        abobo.m_DebrisController.m_AllDropLocation = new[] { new AboboDebrisController.ArrayAboboRockFallLocation { m_RockFallLocation = new[] { place } } };
        PlayerLoopDriver.Tick(30);
        float start = abobo.transform.position.x;

        abobo.m_DebrisController.Abobo_DropRocks_Version1(); // as his world breaker's slam does once the debris is down
        Assert.True(BossTests.RunUntil(() => abobo.FsmAIBrain.IsCurrentState<AI_Abobo_GoToRock>()));
        Assert.True(BossTests.RunUntil(() => abobo.Fsm.IsCurrentState<EnemyWalk>(), 60));
        bool jumped = false;
        // RunUntil only checks the condition at the end, so the or-assignment records whether the
        // super jump was current on any tick before he reached the pickup state; a jump seen early
        // still fails the next assert.
        Assert.True(BossTests.RunUntil(() => (jumped |= abobo.Fsm.IsCurrentState<Abobo_SuperJumpToRock>()) || abobo.Fsm.IsCurrentState<EnemyPickupObject>()));
        Assert.False(jumped);
        // The rock falls at 7.5, so its near side is at 6.3. He must have walked at least 2.5 from
        // his start and stopped short of 7.
        Assert.InRange(abobo.transform.position.x, start + 2.5f, 7f);
        Assert.False(rock.IsOn());

        abobo.AttachPickup();
        Assert.True(BossTests.RunUntil(() => abobo.FsmAIBrain.IsCurrentState<AI_Abobo_HoldingRockReadyToThrow>(), 120));
        Assert.True(BossTests.RunUntil(() => abobo.Fsm.IsCurrentState<EnemyObjectThrow>(), 120));
        PickupObject thrown = abobo.PickupObject;
        abobo.ThrowPickup();
        Assert.Null(abobo.PickupObject);
        PlayerLoopDriver.Tick(10);
        // The thrown rock must be more than 1 to his left after ten ticks, so it has left his
        // hands rather than staying attached.
        Assert.True(thrown.transform.position.x < abobo.transform.position.x - 1f);
        _fight.Done();
    }

    // Yamada's force field: his special summons three orbs (its animation summons them and sets them spinning) around
    // him; once they have spun a while, his heavy shoots them (its animation readies and fires them): they fly out, and
    // the one sent Kyoko's way hits her and is gone.
    [Fact]
    public void YamadasForceFieldShotsFlyOutAndHitKyoko()
    {
        YamadaEntity yamada = _fight.Fight<YamadaEntity>("Yamada", 1000, new[] { 66f, 33f }, (prefab, boss) =>
        {
            BossTests.YamadaParts(prefab, boss);
            // The field's seven orbs (hidden until summoned) and its three directions (the first to his front).
            YamadaForceFieldObjectCircle field = (YamadaForceFieldObjectCircle)Game.Get(boss, "_yamadaForceFieldObjectCircle");
            field._allSingleObjects = new YamadaForceFieldObject_Single_Damage[7];
            for (int i = 0; i < field._allSingleObjects.Length; i++)
            {
                GameObject orb = BossTests.Child(field.gameObject, "Orb" + i);
                // Orbs start inactive, so after the summon the active count reads exactly the
                // three summoned, not all seven.
                orb.SetActive(false);
                orb.AddComponent<Rigidbody>().isKinematic = true;
                // Gives each orb's Animator an empty controller.
                orb.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
                orb.AddComponent<RalleLio.CollisionShape>();
                orb.AddComponent<Team>().TeamType = TeamType.Enemy;
                GameObject attack = BossTests.Child(orb, "Attack");
                attack.layer = Actors.Attack;
                GameObject defend = BossTests.Child(orb, "Defend");
                defend.layer = Actors.Defense;
                YamadaForceFieldObject_Single_Damage single = orb.AddComponent<YamadaForceFieldObject_Single_Damage>();
                single.CharacterDescription = Actors.Moves("YamadaOrb", Actors.Move("YamadaOrbHit", 40));
                Game.Set(single, "_AttackCollider", Actors.Trigger(attack, new Vector3(0f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 1f)));
                Game.Set(single, "_DefendCollider", Actors.Trigger(defend, new Vector3(0f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0.5f)));
                field._allSingleObjects[i] = single;
            }
            field._Transforms_Directions = new Transform[3];
            // The directions are 120° apart: 90 − 120 = −30, and −30 − 120 = −150.
            float[] angles = { 90f, -30f, -150f };
            for (int i = 0; i < 3; i++)
            {
                field._Transforms_Directions[i] = BossTests.Child(field._TransformToSpin.gameObject, "Direction" + i).transform;
                field._Transforms_Directions[i].localRotation = Quaternion.Euler(0f, angles[i], 0f);
            }
            Game.Set(field, "_ScaleExpand", Vector3.one);
            // Linear 0→1 spin curve, as used for the super jump.
            field._Spin_Curve = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
            field._FiringSpeed = 10f;
            // One second until it may fire; the wait at the CanFireForceField check allows up to
            // 120 ticks.
            boss._ForceField_HowLongUntilFire = 1f;
            // His special summons the field; his heavy shoots it, once it may fire.
            BossTests.MovesFromIdle(boss,
                BossTests.YamadaMove("YamadaForceField", YamadaSpecialMoveDescription.SpecialMove.ForceField),
                BossTests.YamadaMove("YamadaForceField_Shoot", YamadaSpecialMoveDescription.SpecialMove.ForceField_Shoot));
            foreach (MoveDescription stance in boss.CharacterDescription.MovesList)
            {
                // Only stances with a second combo entry get the condition, so a one-entry list
                // never indexes out of range. The shoot then waits until CanFireForceField.
                if (stance.ComboList.Count > 1)
                    stance.ComboList[1].Conditions.Add(ScriptableObject.CreateInstance<Yamada_CanFireForceField_Condition>());
            }
        });
        PlayerLoopDriver.Tick(30);
        Player kyoko = Kyoko;
        kyoko.transform.position = new Vector3(-3f, 0f, -2f);
        YamadaForceFieldObjectCircle field = yamada.GetComponentInChildren<YamadaForceFieldObjectCircle>();

        yamada.ForceAttack(AI_MoveToAttackRange.AttackType.Special);
        Assert.True(BossTests.RunUntil(() => yamada.Fsm.IsCurrentState<YamadaForceField>(), 10));
        yamada._ANIMATION_ForceField_SummonObjects();
        yamada._ANIMATION_ForceField_StartSpin();
        Assert.Equal(3, field.GetNumberOfActiveObjects());
        Assert.True(BossTests.RunUntil(() => yamada.Fsm.IsCurrentState<EnemyIdle>()));
        Assert.True(BossTests.RunUntil(() => yamada.CanFireForceField(), 120));

        int stamina = kyoko.Stamina;
        yamada.ForceAttack(AI_MoveToAttackRange.AttackType.Heavy);
        Assert.True(BossTests.RunUntil(() => yamada.Fsm.IsCurrentState<YamadaForceField_Shoot>(), 10));
        yamada._ANIMATION_ForceField_ReadyToFire();
        PlayerLoopDriver.Tick(10);
        // Kyoko in the line of the orb in front of him.
        kyoko.transform.position = new Vector3(-3f, 0f, field._TransformOriginPosition.position.z);
        yamada._ANIMATION_ForceField_Fire();
        Assert.True(BossTests.RunUntil(() => kyoko.Stamina < stamina, 120));
        // 40 is the damage of the orb's only move, YamadaOrbHit.
        Assert.Equal(stamina - 40, kyoko.Stamina);
        // Three orbs were summoned; the one that hit her is gone, leaving two.
        Assert.Equal(2, field.GetNumberOfActiveObjects());
        // The two remaining orbs fly on until the field goes inactive; 600 ticks bounds that.
        Assert.True(BossTests.RunUntil(() => !field.IsCurrentlyActive(), 600));
        _fight.Done();
    }

    // Cornered at the room's left end while facing it, Abobo super-jumps out (the room's jump spot there sets him off):
    // his run-up, off the ground high over the room, down on the far side, and then he walks back at Kyoko.
    [Fact]
    public void AboboSuperJumpsOutOfTheCornerAndComesBack()
    {
        AboboEntity abobo = _fight.Fight<AboboEntity>("Abobo", 1000, new[] { 66f, 33f }, (prefab, boss) =>
        {
            BossTests.AboboParts(prefab, boss);
            // Gravity brings him back down after the jump. He must pass y 5 and be grounded again
            // within the waits below.
            boss.EntityPhysics.Gravity = new Vector3(0f, -9.8f, 0f);
            boss.EntityPhysics.GravityScale = 5f;
        });
        GameObject corner = new GameObject("AboboSuperJumpLocation");
        corner.transform.position = new Vector3(-6f, 0f, -2f);
        BoxCollider area = corner.AddComponent<BoxCollider>();
        area.isTrigger = true;
        area.size = new Vector3(2f, 4f, 10f);
        AboboSuperJumpLocation spot = corner.AddComponent<AboboSuperJumpLocation>();
        spot.mDirection = 1;
        // He jumps toward +x, but only while facing −x, toward the left wall.
        spot.mPerformWhenFacing = -1;
        spot.mAboboEntity = abobo;
        spot.mAboboCollider = abobo.GetComponent<Collider>();
        PlayerLoopDriver.Tick(30);
        // Kyoko stands beyond him at −7.5, so he faces the corner. His start at −5.5 lies inside
        // the trigger, which spans x −7 to −5.
        Kyoko.transform.position = new Vector3(-7.5f, 0f, -2f);
        abobo.transform.position = new Vector3(-5.5f, 0f, -2f);

        Assert.True(BossTests.RunUntil(() => abobo.Fsm.IsCurrentState<EnemySuperJumpStart>(), 60));
        Assert.True(abobo.IsSuperJump());
        Assert.True(BossTests.RunUntil(() => abobo.Fsm.IsCurrentState<EnemyJump>(), 120));
        Assert.True(BossTests.RunUntil(() => abobo.transform.position.y > 5f, 60));
        Assert.True(BossTests.RunUntil(() => abobo.Fsm.IsCurrentState<EnemySuperJumpEnd>(), 120));
        Assert.True(abobo.IsGrounded);
        float landed = abobo.transform.position.x;
        // Landing past −3 puts him at least 2 beyond the corner trigger's right edge.
        Assert.True(landed > -3f);
        Assert.True(BossTests.RunUntil(() => abobo.Fsm.IsCurrentState<EnemyWalk>(), 120));
        PlayerLoopDriver.Tick(30);
        // Walking back means facing Kyoko at −7.5, so x must fall while he walks.
        Assert.Equal(-1, abobo.Facing.FacingSign);
        Assert.True(abobo.transform.position.x < landed - 0.5f);
        _fight.Done();
    }
}
