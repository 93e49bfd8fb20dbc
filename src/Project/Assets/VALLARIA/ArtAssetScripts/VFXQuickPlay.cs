/*
 * Spawns a fixed number of copies of one effect prefab under this object at start, and can remove
 * them all and hide itself after a delay. Start calls Pool, which asks VfxManager to play the
 * prefab _AmountToPlay times, records each returned VfxObject in a list and sets its sort proxy.
 * If a positive kill delay is set, Update adds up frame time; once the delay is reached it kills
 * every recorded effect that is still active and deactivates this GameObject.
 */
using UnityEngine;
using System.Collections.Generic;
using quaveLia;
using System;
using System.Collections;
using RalleLio;

namespace VALLARIA
{
    public class VFXQuickPlay : MonoBehaviour
    {
        public GameObject _VfxToPlay;
        public int _AmountToPlay = 10;
        /// <summary>
        /// Zero or below turns the timed kill off; a value of 3 makes Update tear everything down
        /// once about 3 seconds of deltaTime have added up.
        /// </summary>
        public float _WhenToKillAll = -1f;

        private List<VfxObject> _VfxObject = new List<VfxObject>();

        private bool bWaitToKill = false;
        private float fTimeCounter = 0f;

        void Start()
        {
            Pool();
            if (_WhenToKillAll > 0f)
            {
                bWaitToKill = true;
                fTimeCounter = 0f;
            }
        }
        void Update()
        {
            if (bWaitToKill)
            {
                fTimeCounter += Time.deltaTime;
                if (fTimeCounter >= _WhenToKillAll)
                {
                    // Cleared first so the teardown runs only once; Start does not run again if
                    // the object is later re-enabled, so the timer stays off.
                    bWaitToKill = false;
                    KillAllvfx();
                    this.gameObject.SetActive(false);
                }
            }
        }

        public void Pool()
        {
            // Without a prefab nothing is spawned and the list stays empty, so a later kill has
            // nothing to do.
            if (_VfxToPlay == null)
            {
                return;
            }
            for (int i = 0; i < _AmountToPlay; i++)
            {
                VfxObject vfxObj = VfxManager.Get.Play(_VfxToPlay, this.transform, VfxManager.Flags.InheritParentPosition, Vector3.zero, true, null, true);
                _VfxObject.Add(vfxObj);

                VfxHelper.SetSortProxy(vfxObj, int.MinValue);
            }
        }

        private IEnumerator CoWaitThenKill()
        {
            yield return new WaitForSeconds(_WhenToKillAll);
            KillAllvfx();
        }

        private void KillAllvfx()
        {
            for (int i = 0; i < _VfxObject.Count; i++)
            {
                VfxObject vfxObj = _VfxObject[i];
                if (vfxObj != null && vfxObj.Vfx != null)
                {
                    // Only effects that are still active are passed to KillVfxObject; inactive
                    // ones are skipped.
                    if( vfxObj.Vfx.activeSelf)
                    {
                        VfxManager.Get.KillVfxObject(vfxObj);
                    }
                }
            }
        }
    }
}
