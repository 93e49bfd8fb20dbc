/*
 * Drives a boss's teleport and landing attacks as a set of state-machine states, each moving to
 * the next through ChangeState once its animation or timer completes. The teleport-out states move
 * the entity and hand off to a matching teleport-in state, and every teleport-in path ends by
 * setting the "YamadaTKAttack" move and entering EnemyAttack. The phase-3 chain runs out3, in3,
 * out2, in2, then the attack. The landing attack runs Start, which hovers above a player, then
 * Falling, which drops at a fixed speed, then Landed, which returns to EnemyIdle. Gravity and air
 * control are switched off and restored across the Start, Falling and Landed exits.
 */
using UnityEngine;

namespace VALLARIA
{
    public class YamadaState : EnemyStates
    {
        /// <summary>
        /// Casts Owner on every access, so these states need an owner that is a YamadaEntity; any
        /// other owner gives null and the first member access throws.
        /// </summary>
        protected YamadaEntity Enemy { get { return Owner as YamadaEntity; } }
    }

    public class YamadaTeleportOut_Normal : YamadaState
    {
        /// <summary>
        /// Keeps FinishTeleportOutCallback to one run per entry, because OnFixedUpdate keeps firing
        /// on every step after the animation finishes.
        /// </summary>
        bool bFinish;

        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "TeleportOut_Normal";
            }
        }

        public override void OnEnter()
        {
            Debug.Log("Teleport Out Normal");
            base.OnEnter();

            // Cleared on each entry so every visit to this state can teleport once.
            bFinish = false;
        }

        /// <summary>
        /// Waits for the teleport-out animation to end, then moves the entity once and leaves the
        /// state.
        /// </summary>
        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished())
            {
                return;
            }

            if(bFinish)
            {
                return;
            }

            FinishTeleportOutCallback();
        }

        protected Vector3 whereToTeleportTo;

        protected Vector3 WhereToLand_Teleport(float fDistanceAwayX)
        {
            return Enemy.WhereToLand_Teleport(fDistanceAwayX);
        }

        protected bool CanTeleportTo(Vector3 inPosition)
        {
            return Enemy.CanTeleportTo(inPosition);
        }

        /// <summary>
        /// Asks the entity for a landing point using _Teleport_XDistanceAway_Normal, moves the
        /// transform there, then calls TeleportAction so subclasses choose which teleport-in state
        /// follows.
        /// </summary>
        protected void FinishTeleportOutCallback()
        {
            if (bFinish)
            {
                return;
            }

            Vector3 tPositionToTeleport;
            bool bTeleportResult = false;

            tPositionToTeleport = WhereToLand_Teleport(Enemy._Teleport_XDistanceAway_Normal);
            bTeleportResult = CanTeleportTo(tPositionToTeleport);

            bTeleportResult = true;

            if (bTeleportResult)
            {
                Enemy.transform.position = tPositionToTeleport;
                TeleportAction();                
            }
            else
            {
                ChangeState<YamadaSuperHeroLandingAttack_Start >(100);
            }

            bFinish = true;
        }

        /// <summary>
        /// Hook for subclasses; the normal variant continues into the normal teleport-in.
        /// </summary>
        protected virtual void TeleportAction()
        {
            ChangeState<YamadaTeleportIn_Normal>();
        }
    }

    /// <summary>
    /// Same teleport-out flow with its own animation, continuing into the phase-2 teleport-in.
    /// </summary>
    public class YamadaTeleportOut_To_TK_Attack_Phase2 : YamadaTeleportOut_Normal
    {
        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "TeleportOut_To_TK_Attack_Phase2";
            }
        }


        public override void OnEnter()
        {
            base.OnEnter();
            Debug.Log("Teleport Out 2");
        }

        protected override void TeleportAction()
        {
            ChangeState<YamadaTeleportIn_To_TK_Attack_Phase2>();
        }
    }

    /// <summary>
    /// Same teleport-out flow with its own animation, continuing into the phase-3 teleport-in.
    /// </summary>
    public class YamadaTeleportOut_To_TK_Attack_Phase3 : YamadaTeleportOut_Normal
    {
        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "TeleportOut_To_TK_Attack_Phase3";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            Debug.Log("Teleport Out 3");
        }

        protected override void TeleportAction()
        {
            ChangeState<YamadaTeleportIn_To_TK_Attack_Phase3>();
        }
    }

    public class YamadaTeleportIn_Normal : YamadaState
    {
        /// <summary>
        /// Protected so that subclasses can use it as their own once-only guard.
        /// </summary>
        protected bool bFinish;

        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "TeleportIn_Normal";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            Debug.Log("Teleport In Normal");
            bFinish = false;
        }

        /// <summary>
        /// When the animation ends, this sets the TK attack as the current move and then hands
        /// control to EnemyAttack, which acts on CurrentMove.
        /// </summary>
        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished())
            {
                return;
            }

            Enemy.CurrentMove = Enemy.CharacterDescription.Moves["YamadaTKAttack"];
            ChangeState<EnemyAttack>(999);
            bFinish = true;
        }
    }

    public class YamadaTeleportIn_To_TK_Attack_Phase2 : YamadaTeleportIn_Normal
    {
        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "TeleportIn_To_TK_Attack_Phase2";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            Debug.Log("Teleport In 2");
        }

        /// <summary>
        /// Same handoff as the base class, but guarded by bFinish so it runs once per entry.
        /// </summary>
        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished())
            {
                return;
            }

            if (bFinish)
            {
                return;
            }

            Enemy.CurrentMove = Enemy.CharacterDescription.Moves["YamadaTKAttack"];
            ChangeState<EnemyAttack>(999);
            bFinish = true;
        }
    }

    public class YamadaTeleportIn_To_TK_Attack_Phase3 : YamadaTeleportIn_Normal
    {
        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "TeleportIn_To_TK_Attack_Phase3";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            Debug.Log("Teleport In 3");
        }

        /// <summary>
        /// Instead of attacking, this returns to the phase-2 teleport-out, so phase 3 makes one
        /// extra teleport round before the TK attack.
        /// </summary>
        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished())
            {
                return;
            }
            ChangeState<YamadaTeleportOut_To_TK_Attack_Phase2>();
        }
    }

    public class YamadaSuperHeroLandingAttack_Start : YamadaState
    {
        /// <summary>
        /// Reset or reloaded in OnEnter, so these initial values only apply until the first entry.
        /// </summary>
        float fTimePassed = 0f;
        float fDelayTime = 2f;

        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "SuperHeroFall";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // The timer restarts on each entry, and the delay comes from the entity's tuning.
            fTimePassed = 0f;

            fDelayTime = Enemy._SuperHeroLanding_DelayBeforeFalling;

            Enemy.ForceAttackOnIdle(AI_MoveToAttackRange.AttackType.None);

            // Snaps the entity to a fixed height above a chosen player before the fall starts.
            Vector3 tPositionToTeleportTo = WhereToLand();
            Enemy.transform.position = tPositionToTeleportTo;

            // With gravity off and zero velocity, the entity hangs still in the air during the
            // delay.
            Enemy.EntityPhysics.ApplyGravity = false;
            Enemy.EntityPhysics.Velocity = Vector3.zero;

            Enemy.SetIsLying(false);

            Enemy.DisableAirControl();
        }

        public override void OnFixedUpdate()
        {
            // Counts time in fixed steps; once the total reaches fDelayTime, which it does at once
            // if the delay is zero or negative, the fall begins.
            fTimePassed += Time.fixedDeltaTime;

            if (fTimePassed >= fDelayTime)
            {
                ChangeState<YamadaSuperHeroLandingAttack_Falling>();
            }
        }

        /// <summary>
        /// Turns gravity back on when leaving this state; Falling's OnEnter turns it off again for
        /// the drop.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();

            Enemy.EntityPhysics.ApplyGravity = true;
        }

        /// <summary>
        /// Targets a random living player, clamped to the play area. If no player is alive, a fixed
        /// fallback point is used. The height is always forced to 12.5.
        /// </summary>
        public Vector3 WhereToLand()
        {
            Player tRandomPlayer = PlayerManager.Instance.GetRandomAlivePlayer();
            if (tRandomPlayer == null)
            {
                Vector3 tBackupWhereToLand;
                tBackupWhereToLand.x = 0.0f;
                tBackupWhereToLand.y = 12.5f;
                tBackupWhereToLand.z = -2.5f;
                return tBackupWhereToLand;
            }

            Vector3 tResult = ClampWithLevel(tRandomPlayer.transform.position);
            tResult.y = 12.5f;

            return tResult;
        }

        /// <summary>
        /// Clamps z into _SuperHeroLanding_ZRange and maps it to an x half-width between the two
        /// ends of _SuperHeroLanding_X_OutwardRange. For example, with a z range of (0,10), an x
        /// range of (5,9) and an input of (12,y,4), z stays 4, the ratio is 0.4, the half-width is
        /// 6.6, and the result is (6.6,y,4). The y value is returned unchanged.
        /// </summary>
        public Vector3 ClampWithLevel(Vector3 inClampFrom)
        {
            float t_XLerp = Mathf.Clamp(inClampFrom.z, Enemy._SuperHeroLanding_ZRange.x, Enemy._SuperHeroLanding_ZRange.y);
            float t_fLerp = Mathf.InverseLerp(Enemy._SuperHeroLanding_ZRange.x, Enemy._SuperHeroLanding_ZRange.y, t_XLerp);
            float t_XBound = Mathf.Lerp(Enemy._SuperHeroLanding_X_OutwardRange.x, Enemy._SuperHeroLanding_X_OutwardRange.y, t_fLerp);

            float t_fXClamp = Mathf.Clamp(inClampFrom.x, -t_XBound, t_XBound);

            inClampFrom.x = t_fXClamp;
            inClampFrom.z = t_XLerp;

            return inClampFrom;
        }
    }

    public class YamadaSuperHeroLandingAttack_Falling : YamadaState
    { 
        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "SuperHeroFall";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            Enemy.EntityPhysics.ApplyGravity = false;
            Enemy.EntityPhysics.Velocity = Vector3.zero;
            // The fall speed is constant because gravity stays off and the velocity is set
            // directly downward.
            Enemy.EntityPhysics.SetVelocityY(-Enemy._SuperHeroLanding_FallSpeed);

            Enemy.DisableAirControl();
        }

        /// <summary>
        /// Checks for ground on every rendered frame rather than on each physics step, and switches
        /// to Landed as soon as the entity is grounded.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();

            if(!Enemy.IsGrounded)
            {
                return;
            }

            ChangeState<YamadaSuperHeroLandingAttack_Landed>(99999);
        }

        /// <summary>
        /// Restores gravity and air control after the fall, whatever state comes next.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();

            Enemy.EntityPhysics.ApplyGravity = true;

            Enemy.EnableAirControl();
        }
    }

    public class YamadaSuperHeroLandingAttack_Landed : YamadaState
    {
        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "LandingAttack";
            }
        }

        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished())
            {
                return;
            }
            ChangeState<EnemyIdle>();
        }

        /// <summary>
        /// Only after a finished landing animation does leaving this state call EnableAirControl
        /// and AttackFinish; if the state is left early, both calls are skipped.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();
            if (!Enemy.IsAnimFinished())
            {
                return;
            }

            Enemy.EnableAirControl();
            Enemy.AttackFinish();
        }
    }

    public class YamadaForceField : YamadaState
    {
        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "ForceField";
            }
        }

        /// <summary>
        /// Calls ForceAttackOnIdle with AttackType.None on entry, as Start does, before the
        /// force-field animation runs.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            Enemy.ForceAttackOnIdle(AI_MoveToAttackRange.AttackType.None);
        }

        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished())
            {
                return;
            }
            ChangeState<EnemyIdle>();
        }

        /// <summary>
        /// Calls AttackFinish only when the animation completed, so an interrupted force field does
        /// not finish the attack.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();
            if (!Enemy.IsAnimFinished())
            {
                return;
            }

            Enemy.AttackFinish();
        }
    }
}
