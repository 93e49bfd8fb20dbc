/*
 * Enemy and boss state classes drive scripted moments: passive idle before a fight, boss defeat,
 * taunting after all players fall, NPC hit reactions, walking in from a door, and wall-hit
 * knockdowns. Each class is a state whose EnterAnim builds the animation name from the entity's
 * ClassName plus a fixed suffix. Most states hand off by calling ChangeState once the animation
 * finishes or a timer runs out, for example passive idle to transition to EnemyIdle, defeat start
 * to defeat loop, and door wait to door walk to idle. Many OnEnter methods set
 * Input.LockStandardButtonPress and toggle the entity's _CanNotGetHit, and the matching OnExit
 * methods clear the hit flag again.
 */
using UnityEngine;

namespace VALLARIA
{
    // Passive Idle
    public class EnemyPassiveIdle_Loop : EnemyStates
    {
        /// <summary>
        /// Seconds spent in this state since OnEnter; it is counted only while the fail-safe is on.
        /// </summary>
        private float fTimeAsIdle = 0.0f;
        /// <summary>
        /// Fail-safe limit in seconds; OnEnter rerolls it to a value between 9 and 11.
        /// </summary>
        private float fFailSafeTimeCount = 10.0f;

        public EnemyPassiveIdle_Loop() : base() { }

        /// <summary>
        /// A positive passive animation index is appended to the name, so index 2 gives ClassName +
        /// "PassiveIdle_Loop2", while index 0 uses the plain name.
        /// </summary>
        protected override string EnterAnim
        {
            get
            {
                string str = Enemy.ClassName + "PassiveIdle_Loop";

                if (Enemy.GetPassiveAnimationIndex() > 0)
                {
                    str += Enemy.GetPassiveAnimationIndex();
                }

                return str;
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            fTimeAsIdle = 0.0f;

            if (Enemy.GetStartAsPassiveIdleAnimation())
            {
            }

            Vector2 vFrameTime = Enemy.GetStartFrameTime();

            // Adds jitter to the 10-second base, so a roll of -0.4 gives 9.6 seconds before the
            // enemy leaves idle on its own.
            if (Enemy._Passive_FailSafeOn)
            {
                fFailSafeTimeCount = 10;
                fFailSafeTimeCount += Random.Range(-1.0f, 1.0f);
            }

            // The enemy cannot be hit while idling passively; OnExit clears this flag.
            Enemy._CanNotGetHit = true;

            Input.LockStandardButtonPress = true;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (Enemy._Passive_FailSafeOn)
            {
                fTimeAsIdle += Time.deltaTime;

                // OnUpdate keeps calling the transition on every frame once the limit is reached,
                // until the state changes.
                if (fTimeAsIdle >= fFailSafeTimeCount)
                {
                    Enemy.TransitionToActiveIdle();
                }
            }
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();
        }

        public override void OnExit()
        {
            base.OnExit();
            Enemy._CanNotGetHit = false;
        }
    }

    public class EnemyPassiveIdle_Transition : EnemyStates
    {
        public EnemyPassiveIdle_Transition() : base() { }

        /// <summary>
        /// Uses the same index suffix rule as the loop state, so the transition animation matches
        /// the idle variant that was playing.
        /// </summary>
        protected override string EnterAnim
        {
            get
            {
                string str = Enemy.ClassName + "PassiveIdle_Transition";

                if (Enemy.GetPassiveAnimationIndex() > 0)
                {
                    str += Enemy.GetPassiveAnimationIndex();
                }

                return str;
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            Input.LockStandardButtonPress = true;
            // Clears the start-as-passive flag, so the entity does not begin in passive idle
            // again.
            Enemy._StartAsPassiveIdle = false;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();
            // Waits for the transition animation to end, then moves to normal idle.
            if (!Enemy.IsAnimFinished()) { return; }
            ChangeState<EnemyIdle>();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }

    public class Boss_DefeatStart : EnemyStates
    {
        public Boss_DefeatStart() : base() { }

        protected override string EnterAnim { get { return Enemy.ClassName + "DefeatStart"; } }

        /// <summary>
        /// Turns every present player toward the boss, freezes the AI of every enemy entity, makes
        /// the players unhittable, and locks button input.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();

            // force player facing
            var player = PlayerManager.Instance.PlayerOne;
            if (player != null)
            {
                // A positive difference means the boss is to the player's right; for a boss at x=5
                // and a player at x=2 it is 3, so the player faces right. A difference of exactly
                // 0 falls through to FaceLeft.
                float distance = Enemy.transform.position.x - player.transform.position.x;
                if (distance > 0)
                {
                    player.Facing.FaceRight();
                }
                else
                {
                    player.Facing.FaceLeft();
                }
            }
            player = PlayerManager.Instance.PlayerTwo;
            if (player != null)
            {
                float distance = Enemy.transform.position.x - player.transform.position.x;
                if (distance > 0)
                {
                    player.Facing.FaceRight();
                }
                else
                {
                    player.Facing.FaceLeft();
                }
            }

            Enemy.bToggle_DoChasingAttack = false;

            // Entities in the enemy team that are not EnemyEnitity give null from the cast and are
            // skipped.
            var currentEnemies = CombatEnitityMainManager.GetInstance().GetListOfCombatEntity(TeamType.Enemy);
            for (int a = 0; a < currentEnemies.Count; ++a)
            {
                var enemyEnitity = currentEnemies[a] as EnemyEnitity;
                if (enemyEnitity != null)
                {
                    enemyEnitity.SetAIChangeState(false);
                }
            }

            // change player state
            var players = CombatEnitityMainManager.GetInstance().GetListOfPlayers(false);
            for (int a = 0; a < players.Count; ++a)
            {
                players[a]._CanNotGetHit = true;
            }

            Input.LockStandardButtonPress = true;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();
            // After the defeat start animation ends, the state moves on to one of the defeat loop
            // states.
            if (!Enemy.IsAnimFinished()) { return; }

            bool bEndByPlayCutScene = true;

            if (bEndByPlayCutScene)
            {
                ChangeState<Boss_DefeatLoop>();
            }
            else
            {
                ChangeState<Boss_DefeatLoop_NoExit>();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }

    // Boss_DefeatLoop
    public class Boss_DefeatLoop : EnemyStates
    {
        /// <summary>
        /// Set once the portrait call has fired, so the countdown and the call run only once.
        /// </summary>
        private bool bPlayPortrat = false;
        /// <summary>
        /// Seconds left before ForcePortraits fires; OnEnter replaces this 3-second default with
        /// the boss's configured value when the entity is a BossBaseEntity.
        /// </summary>
        private float fTimeUntilPlayPortrait = 3.0f;

        public Boss_DefeatLoop() : base() { }

        protected override string EnterAnim { get { return Enemy.ClassName + "DefeatLoop"; } }

        public override void OnEnter()
        {
            base.OnEnter();

            if(Enemy is BossBaseEntity)
            {
                fTimeUntilPlayPortrait = ((BossBaseEntity)Enemy)._TimeDuringDefeatLoopToPlayExitOutro;
            }

            if (Enemy is SubBossBaseEntity)
            {
                bPlayPortrat = false;
            }

            Input.LockStandardButtonPress = true;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (bPlayPortrat == false)
            {
                // For example, with a configured time of 2 seconds, the portraits are forced on
                // the first frame after 2 seconds of defeat loop have passed.
                fTimeUntilPlayPortrait -= Time.deltaTime;

                if(fTimeUntilPlayPortrait <= 0)
                {
                    bPlayPortrat = true;
                    Singleton<UI_BossFightAnnouncer>.instance.ForcePortraits();
                }
            }

        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }

    // Boss_DefeatLoop_NoExit
    public class Boss_DefeatLoop_NoExit : EnemyStates
    {
        private bool bPlayPortrat = false;
        private float fTimeUntilPlayPortrait = 3.0f;

        public Boss_DefeatLoop_NoExit() : base() { }

        protected override string EnterAnim { get { return Enemy.ClassName + "DefeatLoop"; } }

        /// <summary>
        /// Uses the same countdown as Boss_DefeatLoop, but when it runs out it only sets the flag
        /// and forces no portraits.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();

            if (Enemy is BossBaseEntity)
            {
                fTimeUntilPlayPortrait = ((BossBaseEntity)Enemy)._TimeDuringDefeatLoopToPlayExitOutro;
            }

            Input.LockStandardButtonPress = true;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (bPlayPortrat == false)
            {
                fTimeUntilPlayPortrait -= Time.deltaTime;

                if (fTimeUntilPlayPortrait <= 0)
                {
                    bPlayPortrat = true;
                }
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }

    public class BossTauntAfterAllPlayerDeath : EnemyStates
    {
        public BossTauntAfterAllPlayerDeath() : base() { }

        protected override string EnterAnim { get { return Enemy.ClassName + "TauntAfterAllPlayerDeath_Start"; } }

        public override void OnEnter()
        {
            base.OnEnter();
            Input.LockStandardButtonPress = true;
        }

        /// <summary>
        /// Stays in the taunt until any player is alive again, then gives control back to the AI
        /// and returns to idle.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();
            if (PlayerManager.Instance.GetRandomAlivePlayer() != null)
            {
                Enemy.SetAIChangeState(true);
                ChangeState<EnemyIdle>();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }

    public class BossPostBattle : EnemyStates
    {
        public BossPostBattle() : base() { }

        protected override string EnterAnim { get { return Enemy.ClassName + "PostBattle"; } }

        public override void OnEnter()
        {
            base.OnEnter();
            Input.LockStandardButtonPress = true;
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }

    // NPC_HitReaction
    public class NPCHitReaction : EnemyStates
    {
        public NPCHitReaction() : base() { }

        protected override string EnterAnim { get { return Enemy.ClassName + "HitReaction"; } }

        public override void OnEnter()
        {
            base.OnEnter();
            Input.LockStandardButtonPress = true;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
        }

        /// <summary>
        /// Returns to idle only after the hit reaction animation has finished.
        /// </summary>
        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();
            if (!Enemy.IsAnimFinished()) return;
            ChangeState<EnemyIdle>();
        }

        public override void OnExit()
        {
            base.OnExit();

            ForceFacing();
        }

        /// <summary>
        /// A nonzero _ForceFacingOnIdle is passed on as a facing sign; zero leaves the facing as it
        /// is.
        /// </summary>
        private void ForceFacing()
        {
            if (Enemy._ForceFacingOnIdle != 0)
            {
                Enemy.Facing.SetFacingFromSign(Enemy._ForceFacingOnIdle);
            }
        }
    }

    // EnemySpawnFromDoor_Wait
    public class EnemySpawnFromDoor_Wait : EnemyStates
    {
        /// <summary>
        /// Countdown in seconds, seeded from WaitBeforeMovingStart; when it reaches zero or below
        /// the walk begins.
        /// </summary>
        private float fWaitTime = 0f;

        public EnemySpawnFromDoor_Wait() : base() { }

        /// <summary>
        /// An enemy carrying a pickup plays the carry idle for a heavy or light object instead of
        /// the normal idle.
        /// </summary>
        protected override string EnterAnim
        {
            get
            {
                if (Enemy.IsCarryingPickupObject())
                {
                    return Enemy.ClassName + (Enemy.PickupObject.IsHeavy ? "Heavy" : "Light") + "ObjectCarryIdle";
                }
                return Enemy.ClassName + "Idle";
            }
        }

        protected override string EnterAnim_Weapon { get { return "Idle"; } }

        /// <summary>
        /// Blocks AI state changes and hits during the door wait, and sets the facing rule from the
        /// entry direction: sideways entries face the way they move, vertical entries track the
        /// target.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            Enemy.bEnableAIChangeState = false;

            Enemy._CanNotGetHit = true;
            fWaitTime = Enemy.WaitBeforeMovingStart;

            switch (Enemy._HowToMoveAtSpawn)
            {
                case CombatEnitityMainManager.HowToEnter.MoveRight:
                    Enemy._AlwaysFaceTarget = false;
                    Enemy.Facing.FaceRight();
                    break;
                case CombatEnitityMainManager.HowToEnter.MoveLeft:
                    Enemy._AlwaysFaceTarget = false;
                    Enemy.Facing.FaceLeft();
                    break;
                case CombatEnitityMainManager.HowToEnter.MoveDown:
                    Enemy._AlwaysFaceTarget = true;
                    Enemy.SetFacingFromTarget();
                    break;
                case CombatEnitityMainManager.HowToEnter.MoveUp:
                    Enemy._AlwaysFaceTarget = true;
                    Enemy.SetFacingFromTarget();
                    break;
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Faces the target on every frame for all entry directions, including sideways ones,
            // while waiting.
            Enemy.SetFacingFromTarget();

            fWaitTime -= Time.deltaTime;
            if (fWaitTime <= 0)
            {
                ChangeState<EnemySpawnFromDoor_Walk>();
            }
        }

        /// <summary>
        /// Restores the defaults, so the AI, targeting and hit detection work again after the wait,
        /// whichever state comes next.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();
            Enemy._AlwaysFaceTarget = true;
            Enemy.bEnableAIChangeState = true;

            Enemy._CanNotGetHit = false;
        }
    }

    // EnemySpawnFromDoor_Walk
    public class EnemySpawnFromDoor_Walk : EnemyStates
    {
        private Vector3 vec3_start = Vector3.zero;
        private Vector3 vec3_end = Vector3.zero;

        /// <summary>
        /// Distance in world units the enemy covers while walking in from the door.
        /// </summary>
        private float fHowAway = 1.0f;
        /// <summary>
        /// Lerp progress from 0 at the door to 1 at the end point.
        /// </summary>
        private float fCurrentTime = 0.0f;
        private float fDuration = 1.5f;
        private float fSpeed = 1.0f;

        public EnemySpawnFromDoor_Walk() : base() { }

        protected override string EnterAnim
        {
            get
            {
                if (Enemy.IsCarryingPickupObject())
                {
                    return Enemy.ClassName + (Enemy.PickupObject.IsHeavy ? "Heavy" : "Light") + "ObjectCarryWalk";
                }
                return Enemy.ClassName + "Walk";
            }
        }

        protected override string EnterAnim_Weapon { get { return "Walk"; } }

        /// <summary>
        /// The end point is the start moved by fHowAway on z for MoveDown and MoveUp and on x for
        /// MoveLeft and MoveRight; any other entry value leaves the start and end equal.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            Enemy.bEnableAIChangeState = false;

            Enemy._CanNotGetHit = true;

            vec3_start = Enemy.transform.position;
            vec3_end = Enemy.transform.position;

            switch (Enemy._HowToMoveAtSpawn)
            {
                case CombatEnitityMainManager.HowToEnter.MoveDown:
                    Enemy._AlwaysFaceTarget = true;
                    Enemy.SetFacingFromTarget();
                    vec3_end.z -= fHowAway;
                    break;
                case CombatEnitityMainManager.HowToEnter.MoveUp:
                    Enemy._AlwaysFaceTarget = true;
                    Enemy.SetFacingFromTarget();
                    vec3_end.z += fHowAway;
                    break;
                case CombatEnitityMainManager.HowToEnter.MoveLeft:
                    Enemy._AlwaysFaceTarget = false;
                    vec3_end.x -= fHowAway;
                    break;
                case CombatEnitityMainManager.HowToEnter.MoveRight:
                    Enemy._AlwaysFaceTarget = false;
                    vec3_end.x += fHowAway;
                    break;
            }

            // Progress speed per second; a WalkSpeed of 3 gives 2 per second, so progress reaches
            // 1 after 0.5 seconds, or about 25 fixed steps of 0.02 seconds.
            fSpeed = Enemy.WalkSpeed / fDuration;
            fCurrentTime = 0.0f;
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            // Only the enum's default value and MoveUp keep facing the target during the walk.
            if (Enemy._HowToMoveAtSpawn == default(CombatEnitityMainManager.HowToEnter)
                || Enemy._HowToMoveAtSpawn == CombatEnitityMainManager.HowToEnter.MoveUp)
            {
                Enemy.SetFacingFromTarget();
            }

            fCurrentTime += fSpeed * Time.fixedDeltaTime;
            // Vector3.Lerp clamps progress to 1, so an overshoot on the last step still lands
            // exactly on the end point.
            var vNewPos = Vector3.Lerp(vec3_start, vec3_end, fCurrentTime);
            Enemy.transform.position = vNewPos;

            if (fCurrentTime >= 1)
            {
                if (Enemy.IsCarryingPickupObject())
                {
                    ChangeState<EnemyObjectCarryIdle>();
                }
                else
                {
                    ChangeState<EnemyIdle>();
                }
            }
        }

        /// <summary>
        /// Besides restoring the flags, it sends the enemy after a target based on its attack-by
        /// index and resets its colliders by tag.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();
            Enemy._AlwaysFaceTarget = true;
            Enemy.bEnableAIChangeState = true;

            Enemy._CanNotGetHit = false;

            Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy();
            Enemy.SetColliderByTag();
        }
    }

    public class EnemyWallHitIntro : EnemyStates
    {
        /// <summary>
        /// Makes sure the wall knockdown is started only once, because OnFixedUpdate keeps running
        /// after the animation has ended until the knockdown changes the state.
        /// </summary>
        private bool bDone = false;
        public EnemyWallHitIntro() : base() { }

        protected override string EnterAnim { get { return Enemy.ClassName + "WallHit"; } }

        public override void OnEnter()
        {
            base.OnEnter();

            // Stops further wall bounces and freezes vertical motion and air control, so the enemy
            // stays pinned against the wall during the animation.
            Enemy._CanWallBounce = false;
            Enemy.EntityPhysics.ApplyGravity = false;
            Enemy.EntityPhysics.SetVelocityY(0);
            Enemy.DisableAirControl();

            // Only heavy carried objects are dropped; a light object stays held.
            if (Enemy.IsCarryingHeavyPickupObject())
            {
                Enemy.DropPickupObject();
            }

            Input.LockStandardButtonPress = true;

            bDone = false;

            Enemy.PlayWallHitVFX();
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();
            if (!Enemy.IsAnimFinished())
            {
                return;
            }

            if (bDone)
            {
                return;
            }

            bDone = true;
            // DoKnockdown by wall
            Enemy.DoWallKnockdown();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }

}
