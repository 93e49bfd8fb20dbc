/*
 * Runs a mirage copy of Sabuko through a teleport-in, fake-idle and teleport-out cycle.
 * StartTeleportIn shows the object and shadow and plays the phasing clip, and StartTeleportOut
 * plays the idle clip and turns the idle effects and shadow off. FixedUpdate polls the animator:
 * when teleport-in ends it moves to the fake idle with effects on, and when teleport-out ends it
 * hides the object.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System;

namespace VALLARIA
{
    public class SabukoMirageSingle : MonoBehaviour
    {
        /// <summary>
        /// Picks the FixedUpdate branch; StartTeleportIn sets it and StartTeleportOut clears it.
        /// </summary>
        private bool bTeleportIn;

        // fake
        private VfxPlayOnEnableDisable _VFXWhileIdle;

        public VfxPlayOnEnableDisable[] _vfxPlayWithIdle;

        public GameObject _shadow;

        public Animator Animator;

        /// <summary>
        /// Layer of the last clip played, which IsAnimFinished checks; starts at 0, the base layer.
        /// </summary>
        private int CurrentAnimLayer;

        private string CurrentAnimName = String.Empty;

        public Vector3 GetPosition()
        {
            return transform.position;
        }

        private void VfxPlayWithIdle(bool bEnable)
        {
            if (_vfxPlayWithIdle == null)
            {
                return;
            }

            // Only the array is null-checked, so each entry must be assigned.
            for (int i = 0; i < _vfxPlayWithIdle.Length; i++)
            {
                _vfxPlayWithIdle[i].enabled = bEnable;
            }
        }

        private void Awake()
        {
            // StartTeleportOut and FixedUpdate use this without a null check, so the component
            // must be on the same GameObject.
            _VFXWhileIdle = GetComponent<VfxPlayOnEnableDisable>();
        }

        public void StartTeleportIn()
        {
            this.gameObject.SetActive(true);

            if (_shadow != null)
            {
                _shadow.SetActive(true);
            }

            PlayAnimation("SabukoRabbitMirage_Phasing", 0f);

            bTeleportIn = true;
        }

        public void StartTeleportOut()
        {
            PlayAnimation("SabukoIdle", 0f);

            bTeleportIn = false;

            _VFXWhileIdle.enabled = false;
            VfxPlayWithIdle(false);

            if (_shadow != null)
            {
                _shadow.SetActive(false);
            }
        }

        IEnumerator TeleportingOutWaitUntilItFinish()
        {
            yield return new WaitForSeconds(1.0f);
            gameObject.SetActive(false);
        }


        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        private void FixedUpdate()
        {
            if (bTeleportIn)
            {
                if (IsAnimFinished())
                {
                    // This runs on every step where the animation reports finished, so a finished
                    // fake idle is replayed and its effects enabled again.
                    PlayAnimation("SabukoRabbitMirage_Idle_Fake", 0f);

                    _VFXWhileIdle.enabled = true;
                    VfxPlayWithIdle(true);
                }
            }
            else
            {
                if (this.gameObject.activeSelf == true)
                {
                    if (IsAnimFinished())
                    {
                        this.gameObject.SetActive(false);
                    }
                }
            }
        }

        public void PlayAnimation(string animName, float time = 0f)
        {
            CurrentAnimName = animName;

            // The old layer is zeroed first so only one layer has weight. For example, if the last
            // clip played on the "Sabuko" layer and the new one exists on layer 0, "Sabuko" drops
            // to 0 and layer 0 rises to 1.
            Animator.SetLayerWeight(CurrentAnimLayer, 0f);
            CurrentAnimLayer = Animator.HasState(0, Animator.StringToHash(animName)) ? 0 : Animator.GetLayerIndex("Sabuko");
            Animator.SetLayerWeight(CurrentAnimLayer, 1);

            // The time value is a normalized start point, so 0 plays the clip from its beginning.
            Animator.Play(animName, CurrentAnimLayer, time);
        }

        public bool IsAnimFinished()
        {
            return Animator.IsAnimFinished(CurrentAnimLayer);
        }
    }
}
