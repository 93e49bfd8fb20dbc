/*
 * Starts the dying angel's looping effect and advances the dying counter at the base rate, without
 * the hair ribbon factor. Once the counter reaches fStartTimePercentage it hands over to
 * PlayerDeathLie_Down.
 */
using UnityEngine;

namespace VALLARIA
{
    public class PlayerDeathLie_SpawningAngel : PlayerStates
    {
        public float fStartTimePercentage = 0.1f;


        protected override string EnterAnim
        {
            get { return Player.ClassName + "DefeatedLie_Down"; }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            Player.PlayerDying_PlayVFX_Constance(true);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            Player._PlayerDying_Counter += Player._PlayerDying_Speed * Time.deltaTime;
            Player.PlayerDying_SetAngel(Player._PlayerDying_Counter, false);

            // With the default of 0.1 and a rate of 0.1 per second, this state lasts about 1 s.
            if (Player._PlayerDying_Counter >= fStartTimePercentage)
            {
                ChangeState<PlayerDeathLie_Down>();
            }
        }
    }
}
