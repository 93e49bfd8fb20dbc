/*
 * Two Riki states that surround the shadow projectile. One plays the teleport clip and the start
 * effect and has no exit logic of its own. The other plays the hit ending and its effect, then
 * returns to idle when the clip finishes.
 */
using UnityEngine;

namespace VALLARIA
{
    public class PlayerRiki_ProjectileStarts : PlayerStates
    {
        protected override string EnterAnim
        {
            get
            {
                return Player.ClassName + "ProjectileTeleport";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            Player.RikiPlayProjectileStartVFX();
        }
    }

    public class PlayerRiki_ProjectileEnd_Hit : PlayerStates
    {
        protected override string EnterAnim
        {
            get
            {
                return Player.ClassName + "ProjectileEnd_Hit";
            }
        }
        public override void OnEnter()
        {
            base.OnEnter();
            Player.RikiPlayProjectileEndHitVFX();
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();
            if (Player.IsAnimFinished() == false) return;
            ChangeState<PlayerIdle>();
        }
    }


}
