/*
 * Plays the get-up animation, then goes groggy if a forced stun is pending, or to the usual ground
 * state otherwise. On exit it may grant invincibility, and it resets wall bouncing, animator speed
 * and the knockdown domino flag.
 */
using System.Collections.Generic;

namespace VALLARIA
{
    public class PlayerGetup : PlayerStates
    {
        protected override string EnterAnim
        {
            get { return Player.ClassName + "Getup"; }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            Input.LockStandardButtonPress = true;
            float perkReal = PlayerEquipEffectManager.Instance.FrillyBottomEffect(Player.ClassNameToPlayerCharacter);
            // A zero FrillyBottomEffect speeds the animation to 1.5x; OnExit puts the speed back
            // to 1.
            if (perkReal == 0)
                Player.Animator.speed = 1.5f;

            Player.VictimReaction.ClearHitID();
        }

        public override void OnFixedUpdate()
        {
            if (!Player.IsAnimFinished())
            {
                return;
            }

            if (Player.Stun._ForceStun)
            {
                ChangeState<PlayerGroggy>();
            }
            else
            {
                SetOnGroundNextState();
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            if (!Player.Stun._ForceStun)
            {
                // Invincibility starts only when no enemy-team boss in the list has stamina at or
                // below zero; an empty list also grants it.
                bool any_Boss_notDead = true;
                List<CombatEntity> liEntities = CombatEnitityMainManager.GetInstance(true).GetListOfCombatEntity(TeamType.Enemy);
                for (int i = 0, len = liEntities.Count; i < len; i++)
                {
                    if (liEntities[i] is BossBaseEntity && liEntities[i].Stamina <= 0)
                        any_Boss_notDead = false;
                }

                if (any_Boss_notDead)
                    Player.StartInvincible();
            }
            Player._CanWallBounce = true;
            Player.Animator.speed = 1f;
            Player._HasBeenHitByKnockDownDomino = false;
        }
    }
}
