/*
 * Input source for an AI enemy, driven by calls instead of devices. Behaviour code calls Move,
 * DoInput, DoBlock and Jump_Max, and these write the inherited CombatInput flags. The EnemyEnitity
 * on the same object is looked up lazily. When the enemy always faces its target, Move also sets
 * the animator's WalkBackward bool. DoInput pulses a button for two frames through a coroutine and
 * then runs an optional callback. Jump_Max holds jump until the enemy leaves its EnemyJump state,
 * then raises JumpRelease for one frame; CoJumpMax keeps two of these from overlapping.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VALLARIA
{
    public class EnemyInput : CombatInput
    {
        /// <summary>
        /// These are the flags ToggleInput can drive. Recruit, Taunt and Dodge are not included, so
        /// an enemy never sets them.
        /// </summary>
        public enum typeOfInput
        {
            Jump,
            JumpRelease,
            Quick,
            Heavy,
            Special,
            Block,
            Run,
        }
        
        //----------------------------------------------------------------
        private EnemyEnitity mEnemy;
        private AnimationClip mAnimationClipWalk;
        private string mWalkAnimationName;
        /// <summary>
        /// Holds the last known target position so Move can still compare sides after _target
        /// becomes null. It starts at the world origin.
        /// </summary>
        private Vector3 vec3LastLocationOfTarget = Vector3.zero;

        private Coroutine CoJumpMax;

        //----------------------------------------------------------------
        protected override void Start()
        {
            base.Start();

            StartStuff();
        }

        //----------------------------------------------------------------
        void StartStuff()
        {
            mEnemy = GetComponent<EnemyEnitity>();

            if (mEnemy != null)
            {
                // The walk clip is expected to be named after the class, for example class X gives
                // XWalk. If no clip matches, mAnimationClipWalk stays null.
                mWalkAnimationName = mEnemy.ClassName + "Walk";
                CoJumpMax = null;

                foreach (AnimationClip animClip in mEnemy.Animator.runtimeAnimatorController.animationClips)
                {
                    if(animClip.name == mWalkAnimationName)
                    {
                        mAnimationClipWalk = animClip;
                        break;
                    }
                }
            }
        }

        //----------------------------------------------------------------
        void Update()
        {
        }

        //----------------------------------------------------------------
        public void Move(int nHorizontalDir = 0, int nVerticalDir = 0)
        {
            HorizontalDir = nHorizontalDir;
            VerticalDir = nVerticalDir;

            // Move can be called before Start has run, so the lookup is retried here. If it still
            // fails, the directions are already set, but the animator is left untouched.
            if (mEnemy == null)
            {
                StartStuff();
            }

            if (mEnemy == null)
            {
                Debug.LogErrorFormat("EnemyInput: Cannot get the mEnemy. gameobject: {0}", name);
                return;
            }

            // Walking backward means moving away from the target while facing it. For example, a
            // target at x=2 and the enemy at x=5 give fDirection -3 (target to the left), so
            // HorizontalDir 1 sets WalkBackward true.
            if (mEnemy._AlwaysFaceTarget)
            {
                bool bWalkBackward = false;
                // Outside the EnemyWalk state bWalkBackward stays false, so the bool is cleared.
                if (mEnemy.Fsm.IsCurrentState<EnemyWalk>())
                {
                    if (mEnemy._target != null)
                    {
                        vec3LastLocationOfTarget = mEnemy._target.transform.position;
                    }
                    float fDirection = vec3LastLocationOfTarget.x - mEnemy.transform.position.x;
                    if (fDirection < 0)
                    {
                        if (HorizontalDir == 1)
                        {
                            bWalkBackward = true;
                        }
                    }
                    else
                    {
                        if (HorizontalDir == -1)
                        {
                            bWalkBackward = true;
                        }
                    }
                }

                mEnemy.Animator.SetBool("WalkBackward", bWalkBackward);
            }
            else
            {
                mEnemy.Animator.SetBool("WalkBackward", false);
            }
        }

        //----------------------------------------------------------------
        public void ToggleInput(typeOfInput typeInput, bool bEnable)
        {
            switch (typeInput)
            {
                case typeOfInput.Jump:
                    Jump = bEnable;
                    break;
                case typeOfInput.JumpRelease:
                    JumpRelease = bEnable;
                    break;
                case typeOfInput.Quick:
                    if (!InInteractRange)
                    {
                        Quick = bEnable;
                    }
                    else
                    {
                        InteractQuick = bEnable;
                    }

                    // On release both quick flags are cleared whatever the range is. A change of
                    // InInteractRange between press and release cannot leave either one stuck.
                    if (!bEnable)
                    {
                        Quick = false;
                        InteractQuick = false;
                    }
                    break;
                case typeOfInput.Heavy:
                    Heavy = bEnable;
                    break;
                case typeOfInput.Special:
                    Special = bEnable;
                    break;
                case typeOfInput.Block:
                    Block = bEnable;
                    break;
                case typeOfInput.Run:
                    Run = bEnable;
                    break;
                default:
                    break;
            }
            
            // When LockStandardButtonPress is set, this wipes the flag just written, except Run,
            // which the lock does not touch.
            StopAllStandardButtonInput();
        }

        //----------------------------------------------------------------
        //some enemies use Block for only like 1 frame, so need function to block without waiting for the next frame
        public void DoBlock(bool bEnable)
        {
            // Writes Block at once, with no lock check and no coroutine delay.
            Block = bEnable;
        }

        //----------------------------------------------------------------
        public void DoInput(typeOfInput typeInput, float duration = 0f, System.Action FinishAttacking_Callback = null)
        {
            // When locked, nothing starts and the callback is never invoked.
            if(LockStandardButtonPress)
            {
                return;
            }

            StartCoroutine(CoDoInput(typeInput, duration, FinishAttacking_Callback));
        }

        private IEnumerator CoDoInput(typeOfInput typeInput, float duration, System.Action FinishAttacking_Callback = null)
        {
            // Sequence: flag on, two yielded frames, flag off, then the callback. The callback
            // therefore runs after the release.
            ToggleInput(typeInput, true);

            yield return 0;
            yield return 0;

            ToggleInput(typeInput, false);

            if(FinishAttacking_Callback != null)
            {
                FinishAttacking_Callback();
            }
        }

        //------------------------------------------------------------
        public void Jump_Max()
        {
            if(LockStandardButtonPress)
            {
                return;
            }

            // CoJumpMax is non-null while a held jump runs, so repeated calls during it are
            // ignored rather than restarting the hold.
            if(CoJumpMax == null)
            {
                Jump = true;
                CoJumpMax = StartCoroutine(ReleaseJumpWhenVelIsNegative());
            }
        }

        IEnumerator ReleaseJumpWhenVelIsNegative()
        {
            // The one-frame wait lets the state machine enter EnemyJump before the loop tests it.
            // If the enemy never enters that state, the jump is released after one frame.
            yield return 0;

            while (mEnemy.Fsm.IsCurrentState<EnemyJump>())
            {
                yield return 0;
            }

            // JumpRelease stays true for exactly one frame. Then the guard is cleared so Jump_Max
            // can run again.
            Jump = false;
            JumpRelease = true;

            yield return 0;

            JumpRelease = false;
            CoJumpMax = null;
        }
    }
}
