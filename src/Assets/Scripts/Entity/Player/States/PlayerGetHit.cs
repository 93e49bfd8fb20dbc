/*
 * Base hit reaction shared by the blownback, ground, held and knockdown states. It picks a
 * reaction from VictimReaction, plays that reaction's animation directly, applies facing, impulse
 * and drag, and locks input. After the animation it goes to lying for a slam, to falling when
 * airborne, or to the usual ground state. OnExit restores the drag saved on entry and clears
 * IsGettingHit.
 */
using UnityEngine;

namespace VALLARIA
{
    public class PlayerGetHit : PlayerStates
    {
        private ReactionType _reactionType;
        private ReactionDescription _reactionDescription;
        private float _oldHorizontalDrag;
        private GroundData _groundData;

        public override void OnEnter()
        {
            Player.CurrentMove = null;
            _reactionType = Player.VictimReaction.GetReactionType(false);
            _reactionDescription = Player.GetReactionDescription(_reactionType);
            Player.PlayAnimation(_reactionDescription.Animation.name, 0);

            if (Player.VictimReaction.ForcedFacing())
            {
                Player.VictimReaction.FaceAttacker(Player.VictimReaction.FlippedForcedFacing());
            }

            if (!Player.VictimReaction.ShouldMoveWithAttacker())
            {
                Player.VictimReaction.ApplyImpulse();
            }

            _oldHorizontalDrag = Player.EntityPhysics.HorizontalDrag;
            // A value of -1 from HorizontalDrag() means no override, so the current drag is kept;
            // a value such as 0.5 replaces it. OnExit puts the saved value back either way.
            Player.EntityPhysics.HorizontalDrag = !Mathf.Approximately(Player.VictimReaction.HorizontalDrag(), -1f) ?
                Player.VictimReaction.HorizontalDrag() :
                _oldHorizontalDrag;

            Player.EntityPhysics.ApplyGravity = true;
            Player.IsGettingHit = true;
            Player.PauseOnHit.UnPause();
            Player.DisableAirControl();
            Player.DropPickupObject();

            Player.SetAnimationForWeapon(string.Empty);

            Input.LockStandardButtonPress = true;
            Rumble.RumbleController(Player.PlayerID, Singleton<RumbleDefs>.instance.PlayerGethit);
        }

        public override void OnFixedUpdate()
        {
            if (!Player.IsAnimFinished())
            {
                return;
            }

            // The subclasses in these files that override OnFixedUpdate replace this branching
            // with their own exits and do not call it.
            if (_reactionType == ReactionType.Slammed)
            {
                ChangeState<PlayerLie>();
            }
            else if (!Player.IsGrounded)
            {
                ChangeState<PlayerFall>();
            }
            else
            {
                SetOnGroundNextState();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            Player.EntityPhysics.HorizontalDrag = _oldHorizontalDrag;
            Player.IsGettingHit = false;
        }
    }
}
