/*
 * Handles picking up a landed rock. The picking entity receives a newly spawned rock weapon, and
 * then the parent AboboRock is removed. When the picker is an AboboEntity and any players exist,
 * one player is chosen at random. That player becomes both the target Abobo faces while lifting
 * and the target the rock is later thrown at.
 */
using UnityEngine;
using NaughtyAttributes;

namespace VALLARIA
{


    public class AboboRockLocationPickup : PickupObject
    {
        [SerializeField]
        [BoxGroup("AboboRockLocationPickup")]
        GameObject _prefab_RockForPlayer;

        [SerializeField]
        [BoxGroup("AboboRockLocationPickup")]
        GameObject _prefab_RockForAbobo;

        [SerializeField]
        [BoxGroup("AboboRockLocationPickup")]
        Collider _collider;

        [SerializeField]
        [BoxGroup("AboboRockLocationPickup")]
        Data_WeaponItem _weaponData;

        [SerializeField]
        [BoxGroup("AboboRockLocationPickup")]
        int _HowManyToPickUp = 4;

        public void OnEnable()
        {
            _HowManyToPickUp = 4;
        }

        public override void Pickup(CombatEntity combatEntity)
        {
            // An entity already carrying something gets nothing, and the rock stays in place.
            if (combatEntity.IsCarryingPickupObject())
            {
                Debug.LogWarning("CombatEntity is already picking up something");
                return;
            }

            // With the count zeroed here, the check below always passes, so every completed pickup
            // removes the rock.
            _HowManyToPickUp = 0;

            // The Abobo prefab is spawned for every picker, player or not, at the picker's attach
            // point.
            GameObject newObject = Instantiate(_prefab_RockForAbobo, combatEntity.PickupAttach.position, Quaternion.identity);
            // For an Abobo picker this component is used without a check, so the prefab must carry
            // it.
            AboboStage_BigRockObject newObject_BigRock = newObject.GetComponent<AboboStage_BigRockObject>();


            //! Find all the players, grab one and set him as the target to throw rock at
            System.Collections.Generic.List<CombatEntity> allPlayers = CombatEnitityMainManager.GetInstance().GetListOfPlayers(false);
            AboboEntity abobo = combatEntity as AboboEntity;
            if ( abobo != null && allPlayers.Count > 0 )
            {
                // Integer Random.Range excludes the upper bound, so with 3 players the index is 0,
                // 1 or 2.
                int pick = Random.Range(0, allPlayers.Count);
                CombatEntity playerPicked = allPlayers[ pick ];
                
                // For checking direction when abobo is picking up the rock
                abobo.m_transform_TargetToThrowRockAt = playerPicked.transform;
                // For throw direction, but throw only at the very end
                newObject_BigRock.SetTargetBeforeThrow(playerPicked);
            }

            if (newObject == null)
            {
                Debug.LogError("New object not created.");
                return;
            }


            // The spawned rock's own Pickup attaches it to the entity. Without a target set above,
            // it is later thrown along its owner's facing.
            PickupObject script_PickupObject = newObject.GetComponent<PickupObject>();
            script_PickupObject.Pickup(combatEntity);

            if ( _HowManyToPickUp <= 0)
            {
                AboboRock aboboRock = GetComponentInParent<AboboRock>();
                aboboRock.RemoveRock();
            }


            _collider.enabled = false;
            _collider.enabled = true;
        }
    }

}
