/*
 * Listens to the assigned ScreenLock. Each time the lock enters _WhichStateToCallItOn (Running by
 * default), it waits _HowLongToWaitAfter seconds and then transitions the whole group at once.
 * Without a lock, it logs an error and never subscribes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VALLARIA {
    public class GroupEnemyPassiveToActiveTrigger_ScreenLockTrigger : GroupEnemyPassiveToActiveTrigger
    {
        public ScreenLock _myScreenLock;
        public float _HowLongToWaitAfter;
        public ScreenLock.State _WhichStateToCallItOn = ScreenLock.State.Running;

        void Start()
        {
            if(_myScreenLock == null)
            {
                Debug.LogError("Please Attach ScreenLock");  
                return;
            }

            // Stays subscribed after firing, so every later entry into the chosen state starts
            // another delayed transition.
            _myScreenLock.m_OnStateChanged += ScreenLockStateListener;   
        }

        void ScreenLockStateListener(ScreenLock.State oldState, ScreenLock.State newState)
        {
            if (newState != _WhichStateToCallItOn)
                return;

            StartCorutine_WaitThenRun();
        }
        
        /// <summary>
        /// Can also be called directly to start the delayed transition without any state change.
        /// </summary>
        public void StartCorutine_WaitThenRun()
        {
            StartCoroutine(CoWaitThenRun());    
        }
        
        void OnDestroy()
        {
            if (_myScreenLock != null)
            {
                _myScreenLock.m_OnStateChanged -= ScreenLockStateListener;
            }
        }

        System.Collections.IEnumerator CoWaitThenRun()
        {
            yield return new WaitForSeconds(_HowLongToWaitAfter);
            StartTransition();
        }
    }
}
