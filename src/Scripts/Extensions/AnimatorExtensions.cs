/*
 * Helpers that read or restart the current state of an Animator layer through
 * GetCurrentAnimatorStateInfo.
 */
using UnityEngine;

public static class AnimatorExtensions
{
    public static bool IsAnimFinished(this Animator animator, int layer = 0)
    {
        // normalizedTime counts loops, so a looping state passes 1.0 after its first cycle and
        // stays true from then on.
        return animator.GetCurrentAnimatorStateInfo(layer).normalizedTime >= 1.0f;
    }

    public static float CurrentNormalizeTime(this Animator animator, int layer = 0)
    {
        return animator.GetCurrentAnimatorStateInfo(layer).normalizedTime;
    }

    // The length in seconds of the current state (CombatEntity.GetAnimDuration).
    public static float CurrentTime(this Animator animator, int layer = 0)
    {
        return animator.GetCurrentAnimatorStateInfo(layer).length;
    }

    public static bool HasAnimParameter(this Animator animator, string name)
    {
        // Linear scan over all parameters, with an exact, case-sensitive name match.
        foreach (AnimatorControllerParameter parameter in animator.parameters)
        {
            if (parameter.name == name)
            {
                return true;
            }
        }

        return false;
    }

    // Restarts the current state of the base layer at the given normalized time.
    public static void ForceStateNormalizedTime(this Animator animator, float normalizedTime)
    {
        AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        // Replays the same state by its full path hash on layer 0, so 0.5 jumps to its midpoint.
        animator.Play(stateInfo.fullPathHash, 0, normalizedTime);
    }
}
