using UnityEngine;

namespace VALLARIA
{
    public class AI_WaitOutsideRange : EnemyAIState
    {
        public Transform m_TransformOfTarget;
        public Transform m_MyTransfrom;
        public EnemyInput EnemyInput;

        float fRangeX_Min;
        float fRangeX_Max;

        float fTimeWaitBeforeMoveToNewLocation;

        public bool bFacingBackOfPlayer;

        bool bOnLeftOfTarget = true;

        float fOffset_Z = 0.05f;

        Vector3 vec3Position_MoveTo = new Vector3();

        float fOffsetWaitRange_X = 0.5f; //how far each way the enemy will move
        float fOffsetWaitRange_Z = 0.5f; //how far each way the enemy will move

        #region Enter/Exit/Update/Render

        public override void OnEnter()
        {
            base.OnEnter();
            if (Enemy._target != null)
                m_TransformOfTarget = Enemy._target.transform;
            m_MyTransfrom = Enemy.transform;
            EnemyInput = Enemy.GetComponent<EnemyInput>();

            if (Enemy._target != null)
            {
                if (Enemy.transform.position.x < Enemy._target.transform.position.x)
                    Enemy.IsLeftOfTarget = true;
                else
                    Enemy.IsLeftOfTarget = false;
            }

            bOnLeftOfTarget = Enemy.IsLeftOfTarget;

            if (bOnLeftOfTarget)
            {
                fRangeX_Min = -Enemy._AISetting.InRangeVar_Outside_Max;
                fRangeX_Max = -Enemy._AISetting.InRangeVar_Outside_Min;
            }
            else
            {
                fRangeX_Min = Enemy._AISetting.InRangeVar_Outside_Min;
                fRangeX_Max = Enemy._AISetting.InRangeVar_Outside_Max;
            }

            if (CombatEnitityMainManager.GetInstance().IsFacingSameDirection(Enemy, Enemy._target))
                bFacingBackOfPlayer = true;
            else
                bFacingBackOfPlayer = false;

            vec3Position_MoveTo = Enemy.transform.position;

            fTimeWaitBeforeMoveToNewLocation = Enemy._AISetting.InRangeVar_Outside_MoveTime;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (Enemy._target == null)
                return;

            DoInputToMoveInRange(m_MyTransfrom.position, vec3Position_MoveTo, -fOffsetWaitRange_X, fOffsetWaitRange_X, fOffsetWaitRange_Z, true);

            fTimeWaitBeforeMoveToNewLocation -= Time.deltaTime;
            if (fTimeWaitBeforeMoveToNewLocation <= 0.0f)
            {
                if (!Enemy.IsCarryingPickupObject())
                {
                    //see if there is a weapon close by, which will cancel out the roaming around
                    Weapon closestWeapon = WeaponSpawnManager.Instance.GetClosestWeaponForEnemy(Enemy);
                    if (closestWeapon != null)
                    {
                        ChangeState<AI_GoToWeapon>();
                        return;
                    }
                }

                float fRand_X = Random.Range(-Enemy._AISetting.InRangeVar_Outside_WaitRange_X, Enemy._AISetting.InRangeVar_Outside_WaitRange_X);
                float fRand_Z = Random.Range(-Enemy._AISetting.InRangeVar_Outside_WaitRange_Z, Enemy._AISetting.InRangeVar_Outside_WaitRange_Z);

                vec3Position_MoveTo = Enemy._target.transform.position;
                vec3Position_MoveTo.x += (fRangeX_Min + fRangeX_Max) * 0.5f;
                vec3Position_MoveTo.x += fRand_X;
                vec3Position_MoveTo.z += fRand_Z;

                fTimeWaitBeforeMoveToNewLocation = Enemy._AISetting.InRangeVar_Outside_MoveTime;
            }

            if (!CombatEnitityMainManager.GetInstance().DoesTargetHasTwoWaitOutsideRange(Enemy._target))
            {

                //Check to see if The player is facing the same direction
                bool bSameFacing = CombatEnitityMainManager.GetInstance().IsFacingSameDirection(Enemy, Enemy._target);

                //remember the player's facing and go back to someplace relative to said facing
                if (bSameFacing && !bFacingBackOfPlayer) //originally bFacing wasn't facing the same as player, now they're facing the same as player
                {
                    ChangeState<AI_MoveToOutsideRange>();
                }
                else
                if (!bSameFacing && bFacingBackOfPlayer) //originally bFacing was facing the same as player, but Player or player changed direction
                {
                    ChangeState<AI_MoveToOutsideRange_Otherside>();
                }
            }

        }

        #endregion

    }

}
