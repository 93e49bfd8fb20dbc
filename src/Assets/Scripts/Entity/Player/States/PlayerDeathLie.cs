/*
 * Starts the defeated-lying phase: it resets the dying counter, derives the counter's per-second
 * rate, sets the angel to -1 and empties stamina. After the animation, the player begins the
 * revivable countdown (PlayerDeathLie_SpawningAngel) while any player is still alive, or otherwise
 * dies outright through PlayerDeathManager.
 */
using UnityEngine;

namespace VALLARIA
{
    public class PlayerDeathLie : PlayerStates
    {
        private float _timer;
        private bool _playedIris;

        protected override string EnterAnim
        {
            get { return Player.ClassName + "Defeated"; }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            Player._PlayerDying_Counter = 0;
            // This rate takes the counter from 0 to 1 in the configured time; for example, 10 s
            // gives 0.1 per second, and later states add speed * deltaTime each frame.
            Player._PlayerDying_Speed = 1.0f / Player._PlayerDying_TimeUntilTrueDeath;

            _timer = GlobalSettings.instance.SinglePlayer ? 2 : 7.5f;

            _playedIris = false;

            Input.LockStandardButtonPress = true;
            Player.PlayerDying_SetAngel(-1, true);
            Player.SetIsLying(true);
            Player.Stamina = 0;
        }

        public override void OnFixedUpdate()
        {
            _timer -= Time.fixedDeltaTime;

            if (!Player.IsAnimFinished())
            {
                return;
            }


            // this is NOT the deletion!!!!!!
            if (Singleton<PlayerDeathManager>.instance.AnyPlayersAlive())
            {
                ChangeState<PlayerDeathLie_SpawningAngel>();
                PlayerManager.Instance.GetComponent<TutorialTrigger>().ShowTutorial(0);
            }
            else
            {
                Singleton<PlayerDeathManager>.instance.Die(Player);

                ChangeState<PlayerEmptyState>();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            Player.SetIsLying(false);
        }
    }
}
