/*
 * Holds one set of AI tuning values as a Unity asset made from the Data/AISetting create menu,
 * exposed as public fields. Attack options are bundled in serializable AttackDetails and
 * RunAttackDetails records, so each appears as a nested group in the inspector and is stored
 * inline in the asset. The BoxGroup tags from NaughtyAttributes only arrange the inspector and
 * change no values. The one behaviour is the virtual GetRetaliate_AntiInfinite, which lets a
 * subclass such as AISetting_Sabuko choose among several retaliation moves by index instead of the
 * single field here.
 */
using UnityEngine;
using NaughtyAttributes;

namespace VALLARIA
{
    [CreateAssetMenu(fileName = "AISetting", menuName = "Data/AISetting", order = 1)]
    public class AISetting : ScriptableObject
    {
        // ---------------------------------------------------
        [System.Serializable]
        public class AttackDetails
        {
            public float Weight;

            /// <summary>
            /// RangeX_Min and RangeX_Max default to a 1 to 1.5 band; keep Min at or below Max when
            /// editing, since nothing in this class checks the order.
            /// </summary>
            public float RangeX_Min = 1f;

            public float RangeX_Max = 1.5f;
        }

        /// <summary>
        /// RunAttackDetails inherits Weight and the X range, so each of the three run attack fields
        /// below carries five values while plain AttackDetails fields carry three.
        /// </summary>
        [System.Serializable]
        public class RunAttackDetails : AttackDetails
        {
            /// <summary>
            /// The two run distances are separate floats, 1.0 and 0.5 by default, so the chasing
            /// variant can be tuned apart from the plain one.
            /// </summary>
            public float RangeWhenToAttack = 1.0f;

            public float RangeWhenToAttack_ChasingPredictAhead = 0.5f;
        }

        // ---------------------------------------------------

        // -- ALway engage player. Don't care what's going on around you
        [Tooltip("Will We just ignore who's attacking player")]
        [BoxGroup("AI Settings")]
        public bool AlwaysEngagePlayer;

        // -- Dodge
        [Tooltip("What is the dodge percentage. the percentage test will spill over if Blocking and Dodge are over 100%")]
        [BoxGroup("AI Dodge")]
        [Range(0.0f, 100f)]
        public float DodgeAttack_Percentage = 0f;

        // -- Attack
        [BoxGroup("AI Attack Settings")]
        public AttackDetails AIAttackDetails_QuickCombo;
        
        [BoxGroup("AI Attack Settings")]
        public AttackDetails AIAttackDetails_Heavy;

        [BoxGroup("AI Attack Settings")]
        public AttackDetails AIAttackDetails_ForwardHeavy;

        [BoxGroup("AI Attack Settings")]
        public AttackDetails AIAttackDetails_Special;

        [BoxGroup("AI Attack Settings")]
        public AttackDetails AIAttackDetails_ForwardSpecial;

        [BoxGroup("AI Attack Settings")]
        public AttackDetails AIAttackDetails_JumpQuick;

        [BoxGroup("AI Attack Settings")]
        public AttackDetails AIAttackDetails_JumpHeavy;

        [BoxGroup("AI Attack Settings")]
        public RunAttackDetails AIAttackDetails_RunQuickAttack;

        [BoxGroup("AI Attack Settings")]
        public RunAttackDetails AIAttackDetails_RunHeavyAttack;

        [BoxGroup("AI Attack Settings")]
        public RunAttackDetails AIAttackDetails_RunSpecialAttack;

        /// <summary>
        /// Unlike the 0 to 100 percentages elsewhere in this asset, this slider runs from 0 to 1,
        /// so 0.25 here is a quarter while a quarter for DodgeAttack_Percentage or
        /// Blocking_Percentage is 25.
        /// </summary>
        [BoxGroup("AI Attack Settings")]
        [Range(0.0f, 1f)]
        public float Percent_AttackButNoWait;

        // -- Anti Air
        [BoxGroup("AI Anti Air Attack")]
        [Range(0.0f, 100f)]
        public float AntiAirPercentage;

        /// <summary>
        /// Unity stores enum fields as their integer value, so reordering AttackType members
        /// changes what existing assets select here and in ChasingAttack_WhatToUse.
        /// </summary>
        [BoxGroup("AI Anti Air Attack")]
        public AI_MoveToAttackRange.AttackType AnitiAirCommand;

        // -- Carry Weapon
        [BoxGroup("CarryWeapon")]
        public AttackDetails Weapon_AIAttackDetails_Melee;

        [BoxGroup("CarryWeapon")]
        public AttackDetails Weapon_AIAttackDetails_Throw;

        [Tooltip("What Move to use after being hit by the same move multiple times")]
        [BoxGroup("AI Retaliate")]
        public MoveDescription Retaliate_AntiInfinite;     // This is done when n amount of hits of same move are done. SetMoveDescriptionAttack

        /// <summary>
        /// Used by Entity to get the move to retailate ( anti infinite )
        /// </summary>
        /// <param name="nIndex"></param>
        /// <returns></returns>
        public virtual MoveDescription GetRetaliate_AntiInfinite(int nIndex = 0)
        {
            // The index is ignored here: every call returns the same Retaliate_AntiInfinite, so
            // nIndex 2 and nIndex 0 give the same move. AISetting_Sabuko overrides this to index
            // into its Retaliate_Special array, falling back to this result when that array is
            // null or empty and using entry 0 when the index is out of range.
            return Retaliate_AntiInfinite;
        }

        [Tooltip("What Move to use after being hit by the same move multiple times")]
        [BoxGroup("AI Retaliate")]
        public int Retaliate_AfterManyHitsWithoutIdle_HPCount;        // This is done when n amount of hits of same move are done. SetMoveDescriptionAttack

        [Tooltip("What Move to use after being hit by the same move multiple times")]
        [BoxGroup("AI Retaliate")]
        public bool Retaliate_AftersHPCount_ByBlocking = false;           // This is done when n amount of hits of same move are done. SetMoveDescriptionAttack

        /// <summary>
        /// Debug_AttackTarget is the only bool in this asset that defaults to true.
        /// </summary>
        [BoxGroup("AI Debug")]
        public bool Debug_AttackTarget = true;

        // ---------------------------------------------------

        // -- ALL

        // -- Idle ~ AI_IdleMove
        [Tooltip("This is for AI Idle State. How long to wait before moving to a new position. Note: might not be used at the moment.")]
        [BoxGroup("AI Settings")]
        public float IdleRetest_Min = 1.0f;

        /// <summary>
        /// With IdleRetest_Min this gives a 1.0 to 3.0 default pair; as with every Min/Max pair
        /// here, the order is not checked, so keep Min at or below Max.
        /// </summary>
        [BoxGroup("AI Settings")]
        public float IdleRetest_Max = 3.0f;

        // -- Engage ~ AI_ChaseTargetMove
        [Tooltip("How close to the target the AI should go to. X range")]
        [BoxGroup("AI Settings")]
        public float InRangeVar_Min = 1.25f;

        /// <summary>
        /// Pairs with InRangeVar_Min for a 1.25 to 2 default band, well inside the 5 to 6 band of
        /// the _Outside pair below.
        /// </summary>
        [BoxGroup("AI Settings")]
        public float InRangeVar_Max = 2f;

        [Tooltip("How close to the target the AI should go to. If this is AI 3 or 4. how far away from the player")]
        [BoxGroup("AI Settings")]
        public float InRangeVar_Outside_Min = 5f;

        [BoxGroup("AI Settings")]
        public float InRangeVar_Outside_Max = 6f;

        [Tooltip("This is how far away from the InRangeVar_Outside_Min/Max it should go wait at when it randomly find a new position")]
        [BoxGroup("AI Settings")]
        public float InRangeVar_Outside_WaitRange_X = 1f;

        [BoxGroup("AI Settings")]
        public float InRangeVar_Outside_WaitRange_Z = 1f;

        [Tooltip("How long do the AI wait until it tries to move again")]
        [BoxGroup("AI Settings")]
        public float InRangeVar_Outside_MoveTime = 3f;

        // -- Engage/Attacking ~ AI_MoveToAttackRange
        [Tooltip("We are currently Engage with the Target. How long to wait before attacking")]
        [BoxGroup("AI Settings")]
        public float AttackTime_Min = 1.0f;

        /// <summary>
        /// With AttackTime_Min this gives a 1.0 to 2.0 default window, whereas
        /// AttackTime_StunFromHit below is a single value rather than a range.
        /// </summary>
        [BoxGroup("AI Settings")]
        public float AttackTime_Max = 2.0f;

        [Tooltip("We Just got hit. how long do we wait before we try to attack again.")]
        [BoxGroup("AI Settings")]
        public float AttackTime_StunFromHit = 1.0f;

        [Tooltip("We Just got spawn from the side of the screen. How close to the X camera til we stop running")]
        [BoxGroup("AI Settings")]
        public float RunIntoTheScreenFromOffscreen_FromCamera = 6.0f;

        // ----------
        // Blocking

        [Tooltip("What is the percentage to block")]
        [BoxGroup("AI Blocking")]
        [Range(0.0f, 100f)]
        public float Blocking_Percentage = 5f;

        /// <summary>
        /// Kept apart from Blocking_Percentage so running attacks can use their own chance: 25 by
        /// default against 5, both on the 0 to 100 scale.
        /// </summary>
        [Tooltip("What is the percentage to block")]
        [BoxGroup("AI Blocking")]
        [Range(0.0f, 100f)]
        public float Blocking_Percentage_RunningAttack = 25f;

        [Tooltip("How long to block in seconds")]
        [BoxGroup("AI Blocking")]
        public float Blocking_HowLongToBlock = 1.0f;

        [Tooltip("If the player is hit then don't attempt to block until this time pass. In Seconds")]
        [BoxGroup("AI Blocking")]
        public float Blocking_LastHitDoNotBlockUntil = 1.0f;

        [Tooltip("When to retaliate")]
        [BoxGroup("AI Blocking")]
        public int Blocking_HowManyBlockHitsBeforeRetaliation = -1;

        // ----------

        [BoxGroup("AI Chasing Attack")]
        public AI_MoveToAttackRange.AttackType ChasingAttack_WhatToUse = AI_MoveToAttackRange.AttackType.None;

        // ----------
        // Carry Weapon

        [BoxGroup("CarryWeapon")]
        public float Weapon_InRangeVarX_Min = 1.25f;

        /// <summary>
        /// With Weapon_InRangeVarX_Min the default band is 1.25 to 3, and Weapon_TooClose_UseQuick
        /// defaults to 2.0, inside that band.
        /// </summary>
        [BoxGroup("CarryWeapon")]
        public float Weapon_InRangeVarX_Max = 3f;

        [BoxGroup("CarryWeapon")]
        public float Weapon_TooClose_UseQuick = 2.0f;       // If this number then prefer Weapon_QuickWeight

        [BoxGroup("CarryWeapon")]
        public float Weapon_HowLongToHoldOnBeforeThrowing = 30f;

        /// <summary>
        /// The X and Z closeness limits default to 5.0 and 2.5, so the Z limit starts at half the X
        /// one.
        /// </summary>
        [BoxGroup("CarryWeapon")]
        public float Weapon_GoToWeaponIfClose_X = 5.0f;

        [BoxGroup("CarryWeapon")]
        public float Weapon_GoToWeaponIfClose_Z = 2.5f;

        // -- Getup Attack
        [Tooltip("What is the percentage to retaliate getup")]
        [BoxGroup("AI Retaliate")]
        [Range(0.0f, 100f)]
        public float PercentageOfGetupAttack = 100f;

    }  // class AISetting

}    // namespace RCG
