/*
 * Keeps the player lying on the ground for a short timer, scaled by the frilly bottom equipment
 * effect, then starts getting up.
 */
using UnityEngine;

namespace VALLARIA
{
    public class PlayerLie : PlayerStates
    {
        private float _lieTimer;

        protected override string EnterAnim
        {
            get { return Player.ClassName + "LieGround"; }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            _lieTimer = 0.25f;
            // Example: a factor of 0.5 gives 0.125 s, and a factor of 0 ends the state on the
            // first physics step.
            _lieTimer *= PlayerEquipEffectManager.Instance.FrillyBottomEffect(Player.ClassNameToPlayerCharacter);
            Player.SetIsLying(true);
            Input.LockStandardButtonPress = true;
        }

        public override void OnFixedUpdate()
        {
            _lieTimer -= Time.fixedDeltaTime;
            if (_lieTimer <= 0)
            {
                ChangeState<PlayerGetup>();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            Player.SetIsLying(false);
        }
    }
}
