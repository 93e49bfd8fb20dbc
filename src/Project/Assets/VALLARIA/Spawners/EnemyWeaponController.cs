/*
 * Decides at start whether this enemy gets a weapon and which one, then has WeaponSpawnManager
 * spawn it and attach it to this object's CombatEntity. A forced spawn picks at random from all of
 * CanUseWeapons. Otherwise it drops any weapon found in CombatEnitityMainManager's list of
 * single-handed weapons on enemies, then a random roll against _PercentToSpawnWithWeapon decides
 * whether one of the remaining weapons is picked.
 */
using UnityEngine;
using System.Collections.Generic;
using VALLARIA;

namespace VALLARIA
{
    public class EnemyWeaponController : MonoBehaviour
    {
        /// <summary>
        /// Candidate pool; an empty array always gives no weapon.
        /// </summary>
        public enumWeapon[] CanUseWeapons;

        [Range(0f,1f)]
        public float _PercentToSpawnWithWeapon;
        public bool _ForceSpawnWithWeapon;

        // Use this for initialization
        void Start()
        {
            InitWithWeapon();
        }

        // Update is called once per frame
        void Update()
        {

        }

        public bool InitWithWeapon()
        {
            enumWeapon whichWeaponToUse = enumWeapon.Nothing;

            // The forced path skips both the filter for weapons already taken and the probability
            // roll.
            if (_ForceSpawnWithWeapon)
            {
                whichWeaponToUse = RandomlySelectWeapons(CanUseWeapons);
            }
            else
            {
                List<enumWeapon> alreadyTakenWeapons = CombatEnitityMainManager.GetInstance().GetAllSingleHandedWeaponsOnEnemies();


                List<enumWeapon> canUseWeapons = new List<enumWeapon>();

                foreach (var weapon in CanUseWeapons)
                {
                    if (!alreadyTakenWeapons.Contains(weapon))
                    {
                        canUseWeapons.Add(weapon);
                    }
                }


                // If every candidate is already taken, the enemy spawns unarmed and no roll is
                // made.
                if (canUseWeapons.Count > 0)
                {
                    // With a chance of 0.3, a roll of 0.25 arms the enemy and a roll of 0.4 does
                    // not.
                    var rand = Random.Range(0f, 1f);

                    var percentToSpawnWithWeapon = _PercentToSpawnWithWeapon; // Lots of enemies spawn with weapon in cutscene
                    // When the weapon_Schoolgirl tweak is on and the first remaining candidate is
                    // Baseball, the threshold is pushed far above 1 so the roll always passes;
                    // which weapon is picked is still random.
                    if(Singleton<GameplayTweaks>.instance.weapon_Schoolgirl == true && canUseWeapons != null && canUseWeapons.Count >= 1)
                    {
                        var firstWeapon = canUseWeapons[0];
                        if (firstWeapon == enumWeapon.Baseball)
                        {
                            percentToSpawnWithWeapon = 99999f;
                        }
                    }

                    if (rand < percentToSpawnWithWeapon)
                    {
                        whichWeaponToUse = RandomlySelectWeapons(canUseWeapons.ToArray());
                    }
                }
            }


            // Returns true only when a weapon was actually spawned and attached.
            if (whichWeaponToUse != enumWeapon.Nothing)
            {
                WeaponSpawnManager.Instance.SpawnWeaponAndAttachToEnemy(whichWeaponToUse, GetComponent<CombatEntity>());

                return true;
            }

            return false;
        }

        private enumWeapon RandomlySelectWeapons(params enumWeapon[] whichWeaponToUse)
        {
            enumWeapon selected = enumWeapon.Nothing;
            // An empty array returns Nothing; otherwise the integer Random.Range excludes its
            // upper bound, so every index from 0 to Length-1 is equally likely.
            if (whichWeaponToUse.Length >= 1)
            {
                int randWeapon = Random.Range(0, whichWeaponToUse.Length);
                selected = whichWeaponToUse[randWeapon];
            }

            return selected;
        }

        private bool SpawnSingleWeapon(params enumWeapon[] whichWeaponToUse)
        {
            enumWeapon toUse = enumWeapon.Nothing;
            if (whichWeaponToUse.Length == 1)
            {
                toUse = whichWeaponToUse[0];
            }

            return false;
        }
    }
}
