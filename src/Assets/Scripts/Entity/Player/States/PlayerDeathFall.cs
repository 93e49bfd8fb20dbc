/*
 * Plays the defeat fall animation with standard button presses locked. Once it finishes, the
 * player moves on to lying defeated; the state has no other exit.
 */
using UnityEngine;

namespace VALLARIA
{
    public class PlayerDeathFall : PlayerStates
    {
        protected override string EnterAnim
        {
            get { return Player.ClassName + "DeathFall"; }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            Input.LockStandardButtonPress = true;
        }

        public override void OnFixedUpdate()
        {
            if (!Player.IsAnimFinished())
            {
                return;
            }

            ChangeState<PlayerDeathLie>();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }
}
