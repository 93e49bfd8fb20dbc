/*
 * Fades the player out and removes them through PlayerManager once the fade reports completion. On
 * entry it turns off the dying VFX and starts the angel's fade-out. Meanwhile the dying counter
 * and the angel keep advancing as in PlayerDeathLie_Down.
 */
using UnityEngine;

namespace VALLARIA
{
    public class PlayerFadeout : PlayerStates
    {
        private float _fSpeed = 1;

        public override void OnEnter()
        {
            Player.Fade(0, 1, OnFadeComplete);
            Input.LockStandardButtonPress = true;

            Player.PlayerDying_PlayVFX_Constance(false);
            Player.PlayerFadeOutAngel();
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (!Player._PlayerDying_MovingAngel_Stop)
                Player._PlayerDying_Counter += Player._PlayerDying_Speed * Time.deltaTime * PlayerEquipEffectManager.Instance.HairRibbonEffect(Player.ClassNameToPlayerCharacter);

            Player.PlayerDying_SetAngel(Player._PlayerDying_Counter, false);
        }

        /// <summary>
        /// Callback passed to Fade; deleting the player is its only step.
        /// </summary>
        private void OnFadeComplete()
        {
            PlayerManager.Instance.DeletePlayer(Player);
        }
    }
}
