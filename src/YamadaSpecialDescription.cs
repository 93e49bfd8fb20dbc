/*
 * Move description that selects one special move from an enum in the inspector. Saved assets keep
 * the numeric value, so inserting members anywhere other than just before MAX_VALUE shifts
 * existing choices.
 */
using UnityEngine;
using NaughtyAttributes;

[System.Serializable]
public class YamadaSpecialMoveDescription : MoveDescription
{
    [BoxGroup("YamadaSpecialMoveDescription")]
    [Tooltip("What SpecialMove to use")]
    public SpecialMove SpecialMoveToPerform;

    public enum SpecialMove
    {
        TeleportOut_Normal,
        TeleportOut_To_TK_Attack_Phase2,
        TeleportOut_To_TK_Attack_Phase3,
        TeleportIn_Normal,
        TeleportIn_To_TK_Attack_Phase2,
        TeleportIn_To_TK_Attack_Phase3,
        SuperHeroLandingAttack,
        ForceField,
        ForceField_Shoot,
        MatterCrusher,
        WormChi_Start,
        WormChi_End,

        //Add new above this line
        MAX_VALUE,
    }

}
