/*
 * Steers the enemy toward the weapon nearest it, which WeaponSpawnManager picks once on entry. The
 * state falls back to AI_WaitOutsideRange if that weapon is gone, has an owner, or the enemy
 * already carries a pickup.
 */
using UnityEngine;

namespace VALLARIA
{
    public class AI_GoToWeapon : EnemyAIState
    {
        Weapon _WeaponToGoto;

        #region Enter/Exit/Update/Render/Collision
        
        public override void OnEnter()
        {
            base.OnEnter();
            _WeaponToGoto = WeaponSpawnManager.Instance.GetClosestWeaponForEnemy(Enemy);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (_WeaponToGoto == null || _WeaponToGoto.HasOwner() || Enemy.IsCarryingPickupObject())
            {
                ChangeState<AI_WaitOutsideRange>();
                return;
            }

            // The band of -0.05 to 0.05 is centred on the weapon's own position. When this move
            // call returns false, a Quick input is issued instead.
            bool bMovedInRange = NavMesh_NavMeshAgentMove(
                -0.05f,
                0.05f,
                DoInputToMoveInRange_Outside,
                true,
                _WeaponToGoto.transform.position);

            if (!bMovedInRange)
            {
                EnemyInput.DoInput(VALLARIA.EnemyInput.typeOfInput.Quick);
            }

        }
        
        #endregion
    }
   
}
