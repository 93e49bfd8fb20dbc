/*
 * Drives a ring-shaped "fish rain" attack from a fixed pool of bullet objects. Start fills the
 * pool, so the pool must exist before any fire or query method runs. FireFishRain and
 * FireFishRain_HAM work out directions and pass them to CreateAndFireProjectile. That method takes
 * an inactive bullet from GetBullet, or instantiates a fresh one when the pool size is zero or
 * less, then sets the bullet's bounce count and velocity. IsAnyBulletsActive and StopAllBullets
 * scan only the pooled array. Bullets created outside the pool are not tracked.
 */
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using NaughtyAttributes;

namespace VALLARIA
{
    public class FishRainController : MonoBehaviour
    {
        [BoxGroup("Jump")]
        public Transform mTransform_JumpLocation;
        [BoxGroup("Jump")]
        public AnimationCurve mCurve_JumpY;
        [BoxGroup("Jump")]
        public float mJumpDuration = 0.5f;

        [BoxGroup("Bullet")]
        public GameObject m_prefab_Bullets;
        [BoxGroup("Bullet")]
        public int nPoolAmount = 32;
        [BoxGroup("Bullet")]
        public Transform m_FireLocation;
        [BoxGroup("Bullet")]
        [SerializeField] private Vector3 m_Speed;
        [BoxGroup("Bullet")]
        [SerializeField] private int m_HowManyBounceBeforeDestroy = 3;

        /// <summary>
        /// Filled in parallel with m_Bullet_GameObject by CreatePoolOfBullets. Only the GameObject
        /// array is read in this class.
        /// </summary>
        private BulletProjectiles[] m_Bullet_Projectiles;
        private GameObject[] m_Bullet_GameObject;

        [BoxGroup("Bullet VFX")]
        [SerializeField] private GameObject _VFX_Muzzle_Appear;

        /// <summary>
        /// Spawn offset from m_FireLocation along each direction. Because diagonal components are
        /// 0.75, a diagonal fish spawns 0.75 times this distance out on both x and z.
        /// </summary>
        public float _DistanceAwayFromCenter;


        [BoxGroup("Hasabe and Mami"), SerializeField] private Transform _HAM_LocationTop;
        [BoxGroup("Hasabe and Mami"), SerializeField] private Transform _HAM_LocationLeft;
        [BoxGroup("Hasabe and Mami"), SerializeField] private Transform _HAM_LocationBottom;
        [BoxGroup("Hasabe and Mami"), SerializeField] private Transform _HAM_LocationRight;

        [BoxGroup("SFX")]
        [FMODUnity.EventRef, SerializeField] private string _sfx_HitPlayer = string.Empty;

        public Vector3 GetJumpLocation()
        {
            return mTransform_JumpLocation.position;
        }

        public void FireFishRain()
        {
            // Diagonals use 0.75 on each axis, not 0.707, so they travel slightly faster than the
            // axis directions. With m_Speed (4, y, 4), a diagonal fish moves at 3 on x and 3 on z,
            // while an axis fish moves at 4.
            float farDir = 1f;
            float middleDir = 0.75f;
            CreateAndFireProjectile(farDir, 0);
            CreateAndFireProjectile(middleDir, middleDir);
            CreateAndFireProjectile(0, farDir);
            CreateAndFireProjectile(-middleDir, middleDir);
            CreateAndFireProjectile(-farDir, 0);
            CreateAndFireProjectile(-middleDir, -middleDir);
            CreateAndFireProjectile(0, -farDir);
            CreateAndFireProjectile(middleDir, -middleDir);

            // The muzzle effect always plays at m_FireLocation, whichever directions were fired.
            if (_VFX_Muzzle_Appear != null)
                quaveLia.VfxManager.Get.PlayInWorld(_VFX_Muzzle_Appear, quaveLia.VfxManager.Flags.FireAndForget, m_FireLocation.position);
        }

        /// <summary>
        /// Fires two fish aimed at a pair of the four HAM points, picked by which quarter
        /// _CurrentTime falls into. For example, 0.3 picks the bottom and right points.
        /// </summary>
        public void FireFishRain_HAM(float _CurrentTime, Vector3 fireLocation)
        {
            Transform destinationLocTop = null;
            Transform destinationLocRight = null;

            // Only [0, 0.75) is split into explicit quarters. Any other value, including negative
            // values and values of 1 or more, falls through to bottom and left.
            if (_CurrentTime >= 0f && _CurrentTime < 0.25f)
            {
                destinationLocTop = _HAM_LocationTop;
                destinationLocRight = _HAM_LocationRight;
            }
            else if (_CurrentTime >= 0.25f && _CurrentTime < 0.5f)
            {
                destinationLocTop = _HAM_LocationBottom;
                destinationLocRight = _HAM_LocationRight; 
            }
            else if (_CurrentTime >= 0.5f && _CurrentTime < 0.75f)
            {
                destinationLocTop = _HAM_LocationTop;
                destinationLocRight = _HAM_LocationLeft;
            }
            else
            {
                destinationLocTop = _HAM_LocationBottom;
                destinationLocRight = _HAM_LocationLeft;
            }

            // Aiming uses the fireLocation argument, but the fish still spawn around
            // m_FireLocation. Flattening and normalizing keeps both components in [-1, 1]. A
            // target straight above fireLocation gives a zero vector, so that fish gets no
            // horizontal speed.
            Vector3 directionForCreate = Vector3.ProjectOnPlane(destinationLocTop.position - fireLocation, Vector3.up).normalized;
            CreateAndFireProjectile(directionForCreate.x, directionForCreate.z);
            directionForCreate = Vector3.ProjectOnPlane(destinationLocRight.position - fireLocation, Vector3.up).normalized;
            CreateAndFireProjectile(directionForCreate.x, directionForCreate.z);

            // play prefab in specific location
            if (_VFX_Muzzle_Appear != null)
                quaveLia.VfxManager.Get.PlayInWorld(_VFX_Muzzle_Appear, quaveLia.VfxManager.Flags.FireAndForget, m_FireLocation.position);
        }

        /// <summary>
        /// Spawns one fish offset from the fire point by the direction times
        /// _DistanceAwayFromCenter on x and z, and gives it velocity (fDirHori*m_Speed.x,
        /// m_Speed.y, fDirVert*m_Speed.z). When the pool is exhausted, no shot is fired.
        /// </summary>
        void CreateAndFireProjectile(float fDirHori, float fDirVert)
        {
            GameObject fishRainProjectile = null;
            Vector3 initPosition = m_FireLocation.position;
            initPosition.x += fDirHori * _DistanceAwayFromCenter;
            initPosition.z += fDirVert * _DistanceAwayFromCenter;

            if (nPoolAmount <= 0)
            {
                fishRainProjectile = Instantiate(m_prefab_Bullets, initPosition, Quaternion.identity);
            }
            else
            {
                // Zero rotation and zero speed leave GetBullet's rigidbody velocity at zero. The
                // real velocity is applied below through SetVelocity.
                fishRainProjectile = GetBullet(initPosition, 0, 0);
            }

            if (fishRainProjectile == null)
                return;

            var bulletProjectileComponent = fishRainProjectile.GetComponent<BulletProjectiles>();
            bulletProjectileComponent.m_BounceCountBeforeDestroy = m_HowManyBounceBeforeDestroy;
            bulletProjectileComponent.SetVelocity(new Vector3(fDirHori * m_Speed.x, m_Speed.y, fDirVert * m_Speed.z));
            bulletProjectileComponent.bInit = true;

            bulletProjectileComponent.TurnOnVFXBody(true);
        }

        // Start is called before the first frame update
        void Start()
        {
            CreatePoolOfBullets();
        }

        void Update()
        {

        }

        /// <summary>
        /// Builds nPoolAmount inactive clones parented to this object, with the hit-player sound
        /// and bInit already set. A pool size of zero or less produces empty arrays.
        /// </summary>
        void CreatePoolOfBullets()
        {
            List<GameObject> gameObjectList = new List<GameObject>();
            List<BulletProjectiles> listBulletProjectiles = new List<BulletProjectiles>();

            int nOffsetXEveryBullet = 100;

            for (int nI = 0; nI < nPoolAmount; nI++)
            {
                GameObject clone = Instantiate(m_prefab_Bullets);
                BulletProjectiles cloneProjectTiles = clone.GetComponent<BulletProjectiles>();

                clone.transform.SetParent(transform);

                clone.transform.position = new Vector3(nOffsetXEveryBullet * (nI + 1), 0, 0);

                clone.SetActive(false);

                cloneProjectTiles.mSFX_WhenHitPlayer = _sfx_HitPlayer;
                cloneProjectTiles.bInit = true;

                Transform newTransform = clone.GetComponent<Transform>();
                // This overrides the spaced-out x position set above, so each inactive clone ends
                // up resting at the fire location.
                newTransform.position = m_FireLocation.position;

                gameObjectList.Add(clone);
                listBulletProjectiles.Add(cloneProjectTiles);
            }

            m_Bullet_GameObject = gameObjectList.ToArray();
            m_Bullet_Projectiles = listBulletProjectiles.ToArray();
        }

        /// <summary>
        /// Returns the first inactive pooled bullet, or null when every bullet is active. Before
        /// activating the bullet it places it, rotates it by the yaw, and resets its bounce count.
        /// </summary>
        public GameObject GetBullet(Vector3 position, float fRotationInDegree, float fBulletSpeed)
        {
            Quaternion newBulletRotation = Quaternion.Euler(0, fRotationInDegree, 0);

            for (int nI = 0; nI < nPoolAmount; nI++)
            {
                if (m_Bullet_GameObject[nI].activeSelf == false)
                {
                    // return next bullet
                    m_Bullet_GameObject[nI].transform.position = position;
                    m_Bullet_GameObject[nI].transform.rotation = newBulletRotation;

                    BulletProjectiles bulProjectile = m_Bullet_GameObject[nI].GetComponent<BulletProjectiles>();
                    bulProjectile.m_BounceCountBeforeDestroy = m_HowManyBounceBeforeDestroy;
                    bulProjectile.SetAngleInDegree(fRotationInDegree);

                    // The forward vector at the given yaw is mapped onto the x–y plane: forward z
                    // becomes negative y velocity and z velocity is zero. At speed 0, as
                    // CreateAndFireProjectile passes, this is just zero.
                    Vector3 bulletSpeed = m_Bullet_GameObject[nI].transform.forward * fBulletSpeed;

                    var rigid = m_Bullet_GameObject[nI].GetComponent<Rigidbody>();
                    rigid.velocity = new Vector3(bulletSpeed.x, -bulletSpeed.z, 0);

                    // Rotation is cleared only after forward has been read for the velocity, so
                    // the active bullet always starts unrotated.
                    m_Bullet_GameObject[nI].transform.rotation = Quaternion.identity;


                    m_Bullet_GameObject[nI].SetActive(true);


                    bulProjectile.TurnOnVFXBody(true);

                    return m_Bullet_GameObject[nI];
                }
            }

            return null;
        }

        /// <summary>
        /// Reports only pooled bullets; instances created when the pool size is zero or less are
        /// never counted.
        /// </summary>
        public bool IsAnyBulletsActive()
        {
            for (int nI = 0; nI < m_Bullet_GameObject.Length; nI++)
            {
                if (m_Bullet_GameObject[nI].activeSelf == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only deactivates the bullets, which leaves them free for GetBullet to reuse. It does not
        /// reset their velocity or bounce count.
        /// </summary>
        public void StopAllBullets()
        {
            for (int nI = 0; nI < m_Bullet_GameObject.Length; nI++)
            {
                if (m_Bullet_GameObject[nI].activeSelf == true)
                {
                    m_Bullet_GameObject[nI].SetActive(false);
                }
            }
        }
    }
}
