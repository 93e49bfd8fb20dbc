/*
 * Drives a falling-rock hazard that drops onto its grounded spot and then turns into a pickup.
 * StartDrop resets the visuals, moves the falling body to the start point, shows a warning and
 * starts CoStartRockFall. That coroutine waits, slides the rigidbody down and arms its collider
 * low down. On arrival it swaps to the landed sprite, keeps a landed effect alive, fires
 * OnRockDropLanded and enables the pickup. RemoveRock hides the rock and picks its effect by
 * whether the pickup is active, that is, whether the rock has landed. Through IAttacking the rock
 * deals unblockable damage.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;
using quaveLia;

namespace VALLARIA
{
    public class AboboRock : MonoBehaviour, IAttacking
    {
        [BoxGroup("Setup")]
        [SerializeField] private GameObject myGameObject;
        [BoxGroup("Setup")]
        [SerializeField] private Transform m_StartFallPosition;
        [BoxGroup("Setup")]
        [SerializeField] private DamageInfo m_DamageInfo;

        [BoxGroup("Setup_RockToFall")]
        [SerializeField] private Transform m_TransformRockToFall;
        [BoxGroup("Setup_RockToFall")]
        [SerializeField] private MeshCollider m_ColliderRockToFall;
        [BoxGroup("Setup_RockToFall")]
        [SerializeField] private Rigidbody m_RigidbodyRockToFall;

        [BoxGroup("Setup_Grounded")]
        [SerializeField] private RalleLio.SpriteComponent m_SpriteComponent_Grounded;
        [BoxGroup("Setup_Grounded")]
        [SerializeField] private Collider m_Collider_Grounded;
        [BoxGroup("Setup_Grounded")]
        [SerializeField] private GameObject m_RockPickupLocation;
        [BoxGroup("Setting")]
        [SerializeField] private Sprite mSprite_Shadow;
        [BoxGroup("Setting")]
        [SerializeField] private Sprite mSprite_Landed;

        [BoxGroup("Setting")]
        [SerializeField] GameObject mVFX_Landed;
        /// <summary>
        /// Created with NoAutoKill on landing, so it lasts until RemoveRock or OnDestroy kills it.
        /// </summary>
        VfxObject mVFXObject_Landed;

        [BoxGroup("Setting")]
        [SerializeField][FMODUnity.EventRef]
        protected string _sfx_Landed;
        
        [BoxGroup("Setting")]
        [SerializeField] GameObject mVFX_Disberse;

        [BoxGroup("Setting")]
        [SerializeField] GameObject mVFX_DisberseInAir;

        [BoxGroup("Setting")]
        [SerializeField] GameObject mVFX_WarningDropLocation;

        [BoxGroup("Setting")]
        [SerializeField] float m_FallDuration = 3f;

        [BoxGroup("Setting")]
        [SerializeField] float m_WaitTimeBeforeFall = 3f;

        [BoxGroup("MoveToLocation")]
        public Transform[] mLocations;

        /// <summary>
        /// Callback to tell abobo that he can start re-grabbing again
        /// </summary>
        public System.Action<AboboRock> OnRockDropLanded;
        public bool mbAboboLeftSide = true;
        public bool mbAboboRightSide = true;

        [BoxGroup("Setting")]
        [SerializeField] GameObject _Shadow_OnOff;

        /// <summary>
        /// Kept so that RemoveRock can stop a fall that is still running.
        /// </summary>
        Coroutine _coStartRockFall;

        void Start()
        {
            // The rock stays hidden until StartDrop. A StartDrop made before this Start runs would
            // be hidden again here.
            myGameObject.SetActive(false);
        }

        void Update()
        {

        }

        void OnDestroy()
        {
            if (mVFXObject_Landed != null)
            {
                VfxManager.Get.KillVfxObject(mVFXObject_Landed);
            }
        }

        public void RemoveRock(bool playDestroyVFX = true)
        {
            myGameObject.SetActive(false);

            if (mVFXObject_Landed != null)
            {
                VfxManager.Get.KillVfxObject(mVFXObject_Landed);
            }

            // The pickup location is switched on only at the end of the fall. This branch
            // therefore means the rock has landed, and the effect plays at the grounded spot.
            // Otherwise it plays where the falling body is.
            if (m_RockPickupLocation.activeSelf)
            {
                VfxObject vfxObj = VfxManager.Get.PlayInWorld(mVFX_Disberse, VfxManager.Flags.FireAndForget, m_SpriteComponent_Grounded.transform.position);
                RalleLio.SortProxy disberseVFXSortPriority = vfxObj.Vfx.GetComponent<RalleLio.SortProxy>();
                disberseVFXSortPriority.forceSort = true;
                disberseVFXSortPriority.forceSortPriority = -199;
                StopCoroutine(_coStartRockFall);
            }
            else
            {
                VfxObject vfxObj = VfxManager.Get.PlayInWorld(mVFX_DisberseInAir, VfxManager.Flags.FireAndForget, m_TransformRockToFall.position);
                StopCoroutine(_coStartRockFall);
            }
        }

        public void StartDrop()
        {
            //set grounded visual
            m_SpriteComponent_Grounded.sprite = mSprite_Shadow;
            // The grounded sprite gets the shadow image but a clear colour, so it draws nothing
            // while the rock falls.
            m_SpriteComponent_Grounded.color = Color.clear;
            if (_Shadow_OnOff != null)
            {
                _Shadow_OnOff.SetActive(true);
            }
            m_RockPickupLocation.SetActive(false);
            // The falling collider stays off until the body drops below the height checked in
            // CoStartRockFall. The grounded collider stays off until landing.
            m_ColliderRockToFall.enabled = false;

            //set falling rock location
            m_TransformRockToFall.SetPositionAndRotation(m_StartFallPosition.position, Quaternion.identity);
            m_ColliderRockToFall.gameObject.SetActive(true);
            m_Collider_Grounded.enabled = false;

            myGameObject.SetActive(true);
            VfxManager.Get.PlayInWorld(mVFX_WarningDropLocation, VfxManager.Flags.FireAndForget, m_StartFallPosition.position);

            // Each call overwrites the handle, so RemoveRock stops the fall that was started last.
            _coStartRockFall = StartCoroutine(CoStartRockFall());
        }

        public void StartDrop(Vector3 vec3Location, bool AboboLeftSide = true, bool AboboRightSide = true)
        {
            // Moves the whole rock and records which sides may grab it, then runs the normal drop.
            transform.position = vec3Location;
            mbAboboLeftSide = AboboLeftSide;
            mbAboboRightSide = AboboRightSide;
            StartDrop();
        }

        IEnumerator CoStartRockFall()
        {
            // Start and end positions are read one frame after StartDrop.
            yield return null;

            Vector3 startPos = m_StartFallPosition.position;
            Vector3 endPos = m_SpriteComponent_Grounded.GetComponent<Transform>().position;
            // The fall keeps the starting depth and changes only X and height. A start of (5,20,3)
            // and a ground of (5,0,7) give an end of (5,0,3).
            endPos.z = startPos.z;
            // Progress per second: a duration of 3 adds about a third each second, so the slide
            // takes about three seconds after the wait.
            float fSpeed = 1f / m_FallDuration;
            float fPercentage = 0;

            yield return new WaitForSeconds(m_WaitTimeBeforeFall);
            yield return null;

            while (fPercentage < 1f)
            {
                fPercentage += fSpeed * Time.deltaTime;
                // Lerp clamps at 1, so the last step lands exactly on the end point even when
                // progress overshoots.
                Vector3 currPosition = Vector3.Lerp(startPos, endPos, fPercentage);

                m_RigidbodyRockToFall.MovePosition(currPosition);

                //if falling rock is lower a certain height, enabled falling rock's collider
                if (m_ColliderRockToFall.enabled == false)
                {
                    // The collider is armed once the body is below a world height of 10, so the
                    // rock can only hit things below that height.
                    if (m_RigidbodyRockToFall.position.y < 10f)
                    {
                        m_ColliderRockToFall.enabled = true;
                    }
                }

                yield return null;
            }

            m_Collider_Grounded.enabled = true;
            m_ColliderRockToFall.gameObject.SetActive(false);

            m_SpriteComponent_Grounded.sprite = mSprite_Landed;
            if (_Shadow_OnOff != null)
            {
                _Shadow_OnOff.SetActive(false);
            }
            m_SpriteComponent_Grounded.color = Color.clear;
            // The landed effect is sorted against the grounded sprite at priority 1.
            mVFXObject_Landed = VfxManager.Get.PlayInWorld(mVFX_Landed, VfxManager.Flags.NoAutoKill, m_SpriteComponent_Grounded.transform.position);
            RalleLio.SortProxy sortProxy = mVFXObject_Landed.Vfx.GetComponent<RalleLio.SortProxy>();
            sortProxy.sortWithObj = m_SpriteComponent_Grounded.gameObject;
            sortProxy.sortWithPriority = 1;

            RCGAudio.instance.PlayOneShot(_sfx_Landed);

            // The callback runs before the pickup is enabled, so a RemoveRock made from inside it
            // takes the in-air branch.
            if (OnRockDropLanded != null)
                OnRockDropLanded(this);

            //enable pickup
            m_RockPickupLocation.SetActive(true);
        }

        #region IAttacking

        /// <summary>
        /// Always reports true, and assignments are discarded.
        /// </summary>
        public bool Unblockable { get => true; set { } }

        /// <summary>
        /// Returns the damage info for the falling rock.
        /// </summary>
        public DamageInfo GetDamageInfo(Transform inTransform)
        {
            // Stamps this rock as the attacker on every request, then returns the serialized
            // damage info.
            m_DamageInfo.Attacker = this;
            return m_DamageInfo;
        }

        /// <summary>
        /// GameObject of this attack.
        /// </summary>
        public GameObject GetGameObject()
        {
            return myGameObject;
        }

        /// <summary>
        /// Called after this attack causes damage to your IDamageable.
        /// </summary>
        /// <param name="victim"></param>
        public void HitSomething(IDamageable victim, DamageInfo damageInfo)
        {

        }

        /// <summary>
        /// Called after this attack kills your IDamageable.
        /// </summary>
        /// <param name="victim"></param>
        public void KilledSomething(IDamageable victim, DamageInfo damageInfo)
        {

        }

        /// <summary>
        /// Called after this attack hit a victim who is blocking.
        /// </summary>
        /// <param name="victim"></param>
        public void HitBlockingVictim(IDamageable victim, DamageInfo damageInfo)
        {
        }

        public bool CheckZPosition => false;

        public int HitId
        {
            // Asks UniqueHitId on every read, and assigned values are discarded.
            get { return UniqueHitId.GetId(); }
            set { }
        }

        public GameObject HitVfx()
        {
            return null;
        }

        #endregion

        public bool IsOn()
        {
            // Uses activeInHierarchy, so this is also false when a parent is inactive.
            return myGameObject.activeInHierarchy;
        }
    }

}
