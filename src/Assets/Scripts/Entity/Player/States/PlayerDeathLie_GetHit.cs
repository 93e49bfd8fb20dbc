/*
 * Reacts to a hit on a downed player. It pushes the dying counter back by RevivalAmount, caps
 * stamina at half of StartingStamina, and animates the angel from the old counter to the new one
 * over about a third of a second. When the animation time reaches 1 the player is resurrected if
 * the counter hit zero, and otherwise returns to lying down.
 */
using UnityEngine;

namespace VALLARIA
{
    public class PlayerDeathLie_GetHit : PlayerStates
    {
        private float _fPercentage_Start;
        private float _fPercentage_End;

        private float _fCurrentTime;
        private float _fDurrationOfTheHitAnimation = 0.3333333f;
        private int _nHalfOfStartingStamina;

        private float _fSpeed = 1;

        protected override string EnterAnim
        {
            get { return Player.ClassName + "DefeatedHit"; }
        }

        public override void OnEnter()
        {
            base.OnEnter();


            _fCurrentTime = 0;

            // Shifting right by one halves the value and rounds down; for example, 101 gives 50.
            _nHalfOfStartingStamina = Player.StartingStamina >> 1;


            // Get Stamina
            {
                if (Player.Stamina >= _nHalfOfStartingStamina)
                    Player.Stamina = _nHalfOfStartingStamina;
            }


            // Get Counter
            {
                _fPercentage_Start = Player._PlayerDying_Counter;
                Player._PlayerDying_Counter -= Singleton<GameplayTweaks>.instance.RevivalAmount;
                // _fPercentage_End keeps the unclamped value. For example, counter 0.3 and
                // RevivalAmount 0.5 give start 0.3, end -0.2 and a stored counter of 0.
                _fPercentage_End = Player._PlayerDying_Counter;
                if (Player._PlayerDying_Counter <= 0)
                    Player._PlayerDying_Counter = 0;
            }


            // 1 / 0.3333333 is about 3, so _fCurrentTime goes from 0 to 1 in about a third of a
            // second of fixed steps.
            _fSpeed = 1 / _fDurrationOfTheHitAnimation;
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            _fCurrentTime += Time.fixedDeltaTime * _fSpeed;

            // The curve maps normalized time to the blend between the start and end percentages.
            float fAnimationCurveValue = Player.PlayerDying_GetAnimationCurveGoingDown().Evaluate(_fCurrentTime);
            float fAngel = Mathf.Lerp(_fPercentage_Start, _fPercentage_End, fAnimationCurveValue);

            Player.PlayerDying_SetAngel(fAngel, false);

            if (_fCurrentTime < 1)
                return;


            if (Player._PlayerDying_Counter <= 0)
            {
                ChangeState<PlayerResurrect>();
            }
            else
            {
                ChangeState<PlayerDeathLie_Down>();
            }
        }
    }
}
