/*
 * Drives a reflective needle projectile through its life. FireBullet places and activates it
 * standing still, TrackTarget keeps its image aimed at a target until FireBullet_NowGo launches
 * it, and then walls and blockers reflect its velocity until the bounce limit sends it gliding
 * back to its start point. Bounces are detected two ways: by trigger callbacks that match collider
 * names, and by a per-physics-step check against fixed arena bounds. Both paths share
 * m_BounceCount, m_BounceCountMax and the ReflectX/ReflectY rotation rules. m_IsShooting gates the
 * trigger handlers and ends the aiming loop, and every reflection swaps in a new body effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RalleLio;
using quaveLia;
using VALLARIA;

namespace VALLARIA
{
    public class BulletReflectiveController : BulletProjectiles, IAttacking
    {
        #region private references
        /// <summary>
        /// Its localScale is reset to one on every FireBullet. m_transfrom_2DImage is the transform
        /// that gets rotated to match the heading and that the body and appear effects follow.
        /// </summary>
        public Transform m_transfrom_2DImage_Parent;
        public Transform m_transfrom_2DImage;
        /// <summary>
        /// Fetched lazily with GetComponent the first time it is needed. It is enabled when aiming
        /// ends and disabled for the return glide.
        /// </summary>
        Collider mCollider_HitBox;
        [SerializeField]
        Collider m_Collider_Arrow = null;
        /// <summary>
        /// Found among the children, including inactive ones, in Awake, and passed to the boss-hit
        /// and disburse effects.
        /// </summary>
        RalleLio.CollisionShape mCollisionShape;

        [NaughtyAttributes.BoxGroup("Other VFX")]
        [SerializeField]
        GameObject mPrefab_VFX_Appear = null;
        [NaughtyAttributes.BoxGroup("Other VFX")]
        [SerializeField]
        GameObject mPrefab_VFX_Disburse = null;
        [NaughtyAttributes.BoxGroup("Other VFX")]
        [SerializeField]
        GameObject mPrefab_VFX_Hit_Boss  = null;                        // when manipulating our needle around, it will hit boss
        [NaughtyAttributes.BoxGroup("Other VFX")]
        [SerializeField]
        GameObject mPrefab_VFX_Hit_Wall = null;                         // when manipulating our needles around, it will hit the 4 walls
        [NaughtyAttributes.BoxGroup("Other VFX")]
        [SerializeField]
        GameObject mPrefab_VFX_Hit_Player = null;                       // when the needle hit player
        [NaughtyAttributes.BoxGroup("Sounds")]
        [FMODUnity.EventRef]
        public string sfx_Throw_Needle;
        [NaughtyAttributes.BoxGroup("Sounds")]
        [FMODUnity.EventRef]
        public string sfx_Needle_Hit_Shield;
        [NaughtyAttributes.BoxGroup("Sounds")]
        [FMODUnity.EventRef]
        public string sfx_Needle_Hit_Wall;
        [NaughtyAttributes.BoxGroup("Sounds")]
        [FMODUnity.EventRef]
        public string sfx_Needle_Hit_Boss;
        [NaughtyAttributes.BoxGroup("Sounds")]
        [FMODUnity.EventRef]
        public string sfx_Needle_Hit_Player;

        /// <summary>
        /// Counts reflections since the last FireBullet. While it is zero the needle cannot hit the
        /// boss and passes through ReflectionBlocker triggers.
        /// </summary>
        int m_BounceCount = 0;
        /// <summary>
        /// With the default of 4, wall contacts one to four reflect the needle and the fifth sends
        /// it back to its start.
        /// </summary>
        [SerializeField]
        private int m_BounceCountMax = 4;
        /// <summary>
        /// Seconds the return glide takes. CoMoveBackToStart advances its curve by deltaTime
        /// divided by this value.
        /// </summary>
        [SerializeField]
        private float m_DurationToMoveBackToStart = 3;

        /// <summary>
        /// False while aiming and while returning. The trigger handlers ignore contacts while it is
        /// false, and TrackTarget keeps aiming.
        /// </summary>
        private bool m_IsShooting = false;

        /// <summary>
        /// Return point for the glide: the FireBullet start position with the z offset added.
        /// </summary>
        Vector3 m_vec3StartPos = new Vector3();
        /// <summary>
        /// Maps return-glide progress from 0..1 to an eased 0..1 blend.
        /// </summary>
        AnimationCurve m_curveEaseInOut = AnimationCurve.EaseInOut(0, 0, 1, 1);

        /// <summary>
        /// Stored by FireBullet and invoked once the return glide has finished.
        /// </summary>
        System.Action m_Action_End_Missed;

        [NaughtyAttributes.BoxGroup("SeamstressRevamp 2-8-19")]
        [SerializeField]
        private float _Speed = 10;

        #endregion

        #region GameObjects
        public GameObject GetVFXHitPlayer()
        {
            return mPrefab_VFX_Hit_Player;
        }

        #endregion

        //=============================================================================
        #region render and init functions

        public void Awake()
        {
            base.Awake();
            mCollisionShape = GetComponentInChildren<CollisionShape>(true);
        }


        #endregion
        public void Start()
        {
            base.Start();
            // Plays the player-hit effect once as fire-and-forget at x = 10000, far outside the
            // -10..10 x range that Update_WallCollisionTest treats as the arena.
            VfxManager.Get.PlayInWorld(mPrefab_VFX_Hit_Player, VfxManager.Flags.FireAndForget, new Vector3(10000, 0, 0), true, null);
        }

        #region---------------------------------------------- VFX
        VfxObject mVFXObject_Body;

        public void OnEnable()
        {
            // A body reference only survives until OnDisable clears it, so this branch runs on the
            // first enable and on any enable after a disable.
            if(mVFXObject_Body == null)
            {
                // Creates a body effect that follows the position and rotation of
                // m_transfrom_2DImage and keeps updating its rotation.
                mVFXObject_Body = quaveLia.VfxManager.Get.Play(mPrefab_VFX_Body, m_transfrom_2DImage, quaveLia.VfxManager.Flags.InheritParentPosition | quaveLia.VfxManager.Flags.InheritParentRotation | quaveLia.VfxManager.Flags.UpdateRotation);
                VfxHelper.SetSortProxy(mVFXObject_Body);
            }
            else
            {
                // Reuses the existing body effect by moving it onto the needle and resuming it.
                mVFXObject_Body.Vfx.transform.position = this.transform.position;
                mVFXObject_Body.UnpauseVfx();
            }
            
            // The appear effect is optional. Instead of the SetSortProxy call used for the body,
            // any sort proxy it carries gets updateTarget(null).
            if(mPrefab_VFX_Appear != null)
            {
                var newInstantiatedVFX = quaveLia.VfxManager.Get.Play(mPrefab_VFX_Appear, m_transfrom_2DImage, quaveLia.VfxManager.Flags.InheritParentPosition | quaveLia.VfxManager.Flags.InheritParentRotation | quaveLia.VfxManager.Flags.UpdateRotation);
                var tempSortProxy = newInstantiatedVFX.Vfx.GetComponentInChildren<RalleLio.SortProxy>();
                if(tempSortProxy != null)
                {
                    tempSortProxy.updateTarget(null);
                }
            }
        }
        public void OnDisable()
        {
            // Stops the body and drops the reference so the next OnEnable builds a fresh one.
            // Every deactivation comes through here, including a boss hit and the end of the
            // return glide, so the disburse effect plays at the needle's last position each time.
            if(mVFXObject_Body != null)
            {
                mVFXObject_Body.StopEmitting();
                mVFXObject_Body = null;
            }
            if (mPrefab_VFX_Disburse != null)
            {
                VfxManager.Get.PlayInWorld(mPrefab_VFX_Disburse, VfxManager.Flags.None, transform.position, true, mCollisionShape);
            }
        }

        public void OnDestroy()
        {
            // Unity calls OnDisable before OnDestroy for an active object, so this only finds a
            // body that OnDisable has not already cleared.
            if (mVFXObject_Body != null)
            {
                quaveLia.VfxManager.Get.KillVfxObject(mVFXObject_Body);
            }
        }
        #endregion

        #region-------------------------------------- Swap with new VFX
        /// <summary>
        /// Runs after each reflection and when aiming ends. The old body effect stops emitting and
        /// its body object is hidden through NeedleHunterBodyVFX. A new body effect is then
        /// attached to m_transfrom_2DImage and its body shown. Unlike OnEnable, the new effect is
        /// played without the UpdateRotation flag.
        /// </summary>
        public void SwapWithNewVFX(bool bInstantKillVFX = false)
        {
            if (mVFXObject_Body != null)
            {
                // stop the current emitting of particles
                mVFXObject_Body.StopEmitting();

                // Set current bullet to false
                NeedleHunterBodyVFX mNeedleHunterBodyVFX = mVFXObject_Body.Vfx.GetComponent<NeedleHunterBodyVFX>();
                if (mNeedleHunterBodyVFX != null)
                {
                    mNeedleHunterBodyVFX.SetBodyActive(false);
                }
                mVFXObject_Body = null;
            }

            // Create new vfxbody
            mVFXObject_Body = quaveLia.VfxManager.Get.Play(mPrefab_VFX_Body, m_transfrom_2DImage, quaveLia.VfxManager.Flags.InheritParentPosition | quaveLia.VfxManager.Flags.InheritParentRotation);
            VfxHelper.SetSortProxy(mVFXObject_Body);

            NeedleHunterBodyVFX mNeedleHunterBodyVFX2 = mVFXObject_Body.Vfx.GetComponent<NeedleHunterBodyVFX>();
            if (mNeedleHunterBodyVFX2 != null)
            {
                mNeedleHunterBodyVFX2.SetBodyActive(true);
            }
        }
        #endregion

        #region Firing

        /// <summary>
        /// Gives the heading toward the target in degrees, measured from +x. For a target directly
        /// to the right, targetDir is (-1,0), Atan2 gives -90, negating gives 90, and subtracting
        /// 90 gives 0. For a target directly above, the result is -270.
        /// </summary>
        private float fDegreeForRight(Transform target)
        {
            Vector3 targetDir = transform.position - target.position;
            float theta = Mathf.Atan2(targetDir.x, targetDir.y) * Mathf.Rad2Deg;
            theta = theta * -1;
            theta = theta - 90;
            return theta;
        }
        /// <summary>
        /// First step of a shot: it resets the bounce count, places and activates the needle, and
        /// leaves it motionless. Activation runs OnEnable, which creates or resumes the body effect
        /// and plays the appear effect.
        /// </summary>
        public void FireBullet(Vector3 vec3_startPos,
                               Transform target,
                               float fDelay,
                               float fSpeed,
                               float fTargetBulletZOffset,
                               bool bTrackTargetWhileInDelay,
                               System.Action inAction_End_Missed = null,
                               System.Action inAction_End_Hit = null
                               )
        {
            m_Action_End_Missed = inAction_End_Missed;
            m_vec3StartPos = vec3_startPos;
            m_BounceCount = 0;
            // Position is set before activation so that OnEnable's reuse branch moves the body
            // effect to the new spot.
            transform.position = m_vec3StartPos;
            gameObject.SetActive(true);
            m_transfrom_2DImage_Parent.localScale = new Vector3(1, 1, 1);

            // The offset goes only into the stored return point, not the current position. For
            // example, a start of (2,3,0) with an offset of 0.5 returns the needle to (2,3,0.5).
            m_vec3StartPos.z += fTargetBulletZOffset;

            // The aiming loop is started only on request. It is the path that re-enables both
            // colliders when the launch comes.
            if (bTrackTargetWhileInDelay)
            {
                StartCoroutine(TrackTarget(target, fDelay));
            }

            // The needle holds still until FireBullet_NowGo launches it.
            SetVelocity(Vector3.zero);
        }
        

        /// <summary>
        /// Launch step that follows FireBullet. Setting m_IsShooting first ends the TrackTarget
        /// loop on its next frame; the loop then enables the colliders and swaps the body effect.
        /// </summary>
        public void FireBullet_NowGo(
            Transform target,
            float fDelay,
            float fSpeed,
            float fTargetBulletZOffset)
        {
            m_IsShooting = true;

            if (_Speed > 0)
            {
                fSpeed = _Speed;
            }
            RCGAudio.instance.PlayOneShot(sfx_Throw_Needle, transform.position);
            // Hands off to the FireBullet overload that takes the target first, with aiming off
            // and no callback.
            FireBullet(target, fDelay, fSpeed, fTargetBulletZOffset, false, null);
        }

        /// <summary>
        /// Runs once per frame until launch, turning the image toward the target. It then switches
        /// on the arrow and hit-box colliders and swaps in a fresh body effect.
        /// </summary>
        IEnumerator TrackTarget(Transform target, float fDelay)
        {
            float fTimePassed = 0;
            while(!m_IsShooting)
            {
                // A lost target is replaced by a random living player on each frame it is null.
                if(target == null)
                {
                    Player randomPlayer = PlayerManager.Instance.GetRandomAlivePlayer();
                    if (randomPlayer == null)
                    {
                        Debug.LogError("HOW?? there should always be a player.");
                    }
                    else
                    {
                        target = randomPlayer.transform;
                    }
                }

                fTimePassed += Time.deltaTime;
                // Adding 270 to fDegreeForRight gives the heading minus 90, the same convention
                // ReflectX and ReflectY use. A target to the right yields 270, and a target above
                // yields 0.
                m_transfrom_2DImage.rotation = Quaternion.Euler(0,0, fDegreeForRight(target)+90+180);
                yield return null;
            }

            // Enable the colliders, since we are done tracking.
            m_Collider_Arrow.enabled = true;
            if(mCollider_HitBox == null)
            {
                // Lazy lookup shared with CoMoveBackToStart; whichever runs first caches the
                // collider.
                mCollider_HitBox = GetComponent<Collider>();
            }
            mCollider_HitBox.enabled = true;

            SwapWithNewVFX(false);
        }
        #endregion

        #region About when needle hit walls
        private void OnTriggerEnter(Collider other)
        {
            OnTriggerEnter_Callback(other);
        }

        /// <summary>
        /// Contacts are ignored unless the needle has been launched. vHitPosition is the point on
        /// the other collider's bounds nearest the needle and places the wall-hit effect.
        /// </summary>
        public void OnTriggerEnter_Callback(Collider other)
        {
            if (!m_IsShooting)
            {
                return;
            }
            string sOtherName = other.name;
            Vector3 currentVelocity = myRigidbody.velocity;
            Vector3 currentScale = m_transfrom_2DImage_Parent.localScale;
            Vector3 vHitPosition = other.ClosestPointOnBounds(transform.position);

            // The boss can only be hit by a needle that has already bounced.
            if (other.name == "ProjectileReflectionCollider")
            {
                if (HadBounceOnce() == true)
                {
                    VfxManager.Get.PlayInWorld(mPrefab_VFX_Hit_Boss, VfxManager.Flags.None, transform.position, true, mCollisionShape);
                    RCGAudio.instance.PlayOneShot(sfx_Needle_Hit_Boss, transform.position);
                    // Deactivating here runs OnDisable, which stops the body effect and plays the
                    // disburse effect before the colliders and the shooting flag are cleared.
                    gameObject.SetActive(false);
                    m_Collider_Arrow.enabled = false;
                    m_IsShooting = false;
                    // The boss controller is looked up among the parents of the touched collider
                    // and told it was hit.
                    var seamstressController = other.GetComponentInParent<SeamstressController>();
                    seamstressController.HitByBulletReflect_Callback();
                }
            }
            else if (other.name.StartsWith("ReflectionBlocker"))
            {
                // Blockers act only after the first bounce; before that the needle passes through
                // them.
                if (m_BounceCount > 0)
                {
                    if (m_BounceCount < m_BounceCountMax)
                    {
                        bool bIncrementBounceCount = false;
                        switch (other.name)
                        {
                            // Each blocker reflects only a needle moving the matching way. Top
                            // acts when the needle moves down, Bottom when it moves up, Right when
                            // it moves toward -x and Left when it moves toward +x, so a needle
                            // already turned away is not flipped back.
                            case "ReflectionBlockerTop":
                                // Reflect only when facing away rom the front wall
                                if (currentVelocity.y < 0)
                                {
                                    VfxManager.Get.PlayInWorld(mPrefab_VFX_Hit_Player, VfxManager.Flags.None, transform.position, true, null);
                                    ReflectY(currentVelocity, currentScale);
                                    SwapWithNewVFX(false);

                                    RCGAudio.instance.PlayOneShot(sfx_Needle_Hit_Shield, transform.position);
                                    bIncrementBounceCount = true;
                                }
                                break;
                            case "ReflectionBlockerBottom":
                                // Reflect only when facing away rom the front wall
                                if (currentVelocity.y > 0)
                                {
                                    VfxManager.Get.PlayInWorld(mPrefab_VFX_Hit_Player, VfxManager.Flags.None, transform.position, true, null);
                                    ReflectY(currentVelocity, currentScale);
                                    SwapWithNewVFX(false);

									RCGAudio.instance.PlayOneShot(sfx_Needle_Hit_Shield, transform.position);
                                    bIncrementBounceCount = true;
                                }
                                break;
                            case "ReflectionBlockerRight":
                                if (myRigidbody.velocity.x < 0)
                                {
                                    VfxManager.Get.PlayInWorld(mPrefab_VFX_Hit_Player, VfxManager.Flags.None, transform.position, true, null);
                                    ReflectX(currentVelocity, currentScale);
                                    SwapWithNewVFX(false);

                                    RCGAudio.instance.PlayOneShot(sfx_Needle_Hit_Shield, transform.position);
                                    bIncrementBounceCount = true;
                                }
                                break;
                            case "ReflectionBlockerLeft":
                                if (myRigidbody.velocity.x > 0)
                                {
                                    VfxManager.Get.PlayInWorld(mPrefab_VFX_Hit_Player, VfxManager.Flags.None, transform.position, true, null);
                                    ReflectX(currentVelocity, currentScale);
                                    SwapWithNewVFX(false);

                                    RCGAudio.instance.PlayOneShot(sfx_Needle_Hit_Shield, transform.position);
                                    bIncrementBounceCount = true;
                                }
                                break;
                            default:
                                // Any other ReflectionBlocker name ends up here and neither
                                // reflects nor counts.
                                Debug.LogError("You should not have been here other.name = " + other.name);
                                break;
                        }
                        // The count grows only when a reflection actually happened.
                        if (bIncrementBounceCount)
                        {
                            m_BounceCount++;
                        }
                    }
                    else
                    {
                        // When the bounce limit is reached at a blocker, the hit effect and shield
                        // sound play and the needle glides back.
                        VfxManager.Get.PlayInWorld(mPrefab_VFX_Hit_Player, VfxManager.Flags.None, transform.position, true, null);
                        RCGAudio.instance.PlayOneShot(sfx_Needle_Hit_Shield, transform.position);
                        MoveBackToStart();
                    }
                }
            }
            else
            {
                // Out-of-bound walls reflect on any contact, with no direction check, until the
                // limit. DefenseCollider is ignored, and other names are only logged.
                switch (sOtherName)
                {
                    // Horizontal walls
                    case "floor-Bullet_OutOfBound":
                    case "ceiling-Bullet_OutOfBound":
                        {
                            VfxManager.Get.PlayInWorld(mPrefab_VFX_Hit_Wall, VfxManager.Flags.None, vHitPosition, true, null);
                            RCGAudio.instance.PlayOneShot(sfx_Needle_Hit_Wall, transform.position);
                            // With a maximum of 4, counts 0 to 3 reflect and raise the count to 4,
                            // so the next wall contact fails this test and starts the return.
                            if (m_BounceCount < m_BounceCountMax)
                            {
                                ReflectY(currentVelocity, currentScale);
                                SwapWithNewVFX(false);

                                m_BounceCount++;
                            }
                            else
                            {
                                MoveBackToStart();
                            }
                        }
                        break;

                    // Vertical walls
                    case "rightcollision-Bullet_OutOfBound":
                    case "leftcollision-Bullet_OutOfBound":
                        {
                            VfxManager.Get.PlayInWorld(mPrefab_VFX_Hit_Wall, VfxManager.Flags.None, vHitPosition, true, null);
                            RCGAudio.instance.PlayOneShot(sfx_Needle_Hit_Wall, transform.position);
                            if (m_BounceCount < m_BounceCountMax)
                            {
                                ReflectX(currentVelocity, currentScale);
                                SwapWithNewVFX(false);

                                m_BounceCount++;
                            }
                            else
                            {
                                MoveBackToStart();
                            }
                        }
                        break;
                    case "DefenseCollider":
                        break;
                    default:
                        Debug.LogFormat("Collided with {0}", sOtherName);
                        break;
                }
            }
        }
        /// <summary>
        /// 2D counterpart of the boss branch: after a bounce, a ProjectileReflectionCollider
        /// contact deactivates the needle with the boss-hit effect. This path plays no sound and
        /// makes no call to the boss.
        /// </summary>
        public void Collision2DResponse_callback(Collider2D other)
        {
            if (!m_IsShooting)
            {
                return;
            }
            if (other.name == "ProjectileReflectionCollider")
            {
                if (HadBounceOnce() == true)
                {
                    VfxManager.Get.PlayInWorld(mPrefab_VFX_Hit_Boss, VfxManager.Flags.None, transform.position, true, null);

                    gameObject.SetActive(false);
                    m_Collider_Arrow.enabled = false;
                    m_IsShooting = false;
                }
            }
        }

        /// <summary>
        /// Flips the vertical velocity and sets the image's Z rotation to the new heading minus 90.
        /// For a new velocity of (3,4), the angle from +x is 53.13, and adding 270 gives 323.13.
        /// For (3,-4), 53.13 + 90 = 143.13, then 180 - 143.13 = 36.87, and adding 180 gives 216.87,
        /// which equals -53.13 - 90.
        /// </summary>
        void ReflectY(Vector3 currentVelocity, Vector3 currentScale)
        {
            currentVelocity.y = -currentVelocity.y;
            myRigidbody.velocity = currentVelocity;

            // Change the transform rotation despite the movement.
            Vector3 normalVelocity = myRigidbody.velocity.normalized;
            Vector3 angleNormal = Vector3.right;

            float fAngle = Vector3.Angle(normalVelocity, angleNormal);

            if (currentVelocity.y > 0)
            {
                fAngle += 90;
                fAngle += 180;
            }
            else
            {
                fAngle += 90;
                fAngle = 180 - fAngle;
                fAngle += 180;
            }
            m_transfrom_2DImage.eulerAngles = new Vector3(0, 0, fAngle);
        }
        /// <summary>
        /// Flips the horizontal velocity and sets the same heading-minus-90 rotation, measured here
        /// from +y. For a new velocity of (4,3), the angle from +y is 53.13, and (180 - 53.13) +
        /// 180 gives 306.87. For (-4,3), the angle stays 53.13, which is the heading of 143.13
        /// minus 90.
        /// </summary>
        void ReflectX(Vector3 currentVelocity, Vector3 currentScale)
        {
            currentVelocity.x = -currentVelocity.x;
            myRigidbody.velocity = currentVelocity;

            // Change the transform rotation despite the movement.
            Vector3 normalVelocity = myRigidbody.velocity.normalized;
            Vector3 angleNormal = Vector3.up;

            float fAngle = Vector3.Angle(normalVelocity, angleNormal);

            if (currentVelocity.x > 0)
            {
                fAngle = 180 - fAngle;
                fAngle += 180;
            }
            m_transfrom_2DImage.eulerAngles = new Vector3(0, 0, fAngle);
        }

        /// <summary>
        /// Clearing m_IsShooting before the glide makes the trigger handlers ignore contacts on the
        /// way back.
        /// </summary>
        void MoveBackToStart()
        {
            m_IsShooting = false;

            StartCoroutine(CoMoveBackToStart());
        }
        /// <summary>
        /// Stops the needle, turns off both colliders and eases it from its current spot to
        /// m_vec3StartPos over m_DurationToMoveBackToStart seconds. It then deactivates the needle
        /// and reports the miss.
        /// </summary>
        IEnumerator CoMoveBackToStart()
        {
            myRigidbody.velocity = Vector3.zero;

            // Progress per second: with the default 3 seconds it is about 0.333, so fTimePass
            // passes 1 after roughly three seconds.
            float fSpeed = 1.0f / m_DurationToMoveBackToStart;
            float fTimePass = 0;

            m_Collider_Arrow.enabled = false;
            if (mCollider_HitBox == null)
            {
                mCollider_HitBox = GetComponent<Collider>();
            }
            mCollider_HitBox.enabled = false;

            Vector3 startPosition = transform.position;
            Vector3 endPosition = m_vec3StartPos;

            // Movement begins on the next frame, after the colliders are already off.
            yield return null;

            //moveMent Back to start
            while (fTimePass <= 1.0f)
            {
                // The last step can take fTimePass past 1. Vector3.Lerp clamps its blend to 0..1,
                // so an overshooting curve value cannot carry the needle past the return point.
                fTimePass += Time.deltaTime * fSpeed;

                float fX = m_curveEaseInOut.Evaluate(fTimePass);
                Vector3 currPosition = Vector3.Lerp(startPosition, endPosition, fX);

                transform.position = currPosition;

                yield return null;
            }

            // Deactivation runs OnDisable, which plays the disburse effect. After that, the missed
            // callback stored by FireBullet fires if one was given.
            gameObject.SetActive(false);
            m_Collider_Arrow.enabled = false;

            if(m_Action_End_Missed != null)
            {
                m_Action_End_Missed();
            }
        }

        /// <summary>
        /// Gates the boss hit and the blocker reflections.
        /// </summary>
        public bool HadBounceOnce()
        {
            return m_BounceCount > 0;
        }

        #region Hit Something

        /// <summary>
        /// Any hit on a victim, whether it kills, is blocked or simply lands, plays the player-hit
        /// sound and sends the needle back to its start.
        /// </summary>
        public void HitSomething(IDamageable victim, DamageInfo damageInfo)
        {
            PlayHitPlayerSFXAndVFX();
        }

        public void KilledSomething(IDamageable victim, DamageInfo damageInfo)
        {
            PlayHitPlayerSFXAndVFX();
        }

        public void HitBlockingVictim(IDamageable victim, DamageInfo damageInfo)
        {
            PlayHitPlayerSFXAndVFX();
        }

        #endregion

        #region Testing collision with wall directly instead of using unity events.

        /// <summary>
        /// Replaces the base physics step with the fixed-bounds wall test.
        /// </summary>
        protected override void FixedUpdate()
        {
            Update_WallCollisionTest();
        }

        /// <summary>
        /// Returns false only while the object is inactive, and true otherwise whether or not a
        /// bounce happened. During the return glide the velocity is zero, so no bound can trigger.
        /// </summary>
        public bool Update_WallCollisionTest()
        {
            if(!gameObject.activeSelf)
            {
                return false;
            }

            bool bIsBounceOnVertical = false;
            bool bIsBounceOnHorizontal = false;

            // Horizontal Stuff
            if (myRigidbody.position.y <= 0)
            {
                if (myRigidbody.velocity.y < 0)
                {
                    bIsBounceOnVertical = true;
                }
            }
            if (myRigidbody.position.y >= 8.6)
            {
                if (myRigidbody.velocity.y > 0)
                {
                    bIsBounceOnVertical = true;
                }
            }

            // Vertical Stuff
            if (myRigidbody.position.x <= -10)
            {
                if (myRigidbody.velocity.x < 0)
                {
                    bIsBounceOnHorizontal = true;
                }
            }
            if (myRigidbody.position.x >= 10)
            {
                if (myRigidbody.velocity.x > 0)
                {
                    bIsBounceOnHorizontal = true;
                }
            }
            if (bIsBounceOnVertical || bIsBounceOnHorizontal)
            {
                Vector3 currentVelocity = myRigidbody.velocity;
                Vector3 currentScale = m_transfrom_2DImage_Parent.localScale;
                VfxObject myFxObject = VfxManager.Get.PlayInWorld(mPrefab_VFX_Hit_Wall, VfxManager.Flags.None, transform.position, true, null);
                RCGAudio.instance.PlayOneShot(sfx_Needle_Hit_Wall, transform.position);
                // The wall effect gets SetSortProxy like the body effects.
                VfxHelper.SetSortProxy(myFxObject);
                // This uses the same limit as the trigger walls, and the count grows once per step
                // even when both axes are out of bounds.
                if (m_BounceCount < m_BounceCountMax)
                {
                    if (bIsBounceOnVertical)
                        ReflectY(currentVelocity, currentScale);

                    if (bIsBounceOnHorizontal)
                        ReflectX(currentVelocity, currentScale);
                    SwapWithNewVFX(false);
                    m_BounceCount++;
                }
                else
                {
                    MoveBackToStart();
                }
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Plays the player-hit sound and, unless told otherwise, starts the return glide. The hit
        /// effect prefab itself is handed out through HitVfx.
        /// </summary>
        public void PlayHitPlayerSFXAndVFX(bool bMoveBackToStart = true)
        {
            RCGAudio.instance.PlayOneShot(sfx_Needle_Hit_Player, transform.position);
            if (bMoveBackToStart == true)
            {
                MoveBackToStart();
            }
        }

        #endregion
        /// <summary>
        /// Gives the player-hit prefab to whoever handles the damage.
        /// </summary>
        public GameObject HitVfx()
        {
            return GetVFXHitPlayer();
        }
    }
}
