/*
 * Handles a player dropping into a pit. On entry the character and shadow are hidden, the player
 * is made unhittable, input is locked and the rigidbody is made kinematic. A player with no
 * stamina left is handed to the death manager. Any other player counts down a delay and is then
 * put back at the last known ground position. The follow-up stand state waits until the player can
 * be hit again, then grants invincibility and returns to weapon idle.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VALLARIA
{
    public class PlayerFallIntoPit : PlayerStates
    {
        protected override string EnterAnim
        {
            get
            {
                return Player.ClassName + "Idle";
            }
        }

        protected override string EnterAnim_Weapon
        {
            get
            {
                return string.Empty;
            }
        }

        public float fWaitToRespawn = 0f;
        private bool bPlayerDead;
        private bool bEnableWeaponSpriteAtTheEnd;

        public override void OnEnter()
        {
            base.OnEnter();
            Player._CanNotGetHit = true;
            Player.CharacterSprite.gameObject.SetActive(false);
            if (Player.IsCarryingPickupObject())
            {
            }
            Player.ShadowObject.gameObject.SetActive(false);

            // At zero stamina or less the fall is fatal: recruit state is reset, the death manager
            // takes over and the respawn countdown never runs.
            if (Player.Stamina <= 0)
            {
                Player._playerRecruit.Reset();

                PlayerDeathManager.instance.Die(Player);

                bPlayerDead = true;
            }
            else
            {
                bPlayerDead = false;
                fWaitToRespawn = Player._FallIntoPit_Delay;
            }

            Input.LockInput = true;
            Player.ResetAirControlLockedVelocity();

            // We need to kill the impact so that we don't keep traveling, hide the
            // physics angle
            Player.Rigidbody.isKinematic = true;
        }


        public override void OnUpdate()
        {
            base.OnUpdate();

            if (bPlayerDead == false)
            {
                fWaitToRespawn -= Time.deltaTime;
                if (fWaitToRespawn <= 0)
                {
                    // The sign of this difference turns the player toward where they fell from. A
                    // last ground x of 3 and a current x of 5 give -2, so the player faces left.
                    float fillIntoPitDistance = Player._FallIntoPit_LastKnownOnGroundLocation.x - Player.transform.position.x;

                    if (fillIntoPitDistance > 0)
                    {

                        Player.Facing.FaceRight();
                    }        
                    else
                    {
                        Player.Facing.FaceLeft();
                    }


                    // Teleports the player back to the last ground point, then grants
                    // invincibility before they stand up.
                    Player.transform.position = Player._FallIntoPit_LastKnownOnGroundLocation;

                    Player.StartInvincible();
                    ChangeState<PlayerFallIntoPit_IdleStand>();
                }
            }

        }

        public override void OnExit()
        {
            base.OnExit();
            // Sprite and shadow come back on any exit, including the fatal path.
            Player.CharacterSprite.gameObject.SetActive(true);
            Player.ShadowObject.gameObject.SetActive(true);



            bool bAllEnemiesDead = true;
            List<CombatEntity> listOfEnemies = CombatEnitityMainManager.GetInstance(true).GetListOfCombatEntity(TeamType.Enemy);         
            for( int i = 0; i < listOfEnemies.Count; ++i )
            {
                BossBaseEntity enemy = listOfEnemies[i] as BossBaseEntity;

                if(enemy != null)
                    if (enemy.Stamina <= 0 )
                        bAllEnemiesDead = false;
            }

            if(bAllEnemiesDead)
            {
                Input.LockInput = false;
            }
            

            // Physics resume only here on exit, after any move back to the ground point.
            Player.Rigidbody.isKinematic = false;

        }
    }

    public class PlayerFallIntoPit_IdleStand : PlayerStates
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

        public override void OnEnter()
        {
            base.OnEnter();
            Player.SetIsLying( false);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            // Polls every frame; nothing happens until _CanNotGetHit reads false.
            if (Player._CanNotGetHit == false)
            {
                Player.StartInvincible();
                Player.ChangeStateWeaponCheckWeapon_Idle();
            }
        }
    }
}
