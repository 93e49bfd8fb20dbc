/*
 * Throw performed by the grabbing player, driven by the ThrowMoveDescription that is the current
 * move. On entry it settles the throw direction from input, can pause gravity and zero velocity,
 * and disables air control. Each frame it reapplies that facing and can add the move's velocity.
 * After the animation it ends as the move's flags allow, and OnExit restores gravity and can flip
 * facing.
 */
using UnityEngine;

namespace VALLARIA
{
    public class PlayerMasterThrow : PlayerAttack
    {
        private ThrowMoveDescription _masterMove;
        private float _OldGravityScale;

        private int nFacing;

        public override void OnEnter()
        {
            base.OnEnter();
            Player.RefreshAnimator();
            Input.LockStandardButtonPress = true;

            // The cast yields null when the current move is not a ThrowMoveDescription, and the
            // next lines read it, so a throw move is required here.
            _masterMove = Player.Puppet.Master.CurrentMove as ThrowMoveDescription;
            nFacing = Player.Facing.FacingSign;
            // Example: input left gives -1, or 1 with _CanChangeDirection_Reverse; no input keeps
            // the current sign unless _ReverseThrowDirectionOnIdleMovement flips it.
            if (_masterMove._CanChangeDirection)
            {
                if (Input.HorizontalDir < 0)
                {
                    nFacing = -1;

                    if (_masterMove._CanChangeDirection_Reverse)
                        nFacing = 1;
                }
                else if(Input.HorizontalDir > 0)
                {
                    nFacing = 1;
                    if (_masterMove._CanChangeDirection_Reverse)
                        nFacing = -1;
                }
                else
                {
                    if (_masterMove._ReverseThrowDirectionOnIdleMovement)
                        nFacing = -nFacing;
                }
            }
            Player.Facing.SetFacingFromSign(nFacing);


            _OldGravityScale = Player.EntityPhysics.GravityScale;
            if (_masterMove._PauseGravity)
            {
                Player.EntityPhysics.ApplyGravity = false;
                Player.EntityPhysics.SetVelocityY(0f);
                Player.EntityPhysics.SetVelocityX(0f);
            }

            Player.DisableAirControl();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            Player.Facing.SetFacingFromSign(nFacing);

            if (_masterMove._AddVelocity)
            {
                Vector3 vecVeloctity = _masterMove._VelocityToAdd;
                // Only x follows facing; for example, (3, 1, 0) while facing -1 adds (-3, 1, 0),
                // and y and z are kept.
                vecVeloctity.x *= Player.Facing.FacingSign;
                Player.AddAdditionalVelocity(vecVeloctity);
            }
        }

        public override void OnFixedUpdate()
        {
            if (!Player.IsAnimFinished())
            {
                return;
            }

            // With this flag off, the state does not leave on its own once the animation ends.
            if (!_masterMove._UseStandardEndOfAnimation)
                return;

            if (Player.Puppet.IsMaster && _masterMove.GrabHit)
                ChangeState<PlayerMasterIdle>();
            else
            {
                base.OnFixedUpdate();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            // Gravity is turned back on at exit whether or not _PauseGravity turned it off.
            Player.EntityPhysics.ApplyGravity = true;
            Player.EntityPhysics.GravityScale = _OldGravityScale;

            if (_masterMove._ReverseFacingAfterThrow)
                Player.Facing.SetFacingFromSign(-Player.Facing.FacingSign);
        }
    }
}
