/*
 * Move description that selects one special move from an enum; saved assets keep the numeric
 * value, so reordering members changes what existing assets choose.
 */
using UnityEngine;
using NaughtyAttributes;

[System.Serializable]
public class SabukoSpecialMoveDescription : MoveDescription
{
    [BoxGroup("SabukoSpecialMoveDescription")]
    [Tooltip("What SpecialMove to use")]
    public SpecialMove SpecialMoveToPerform;

    public enum SpecialMove
    {
        RabbitMirage,
        FishRain,
        FishStream,
        DragonInferno,
        DragonFirewall,
        RandomPreviousAttack
    }
}
