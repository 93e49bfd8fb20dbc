/*
 * Fades a set of sprite components and sprite renderers from their current colours to one target
 * colour and, optionally, back again, using a state machine stepped in FixedUpdate.
 * StartFadingToNewColor snapshots each object's current colour and starts the fade, and
 * _currentPercent is the single lerp factor for every object. After reaching the target it either
 * waits and fades back by itself or holds until StartFadingToPreviousColor is called.
 */
using NaughtyAttributes;
using VALLARIA;
using UnityEngine;

namespace VALLARIA
{
    public class BackgroundColorChanger : MonoBehaviour
    {

        private enum State
        {
            AtStandardColor,
            FadingToNewColor,
            AtNewColor,

            FadingToOldColor,

            WaitingToGoBackToOldColor,

            MAX
        }

        [SerializeField]
        RalleLio.SpriteComponent[] allSpriteComponent;
        [SerializeField]
        SpriteRenderer[] allSpriteRenderer;

        /// <summary>
        /// Colours captured by StartFadingToNewColor; SetColorByPercentage lerps from these, so
        /// that call must come before any fade, including a fade back.
        /// </summary>
        Color[] allPreviousColorOnComponent;
        Color[] allPreviousColorOnRenderer;


        [SerializeField]
        Color _ColorToTurnTo;



        float mHowLongBeforeFadeBackCounter;

        [SerializeField]
        [Range(0f, 1f)]
        float _currentPercent;

        [SerializeField]
        float _durationToFade = 1.0f;

        State _currentState;

        /// <summary>
        /// Percent per second, set to 1 / _durationToFade; e.g. a 2-second duration gives 0.5, so
        /// each 0.02 s fixed step moves the fade by 0.01.
        /// </summary>
        float _fadeSpeed = 1.0f;

        /// <summary>
        /// A value of 0 or less turns off the automatic return, and the colour then holds at the
        /// target.
        /// </summary>
        [SerializeField]
        float _howLongBeforeFadeBack = -1f;

        private void FixedUpdate()
        {
            switch(_currentState)
            {

                case State.AtStandardColor:
                    {

                    }break;
                case State.FadingToNewColor:
                    {

                        _currentPercent += Time.fixedDeltaTime * _fadeSpeed;
                        if(_currentPercent >= 1f)
                        {
                            _currentPercent = 1f;

                            mHowLongBeforeFadeBackCounter = _howLongBeforeFadeBack;

                            if(mHowLongBeforeFadeBackCounter <= 0)
                            {
                                _currentState = State.AtNewColor;
                            }
                            else
                            {
                                _currentState = State.WaitingToGoBackToOldColor;
                            }

                        }


 
                        SetColorByPercentage();
                    }
                    break;

                case State.AtNewColor:
                    {

                    }
                    break;

                case State.FadingToOldColor:
                    {
                        _currentPercent -= Time.fixedDeltaTime * _fadeSpeed;
                        if (_currentPercent <= 0f)
                        {
                            _currentPercent = 0f;


                            _currentState = State.AtStandardColor;

                        }


                        SetColorByPercentage();

                    }
                    break;

                case State.WaitingToGoBackToOldColor:
                    {
                        // The countdown is scaled by _fadeSpeed, so the real wait is
                        // _howLongBeforeFadeBack * _durationToFade seconds; e.g. 3 with a 2-second
                        // fade waits 6 seconds.
                        mHowLongBeforeFadeBackCounter -= Time.fixedDeltaTime * _fadeSpeed;

                        if (mHowLongBeforeFadeBackCounter <= 0)
                        {
                            StartFadingToPreviousColor();
                        }
                    }
                    break;

            }
        }

        [NaughtyAttributes.Button()]
        public void StartFadingToNewColor()
        {

            // Slots for null entries keep the default colour but are skipped when colours are
            // applied.
            allPreviousColorOnComponent = new Color[allSpriteComponent.Length];

            for (int index = 0; index < allSpriteComponent.Length; index++)
            {
                if(allSpriteComponent[index] != null)
                {
                    allPreviousColorOnComponent[index] = allSpriteComponent[index].color;
                }
            }

            allPreviousColorOnRenderer = new Color[allSpriteRenderer.Length];

            for (int index = 0; index < allSpriteRenderer.Length; index++)
            {
                if (allSpriteRenderer[index] != null)
                {
                    allPreviousColorOnRenderer[index] = allSpriteRenderer[index].color;
                }
            }



            _fadeSpeed = 1.0f / _durationToFade;
            _currentState = State.FadingToNewColor;
        }
        [NaughtyAttributes.Button()]
        public void StartFadingToPreviousColor()
        {
            // Fades back from the current _currentPercent, so calling it mid-fade reverses from
            // that point.
            _currentState = State.FadingToOldColor;
        }



        void SetColorByPercentage()
        {
            SetColorByPercentage(_currentPercent);
        }

        void SetColorByPercentage(float fPercentag)
        {

            for (int index = 0; index < allSpriteComponent.Length; index++)
            {
                if (allSpriteComponent[index] != null)
                {
                    // Percent 0 restores the snapshot colour and 1 gives exactly _ColorToTurnTo.
                    allSpriteComponent[index].color = Color.Lerp(allPreviousColorOnComponent[index], _ColorToTurnTo, fPercentag);
                }
            }

            for (int index = 0; index < allSpriteRenderer.Length; index++)
            {
                if (allSpriteRenderer[index] != null)
                {
                    allSpriteRenderer[index].color = Color.Lerp(allPreviousColorOnRenderer[index], _ColorToTurnTo, fPercentag);
                }
            }
        }
    }
}
