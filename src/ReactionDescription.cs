/*
 * Asset that describes a reaction by a single animation clip and no other settings.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ReactionDescription", menuName = "Combos/Descriptions/ReactionDescription", order = 1)]
public class ReactionDescription : ScriptableObject
{
    [Tooltip("Animation state to play. Animator state name needs to match this anim clip name.")]
    public AnimationClip Animation;
}
