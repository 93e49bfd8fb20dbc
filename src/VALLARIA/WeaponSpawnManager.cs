/*
 * Keeps one persistent manager that maps weapon enum values to prefabs, spawns those prefabs on
 * demand, and tracks active weapons for AI pickup queries. The Instance getter instantiates a
 * prefab from Resources when none exists, and that object's Awake registers itself as the
 * singleton and survives scene loads. Callers add and remove weapons through the reference
 * methods, and enemies query that list for a free, usable, nearby weapon. Debug tooling reads and
 * writes properties by name through reflection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using NaughtyAttributes;

namespace VALLARIA
{
    public class WeaponSpawnManager : MonoBehaviour, IDebuggable, IAssetable
    {
        [System.Serializable]
        public class WeaponToSummonData
        {
            public enumWeapon _whatToSpawn;
            public GameObject _prefabToSummon;
        }

        private static WeaponSpawnManager _instance;

        #region IDebuggable implementation
        [SerializeField, BoxGroup("IDebuggable")] private string _debugDataKey;
        [SerializeField, BoxGroup("IDebuggable")] private string[] _debugHashKeys;
        [SerializeField, BoxGroup("IDebuggable")] private string[] _debugProperties;

        public WeaponToSummonData[] _allWeaponSummon;

        private bool bTrigger;

        public int index { get; set; }
        /// <summary>
        /// Setting true spawns the prefab at index and then resets the flag, so the getter reads
        /// false after any set; it acts as a one-shot button that SetPropertyValue can press.
        /// </summary>
        public bool trigger
        {
            get
            {
                return bTrigger;
            }
            set
            {
                bTrigger = value;

                if (bTrigger)
                {
                    SpawnEnemyCloseToPlayer();
                }

                bTrigger = false;
            }
        }

        public static WeaponSpawnManager Instance
        {
            get
            {
                // Instantiate runs Awake on the new object, which assigns _instance, so the return
                // below sees it; the local Obj is not used further.
                if (_instance == null)
                {
                    var prefab = Resources.Load<GameObject>("Prefab/WeaponSpawnManager");
                    var Obj = Instantiate<GameObject>(prefab);
                }

                return _instance;
            }
        }

        public void Awake()
        {
            // A second copy destroys its own GameObject, so only the first registered instance is
            // kept across scenes.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
            }
            else
            {
                gameObject.SetActive(false);
                _instance = this;
                gameObject.SetActive(true);

                DontDestroyOnLoad(_instance.gameObject);
            }
        }

        public object GetPropertyValue(string _name, string _nestedName = null)
        {
            if (!string.IsNullOrEmpty(_nestedName))
            {
                // With a nested name, reads the property _nestedName on this object, then the
                // property _name on that result; an unknown name makes GetProperty return null and
                // the call throws.
                var entity = GetType().GetProperty(_nestedName).GetValue(this, null);
                var value = entity.GetType().GetProperty(_name).GetValue(entity, null);
                return value;
            }
            return GetType().GetProperty(_name).GetValue(this, null);
        }

        public void SetPropertyValue(string _name, object _value)
        {
            // Numeric values go through float and are truncated to int, so 2.7f sets 2; the target
            // property must accept an int, as index does.
            if (_value is int || _value is float)
                GetType().GetProperty(_name).SetValue(this, (int)System.Convert.ToSingle(_value), null);
            else
                GetType().GetProperty(_name).SetValue(this, _value, null);
        }

        public void UpdatePropertyValues(Hashtable _data)
        {
            // Nothing changes unless the table holds _debugDataKey; then _debugProperties[i] gets
            // the value stored under _debugHashKeys[i], so the two arrays are paired by position.
            if (_data != null && _data.ContainsKey(_debugDataKey))
            {
                for (int i = 0; i < _debugProperties.Length; ++i)
                {
                    SetPropertyValue(_debugProperties[i], _data[_debugHashKeys[i]]);
                }
            }
        }

        public string DebugDataKey { get { return _debugDataKey; } }
        public string[] DebugHashKeys { get { return _debugHashKeys; } }
        public string[] DebugProperties { get { return _debugProperties; } }
        #endregion

        #region dynamically spawn weapon

        public void SpawnWeaponAndAttachToEnemy(enumWeapon whatWeapon, CombatEntity whichToAttachTo)
        {

            // Linear search where the first matching entry wins, so later duplicates are never
            // used; the prefab must carry a PickupObject component.
            for (int i = 0; i < _allWeaponSummon.Length; i++)
            {
                if (_allWeaponSummon[i]._whatToSpawn == whatWeapon)
                {
                    var Obj = Instantiate<GameObject>(_allWeaponSummon[i]._prefabToSummon);
                    var x = Obj.GetComponent<PickupObject>();
                    x.SceneTransitionPickup(whichToAttachTo);
                    return;
                }
            }

            Debug.LogError("CannotFindWeapon!!!");
        }

        private void SpawnEnemyCloseToPlayer()
        {
            // index is checked here because the debug setters can set it to any value.
            if (index < 0 || index >= _allWeaponSummon.Length)
            {
                Debug.LogErrorFormat("Invalid Index: {0}\n_allWeaponSummon.Length = {1}", index, _allWeaponSummon.Length);
                return;
            }

            Player player = FindObjectOfType<Player>();

            if (player == null)
            {
                Debug.LogError("Cannot Find Player");
                return;
            }

            // Spawned unparented at the player's current position.
            var spawnedObj = Instantiate<GameObject>(_allWeaponSummon[index]._prefabToSummon);
            spawnedObj.transform.position = player.transform.position;

          
        }
        #endregion

        #region AI
        /// <summary>
        /// Weapons added through AddReference_Weapon; their order decides which qualifying weapon
        /// GetClosestWeaponForEnemy returns.
        /// </summary>
        List<Weapon> _AllWeaponActiveObject = new List<Weapon>();

        public void AddReference_Weapon(Weapon inWeapon)
        {
            _AllWeaponActiveObject.Add(inWeapon);
        }

        public void RemoveReference_Weapon(Weapon inWeapon)
        {
            _AllWeaponActiveObject.Remove(inWeapon);
        }


        List<Weapon> _lstWeaponsWithOnOwners = new List<Weapon>();

        /// <summary>
        /// Returns the first listed weapon that has no owner, whose type is in the enemy's
        /// CanUseWeapons and that passes the box checks below; it does not compare candidates by
        /// distance. Returns null when the enemy has no EnemyWeaponController or nothing qualifies.
        /// </summary>
        public Weapon GetClosestWeaponForEnemy(EnemyEnitity whichPerson)
        {
            var enemyWeaponController = whichPerson.GetComponent<EnemyWeaponController>();
            if (enemyWeaponController == null) return null;

            for (int i = 0; i < _AllWeaponActiveObject.Count; ++i)
            {
                var currentWeapon = _AllWeaponActiveObject[i];

                if (currentWeapon.HasOwner()) continue;

                #region Valid Weapon Type
                var weaponData = currentWeapon.GetWeaponData();

                bool bIsValidWeaponType = false;

                for (int iValidWeaoon = 0; iValidWeaoon < enemyWeaponController.CanUseWeapons.Length; iValidWeaoon++)
                {
                    if (weaponData != null && weaponData.enumWeapon == enemyWeaponController.CanUseWeapons[iValidWeaoon])
                    {
                        bIsValidWeaponType = true;
                        break;
                    }
                }

                if(bIsValidWeaponType == false)
                {
                    continue;
                }
                #endregion

                var delta = whichPerson.transform.position - currentWeapon.transform.position;

                #region Y Check
                // Each axis must differ by strictly less than its limit: 1 unit on Y, per-enemy AI
                // settings on X and Z; e.g. a delta of (0.8, 0.5, 0.2) passes Y and is then
                // checked against the X and Z settings.
                if (Mathf.Abs(delta.y) >= 1)
                {
                    continue;
                }
                #endregion

                #region X Check
                if (Mathf.Abs(delta.x) >= whichPerson._AISetting.Weapon_GoToWeaponIfClose_X)
                {
                    continue;
                }
                #endregion

                #region Z Check
                if (Mathf.Abs(delta.z) >= whichPerson._AISetting.Weapon_GoToWeaponIfClose_Z)
                {
                    continue;
                }
                #endregion

                return currentWeapon;
            }

            return null;
        }
        #endregion
    }
}
