/*
 * Runs the roar in two steps, start and end, and each picks the plain roar clip when m_HealthPhase
 * is 1 and the turn-red clip otherwise. Both sample the sprite color every frame while their
 * animation runs and write the last sample back when it finishes and again on exit. Leaving the
 * first step sends the camera back to the players and re-enables all player controls; the second
 * step calls EndRoar.
 */
using UnityEngine;

namespace VALLARIA
{
    public class Misuzu_Roar_TurnRed : MisuzuState
    {
        // This is real color
        Color ColorWhileAnimationPlaying = Color.white;
        protected override string EnterAnim
        {
            get
            {
                // Phase 1 plays the plain roar; any other value, including 0, plays the turn-red
                // clip.
                if (Enemy.m_HealthPhase == 1)
                {
                    return "MisuzuRoar";
                }
                else
                {
                    return "MisuzuRoarTurnRed";
                }
            }
        }

        #region Unity

        public override void OnEnter()
        {
            base.OnEnter();

            Enemy.antiInfinite.Reset();
        }

        #endregion

        #region Unity

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (Enemy.IsAnimFinished())
            {
                Enemy.SetColorToCharacterSprite(ColorWhileAnimationPlaying);

                this.ChangeState<Misuzu_Roar_TurnRed_End>();
            }
            else
            {
                // Sampled only on frames before the end, so the stored color is the last one the
                // running animation produced; it is white until the first sample.
                ColorWhileAnimationPlaying = Enemy.GetColorFromCharacterSprite();
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            Enemy.SetColorToCharacterSprite(ColorWhileAnimationPlaying);
            Enemy.CameraControl_SetWhoToFollow_base(BossBaseEntity.CameraFollowingBase.Players);

            // This runs on exit, so player input comes back whichever way the state is left.
            CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers();
        }

        #endregion
    }

    public class Misuzu_Roar_TurnRed_End : MisuzuState
    {
        Color ColorWhileAnimationPlaying = Color.white;

        protected override string EnterAnim { get {
                
                if(Enemy.m_HealthPhase == 1)
                {
                    return "MisuzuRoar_End";
                }
                else
                {
                    return "MisuzuRoarTurnRed_End";
                }
            } }

        #region Unity

        public override void OnEnter()
        {
            base.OnEnter();

            Enemy.antiInfinite.Reset();
        }

        #endregion

        #region Unity

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (Enemy.IsAnimFinished())
            {
                Enemy.SetColorToCharacterSprite(ColorWhileAnimationPlaying);
                Enemy.EndRoar();
            }
            else
            {
                ColorWhileAnimationPlaying = Enemy.GetColorFromCharacterSprite();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            Enemy.SetColorToCharacterSprite(ColorWhileAnimationPlaying);
        }

        #endregion
    }
}
