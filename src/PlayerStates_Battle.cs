/*
 * State that plays the class-specific battle-start animation on entry and adds nothing else.
 */
using UnityEngine;

namespace VALLARIA
{
    public class PlayerBattleStart : PlayerStates
    {
        protected override string EnterAnim { get { return Player.ClassName + "BattleStart"; } }

        /// <summary>
        /// Skips base.OnEnter, so the button lock, gravity and weapon animation stay as they were.
        /// </summary>
        public override void OnEnter()
        {
            if (EnterAnim == string.Empty)
                return;

            Player.PlayAnimation(EnterAnim);
        }
    }
}
