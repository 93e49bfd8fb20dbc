/*
 * Runs a boss angel as a set of states. Each state picks its animation through EnterAnim: when
 * Enemy._IndexOfWhichAngel is 0 it prefixes Enemy.ClassName, and otherwise it uses a fixed
 * "MamiAngel" clip name. Movement states save the start position on enter and advance a 0-to-1
 * fraction by elapsed time times the reciprocal of a configured duration, then lerp toward a
 * target. Normal flow goes GoToLocation, then WaitAtLocation, then Enemy.FindNextMove. Hits lead
 * to GetHit or GetHit_Fly, which resume moving or, when the main boss's Stamina is 0 or less,
 * switch to GoBackIntoBody. The states share data through Enemy fields such as _CanNotGetHit,
 * addingVelocityPerFrame and _GoToLocation_EndPos, and several block hits on the lying-down main
 * boss while they run.
 */
using UnityEngine;
using VALLARIA;

namespace VALLARIA
{
    /// <summary>
    /// Raises the angel straight up from where it stands to y = 2.5 over Enemy._SpawnDuration
    /// seconds, then asks the main boss entity to FinishFakeDying. It is driven from OnUpdate with
    /// frame time and sets transform.position directly, unlike the physics-step states below.
    /// </summary>
    public class HAMAngel_Spawn : HasabeAndMamiAngelState
    {
        public float fStartTimePercentage = 0.1f;
        private float currentPercentage;
        private float fSpeed;

        private Vector3 _StartPos;
        private Vector3 _EndPos;

        /// <summary>
        /// Once set, OnUpdate returns before base.OnUpdate, so FinishFakeDying is called a single
        /// time and no further updates run in this state.
        /// </summary>
        private bool bFinish = false;

        protected override string EnterAnim
        {
            get
            {
                if (Enemy._IndexOfWhichAngel == 0)
                {
                    return Enemy.ClassName + "AngelMove";
                }

                // Mami
                return "MamiAngelMove";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            
            bFinish = false;

            // The angel cannot be hit while spawning; this state never clears the flag, and the
            // laser states set it back to false.
            Enemy._CanNotGetHit = true;

            // Fraction gained per second: a _SpawnDuration of 2 gives 0.5, so the rise takes about
            // 2 seconds; a zero duration gives infinity in float math, and the move finishes on
            // the first update.
            fSpeed = 1f / Enemy._SpawnDuration;

            currentPercentage = 0f;

            // Only y is replaced, so x and z are kept: a start of (1, 0, -3) ends at (1, 2.5, -3).
            _EndPos = _StartPos = Enemy.transform.position;
            _EndPos.y = 2.5f;

            SetPosition();
        }

        public override void OnUpdate()
        {
            if (bFinish)
            {
                return;
            }
            
            base.OnUpdate();

            // The fraction can pass 1 on the last frame; Lerp clamps it, so the angel still stops
            // exactly at _EndPos.
            currentPercentage += fSpeed * Time.deltaTime;
                        
            SetPosition();

            // This check comes after SetPosition, so the final position is applied before the boss
            // is told the spawn is done.
            if (currentPercentage >= 1f)
            {
                Enemy._theMainBossEntity.FinishFakeDying();
                bFinish = true;
            }
        }

        // Private:
        private void SetPosition()
        {
            Vector3 v = Vector3.Lerp(_StartPos, _EndPos, currentPercentage);
            Enemy.transform.position = v;
        }
    }
    
    /// <summary>
    /// Glides the angel, through Rigidbody.MovePosition in physics steps, from where it stood on
    /// entry to Enemy._GoToLocation_EndPos, and then switches to waiting.
    /// </summary>
    public class HAMAngel_GoToLocation : HasabeAndMamiAngelState
    {
        private Vector3 _StartPos;
        private float fCurrentTime;

        private float fSpeed = 0.1f;

        protected override string EnterAnim
        {
            get
            {
                if (Enemy._IndexOfWhichAngel == 0)
                {
                    return Enemy.ClassName + "Idle";
                }

                // Mami
                return "MamiAngelIdle";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // With _MoveDuration 1.5 the speed is about 0.667, so with a 0.02 s fixed step the
            // fraction rises about 0.0133 per step and arrives after about 75 steps.
            fSpeed = 1f / Enemy._MoveDuration;
            
            // The start point and timer are reset on every entry, so re-entering restarts the
            // glide from the current position.
            DoStartToNewLocation();
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            fCurrentTime += Time.fixedDeltaTime * fSpeed;

            MoveToLocation();

            if (fCurrentTime >= 1f)
            {
                this.ChangeState<HAMAngel_WaitAtLocation>(-1);
            }
        }

        // Private:
        private void DoStartToNewLocation()
        {
            _StartPos = Enemy.transform.position;
            fCurrentTime = 0f;
        }
        private void MoveToLocation()
        {
            // The target is read on every step, so a change to _GoToLocation_EndPos during the
            // glide bends the path toward the new point.
            Vector3 v = Vector3.Lerp(_StartPos, Enemy._GoToLocation_EndPos, fCurrentTime);
            Enemy.Rigidbody.MovePosition(v);
        }
        
        public override void OnExit()
        {
            base.OnExit();
        }
    }

    /// <summary>
    /// Counts physics time up to Enemy._WaitAtLocation and then asks the enemy to choose its next
    /// move. This state makes no transition itself; leaving it depends on what FindNextMove does.
    /// </summary>
    public class HAMAngel_WaitAtLocation : HasabeAndMamiAngelState
    {
        private float currentTime;
        /// <summary>
        /// Keeps FindNextMove to a single call even if the state is still active on later steps.
        /// </summary>
        private bool bDone;
        /// <summary>
        /// The default of 3 is replaced on every entry by Enemy._WaitAtLocation.
        /// </summary>
        private float waitTime = 3f;

        protected override string EnterAnim
        {
            get
            {
                if (Enemy._IndexOfWhichAngel == 0)
                {
                    return Enemy.ClassName + "Idle";
                }

                // Mami
                return "MamiAngelIdle";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            waitTime = Enemy._WaitAtLocation;
            currentTime = 0f;
            bDone = false;
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            currentTime += Time.fixedDeltaTime;

            if (currentTime >= waitTime && !bDone)
            {
                Enemy.FindNextMove();
                bDone = true;
            }
        }
    }

    /// <summary>
    /// Short ground knockback: pushes the angel sideways while the hurt animation plays, then
    /// decides between relocating and returning to the body.
    /// </summary>
    public class HAMAngel_GetHit : HasabeAndMamiAngelState
    {
        protected override string EnterAnim
        {
            get
            {
                if (Enemy._IndexOfWhichAngel == 0)
                {
                    return Enemy.ClassName + "Hurt";
                }

                // Mami
                return "MamiAngelHurt";
            }
        }

        private int _direction;
        private float fSpeed = 1f;

        public override void OnEnter()
        {
            base.OnEnter();

            // Existing motion is cleared so the knockback starts from rest.
            Enemy.EntityPhysics.Velocity = Vector3.zero;
            Enemy.addingVelocityPerFrame = Vector3.zero;
            
            _direction = Enemy._DoHitReactionDirection;
            
            // A direction of -1 faces right, and any other value faces left.
            if (_direction == -1)
            {
                Enemy.Facing.FaceRight();
            }
            else
            {
                Enemy.Facing.FaceLeft();
            }

            // While the angel is hurt, the lying-down main boss cannot be hit; OnExit turns this
            // back on.
            Enemy._theMainBossEntity.Set_CanHitLieDownDeadBoss(false);
            Enemy.PlayGetHitSounds();
        }

        public override void OnFixedUpdate()
        {
            // This is rewritten on every physics step until the animation ends: with direction -1
            // and fSpeed 1 the added x velocity is -1.
            Enemy.addingVelocityPerFrame.x = fSpeed * _direction;
            
            if (!Enemy.IsAnimFinished())
            {
                return;
            }

            // Stamina belongs to the main boss entity, not the angel; at 0 or below the angel
            // heads back into the body.
            if (Enemy._theMainBossEntity.Stamina <= 0)
            {
                this.ChangeState<HAMAngel_GoBackIntoBody>(99999);
            }
            else
            {
                Enemy.FindAndGoToLocation();
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            Enemy.EntityPhysics.Velocity = Vector3.zero;
            Enemy.addingVelocityPerFrame = Vector3.zero;
            
            Enemy._theMainBossEntity.Set_CanHitLieDownDeadBoss(true);
        }
    }
    
    /// <summary>
    /// Airborne knockback along both x and z. The angel moves at a constant speed for
    /// _Angel_HurtDuration seconds, then slows on each axis until either speed reaches zero, and
    /// then goes back to the body or waits.
    /// </summary>
    public class HAMAngel_GetHit_Fly : HasabeAndMamiAngelState
    {
        protected override string EnterAnim
        {
            get
            {
                if (Enemy._IndexOfWhichAngel == 0)
                {
                    return Enemy.ClassName + "Hurt";
                }

                // Mami
                return "MamiAngelHurt";
            }
        }

        private int _directionX;
        private float fCurrentTime;
        private float fSpeedX = 1f;
        private float fSpeedZ = 1f;

        public override void OnEnter()
        {
            base.OnEnter();

            Enemy.EntityPhysics.Velocity = Vector3.zero;
            Enemy.addingVelocityPerFrame = Vector3.zero;
            
            _directionX = Enemy._DoHitReactionDirection;
            
            // Drag is turned off so the per-frame push is not damped during the flight; OnExit
            // turns it back on.
            Enemy._DoNotApplyDragWhenAddingVelocityPerFrame = true;

            if (_directionX == -1)
            {
                Enemy.Facing.FaceRight();
            }
            else
            {
                Enemy.Facing.FaceLeft();
            }

            // The chosen directions are stored on Enemy, and OnFixedUpdate reads them from there
            // on each step.
            Enemy._Angel_HurtDIR_X = _directionX;
            
            // check where the z postiion is
            if (Enemy.transform.position.z < -3d)
            {
                // The z push depends on depth: at z = -4 the angel flies toward +z, and at z = 0
                // toward -z.
                Enemy._Angel_HurtDIR_Z = 1f;
            }
            else
            {
                Enemy._Angel_HurtDIR_Z = -1f;
            }

            Enemy._theMainBossEntity.Set_CanHitLieDownDeadBoss(false);
            
            fCurrentTime = 0f;
            fSpeedX = Enemy._Angel_Speed_X;
            fSpeedZ = Enemy._Angel_Speed_Z;
            
            Enemy.PlayGetHitSounds();
        }

        public override void OnFixedUpdate()
        {
            // Velocity is zeroed on each step, so only addingVelocityPerFrame moves the angel
            // here.
            Enemy.EntityPhysics.Velocity = Vector3.zero;

            Enemy.addingVelocityPerFrame.x = fSpeedX * Enemy._Angel_HurtDIR_X;
            Enemy.addingVelocityPerFrame.z = fSpeedZ * Enemy._Angel_HurtDIR_Z;
                        
            // Facing follows the sign of the x push; a zero push faces left.
            if (Enemy.addingVelocityPerFrame.x < 0f)
            {
                Enemy.Facing.FaceRight();
            }
            else
            {
                Enemy.Facing.FaceLeft();
            }

            fCurrentTime += Time.fixedDeltaTime;
            
            if (fCurrentTime < Enemy._Angel_HurtDuration)
            {
                return;
            }

            // Example: fSpeedX 4 with _Angel_Deceleration_X 8 and a 0.02 s step loses 0.16 per
            // step and reaches 0 after 25 steps, about 0.5 s.
            fSpeedX -= Enemy._Angel_Deceleration_X * Time.fixedDeltaTime;
            fSpeedZ -= Enemy._Angel_Deceleration_Z * Time.fixedDeltaTime;
            
            if (fSpeedX < 0f)
            {
                fSpeedX = 0f;
            }
            if (fSpeedZ < 0f)
            {
                fSpeedZ = 0f;
            }
            
            // The state ends as soon as either axis reaches zero, so the other axis may still have
            // speed left; OnExit clears the added velocity.
            if (fSpeedX > 0f && fSpeedZ > 0f) // Still slowing down
            {
                return;
            }

            if (Enemy._theMainBossEntity.Stamina <= 0)
            {
                this.ChangeState<HAMAngel_GoBackIntoBody>(99999);
            }
            else
            {
                // This state passes 1 to ResetCurrentMoveCount, while the laser states pass 0.
                Enemy.ResetCurrentMoveCount(1);
                this.ChangeState<HAMAngel_WaitAtLocation>(-1);
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            Enemy.EntityPhysics.Velocity = Vector3.zero;
            Enemy.addingVelocityPerFrame = Vector3.zero;
            
            Enemy._theMainBossEntity.Set_CanHitLieDownDeadBoss(true);

            // Drag is restored before the position clamp below.
            Enemy._DoNotApplyDragWhenAddingVelocityPerFrame = false;
            
            // Do a clamp in case something goes too far off the level...
            Enemy.transform.position = Helper_Level.ClampWithLevel(
                Enemy.transform.position,
                new Vector2(-4f, -2f),
                new Vector2(-3.6f, 3.6f),
                new Vector2(-5f, 5f));
        }
    }
    
    /// <summary>
    /// Flies the defeated angel to Enemy._GoToLocation_EndPos over _FlyToBodyLocation_Dead seconds.
    /// When the fraction reaches 1, it calls AngelReenterBody on the main boss entity.
    /// </summary>
    public class HAMAngel_GoBackIntoBody : HasabeAndMamiAngelState
    {
        protected override string EnterAnim
        {
            get
            {
                if (Enemy._IndexOfWhichAngel == 0)
                {
                    return Enemy.ClassName + "Dead";
                }

                // Mami
                return "MamiAngelDead";
            }
        }

        private Vector3 _StartPos;
        private float fCurrentTime;

        private float fSpeed = 0.1f;

        public override void OnEnter()
        {
            base.OnEnter();

            // With _FlyToBodyLocation_Dead 0.5, the speed is 2, so the fraction reaches 1 after
            // about 0.5 s of physics time.
            fSpeed = 1f / Enemy._FlyToBodyLocation_Dead;
            
            DoStartToNewLocation();

            // The angel cannot be hit while flying back; nothing in this state clears the flag.
            Enemy._CanNotGetHit = true;
            
            // This sets the global game speed to normal, which affects every scaled timer and not
            // only this angel.
            Time.timeScale = 1f;

            Enemy._theMainBossEntity.Set_CanHitLieDownDeadBoss(false);
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            fCurrentTime += Time.fixedDeltaTime * fSpeed;

            MoveToLocation();

            if (fCurrentTime >= 1f)
            {
                Enemy._theMainBossEntity.AngelReenterBody();
            }
        }

        // Private:
        private void DoStartToNewLocation()
        {
            _StartPos = Enemy.transform.position;
            fCurrentTime = 0f;
        }
        private void MoveToLocation()
        {
            Vector3 v = Vector3.Lerp(_StartPos, Enemy._GoToLocation_EndPos, fCurrentTime);
            Enemy.Rigidbody.MovePosition(v);
        }
    }

    /// <summary>
    /// Plays the eye-laser animation with the angel hittable. When the animation ends, it resets
    /// the move count and switches to waiting.
    /// </summary>
    public class HAMAngel_FireLaserEyes : HasabeAndMamiAngelState
    {
        protected override string EnterAnim
        {
            get
            {
                if (Enemy._IndexOfWhichAngel == 0)
                {
                    return Enemy.ClassName + "LaserEyes";
                }

                // Mami
                return "MamiAngelLaserEyes";
            }
        }

        /// <summary>
        /// Stops a second ChangeState call on later steps before the switch takes effect.
        /// </summary>
        private bool bChanging;

        public override void OnEnter()
        {
            base.OnEnter();

            bChanging = false;
            Enemy._CanNotGetHit = false;
            
            Enemy._theMainBossEntity.Set_CanHitLieDownDeadBoss(false);
        }

        public override void OnFixedUpdate()
        {
            if (bChanging)
            {
                return;
            }

            if (!Enemy.IsAnimFinished())
            {
                return;
            }

            // Finish, return to wait at location
            bChanging = true;

            // Passing 0 here differs from the 1 used after the flying knockback.
            Enemy.ResetCurrentMoveCount(0);

            this.ChangeState<HAMAngel_WaitAtLocation>(-1);
        }

        public override void OnExit()
        {
            base.OnExit();

            Enemy._theMainBossEntity.Set_CanHitLieDownDeadBoss(true);
        }
    }
    
    /// <summary>
    /// First leg of the mouth laser. The main boss sets the angel's target above its body, and the
    /// angel glides there, unhittable, before switching to the firing state.
    /// </summary>
    public class HAMAngel_FireLaserMouth_GoToLocation : HasabeAndMamiAngelState
    {
        private Vector3 _StartPos;
        private float fCurrentTime;

        private float fSpeed = 0.1f;

        protected override string EnterAnim
        {
            get
            {
                if (Enemy._IndexOfWhichAngel == 0)
                {
                    return Enemy.ClassName + "Idle";
                }

                // Mami
                return "MamiAngelIdle";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // The target is set before any movement step, since MoveToLocation reads
            // _GoToLocation_EndPos on each step.
            Enemy._theMainBossEntity.SetAngelGoToLocationToTopOfBody();
            
            fSpeed = 1f / Enemy._FlyToBodyLocation_LaserMouth;
            
            DoStartToNewLocation();

            // The angel is unhittable only during the glide; OnExit makes it hittable again before
            // firing.
            Enemy._CanNotGetHit = true;
            
            Enemy._theMainBossEntity.Set_CanHitLieDownDeadBoss(false);
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            fCurrentTime += Time.fixedDeltaTime * fSpeed;

            MoveToLocation();

            if (fCurrentTime >= 1f)
            {
                // Reaching the target leads straight into firing, with no waiting in between.
                this.ChangeState<HAMAngel_FireLaserMouth>(-1);
            }
        }

        // Private:
        private void DoStartToNewLocation()
        {
            _StartPos = Enemy.transform.position;
            fCurrentTime = 0f;
        }
        private void MoveToLocation()
        {
            Vector3 v = Vector3.Lerp(_StartPos, Enemy._GoToLocation_EndPos, fCurrentTime);
            Enemy.Rigidbody.MovePosition(v);
        }
        
        public override void OnExit()
        {
            base.OnExit();

            Enemy._CanNotGetHit = false;

            Enemy._theMainBossEntity.Set_CanHitLieDownDeadBoss(true);
        }
    }

    /// <summary>
    /// Fires the mouth laser from above the body with the angel hittable. It waits for the
    /// animation to finish, then resets the move count and switches to waiting.
    /// </summary>
    public class HAMAngel_FireLaserMouth : HasabeAndMamiAngelState
    {
        protected override string EnterAnim
        {
            get
            {
                if (Enemy._IndexOfWhichAngel == 0)
                {
                    return Enemy.ClassName + "LaserMouth";
                }

                // Mami
                return "MamiAngelLaserMouth";
            }
        }

        /// <summary>
        /// Makes sure only one transition to waiting is requested.
        /// </summary>
        private bool bChanging;

        public override void OnEnter()
        {
            base.OnEnter();

            bChanging = false;
            Enemy._CanNotGetHit = false;
            
            Enemy._theMainBossEntity.Set_CanHitLieDownDeadBoss(false);
        }

        public override void OnFixedUpdate()
        {
            if (bChanging)
            {
                return;
            }

            if (!Enemy.IsAnimFinished())
            {
                return;
            }

            // Finish, return to wait at location
            bChanging = true;

            Enemy.ResetCurrentMoveCount(0);

            this.ChangeState<HAMAngel_WaitAtLocation>(-1);
        }

        public override void OnExit()
        {
            base.OnExit();

            // Allows hits on the lying-down main boss again once the laser state ends.
            Enemy._theMainBossEntity.Set_CanHitLieDownDeadBoss(true);
        }
    }
}
