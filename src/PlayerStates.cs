/*
 * Base class for the player's state-machine states. It gives each state access to its Player owner
 * and that player's input, plus shared entry, exit and landing logic. OnEnter releases the
 * standard-button lock, plays the state's animation and turns gravity on. OnExit releases the lock
 * and ground control, and subclasses supply animation names and update hooks. JumpFallUpdate and
 * SetOnGroundNextState pick the next grounded state once the player is on the ground.
 */
using UnityEngine;

namespace VALLARIA
{
    public abstract class PlayerStates : IState
    {
        /// <summary>
        /// Set by the state machine. Player and Input are cast from it, so Player is null for any
        /// other kind of owner.
        /// </summary>
        public MonoBehaviour Owner { get; set; }

        protected Player Player { get { return Owner as Player; } }

        protected PlayerInput Input { get { return Player.CombatInput as PlayerInput; } }

        /// <summary>
        /// An empty string means no animation. Subclasses return names built from the player's
        /// class name.
        /// </summary>
        protected virtual string EnterAnim { get { return string.Empty; } }

        protected virtual string EnterAnim_Weapon { get { return string.Empty; } }

        public virtual void OnEnter()
        {
            // Fixed Issue for Special taking several attacks for player to unlock after sneak attack, hopefully this doesnt have any adverse affects
            Input.LockStandardButtonPress = false;

            // Gravity is forced on only for states with an entry animation. States that need it
            // off, such as the wall intros, turn it off after calling this.
            if (EnterAnim != string.Empty)
            {
                Player.PlayAnimation(EnterAnim);

                Player.EntityPhysics.ApplyGravity = true;
            }

            // Runs even with an empty name, but it only acts while a pickup object is carried.
            SetAnimationForOneHandedWeapon( EnterAnim_Weapon );
        }

        protected void DebugLog( string szDebug )
        {
            UnityEngine.Debug.LogFormat( "<color=#0000ffff>PlayerStates = </color>{0}", szDebug );
        }

        public virtual void OnUpdate() { }

        public virtual void OnFixedUpdate() { }

        public virtual void OnExit()
        {
            Input.LockStandardButtonPress = false;

            // Entry states such as walking turn ground control on, so every exit turns it off.
            Player.DisableGroundControl();
        }

        protected void ChangeState<T>(int priority = -1)
            where T : IState, new()
        {
            Player.Fsm.ChangeState<T>(priority);
        }

        protected void JumpFallUpdate()
        {
            // Keeps the airborne state running until landing. After landing, block wins over
            // walking, and walking while holding an object uses the carry walk.
            if (!Player.IsGrounded) return;

            Player.SpawnLandVFX();

            if (!string.IsNullOrEmpty(Player.LandSfx))
            {
                RCGAudio.instance.PlayOneShot(Player.LandSfx, default(Vector3));
            }

            bool carryingObj = Player.IsCarryingPickupObject();
            if (Input.Block)
            {
                ChangeState<PlayerBlock>();
            }

            else if (Player.CanWalk())
            {
                if (carryingObj)
                {
                    ChangeState<PlayerObjectCarryWalk>();
                }
                else
                {
                    ChangeState<PlayerWalk>();
                }
            }

            else
            {
                Player.ChangeStateWeaponCheckWeapon_Idle();
            }
        }

        protected void SetOnGroundNextState()
        {
            // The order sets priority: forced stun, block, jump, run, dodge, walk, and then the
            // weapon-aware idle.
            if (!Player.IsGrounded) return;

            if (Player.Stun._ForceStun)
            {
                ChangeState<PlayerGroggy>();
            }

            else if (Input.Block)
            {
                ChangeState<PlayerBlock>();
            }

            else if (Input.Jump)
            {
                ChangeState<PlayerJump>();
            }

            else if (Player.CanRun())
            {
                ChangeState<PlayerRun>();
            }

            else if (Input.Dodge)
            {
                ChangeState<PlayerDodge>();
            }

            else if (Player.CanWalk())
            {
                ChangeState<PlayerWalk>();
            }

            else
            {
                Player.ChangeStateWeaponCheckWeapon_Idle();
            }
        }

        /// <summary>
        /// Sets animations for player actions that require the player to be carrying a one-handed weapon
        /// </summary>
        /// <param name="szActionType">The type of animation that plays. Each weapon has an animation function that will know which animation to play depending on the given string.</param>
        public void SetAnimationForOneHandedWeapon(string szActionType = "")
        {
            if( Player.IsCarryingPickupObject() )
            {
                Player.SetAnimationForWeapon( szActionType );
            }
        }
    }
}
