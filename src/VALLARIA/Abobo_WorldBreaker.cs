/*
 * Plays the WorldBreaker charging animation, using the second variant above health phase 1. It
 * returns to idle when the animation finishes.
 */
namespace VALLARIA
{
    public class Abobo_WorldBreaker : AboboState
    {
        protected override string EnterAnim
        {
            get
            {
                if ( Enemy.m_HealthPhase <= 1 )
                {
                    return Enemy.ClassName + "WorldBreaker_Charging";
                }
                else
                {
                    return Enemy.ClassName + "WorldBreaker_Charging2";
                }
            }
        }

        public override void OnFixedUpdate()
        {
            if ( !Enemy.IsAnimFinished() )
                return;

            ChangeState<EnemyIdle>();
        }

        public override void OnExit()
        {
            base.OnExit();
            // Runs on every exit from this state, not only on the switch to idle.
            Enemy.End_WorldBreaker();
        }
    }
}
