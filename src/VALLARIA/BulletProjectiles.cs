/*
 * A projectile that waits, flies toward a target, reacts when it hits something, and bounces off
 * or disappears at fixed play-area bounds. FireBullet zeroes the velocity and starts DelayFire,
 * which can show a muzzle effect during the delay, then turns on the body effect and aims the
 * Rigidbody velocity at the target, or at a random alive player. Each physics step, FixedUpdate
 * runs Update_WallCollisionTest, and WhenColidedWithWall applies the same bounce count when a
 * named wall is reported. The three hit handlers share one pattern: optionally deactivate, play
 * the hit sound and burst effect, then invoke OnHitSomething.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using quaveLia;
using NaughtyAttributes;
using RalleLio;

namespace VALLARIA
{
    public class BulletProjectiles : Entity, global::IAttacking 
    {
        /// <summary>
        /// Awake sets this to true on every instance, so any other value has to be assigned after
        /// Awake.
        /// </summary>
        public bool Unblockable { get; set; }

        /// <summary>
        /// OnEnable assigns a new value from UniqueHitId each time the object is enabled, so a
        /// re-enabled projectile never keeps its old id.
        /// </summary>
        public int HitId { get; set; }

        /// <summary>
        /// Only KilledSomething reads this, to award experience when the shooter is a Player and
        /// the victim is an EnemyEnitity.
        /// </summary>
        private CombatEntity _FiredBy;
        public void SetFiredBy(CombatEntity inCombatEntity)
        {
            _FiredBy = inCombatEntity;
        }


        /// <summary>
        /// TurnOnVFXBody, TurnOnVFXMuzzle and the hit effect in TurnOffVFXBody spawn nothing until
        /// this is true.
        /// </summary>
        public bool bInit = false;

        // SFX
        //====================================
        public string mSFX_WhenHitPlayer { get; set; }
        /// <summary>
        /// Played on every bounce and on the final wall hit, in both WhenColidedWithWall and
        /// Update_WallCollisionTest.
        /// </summary>
        public string mSFX_WhenHitWall { get; set; }
        
        // VFX
        //====================================
        public GameObject mPrefab_VFXWhenHit;
        /// <summary>
        /// All three hit handlers spawn this at the projectile position when it is not null.
        /// </summary>
        public GameObject mPrefab_VFXWhenHitPlayer_Disburst;
        public GameObject mPrefab_VFXWhenHitWall_Disburst;
        protected GameObject mWhichPrefabToPlayOnDisburse;

        /// <summary>
        /// When true, TurnOffVFXBody kills the body effect and deactivates its object at once. When
        /// false, it only stops emission and drops the reference.
        /// </summary>
        [SerializeField]
        protected bool _KILLVFX_Body = false;

        [SerializeField]
        protected GameObject mPrefab_VFX_Body;
        /// <summary>
        /// Null while no body effect is held. When it is non-null, TurnOnVFXBody moves and unpauses
        /// it instead of spawning a new one.
        /// </summary>
        protected VfxObject mVFXObject_Body;

        [SerializeField]
        protected GameObject mPrefab_VFX_Muzzle;
        VfxObject mVFXObject_Muzzle;

        [SerializeField]
        protected GameObject mPrefab_VFX_Muzzle_Disburst;


        /// <summary>
        /// Passed to each PlayInWorld call for hit and burst effects.
        /// </summary>
        protected CollisionShape mCollisionShape;

        // Life Cycle
        //====================================
        [SerializeField]
        protected bool mDestroyOnHitEntity = true;

        /// <summary>
        /// Only checked when mDestroyOnHitEntity is true. The hit handlers then deactivate the
        /// object and, if this is set, destroy it 10 seconds later.
        /// </summary>
        [SerializeField]
        protected bool mTrueDestroy = true;

        /// <summary>
        /// Each hit handler invokes this last, with this projectile and the victim.
        /// </summary>
        public System.Action<BulletProjectiles, IDamageable> OnHitSomething;

        /// <summary>
        /// A positive value makes Update move the object to the "Attack" layer once it has
        /// travelled this far along x. Zero or below disables the switch. Awake reads it, so it
        /// must already hold its value when the object wakes.
        /// </summary>
        public float _DistanceAsPassive = -1;

        /// <summary>
        /// Stays -1 unless Awake resolves the "Attack" layer, which it does only for a positive
        /// passive distance.
        /// </summary>
        private int _LayerMaskAttack = -1;

        /// <summary>
        /// Recorded in Awake only for a positive passive distance or for RikiShadowComboProjectile.
        /// In every other case it stays 0, so GetDistanceTravelX measures from world x = 0.
        /// </summary>
        float _PosXStart = 0;

        [BoxGroup("3-21-19 Flags at Awake")]
        [SerializeField]
        bool SetFlag_NoAutoKill = true;

        protected Rigidbody myRigidbody;
        protected Team m_Team;

        // Awake is called when the script instance is being loaded.
        protected virtual void Awake()
        {
            // Cached once here. SetVelocity fetches the Rigidbody again if it is missing, but
            // FireBullet and the wall test use the cached reference directly.
            m_Team = GetComponent<Team>();
            myRigidbody = GetComponent<Rigidbody>();
            mCollisionShape = GetComponent<CollisionShape>();

            Unblockable = true;

            if(_DistanceAsPassive > 0)
            {
                _LayerMaskAttack = LayerMask.NameToLayer("Attack");
                _PosXStart = transform.position.x;
            }

            if (this is RikiShadowComboProjectile)
            {
                _PosXStart = transform.position.x;
            }
        }

        protected override void Update()
        {
            base.Update();

            // Example: start x = 2 and passive distance 3. At x = -1.5, |2 - (-1.5)| = 3.5 ≥ 3, so
            // the layer switches. After that the layer check skips the work.
            if (_DistanceAsPassive > 0)
            {
                if(gameObject.layer != _LayerMaskAttack)
                {
                    float totalDistance = _PosXStart - transform.position.x;
                    if (Mathf.Abs(totalDistance) >= _DistanceAsPassive)
                    {
                        gameObject.layer = _LayerMaskAttack;
                    }
                }
            }
        }

        /// <summary>
        /// The absolute value makes travel in either x direction count the same.
        /// </summary>
        public float GetDistanceTravelX()
        {
            return Mathf.Abs(_PosXStart - transform.position.x);
        }

        // FixedUpdate is called every fixed framerate frame, if the MonoBehaviour is enabled
        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            // The bound test runs after the base physics step, so it sees this step's position and
            // velocity.
            Update_WallCollisionTest();
        }

        protected virtual void OnEnable()
        {
            HitId = UniqueHitId.GetId();
        }

        private void OnDisable()
        {
            // Every deactivation passes through here, including a hit or a wall end. With bInit
            // set and mPrefab_VFXWhenHit assigned, that leaves a hit effect at the final position.
            TurnOffVFXBody();
        }

        private void OnDestroy()
        {
            // Releases effects still held, so they do not outlive the projectile.
            if (mVFXObject_Body != null)
                VfxManager.Get.KillVfxObject(mVFXObject_Body);
            if (mVFXObject_Muzzle != null)
                VfxManager.Get.KillVfxObject(mVFXObject_Muzzle);
        }

        /// <summary>
        /// bInheritRotation only matters when a new effect is created. The reuse path only moves
        /// and unpauses the existing effect.
        /// </summary>
        public void TurnOnVFXBody(bool bEnable, bool bInheritRotation = false)
        {
            if (bEnable)
            {
                if (bInit)
                {
                    if (mVFXObject_Body == null)
                    {
                        if (mPrefab_VFX_Body != null)
                        {
                            VfxManager.Flags flags = VfxManager.Flags.InheritParentPosition;
                            if (bInheritRotation)
                                flags |= VfxManager.Flags.InheritParentRotation;

                            mVFXObject_Body = VfxManager.Get.Play(mPrefab_VFX_Body , transform, flags
                                                     , Vector3.zero, true, null, false);

                            // _OverrideSort defaults to true with int.MinValue, so new body
                            // effects get that sort proxy unless the fields are changed.
                            if (_OverrideSort)
                                VfxHelper.SetSortProxy(mVFXObject_Body, _OverrideSortValue);
                        }
                    }
                    else
                    {
                        mVFXObject_Body.Vfx.transform.position = transform.position;
                        mVFXObject_Body.UnpauseVfx();
                    }
                }
            }
            else
            {
                TurnOffVFXBody();
            }
        }

        public void TurnOffVFXBody()
        {
            if (mVFXObject_Body != null)
            {
                // Stopping emission keeps the effect object. Killing it also hides its GameObject
                // right away.
                if (!_KILLVFX_Body)
                {
                    mVFXObject_Body.StopEmitting();
                    mVFXObject_Body = null;
                }
                else
                {
                    VfxManager.Get.KillVfxObject(mVFXObject_Body);

                    if (mVFXObject_Body.Vfx.activeSelf)
                        mVFXObject_Body.Vfx.SetActive(false);

                    mVFXObject_Body = null;
                }

            }

            // This runs even when no body effect was playing, so every call spawns the hit effect
            // when bInit and the prefab allow it.
            if (bInit)
            {
                if (mPrefab_VFXWhenHit != null)
                {
                    VfxObject v = VfxManager.Get.PlayInWorld(mPrefab_VFXWhenHit, VfxManager.Flags.None
                                                             , transform.position
                                                             , true, mCollisionShape);

                    VfxHelper.SetSortProxy(v, int.MinValue);
                }
            }
        }

        /// <summary>
        /// Passing true creates or resumes the muzzle effect. Passing false stops it and spawns the
        /// muzzle burst, whether or not a muzzle effect was playing.
        /// </summary>
        public void TurnOnVFXMuzzle(bool bEnable)
        {
            if (bEnable)
            {
                if (bInit)
                {
                    if (mVFXObject_Muzzle == null)
                    {
                        mVFXObject_Muzzle = VfxManager.Get.Play(mPrefab_VFX_Muzzle, transform, VfxManager.Flags.InheritParentPosition, Vector3.zero, true, null, false);

                        VfxHelper.SetSortProxy(mVFXObject_Muzzle, int.MinValue);
                    }
                    else
                    {
                        mVFXObject_Muzzle.Vfx.transform.position = transform.position;
                        mVFXObject_Muzzle.UnpauseVfx();
                    }

                }
            }
            else
            {
                if (mVFXObject_Muzzle != null)
                {
                    mVFXObject_Muzzle.StopEmitting();
                    mVFXObject_Muzzle  = null;
                }

                // This burst is passed 1000 as an extra argument, which the other bursts here do
                // not get.
                VfxObject v = VfxManager.Get.PlayInWorld(mPrefab_VFX_Muzzle_Disburst, VfxManager.Flags.None, transform.position, true
                                                         , mCollisionShape, 1000);

                VfxHelper.SetSortProxy(v, int.MinValue);
            }
        }

        [SerializeField]
        private ProjectileSetting mProjectileSetting;

        float m_Debug_CurrentAngleInDegree;
        public void SetAngleInDegree(float inAngleInDegree)
        {
            m_Debug_CurrentAngleInDegree = inAngleInDegree;
        }

        /// <summary>
        /// After 10 seconds the object is only deactivated, not destroyed, and only if it is still
        /// active.
        /// </summary>
        protected IEnumerator waitThenDestroy()
        {
            yield return new WaitForSeconds(10);
            if(gameObject.activeSelf)
                gameObject.SetActive(false);
        }

        /// <summary>
        /// Unlike FireBullet, this works even before Awake has cached the Rigidbody.
        /// </summary>
        public void SetVelocity(Vector3 velocity)
        {
            if (myRigidbody == null)
                myRigidbody = GetComponent<Rigidbody>();
            myRigidbody.velocity = velocity;
        }

        /// <summary>
        /// Zeroing the velocity first keeps the bullet still during the delay, until DelayFire sets
        /// its flight velocity.
        /// </summary>
        public void FireBullet(Transform target, float fDelay, float fSpeed
                               , float fTargetBulletZOffset, bool bTurnOnMuzzleVFX = false, System.Action OnFiredAfterDelay = null
                               , string sfx_ToPlayWhenFire = ""
                               , float fOffsetY = 0)
        {
            myRigidbody.velocity = Vector3.zero;
            StartCoroutine(DelayFire(target, fDelay, fSpeed, fTargetBulletZOffset, bTurnOnMuzzleVFX, OnFiredAfterDelay, sfx_ToPlayWhenFire, fOffsetY));
        }

        protected IEnumerator DelayFire(Transform target, float fDelay, float fSpeed
                                        , float fTargetBulletZOffset
                                        , bool bTurnOnMuzzleVFX = false
                                        , System.Action OnFiredAfterDelay = null
                                        , string sfx_ToPlayWhenFire = ""
                                        , float fOffsetY = 0)
        {
            // With no positive delay, the muzzle effect is skipped even when requested.
            if (fDelay > 0)
            {
                if (bTurnOnMuzzleVFX)
                    TurnOnVFXMuzzle(true);

                yield return new WaitForSeconds(fDelay);

                if (bTurnOnMuzzleVFX)
                    TurnOnVFXMuzzle(false);
            }

            if (!string.IsNullOrEmpty(sfx_ToPlayWhenFire))
            {
                RCGAudio.instance.PlayOneShot(sfx_ToPlayWhenFire, transform.position);
            }

            // The callback runs only when no muzzle effect was requested.
            if (!bTurnOnMuzzleVFX)
                if (OnFiredAfterDelay != null)
                    OnFiredAfterDelay();

            TurnOnVFXBody(true);

            // 10-28-18 : Switching to find player.. or get via enemy
            if (target == null)
            {
                var x = PlayerManager.Instance.GetRandomAlivePlayer();
                if(x == null)
                {
                    Debug.LogError("HOW?? there should always be a player.");
                    yield break;
                }

                target = x.transform;
            }

            // Example: bullet at (0,1,0), target at (3,1,4) with both offsets 0. The direction is
            // (0.6,0,0.8), and at speed 10 the velocity becomes (6,0,8).
            Vector3 targetPos = target.position;
            targetPos.y += fOffsetY;
            targetPos.z += fTargetBulletZOffset;

            Vector3 dir = (targetPos -
                transform.position).normalized;
            myRigidbody.velocity = dir * fSpeed;
        }

        // Flags
        //====================================
        [BoxGroup("3-21-19 Flags at Awake")]
        [SerializeField]
        bool SetFlag_InheritParentRotation = false;

        // 10-14-18 : Attempt to fix Sort alert
        public bool _OverrideSort = true;
        public int _OverrideSortValue = int.MinValue;

        /// <summary>
        /// Always true, whatever the state of the projectile.
        /// </summary>
        public bool CheckZPosition { get { return true; } }

        public ProjectileSetting GetProjectileSetting()
        {
            return mProjectileSetting;
        }

        /// <summary>
        /// The victim is ignored. The damage comes only from the serialized setting, evaluated
        /// against this projectile.
        /// </summary>
        public DamageInfo GetDamageInfo(Transform _victim)
        {
            return mProjectileSetting.mDamageInfo.Get(this);
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

       public bool _HitSomething_SetFacing;

        /// <summary>
        /// Called when a damageable is struck. Deactivating here triggers OnDisable, which turns
        /// off the body effect before the hit sound and burst play.
        /// </summary>
        public virtual void HitSomething(IDamageable victim, DamageInfo damageInfo)
        {
            if (mDestroyOnHitEntity)
            {
                gameObject.SetActive(false);
                if (mTrueDestroy) Destroy(gameObject, 10);
            }

            RCGAudio.instance.PlayOneShot(mSFX_WhenHitPlayer, transform.position);

            if (mPrefab_VFXWhenHitPlayer_Disburst != null)
            {
                VfxManager.Flags whatFlag = VfxManager.Flags.None;

                VfxObject v = VfxManager.Get.PlayInWorld(mPrefab_VFXWhenHitPlayer_Disburst, whatFlag, transform.position, true
                                                         , mCollisionShape);

                VfxHelper.SetSortProxy(v, int.MinValue);

                // Resets the root rotation and turns only the burst's first child to match the
                // projectile. This assumes the burst prefab has at least one child.
                if (_HitSomething_SetFacing)
                {
                    v.Vfx.transform.rotation = Quaternion.identity;
                    v.Vfx.transform.GetChild(0).rotation = transform.rotation;
                }
            }

            if (OnHitSomething != null)
                OnHitSomething(this, victim);
        }

        /// <summary>
        /// Follows the same sequence as HitSomething, and also credits experience when a Player's
        /// shot kills an EnemyEnitity.
        /// </summary>
        public virtual void KilledSomething(IDamageable victim, DamageInfo damageInfo)
        {
            if (mDestroyOnHitEntity)
            {
                gameObject.SetActive(false);
                if (mTrueDestroy) Destroy(gameObject, 10);
            }

            RCGAudio.instance.PlayOneShot(mSFX_WhenHitPlayer, transform.position);

            if (mPrefab_VFXWhenHitPlayer_Disburst != null)
            {
                VfxObject v = VfxManager.Get.PlayInWorld(mPrefab_VFXWhenHitPlayer_Disburst, VfxManager.Flags.None, transform.position, true
                                                         , mCollisionShape);

                if (_HitSomething_SetFacing)
                {
                    v.Vfx.transform.rotation = Quaternion.identity;
                    v.Vfx.transform.GetChild(0).rotation = transform.rotation;
                }

                VfxHelper.SetSortProxy(v, int.MinValue);
            }

            if (_FiredBy as Player != null)
                if (victim as EnemyEnitity != null)
                {
                    (_FiredBy as Player).AddEXPFromDefeatedEnemey(victim as EnemyEnitity);
                }

            if (OnHitSomething != null)
                OnHitSomething(this, victim);
        }

        /// <summary>
        /// Follows the same sequence for a victim that blocked, without the facing adjustment.
        /// </summary>
        public virtual void HitBlockingVictim(IDamageable victim, DamageInfo damageInfo)
        {
            if (mDestroyOnHitEntity)
            {
                gameObject.SetActive(false);
                if (mTrueDestroy) Destroy(gameObject, 10);
            }

            RCGAudio.instance.PlayOneShot(mSFX_WhenHitPlayer, transform.position);

            if (mPrefab_VFXWhenHitPlayer_Disburst != null)
            {
                VfxObject v = VfxManager.Get.PlayInWorld(mPrefab_VFXWhenHitPlayer_Disburst, VfxManager.Flags.None, transform.position, true
                                                         , mCollisionShape);

                VfxHelper.SetSortProxy(v, int.MinValue);
            }

            if (OnHitSomething != null)
                OnHitSomething(this, victim);
        }

        /// <summary>
        /// Always returns null.
        /// </summary>
        public GameObject HitVfx()
        {
            return null;
        }

        // 05-23-19 : When a bouncing projectile hit this wall, how many times it should bounce back before destroying self
        public int m_BounceCountBeforeDestroy { get; set; } 

        /// <summary>
        /// Negates only the vertical velocity, so a floor or ceiling bounce keeps the horizontal
        /// speed.
        /// </summary>
        private void ReflectY()
        {
            var v = myRigidbody.velocity;
            v.y = -v.y;
            myRigidbody.velocity = v;
        }

        private void ReflectX()
        {
            var v = myRigidbody.velocity;
            v.x = -v.x;
            myRigidbody.velocity = v;
        }

        /// <summary>
        /// Wall names must match exactly. With a count above 1, an unknown name does nothing. With
        /// a count of 1 or less, any name ends the projectile. Example: with a count of 3, two hits
        /// bounce (3→2→1) and the third deactivates it.
        /// </summary>
        public void WhenColidedWithWall(string wallName)
        {
            if (m_BounceCountBeforeDestroy > 1)
            {
                switch (wallName)
                {
                    case "floor-Bullet_OutOfBound":
                    case "ceiling-Bullet_OutOfBound":
                        m_BounceCountBeforeDestroy--;
                        RCGAudio.instance.PlayOneShot(mSFX_WhenHitWall, transform.position);
                        ReflectY();
                        break;

                    case "rightcollision-Bullet_OutOfBound":
                    case "leftcollision-Bullet_OutOfBound":
                        m_BounceCountBeforeDestroy--;
                        RCGAudio.instance.PlayOneShot(mSFX_WhenHitWall, transform.position);
                        ReflectX();
                        break;

                    default:
                        break;
                }
            }
            else
            {
                RCGAudio.instance.PlayOneShot(mSFX_WhenHitWall, transform.position);

                if(mPrefab_VFXWhenHitWall_Disburst)
                    VfxManager.Get.PlayInWorld(mPrefab_VFXWhenHitWall_Disburst, VfxManager.Flags.None, transform.position);

                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The bounds are y 0 to 8.6 and x -10 to 10. A side only counts while the bullet moves
        /// outward through it, so after a reflection the next step does not trigger again. In a
        /// corner, both axes flip but the count drops only once.
        /// </summary>
        public virtual bool Update_WallCollisionTest()
        {
            if (!gameObject.activeSelf)
                return false;

            var whichSideHit = false;
            var whichSideYesX = false;

            if (myRigidbody.position.y <= 0f && myRigidbody.velocity.y < 0f)
            {
                whichSideHit = true;
            }
            else if (myRigidbody.position.y >= 8.6 && myRigidbody.velocity.y > 0f)
            {
                whichSideHit = true;
            }

            if (myRigidbody.position.x <= -10f && myRigidbody.velocity.x < 0f)
            {
                whichSideYesX = true;
            }
            else if (myRigidbody.position.x >= 10f && myRigidbody.velocity.x > 0f)
            {
                whichSideYesX = true;
            }


            if (whichSideHit || whichSideYesX)
            {
                RCGAudio.instance.PlayOneShot(mSFX_WhenHitWall, transform.position);

                if (m_BounceCountBeforeDestroy > 1)
                {
                    m_BounceCountBeforeDestroy--;

                    if (whichSideHit)
                        ReflectY();
                    if (whichSideYesX)
                        ReflectX();
                }
                else
                {
                    if (mPrefab_VFXWhenHitWall_Disburst)
                        VfxManager.Get.PlayInWorld(mPrefab_VFXWhenHitWall_Disburst, VfxManager.Flags.None, transform.position);

                    gameObject.SetActive(false);
                }
            }


            // Returns false only when the object is already inactive, whether or not a wall was
            // hit.
            return true;
        }
    }
}
