/*
 * Chooses between a shared animator controller and a specialised one, depending on whether the
 * shared controller has the requested animation.
 */
using NaughtyAttributes;
using UnityEngine;

namespace VALLARIA
{
    public class AnimatorControllerSwap : MonoBehaviour
    {

        [SerializeField]
        private RuntimeAnimatorController m_AnimatorController_SharedOverride;
        [SerializeField]
        private RuntimeAnimatorController m_AnimatorController_Specialize;

        private Animator mAnimator;

        // Start is called before the first frame update
        void Start()
        {
            mAnimator = GetComponent<Animator>();

            mAnimator.runtimeAnimatorController = m_AnimatorController_SharedOverride;
        }

        public void SetAnimatorControllerBaseOnAnimationName(string stateName, string className)
        {
            mAnimator.runtimeAnimatorController = m_AnimatorController_SharedOverride;
            // If stateName exists on layer 0, or a layer named className exists, layerIndex is
            // non-negative and the shared controller stays; otherwise GetLayerIndex gives -1 and
            // the specialised controller is assigned.
            int layerIndex = mAnimator.HasState(0, Animator.StringToHash(stateName)) ? 0 : mAnimator.GetLayerIndex(className);

            if (layerIndex >= 0)
            {
                return;
            }

            mAnimator.runtimeAnimatorController = m_AnimatorController_Specialize;
        }
    }
}
