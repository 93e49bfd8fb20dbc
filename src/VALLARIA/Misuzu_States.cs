/*
 * Three boss states for Misuzu that drive a knockdown and recovery. Misuzu_SpecialGroundHit plays
 * a ground-hit reaction, applies the victim reaction's facing, impulse and drag, and hands off
 * through ChangeToLieState once its animation ends. Misuzu_SpecialLieDown keeps draining the same
 * Enemy.mfTackle_LieDownTime_Countdown. When it reaches zero and CanDie returns false, it ends the
 * special lying and switches to EnemyGetup. Misuzu_GetupRoar makes the enemy unhittable while its
 * clip plays, starts the roar, and on exit hands the camera and controls back to the players.
 */
using UnityEngine;

namespace VALLARIA
{
    public class Misuzu_GetupRoar : MisuzuState
    {
        public Misuzu_GetupRoar()
        {
        }

        /// <summary>
        /// The clip name is built from Enemy.ClassName, so it follows whatever name the enemy
        /// reports.
        /// </summary>
        protected override string EnterAnim { get { return Enemy.ClassName + "GetupRoar"; } }

        public override void OnEnter()
        {
            base.OnEnter();

            // Invulnerability covers the whole roar clip and is cleared in OnExit.
            Enemy._CanNotGetHit = true;

            Enemy.antiInfinite.Reset();
        }

        public override void OnFixedUpdate()
        {
            // Until the clip finishes, each fixed tick does nothing.
            if (Enemy.IsAnimFinished() == false)
                return;

            Enemy.SetEndLyingSpecial();
            // Once the clip has finished, both calls repeat on every fixed tick until something
            // changes the state.
            Enemy.StartRoar();
        }

        public override void OnExit()
        {
            base.OnExit();

            Enemy._CanNotGetHit = false;
            // Camera following and player controls are restored only when this state is left.
            Enemy.CameraControl_SetWhoToFollow_base(BossBaseEntity.CameraFollowingBase.Players);

            CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers(true);
        }

    }
    public class Misuzu_SpecialLieDown : MisuzuState
    {
        protected override string EnterAnim { get { return "MisuzuTackleLieDizzy"; } }

        bool bDefeated;
        /// <summary>
        /// Seconds until the next blink toggle; it is refilled by _DefeatedBlinkRate after each
        /// toggle.
        /// </summary>
        float _blinkRateConter = 1;
        /// <summary>
        /// Remaining sprite hide toggles before the enemy is deleted.
        /// </summary>
        int nBlinkOffCount = 3;
        float _lieTimer;
        bool bSetInvinicable;
     
        public override void OnEnter()
        {
            Enemy.Animator.Play("MisuzuIdle", 0);
            Enemy.antiInfinite.Reset();


            base.OnEnter();
            Enemy.antiInfinite.Reset();

            bDefeated = false;
            if (Enemy.Stamina <= 0)
            {
                bDefeated = true;
                _blinkRateConter = Enemy._DefeatedBlinkRate;
                nBlinkOffCount = Enemy._DeafeatedBlinkCount;
            }
            bDefeated = false;

            // The flag records whether invulnerability was set here, so OnExit undoes only what
            // this state set.
            if (Enemy.Tackle_GetHitTooMuch())
            {
                bSetInvinicable = true;
                Enemy._CanNotGetHit = true;
            }
            else
                bSetInvinicable = false;
        }

        public override void OnFixedUpdate()
        {

            if (bDefeated == false)
            {
                // Drained in fixed steps, so a 2 s timer with a 0.02 s step reaches zero after 100
                // ticks.
                Enemy.mfTackle_LieDownTime_Countdown -= Time.fixedDeltaTime;

                if (Enemy.mfTackle_LieDownTime_Countdown <= 0)
                {
                    // Getup happens only when CanDie is false; otherwise the state stays put.
                    if (Enemy.CanDie() == false)
                    {
                      
                            Enemy.SetEndLyingSpecial();
                            ChangeState<EnemyGetup>();
                       
                    }
                }
            }
            else
            {

                _blinkRateConter -= Time.deltaTime;
                if (_blinkRateConter <= 0)
                {
                    // Sprites with alpha exactly 1 are hidden and each costs one toggle, while
                    // other sprites are shown again. The count is shared across sprites, so with 3
                    // visible sprites and a count of 3, a single pass reaches zero.
                    for (int nIndex = 0; nIndex < Enemy.mSprites.Length; nIndex++)
                    {
                        if (Enemy.mSprites[nIndex].color.a == 1)
                        {
                            Enemy.mSprites[nIndex].color.a = 0;
                            nBlinkOffCount--;

                            if (nBlinkOffCount <= 0)
                            {
                                Enemy.DeleteThisPlayer();
                            }
                        }
                        else
                        {
                            Enemy.mSprites[nIndex].color.a = 1;
                        }

                    }
                    // The rate is added rather than assigned, so any overshoot shortens the next
                    // interval; for example, -0.01 plus 0.2 gives 0.19.
                    _blinkRateConter += Enemy._DefeatedBlinkRate;
                }
            }

        }

        public override void OnExit()
        {
            base.OnExit();
            if (bSetInvinicable)
                Enemy._CanNotGetHit = false;
        }
    }
    public class Misuzu_SpecialGroundHit : MisuzuState
    {
        ReactionType _reactionType;
        ReactionDescription _reactionDescription;

        float _oldHorizontalDrag;

        public override void OnEnter()
        {
            _reactionType = Enemy.VictimReaction.GetReactionType();
            _reactionDescription = Enemy.GetReactionDescription(_reactionType);
            Enemy.PlayAnimation(Enemy.ClassName + "GroundHit", 0);
            if (Enemy.VictimReaction.ForcedFacing())
                Enemy.VictimReaction.FaceAttacker(Enemy.VictimReaction.FlippedForcedFacing());

            if (!Enemy.VictimReaction.ShouldMoveWithAttacker())
                Enemy.VictimReaction.ApplyImpulse();

            _oldHorizontalDrag = Enemy.EntityPhysics.HorizontalDrag;
            // A reaction drag of -1 keeps the current drag. Any other value replaces it until
            // OnExit restores _oldHorizontalDrag.
            Enemy.EntityPhysics.HorizontalDrag = !Mathf.Approximately(Enemy.VictimReaction.HorizontalDrag(), -1) ? Enemy.VictimReaction.HorizontalDrag() : _oldHorizontalDrag;
            Enemy.EntityPhysics.ApplyGravity = true;
            Enemy.IsGettingHit = true;
            Enemy.PauseOnHit.UnPause();
        }
       

        public override void OnFixedUpdate()
        {
            // The lie-down timer keeps running during the ground hit, so time spent here shortens
            // the time spent lying.
            Enemy.mfTackle_LieDownTime_Countdown -= Time.fixedDeltaTime;

            if (Enemy.IsAnimFinished() == false)
                return;

                // This call is repeated on every fixed tick after the clip ends, until the state
                // changes.
                Enemy.ChangeToLieState();
                
        }
        public override void OnExit()
        {
            base.OnExit();
            Enemy.EntityPhysics.HorizontalDrag = _oldHorizontalDrag;
            Enemy.IsGettingHit = false;
        }
    }
}
