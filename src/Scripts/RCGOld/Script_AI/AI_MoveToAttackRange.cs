/*
 * Picks an attack for the enemy, moves it into that attack's horizontal range around the target,
 * then switches to the matching attack state. OnEnter chooses the attack by weighted random draw,
 * turns its range into signed x offsets on the enemy's side of the target, and requests a NavMesh
 * path. OnUpdate keeps moving through NavMesh_NavMeshAgentMove and mirrors the offsets when the
 * target changes sides. Once that call returns false, it checks the cooldown, climbing and
 * reachability before switching state. AttackType values double as indices into the attack-detail
 * list.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.AI;

namespace VALLARIA
{
    public class AI_MoveToAttackRange : EnemyAIState
    {
        /// <summary>
        /// Values 0 to 10 must match the order in which GetRandomAttack fills lstAttackDetails.
        /// None is skipped during selection, Weapon_Attack_Multiple is set only when the enemy
        /// carries an object, and Size is never used as an index.
        /// </summary>
        public enum AttackType
        {
            Quick = 0,
            Heavy = 1,
            ForwardHeavy = 2,
            Special = 3,
            JumpQuick = 4,
            JumpHeavy = 5,
            RunAttack_Quick = 6,
            RunAttack_Heavy = 7,
            RunAttack_Special = 8,
            None = 9,
            ForwardSpecial = 10,
            Weapon_Attack_Multiple = 11,
            Size = 12
        }
        public Transform m_TransformOfTarget = null;
        public Transform m_MyTransfrom = null;
        /// <summary>
        /// Target-relative x window the enemy aims for, where negative values are left of the
        /// target. OnEnter overwrites both from the chosen attack or the weapon settings.
        /// </summary>
        float fRangeX_Min = -0.5f;
        float fRangeX_Max = 0.5f;
        float fLastX = 0f;
        float fLastZ = 0f;
        float fOffset_Z = 0.05f;
        /// <summary>
        /// Set on the first OnUpdate and not cleared in OnEnter, so only the first update in this
        /// object's lifetime passes bForceSkipFirstTime as true.
        /// </summary>
        bool updateStart = false;
        bool bAttacking = false;
        public EnemyInput EnemyInput = null;
        List<MoveDescription> lstMoveDescription = new List<MoveDescription>();
        bool bPlayingAnimation = false;
        int nCurrentDirOfTarget = 0; // 1 = right, -1 = left, 0 = no target
        /// <summary>
        /// Rebuilt on every GetRandomAttack call; index i holds the detail for AttackType i.
        /// </summary>
        List<AISetting.AttackDetails> lstAttackDetails = new List<AISetting.AttackDetails>();
        bool bOnLeftOfTarget = true;
        AttackType mAttackType = AttackType.None;
        /// <summary>
        /// Limits how many side changes of the target flip the window during one stay in this
        /// state. After five flips, nCurrentDirOfTarget stops updating and the window stays as it
        /// is.
        /// </summary>
        int nChangeXCountDown = 5;
        public AI_MoveToAttackRange()
        {

        }

        public override void OnEnter()
        {
            base.OnEnter();

            m_TransformOfTarget = Enemy._target.transform;
            m_MyTransfrom = Enemy.transform;

            SetLastPosOnEnter(m_MyTransfrom.position);
            EnemyInput = Enemy.GetComponent<EnemyInput>();
            bOnLeftOfTarget = Enemy.IsLeftOfTarget;

            GetRandomAttack();

            // The side is read after the attack is chosen and decides which mirror of the range
            // applies; equal x counts as right of the target.
            bOnLeftOfTarget = m_MyTransfrom.position.x < m_TransformOfTarget.position.x;

            if (mAttackType == AttackType.Weapon_Attack_Multiple)
            {
                if (bOnLeftOfTarget)
                {
                    fRangeX_Min = -Enemy._AISetting.Weapon_InRangeVarX_Max;
                    fRangeX_Max = -Enemy._AISetting.Weapon_InRangeVarX_Min;
                }
                else
                {
                    fRangeX_Min = Enemy._AISetting.Weapon_InRangeVarX_Min;
                    fRangeX_Max = Enemy._AISetting.Weapon_InRangeVarX_Max; 
                }
            }
            else
            {
                AISetting.AttackDetails mChosenAttackDetail = Enemy.AI_GetAttackDetailToUse();
                if (mChosenAttackDetail != null)
                {
                    if (bOnLeftOfTarget)
                    {
                        // Example: RangeX_Min 1 and RangeX_Max 2 on the left side give the window
                        // -2 to -1, so the enemy stops 1 to 2 units left of the target.
                        fRangeX_Min = -mChosenAttackDetail.RangeX_Max;
                        fRangeX_Max = -mChosenAttackDetail.RangeX_Min;
                    }
                    else
                    {
                        fRangeX_Min = mChosenAttackDetail.RangeX_Min;
                        fRangeX_Max = mChosenAttackDetail.RangeX_Max;
                    }
                }
                else
                {
                     // With no detail, the window keeps whatever values it held before.
                     Debug.LogError("No Attack Detail will use");
                }
            }

            bAttacking = false;
            nCurrentDirOfTarget = GetDirXOfTarget();
            nChangeXCountDown = 5;
            // Requests a path to the point GetDestinationOfNavmeshFromTarget derives from the
            // window; OnUpdate then drives the movement.
            NavMeshAgent.CalculatePath(GetDestinationOfNavmeshFromTarget(fRangeX_Min, fRangeX_Max), true, true, true);
        }

        /// <summary>
        /// Fills the detail list, then sets mAttackType and the enemy's attack detail. Without a
        /// carried object, it sums the weights of usable attacks, forces Heavy for a groggy target,
        /// draws a weighted random attack when the enemy is not climbing, and uses Quick otherwise.
        /// Carrying an object picks Weapon_Attack_Multiple and leaves the detail unchanged.
        /// </summary>
        void GetRandomAttack()
        {
            lstAttackDetails.Clear();
            lstAttackDetails.Add(Enemy._AISetting.AIAttackDetails_QuickCombo);
            lstAttackDetails.Add(Enemy._AISetting.AIAttackDetails_Heavy);
            lstAttackDetails.Add(Enemy._AISetting.AIAttackDetails_ForwardHeavy);
            lstAttackDetails.Add(Enemy._AISetting.AIAttackDetails_Special);
            lstAttackDetails.Add(Enemy._AISetting.AIAttackDetails_JumpQuick);
            lstAttackDetails.Add(Enemy._AISetting.AIAttackDetails_JumpHeavy);
            lstAttackDetails.Add(Enemy._AISetting.AIAttackDetails_RunQuickAttack);
            lstAttackDetails.Add(Enemy._AISetting.AIAttackDetails_RunHeavyAttack);
            lstAttackDetails.Add(Enemy._AISetting.AIAttackDetails_RunSpecialAttack);
            // Fills slot 9 so the later entries line up with AttackType; both loops skip this
            // slot.
            lstAttackDetails.Add(Enemy._AISetting.AIAttackDetails_ForwardSpecial);//None
            lstAttackDetails.Add(Enemy._AISetting.AIAttackDetails_ForwardSpecial);

            
            if (Enemy.IsCarryingPickupObject() == false)
            {
                // These calls run before CanUseAttack consults Enemy.mAllAttackToIgnore in both
                // loops below.
                if (Enemy is SabukoEntity)
                {
                    ((SabukoEntity)Enemy).SetAttackToIgnore();
                }

                if (Enemy is AboboEntity)
                {
                    ((AboboEntity)Enemy).SetAttackToIgnore();
                }

                float fTotalWeight = 0;

                for (int i = 0; i < lstAttackDetails.Count; i++)
                {
                    if (i == (int)AttackType.None)
                    {
                        continue;
                    }

                    if (CanUseAttack((AttackType)i) == false)
                    {
                        continue;
                    }

                    // Clamping writes 0 into the detail object held by _AISetting, so a negative
                    // weight is never drawn and the total stays non-negative.
                    if (lstAttackDetails[i].Weight < 0)
                    {
                        lstAttackDetails[i].Weight = 0;
                    }

                    float fWeight = lstAttackDetails[i].Weight;
                    fTotalWeight += fWeight;
                }

                // Detail and type are cleared first. With a total weight of 0, the draw below
                // matches no interval, mAttackType stays None, and OnUpdate's switch reaches its
                // default.
                Enemy.AI_SetAttackDetailToUse(null);
                mAttackType = AttackType.None;
                if (fTotalWeight <= 0)
                {
                    UnityEngine.Debug.LogError("There are no Usable Moves!");
                }

                // A groggy target forces Heavy even when Heavy is ignored or weighted 0.
                if (Enemy._target.IsGroggy)
                {
                    Enemy.AI_SetAttackDetailToUse(lstAttackDetails[(int)AttackType.Heavy]);
                    mAttackType = AttackType.Heavy;
                    return;
                }

                if (Enemy.Climb.IsClimbing == false)
                {
                    // Worked draw: usable weights Quick 2, Heavy 1 and Special 1 total 4, and a
                    // roll of 2.5 lands in Heavy's interval [2, 3). The intervals use the same
                    // skip rules as the sum loop, so they tile the range from 0 up to the total.
                    var fRandomNum = UnityEngine.Random.Range(0f, fTotalWeight);
                    float fLeft = 0;
                    float fRight = 0;

                    for (int i = 0; i < lstAttackDetails.Count; i++)
                    {
                        if (i == (int)AttackType.None)
                        {
                            continue;
                        }

                        if (CanUseAttack((AttackType)i) == false)
                        {
                            continue;
                        }

                        AISetting.AttackDetails attackDetails = lstAttackDetails[i];

                        fRight = fLeft + attackDetails.Weight;

                        if (fLeft <= fRandomNum && fRandomNum < fRight)
                        {
                            Enemy.AI_SetAttackDetailToUse(attackDetails);
                            mAttackType = (AttackType)i;
                            return;
                        }
                        else
                        {
                            fLeft = fRight;
                        }
                    }
                }
                else
                {
                    // While climbing, Quick is chosen directly, without checking weights or the
                    // ignore list.
                    Enemy.AI_SetAttackDetailToUse(lstAttackDetails[0]);
                    mAttackType = AttackType.Quick;
                }
            }
            else
            {
                // PerformWeaponAttack sets a detail later, when the enemy reaches range.
                mAttackType = AttackType.Weapon_Attack_Multiple;
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            bool bForceSkipFirstTime = false;
            if (updateStart == false)
            {
                bForceSkipFirstTime = true;
                updateStart = true;
            }

            if (bAttacking == false)
            {
                if (m_MyTransfrom == null || m_TransformOfTarget == null)
                {
                    return;
                }

                var dirXCurrent = GetDirXOfTarget();
                // Example: the target crosses from right to left, and the window -2..-1 becomes
                // 1..2, keeping the same distance on the other side.
                if (nCurrentDirOfTarget != dirXCurrent)
                {
                    if (nChangeXCountDown > 0)
                    {
                        nCurrentDirOfTarget = dirXCurrent;
                        nChangeXCountDown--;

                        //Flip Ranges
                        float temp = fRangeX_Min;
                        fRangeX_Min = -fRangeX_Max;
                        fRangeX_Max = -temp;
                    }
                }

                // Everything below runs only when this call returns false.
                bool bResult = NavMesh_NavMeshAgentMove(fRangeX_Min, fRangeX_Max, this.DoInputToMoveInRange, true, bForceSkipFirstTime);

                if (bResult == false)
                {
                    bool bCanAttack = true;
                    // A positive attack cooldown sends the enemy back to AI_MoveToRange instead of
                    // attacking.
                    if (Enemy.Countdown_AttackTime > 0)
                    {
                        bCanAttack = false;
                    }

                    if (bCanAttack == false)
                    {
                        ChangeState<AI_MoveToRange>((int)UpdateType.Update);
                        return;
                    }

                    // Climbing skips the pit and reachability checks and goes straight to the
                    // quick combo.
                    if (Enemy.Climb.IsClimbing)
                    {
                        ChangeState<AI_DoAttack_QuickCombo>((int)UpdateType.Update);
                        return;
                    }

                    bool bCantGetTarget = false;
                    int NextGridIndex000 = 0;
                    int nDirX = Enemy.Facing.FacingSign;

                    // nDirX starts as the facing sign. If CheckForPitMovement leaves it at 0, the
                    // target counts as unreachable when it is missing, falling into a pit, or more
                    // than 3 units away on x.
                    CheckForPitMovement(ref NextGridIndex000, ref nDirX);
                    if (nDirX == 0)
                    {
                        if (Enemy._target == null)
                        {
                            bCantGetTarget = true;
                        }
                        else
                        {
                            if (Enemy._target.Fsm.IsCurrentState<PlayerFallIntoPit>())
                            {
                                bCantGetTarget = true;
                            }
                            else if (Mathf.Abs((Enemy._target.transform.position - Enemy.transform.position).x) > 3f)
                            {
                                bCantGetTarget = true;
                            }
                        }

                    }

                    if (bCantGetTarget)
                    {
                        ChangeState<AI_MoveToRange>((int)UpdateType.Update);
                        return;
                    }



                    // Cleared so AI_DoAttack_QuickCombo attacks at once instead of chasing, and
                    // the running states skip depth steering.
                    Enemy.bDoingChasingAttack = false;
                    switch (mAttackType)
                    {
                        case AttackType.Quick:
                            {
                                ChangeState<AI_DoAttack_QuickCombo>((int)UpdateType.Update);
                                break;
                            }

                        case AttackType.Heavy:
                            {
                                ChangeState<AI_DoAttack_Heavy>((int)UpdateType.Update);
                                break;
                            }

                        case AttackType.ForwardHeavy:
                            {
                                ChangeState<AI_DoAttack_ForwardHeavy>((int)UpdateType.Update);
                                break;
                            }

                        case AttackType.Special:
                            {
                                ChangeState<AI_DoAttack_Special>((int)UpdateType.Update);
                                break;
                            }

                        case AttackType.ForwardSpecial:
                            {
                                ChangeState<AI_DoAttack_ForwardSpecial>((int)UpdateType.Update);
                                break;
                            }

                        case AttackType.JumpQuick:
                            {
                                ChangeState<AI_DoAttack_JumpQuick>((int)UpdateType.Update);
                                break;
                            }

                        case AttackType.JumpHeavy:
                            {
                                ChangeState<AI_DoAttack_JumpHeavy>((int)UpdateType.Update);
                                break;
                            }

                        case AttackType.RunAttack_Quick:
                            {
                                ChangeState<AI_DoAttack_Running_Quick>((int)UpdateType.Update);
                                break;
                            }

                        case AttackType.RunAttack_Heavy:
                            {
                                ChangeState<AI_DoAttack_Running_Heavy>((int)UpdateType.Update);
                                break;
                            }

                        case AttackType.RunAttack_Special:
                            {
                                ChangeState<AI_DoAttack_Running_Special>((int)UpdateType.Update);
                                break;
                            }

                        case AttackType.Weapon_Attack_Multiple:
                            {
                                PerformWeaponAttack();
                                break;
                            }

                        default:
                            {
                                Debug.LogErrorFormat("Cannot do attack for this: {0}", mAttackType);
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Within Weapon_TooClose_UseQuick on x, the enemy uses the quick combo. Farther out, it
        /// uses Heavy once TimeSinceLastPickup reaches Weapon_HowLongToHoldOnBeforeThrowing, and
        /// the running quick attack otherwise. Example: too-close 1, hold 2 s, distance 3 with 1.5
        /// s held gives the running quick attack.
        /// </summary>
        void PerformWeaponAttack()
        {
            bool bCanPerformQuickMove = false;

            CombatEntity mTarget = Enemy._target;

            float fDistance = Mathf.Abs(Enemy.transform.position.x - mTarget.transform.position.x);
            if (fDistance <= Enemy._AISetting.Weapon_TooClose_UseQuick)
            {
                bCanPerformQuickMove = true;
            }

            if (bCanPerformQuickMove)
            {
                Enemy.AI_SetAttackDetailToUse(lstAttackDetails[(int)AttackType.Quick]);
                ChangeState<AI_DoAttack_QuickCombo>((int)UpdateType.Update);
            }
            else
            {
                bool bCanThrow = false;

                //Make them hold onto their weapons for awhile
                float fHoldTime = Enemy._AISetting.Weapon_HowLongToHoldOnBeforeThrowing;

                if (Enemy.TimeSinceLastPickup >= fHoldTime)
                {
                    bCanThrow = true;
                }

                if (bCanThrow)
                {
                    Enemy.AI_SetAttackDetailToUse(lstAttackDetails[(int)AttackType.Heavy]);
                    ChangeState<AI_DoAttack_Heavy>((int)UpdateType.Update);
                }
                else
                {
                    // The running state casts this detail to RunAttackDetails in OnEnter, so this
                    // slot must hold that type.
                    Enemy.AI_SetAttackDetailToUse(lstAttackDetails[(int)AttackType.RunAttack_Quick]);
                    ChangeState<AI_DoAttack_Running_Quick>((int)UpdateType.Update);
                }
            }
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            if (bAttacking)
            {
                if (bPlayingAnimation == false)
                {
                    bPlayingAnimation = true;
                }
                else if (Enemy.IsAnimFinished())
                {
                    bAttacking = false;
                    bPlayingAnimation = false;
                    Enemy.PlayAnimation(Enemy.ClassName + enEnemyAnimationClass.Idle, 0);
                }
                
            }
        }

        /// <summary>
        /// Linear scan of Enemy.mAllAttackToIgnore: a match removes the attack from both the weight
        /// sum and the draw, and an empty array allows every type.
        /// </summary>
        bool CanUseAttack(AttackType inAttackType)
        {
            for(int i = 0; i < Enemy.mAllAttackToIgnore.Length; ++i)
            {
                var mAttact = Enemy.mAllAttackToIgnore[i];

                if (inAttackType == mAttact)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns 0 without a target, -1 when the target is to the left, and 1 otherwise,
        /// including equal x.
        /// </summary>
        int GetDirXOfTarget()
        {
            if (Enemy._target == null)
            {
                return 0;
            }

            if ((Enemy._target.transform.position.x - Enemy.transform.position.x) < 0)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }
    }

}
