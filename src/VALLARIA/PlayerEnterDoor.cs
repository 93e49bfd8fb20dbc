/*
 * Handles a player going into a door and coming back out. Entering fades the player, makes them
 * invincible, locks input, stops all motion and switches gravity off; a special attack press then
 * requests the leave state. Leaving tells the door the player has exited and fades again, then
 * returns to weapon idle once that fade reports it is complete. Both states clear invincibility
 * and the input lock on exit.
 */
using UnityEngine;

namespace VALLARIA
{
    public class PlayerEnterDoor : PlayerStates
    {
        protected override string EnterAnim
        {
            get
            {
                return Player.GetPlayerIdleAnimationName();
            }
        }

        protected override string EnterAnim_Weapon
        {
            get
            {
                return "Idle";
            }
        }

        bool _fadeComplete;

        public override void OnEnter()
        {
            base.OnEnter();

            Player.Fade(0, 1, OnFadeComplete);
            Player.Invincible = true;
            Input.LockInput = true;
            // All three velocity axes are zeroed and gravity is disabled, so the player stays
            // exactly where they entered.
            Player.EntityPhysics.SetVelocityX(0f);
            Player.EntityPhysics.SetVelocityY(0f);
            Player.EntityPhysics.SetVelocityZ(0f);
            Player.EntityPhysics.ApplyGravity = false;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            CheckLeave();
        }

        void OnFadeComplete()
        {
            _fadeComplete = true;
        }

        void CheckLeave()
        {
            // The button is read straight from the Rewired player rather than through Input, which
            // is locked while the player is inside.
            if (Input.RewiredPlayer.GetButtonDown("SpecialAttack") )
            {
                ChangeState<PlayerLeaveDoor>(10000);
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            // Undoes each lock set on entry, whichever state follows.
            Player.EntityPhysics.ApplyGravity = true;
            Player.Invincible = false;
            Input.LockInput = false;
        }
    }


    public class PlayerLeaveDoor : PlayerStates
    {
        protected override string EnterAnim
        {
            get
            {
                return Player.GetPlayerIdleAnimationName();
            }
        }

        protected override string EnterAnim_Weapon
        {
            get
            {
                return "Idle";
            }
        }

        bool _fadeComplete;

        public override void OnEnter()
        {
            base.OnEnter();
            Player.Fade(1, 1, OnFadeComplete);
            // Reports this player's ID to the door they went through.
            Player.DoorSwitch.DoorEntered.PlayerDoorStatusExit(Player.PlayerID);  
            Player.Invincible = true;
            Input.LockInput = true;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            CheckLeave();
        }

        void OnFadeComplete()
        {
            _fadeComplete = true;
        }

        void CheckLeave()
        {
            // Nothing happens until the fade callback has fired.
            if (_fadeComplete == false) return;

            Player.ChangeStateWeaponCheckWeapon_Idle( 0 );

            Player.Invincible = false;
            Input.LockInput = false;
        }

        public override void OnExit()
        {
            base.OnExit();

            Player.Invincible = false;
            Input.LockInput = false;

            // Remove and bring back the collider so it forces a fresh pass to the collider
            // when entering this area again.
            if( Player._InteractableEntityCollider != null )
            {
                Player._InteractableEntityCollider.gameObject.SetActive(false);
                Player._InteractableEntityCollider.gameObject.SetActive(true);
            }
        }
    }
}
