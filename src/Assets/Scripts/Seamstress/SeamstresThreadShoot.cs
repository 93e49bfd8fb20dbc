/*
 * Drives one needle-and-thread projectile through a fixed sequence of states, with ChangeState
 * applying each state's visuals, colliders, sounds and effects and then broadcasting the new
 * state. ShootStichBullet starts the warning, whose coroutine switches to Shooting when it ends;
 * the shooting coroutine slides the movable part along local X and then switches to
 * ReadyToSetOnFire. The later states are entered only through SetOnFire, SetBurnAway and
 * SetToDefault, which the stitch controller calls for every needle once all of them have finished.
 * Wall enter and exit callbacks play an impact effect only while shooting, depending on which way
 * the arrowhead points.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using RalleLio;
using VALLARIA;
using quaveLia;

namespace VALLARIA
{
    public class NeedleStichBullet : MonoBehaviour
    {
        /// <summary>
        /// States in the order a needle goes through them; SetToDefault re-enters ReadyToShoot to
        /// close the cycle.
        /// </summary>
        public enum State
        {
            ReadyToShoot,
            WarningBeforeShooting,
            Shooting,
            ReadyToSetOnFire,
            CurrentlyOnFire,
            BurnAway
        }

        [System.Serializable]
        public class StateChange2DObjectEvent : UnityEvent<State>
        {

        }
        [SerializeField]
        private AnimationCurve m_WarningCurve;
        /// <summary>
        /// Invoked with each new state after m_State has been updated; the stitch controller
        /// listens for ReadyToSetOnFire to fire the next needle.
        /// </summary>
        public StateChange2DObjectEvent m_Action_StateChange;


        [Header("Components from childre")]
        [SerializeField]
        private Transform m_myTransform;
        [SerializeField]
        private Transform m_transformMovable;
        [SerializeField]
        private Transform m_transformArrowHead;
        [SerializeField]
        private Transform m_transformArrowHead_VFX_Forward;
        [SerializeField]
        private Transform m_transformArrowHead_VFX_Backward;
        [SerializeField]
        private Transform m_transformArrowImage;
        [SerializeField]
        private SpriteComponent mSpriteComponent_Thread;
        [SerializeField]
        private SpriteRenderer m_SpriteThead;
        [SerializeField]
        private Rigidbody2D m_rigidbody2d_thread;
        [SerializeField]
        private Collider2D m_boxCollider_line;
        [SerializeField]
        private SpriteComponent m_spriteComponent_Warning;
        [SerializeField]
        private GameObject m_GameObject_Thread_Collision;

        [Header("VFX")]
        [SerializeField]
        private Transform m_Transform_Thread;
        [SerializeField]
        private GameObject m_Prefab_Thread_Warning;
        [SerializeField]
        private GameObject m_Prefab_Thread_Projectile;
        /// <summary>
        /// Trail effect handle: created on Shooting, paused on ReadyToSetOnFire, and killed and
        /// cleared on CurrentlyOnFire or on destroy.
        /// </summary>
        VfxObject mVFXobject_Projectile;
        [SerializeField]
        private GameObject m_Prefab_Thread_Projectile_NeedleOnly;
        VfxObject mVFXobject_Projectile_NeedleOnly;
        [SerializeField]
        private GameObject m_Prefab_NeedleWallHit;
        [SerializeField]
        private GameObject m_Prefab_Disburse;

        [Header("SFX")]
        [FMODUnity.EventRef]
        public string sfx_thread_intro_warning;
        [FMODUnity.EventRef]
        public string sfx_thread_shoot;
        [FMODUnity.EventRef]
        public string sfx_thread_impact;

        [Header("Settings")]
        public float m_fDistanceToMove = 10;
        /// <summary>
        /// Travel speed in local units per second; with a speed of 2 and a distance of 10, a shot
        /// lasts about five seconds.
        /// </summary>
        [SerializeField]
        private float m_fSpeed = 1;
        [SerializeField]
        private float m_WarningDuration = 1;
        [SerializeField]
        private float m_Warning_MaxScale = 1;

        State m_State;

        /// <summary>
        /// Kills any effect still attached if the needle is destroyed before reaching
        /// CurrentlyOnFire, where these effects are normally killed.
        /// </summary>
        void OnDestroy()
        {
            if (mVFXobject_Projectile != null)
            {
                VfxManager.Get.KillVfxObject(mVFXobject_Projectile);
            }
            if (mVFXobject_Projectile_NeedleOnly != null)
            {
                VfxManager.Get.KillVfxObject(mVFXobject_Projectile_NeedleOnly);
            }
        }

        /// <summary>
        /// Runs the side effects of the target state before storing it, so during them m_State
        /// still holds the previous state; listeners are invoked last and see the new state.
        /// </summary>
        void ChangeState(State toChangeTo)
        {
            switch (toChangeTo)
            {
                case State.ReadyToShoot:
                    m_SpriteThead.color = Color.white;
                    m_transformMovable.localPosition = new Vector3(0, 0, 0);
                    m_GameObject_Thread_Collision.SetActive(false);
                    break;

                case State.WarningBeforeShooting:
                    VfxObject warning = VfxManager.Get.PlayInWorld(m_Prefab_Thread_Warning, VfxManager.Flags.FireAndForget, transform.position);
                    RCGAudio.instance.PlayOneShot(sfx_thread_intro_warning, transform.position);
                    // The warning effect is turned 90 degrees clockwise about Z relative to the
                    // needle, so a needle rotated 30 degrees gives a warning at -60.
                    Vector3 fRot = transform.rotation.eulerAngles;
                    fRot.z -= 90f;
                    warning.Vfx.transform.eulerAngles = fRot;
                    // The coroutine ends by switching to Shooting, so this state needs no further
                    // call.
                    StartCoroutine(DisplayWarning());
                    break;

                case State.Shooting:
                    m_transformArrowImage.localEulerAngles = new Vector3(0, 0, -90);
                    RCGAudio.instance.PlayOneShot(sfx_thread_shoot, transform.position);
                    // Both effects follow the arrow image; only the needle-only effect also
                    // inherits its rotation.
                    mVFXobject_Projectile = VfxManager.Get.Play(m_Prefab_Thread_Projectile, m_transformArrowImage, VfxManager.Flags.InheritParentPosition);

                    mVFXobject_Projectile_NeedleOnly = VfxManager.Get.Play(m_Prefab_Thread_Projectile_NeedleOnly, m_transformArrowImage, VfxManager.Flags.InheritParentPosition | VfxManager.Flags.InheritParentRotation);
                    StartCoroutine(Shooting());
                    break;

                case State.ReadyToSetOnFire:
                    
                    m_transformArrowImage.rotation = Quaternion.identity;
                    // Paused rather than killed, so its particle systems stay available to
                    // GetParticleSystems while the controller recolors the trails.
                    mVFXobject_Projectile.PauseVfx();
                    break;

                case State.CurrentlyOnFire:
                    // Both handles are cleared after being killed, so OnDestroy does not kill them
                    // a second time.
                    VfxManager.Get.KillVfxObject(mVFXobject_Projectile);
                    mVFXobject_Projectile = null;

                    VfxManager.Get.KillVfxObject(mVFXobject_Projectile_NeedleOnly);
                    mVFXobject_Projectile_NeedleOnly = null;

                    VfxObject disburse = VfxManager.Get.Play(m_Prefab_Disburse, transform, VfxManager.Flags.FireAndForget | VfxManager.Flags.InheritParentRotation);
                    disburse.Vfx.transform.position = transform.position;
                    disburse.Vfx.GetComponentInChildren<RalleLio.SortProxy>().updateTarget();
                    // Turns on the line collider and the collision object while the thread burns;
                    // BurnAway turns the collision object off again.
                    m_boxCollider_line.enabled = true;

                    mSpriteComponent_Thread.color = Color.clear;
                    m_SpriteThead.color = Color.clear;
                    m_GameObject_Thread_Collision.SetActive(true);
                    m_rigidbody2d_thread.MovePosition(m_rigidbody2d_thread.position); //  Special order just to resets the line rigidbody before the game checks for collide.
                    break;

                case State.BurnAway:
                    mSpriteComponent_Thread.color = Color.clear;
                    m_SpriteThead.color = Color.clear;
                    m_GameObject_Thread_Collision.SetActive(false);

                    break;
            }


            m_State = toChangeTo;
            if (m_Action_StateChange != null)
            {
                m_Action_StateChange.Invoke(toChangeTo);
            }
        }

        /// <summary>
        /// Entry point for one shot. It only starts the warning; every later step up to
        /// ReadyToSetOnFire follows from the coroutines.
        /// </summary>
        public void ShootStichBullet()
        {
            ChangeState(State.WarningBeforeShooting);
        }

        /// <summary>
        /// Grows the warning's height along m_WarningCurve while its width stays at 100. fTimer
        /// advances by deltaTime divided by m_WarningDuration, so it reaches 1 after that many
        /// seconds: with a duration of 0.5, each 60 fps frame adds about 0.033 and the loop ends
        /// after about 30 frames.
        /// </summary>
        IEnumerator DisplayWarning()
        {

            float fTimer = 0;
            float fWarningSpeed = 1f / m_WarningDuration;
            Transform transform_Warning = m_spriteComponent_Warning.transform;
            Color colorDisplay = Color.red;
            colorDisplay.a = 0;
            m_spriteComponent_Warning.color = colorDisplay;
            Vector3 vec3Scale = new Vector3(100, 0, 1);
            transform_Warning.localScale = vec3Scale;
            yield return null;
            while (fTimer < 1f)
            {
                fTimer += Time.deltaTime * fWarningSpeed;
                float fX = m_WarningCurve.Evaluate(fTimer);
                vec3Scale.y = fX * m_Warning_MaxScale;
                transform_Warning.localScale = vec3Scale;

 
                colorDisplay.a = 0f;
                m_spriteComponent_Warning.color = colorDisplay;

                yield return null;
            }
            ChangeState(State.Shooting);
        }

        /// <summary>
        /// Waits a frame, then moves the movable part each frame until its local X exceeds
        /// m_fDistanceToMove. Because the check comes before each step, the final position
        /// overshoots the distance by up to one frame's travel.
        /// </summary>
        IEnumerator Shooting()
        {
            yield return null;
            while (m_transformMovable.localPosition.x <= m_fDistanceToMove)
            {
                ShootingMoving();
                yield return null;
            }

            ChangeState(State.ReadyToSetOnFire);
        }

        void ShootingMoving()
        {
            Vector3 local = m_transformMovable.localPosition;
            local.x += Time.deltaTime * m_fSpeed;
            m_transformMovable.localPosition = local;
        }

        public void SetToDefault()
        {
            ChangeState(State.ReadyToShoot);
        }

        public void SetOnFire()
        {
            ChangeState(State.CurrentlyOnFire);
        }

        public void SetBurnAway()
        {
            ChangeState(State.BurnAway);
        }

        /// <summary>
        /// On leaving a collider while shooting, plays the impact at the backward effect point when
        /// the arrowhead is not heading into that wall. Passing true as the default makes
        /// unrecognised colliders count as heading correctly, so they never trigger it.
        /// </summary>
        public void OnExit_GroundOrWall(CollisionResponse collisionResponse, Collider other)
        {
            bool bDisplayNeedleHit = false;
            if (m_State == State.Shooting)
            {
                if (!AreWeGoingInTheCorrectLocation(other.name, true))
                {
                    bDisplayNeedleHit = true;
                }
            }

            if (bDisplayNeedleHit)
            {
                RCGAudio.instance.PlayOneShot(sfx_thread_impact, m_transformArrowHead.position);
                VfxManager.Get.Play(m_Prefab_NeedleWallHit, m_transformArrowHead_VFX_Backward, VfxManager.Flags.InheritParentRotation);
            }
        }

        /// <summary>
        /// On entering a collider while shooting, plays the impact at the forward effect point only
        /// for a recognised wall the arrowhead is heading into; unrecognised colliders return false
        /// and are ignored.
        /// </summary>
        public void OnEnter_GroundOrWall(CollisionResponse collisionResponse, Collider other)
        {
            bool bDisplayNeedleHit = false;
            if (m_State == State.Shooting)
            {
                if (AreWeGoingInTheCorrectLocation(other.name))
                {
                    bDisplayNeedleHit = true;
                }
            }

            if (bDisplayNeedleHit)
            {
                RCGAudio.instance.PlayOneShot(sfx_thread_impact, m_transformArrowHead.position);
                VfxManager.Get.Play(m_Prefab_NeedleWallHit, m_transformArrowHead_VFX_Forward, VfxManager.Flags.InheritParentRotation);

            }
        }

        /// <summary>
        /// Uses the arrowhead's world right axis as the travel direction and checks the sign of the
        /// component that faces the named wall. For a right axis of (0.7, -0.7), the floor and
        /// right wall give true and the ceiling and left wall give false. A component of exactly
        /// zero gives false for both of its walls.
        /// </summary>
        bool AreWeGoingInTheCorrectLocation(string szNameOfWall, bool returnValueIfNotWall=false)
        {
            Vector3  _thread_v = m_transformArrowHead.right;
            switch ( szNameOfWall )
            {
                case "floor-Bullet_OutOfBound":
                    if (_thread_v.y < 0f)
                    {
                        return true;
                    }
                    return false;
                case "ceiling-Bullet_OutOfBound":
                    if (_thread_v.y > 0f)
                    {
                        return true;
                    }
                    return false;
                case "rightcollision-Bullet_OutOfBound":
                    if (_thread_v.x > 0f)
                    {
                        return true;
                    }
                    return false;
                case "leftcollision-Bullet_OutOfBound":
                    if (_thread_v.x < 0f)
                    {
                        return true;
                    }
                    return false;
                default:
                    return returnValueIfNotWall;
            }
        }

        /// <summary>
        /// Reads the projectile effect, so it works only between Shooting and CurrentlyOnFire while
        /// that handle is set; the controller calls it after every needle has reached
        /// ReadyToSetOnFire.
        /// </summary>
        public ParticleSystem[] GetParticleSystems()
        {
            return mVFXobject_Projectile.Vfx.GetComponentsInChildren<ParticleSystem>();
        }
    }
}
