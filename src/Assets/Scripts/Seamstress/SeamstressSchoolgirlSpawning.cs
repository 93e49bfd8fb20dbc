/*
 * Spawns a pair of schoolgirl enemies on every N-th call from the Seamstress, one at each spawn
 * point with opposite facing signs. The spawn is skipped when any enemy whose class name contains
 * SchoolGirl is already present, and each spawn can also play an optional spotlight effect at its
 * position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VALLARIA;

namespace VALLARIA
{
    public class Seamstress_SchoolgirlSpawning : MonoBehaviour
    {

        [SerializeField]
        private GameObject _Prefab_SchoolGirl;
        [SerializeField]
        private Transform _SpawnLocationLeft;
        [SerializeField]
        private Transform _SpawnLocationRight;
        [SerializeField]
        private GameObject _VFX_SpotLight;

        [SerializeField]
        private int _HowManyToCallBeforeSpawning = 3;

        /// <summary>
        /// Calls counted since the last spawn attempt.
        /// </summary>
        private int _currentSpawnCount = 0;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// With _HowManyToCallBeforeSpawning at 3, the first two calls only count and the third
        /// attempts a spawn and resets the counter to 0; the reset happens even when the spawn is
        /// skipped.
        /// </summary>
        public void SpawnSchoolGirl_FromSeamstress()
        {
            _currentSpawnCount++;
            if (_currentSpawnCount >= _HowManyToCallBeforeSpawning)
            {
                SpawnSchoolGirl();
                _currentSpawnCount = 0;
            }
        }

        private void SpawnSchoolGirl()
        {
            // Scans every enemy-team entity; a single match cancels both spawns.
            List<CombatEntity> allenemies = CombatEnitityMainManager.GetInstance().GetListOfCombatEntity(TeamType.Enemy);
            for (int i = 0; i < allenemies.Count; i++)
            {
                if (allenemies[i].ClassName.Contains("SchoolGirl"))
                {
                    Debug.Log("Schoolgirl found. will not spawn");
                    return;
                }
            }
            SpawnSchoolgirl(_SpawnLocationLeft.position, 1);
            SpawnSchoolgirl(_SpawnLocationRight.position, -1);
        }

        void SpawnSchoolgirl(Vector3 pos, int facing)
        {

            GameObject newGameObject = GameObject.Instantiate(_Prefab_SchoolGirl, pos, Quaternion.identity);
            EnemyEnitity eenemy = newGameObject.GetComponent<EnemyEnitity>();
            eenemy._LastActCompleted = 0;
            eenemy.Facing.SetFacingFromSign(facing);
            eenemy.ZNavLock.Enable(-4.2f);
            eenemy.PlayAnimation("SchoolGirlPassiveIdle_Loop1");

            // The spotlight is optional, and its sort proxy is refreshed only if one exists.
            if (_VFX_SpotLight != null)
            {
                quaveLia.VfxObject warning = quaveLia.VfxManager.Get.PlayInWorld(_VFX_SpotLight, quaveLia.VfxManager.Flags.FireAndForget, pos);
                RalleLio.SortProxy proxy = warning.Vfx.GetComponentInChildren<RalleLio.SortProxy>();
                if (proxy != null)
                {
                    proxy.updateTarget();
                }
            }
        }
    }
}
