/*
 * Stages the post-battle scene once the boss announcer reports that its outro screen is filled. It
 * moves players and the boss onto marker transforms, puts the boss in BossPostBattle with AI state
 * changes off and weights the camera on both. It can also pin the camera brain at a marker, and it
 * clears the other enemies. A facing loop then keeps players turned right and the boss turned
 * left. Start finds the boss and camera and starts a coroutine that subscribes to
 * OnOutroScreenFilledUp only after the dialog system exists and the configured wait has passed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;

namespace VALLARIA
{
    public class BossOutroWhenScreenFilled : MonoBehaviour
    {
        [SerializeField]
        private Transform _transformPlayer1 = null;

        [SerializeField]
        private Transform _transformPlayer2 = null;

        [SerializeField]
        private Transform _transformBoss = null;

        [SerializeField]
        private Transform _transformCamera = null;

        [SerializeField]
        private float _waitTime = .1f;

        /// <summary>
        /// First BossBaseEntity found in the scene at Start; if none is found, the outro callback
        /// logs an error.
        /// </summary>
        private BossBaseEntity _BossEntity = null;

        private Transform _transformMainCamera = null;

        private bool bScreenFilled = false;

        // Start is called before the first frame update
        void Start()
        {
            bScreenFilled = false; 
            _BossEntity = FindObjectOfType<BossBaseEntity>();

            _transformMainCamera = GameplayCamera.instance.GetCameraTransform(true);

            StartCoroutine(CoWaitTilReady());
        }

        /// <summary>
        /// Time spent waiting for the dialog system counts against _waitTime: with _waitTime 0.1
        /// and 0.04 s already waited, only 0.06 s more is waited, and none if waiting took longer.
        /// </summary>
        private IEnumerator CoWaitTilReady()
        {
            float _timeInWaiting = 0f;
            yield return new WaitForEndOfFrame();
            while(UI_DialogSystem.instance == null)
            {
                yield return new WaitForEndOfFrame();

                _timeInWaiting += Time.deltaTime;
            }

            float waitTimeActual = _waitTime - _timeInWaiting;
            if(waitTimeActual > 0)
            {
                yield return new WaitForSeconds(waitTimeActual);
            }
            

            UI_BossFightAnnouncer.instance.OnOutroScreenFilledUp += OnOutroScreenFilledUpCallback;
        }

        private void OnDestroy()
        {
            // Removing a handler that was never added, because destruction came before
            // subscription, leaves the event unchanged.
            UI_BossFightAnnouncer.instance.OnOutroScreenFilledUp -= OnOutroScreenFilledUpCallback;    
        }

        void Update()
        {
            
        }

        /// <summary>
        /// Players are placed by PlayerID 0 or 1; other IDs, and players without PlayerInput, are
        /// logged and left where they are.
        /// </summary>
        private void OnOutroScreenFilledUpCallback()
        {
            List<CombatEntity> allPlayers = CombatEnitityMainManager.GetInstance(true).GetListOfPlayers(true);
            for (int i = 0; i < allPlayers.Count; i++)
            {
                PlayerInput pi = allPlayers[i].GetComponent<PlayerInput>();
                if(pi == null)
                {
                    Debug.LogErrorFormat("There is no Player Input here. There should be. name = {0}", allPlayers[i].name);
                    continue;
                }

                //Try set the player here. Only set the entity.

                switch (pi.PlayerID)
                {
                    case 0:
                        pi.transform.position = _transformPlayer1.position;
                        pi.transform.rotation = _transformPlayer1.rotation;
                        break;
                    case 1:
                        pi.transform.position = _transformPlayer2.position;
                        pi.transform.rotation = _transformPlayer2.rotation;
                        break;
                    default:
                        Debug.LogErrorFormat("Invalid Player ID = {0}", pi.PlayerID);
                        break;
                }
            }
            
            if(_BossEntity != null)
            {
                _BossEntity.transform.position = _transformBoss.position;
                _BossEntity.transform.rotation = _transformBoss.rotation;

                _BossEntity.ChangeState<BossPostBattle>();
                _BossEntity.SetAIChangeState(false);

                _BossEntity.CameraControl_SetWhoToFollow_base(BossBaseEntity.CameraFollowingBase.Both);
            }
            else
            {
                Debug.LogError("No boss detected");
            }

            // With a camera marker, the Cinemachine brain is turned off and moved there, holding
            // the view at that point.
            if (_transformCamera != null)
            {
                GameplayCamera.instance.EnableCinemachineBrain(false);
                GameplayCamera.instance.SetCinemachineBrainPosition(_transformCamera.position);
            }

            CombatEnitityMainManager.GetInstance(true).RemoveAllEnemiesExceptForPlayerAndBoss();

            StartCoroutine(ForceFacing());
        }

        /// <summary>
        /// Waits three frames, then reapplies facing every frame. The loop has no exit and ends
        /// only when Unity stops the coroutine, for example when this object is destroyed or
        /// deactivated.
        /// </summary>
        private IEnumerator ForceFacing()
        {
            yield return null;
            yield return null;
            yield return null;

            while (true)
            {
                List<CombatEntity> allPlayers = CombatEnitityMainManager.GetInstance(true).GetListOfPlayers(true);

                for (int i = 0; i < allPlayers.Count; i++)
                {
                    allPlayers[i].Facing.FaceRight();
                }

                if (_BossEntity != null)
                {
                    _BossEntity.Facing.FaceLeft();
                }

                yield return null;
            }
        }
    }
}
