/*
 * Advances the dying counter each frame, scaled by the hair ribbon equipment effect and paused
 * while _PlayerDying_MovingAngel_Stop is set, and moves the angel to match. When the counter
 * reaches 1 the player dies and fades out.
 */
using UnityEngine;

namespace VALLARIA
{
    public class PlayerDeathLie_Down : PlayerStates
    {

        protected override string EnterAnim
        {
            get { return Player.ClassName + "DefeatedLie_Down"; }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            Player.SetIsLying(true);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Example: a speed of 0.1 and a ribbon factor of 0.5 add 0.05 per second, so going
            // from 0.1 to 1 takes 18 s.
            if (!Player._PlayerDying_MovingAngel_Stop)
                Player._PlayerDying_Counter += Player._PlayerDying_Speed * Time.deltaTime * PlayerEquipEffectManager.Instance.HairRibbonEffect(Player.ClassNameToPlayerCharacter);

            Player.PlayerDying_SetAngel(Player._PlayerDying_Counter, false);

            if (Player._PlayerDying_Counter >= 1.0f)
            {
                Singleton<PlayerDeathManager>.instance.Die(Player);
                ChangeState<PlayerFadeout>();
            }
        }


        public override void OnExit()
        {
            base.OnExit();
            Player.SetIsLying(false);
        }
    }
}
