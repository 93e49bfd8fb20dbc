/*
 * Spawns a crusher visual as a child, mirrors it for the right side, and acts as the attacker
 * whose damage info changes from a harmless push while rising to full slam damage after
 * SetSlamDamage. Awake sets up the rising values, and GetDamageInfo stamps this handler as the
 * attacker on every request. The hit callbacks do nothing. HitId is created once, so every hit
 * from this handler shares it.
 */
using UnityEngine;

namespace VALLARIA
{
    public class YamadaMatterCrusherHandler : MonoBehaviour, IAttacking
    {
        public Vector3 m_vOrigin { get; set; }

        public enum eMatterCrusherSide
        {
            Left,
            Right
        }

        [NaughtyAttributes.BoxGroup("General Settings")]
        public eMatterCrusherSide MatterCrusherSide;

        [NaughtyAttributes.BoxGroup("General Settings")]
        public GameObject _MatterCrusherPrefab;

        [NaughtyAttributes.BoxGroup("Damage Settings")]
        public int SlamDamage = 10;

        [NaughtyAttributes.BoxGroup("Damage Settings")]
        public ReactionType StandHitReaction = ReactionType.Slammed;
        [NaughtyAttributes.BoxGroup("Damage Settings")]
        public ReactionType AirHitReaction = ReactionType.Slammed;
        [NaughtyAttributes.BoxGroup("Damage Settings")]
        public ReactionType GroundedHitReaction = ReactionType.Slammed;

        [SerializeField]
        [NaughtyAttributes.BoxGroup("Damage Settings")]
        private DamageInfo m_DamageInfo;

        YamadaMatterCrusherController m_MatterCrusherController;

        GameObject m_MatterCrusherObject;

        void Awake()
        {
            HitId = UniqueHitId.GetId();

            // Needs a scene object named YamadaMatterCrusher; if Find returns null, this line
            // throws.
            m_MatterCrusherController = GameObject.Find("YamadaMatterCrusher").gameObject.GetComponent<YamadaMatterCrusherController>();

            m_MatterCrusherObject = Instantiate(_MatterCrusherPrefab, transform.position, Quaternion.identity) as GameObject;
            m_MatterCrusherObject.transform.SetParent(gameObject.transform);

            var matterCrusherSortProxy = m_MatterCrusherObject.GetComponent<RalleLio.SortProxy>();
            if (matterCrusherSortProxy)
                matterCrusherSortProxy.sortWithObj = gameObject;

            // we need to flip around when it is the right
            if (MatterCrusherSide == eMatterCrusherSide.Right)
            {
                // A 180-degree yaw mirrors the spawned crusher for the right-hand side.
                m_MatterCrusherObject.transform.localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
            }

            // Rising values: no damage, a Normal reaction and a sideways push of 10 in every
            // stance.
            m_DamageInfo.DamageAmount = 0; // No Damage as it rises
            m_DamageInfo.StandReaction.ReactionType = ReactionType.Normal;
            m_DamageInfo.StandReaction.PushImpulse.x = 10.0f;
            m_DamageInfo.InAirReaction.ReactionType = ReactionType.Normal;
            m_DamageInfo.InAirReaction.PushImpulse.x = 10.0f;
            m_DamageInfo.GroundedReaction.ReactionType = ReactionType.Normal;
            m_DamageInfo.GroundedReaction.PushImpulse.x = 10.0f;

            m_vOrigin = transform.position;
        }

        /// <summary>
        /// Switches to the slam values: SlamDamage, the configured reactions and no push. Only
        /// Awake sets the rising values, so nothing here switches back.
        /// </summary>
        public void SetSlamDamage()
        {
            m_DamageInfo.DamageAmount = SlamDamage;
            m_DamageInfo.StandReaction.ReactionType = StandHitReaction;
            m_DamageInfo.StandReaction.PushImpulse.x = 0f;
            m_DamageInfo.InAirReaction.ReactionType = AirHitReaction;
            m_DamageInfo.InAirReaction.PushImpulse.x = 0f;
            m_DamageInfo.GroundedReaction.ReactionType = GroundedHitReaction;
            m_DamageInfo.GroundedReaction.PushImpulse.x = 0f;
        }

        void Update()
        {

        }

        void OnEnable()
        {

        }

        void OnDestroy()
        {
            // Destroys the spawned crusher explicitly along with the handler.
            Destroy(m_MatterCrusherObject);
        }

        public DamageInfo GetDamageInfo(Transform _victim)
        {
            m_DamageInfo.Attacker = this;
            return m_DamageInfo;
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public void HitBlockingVictim(IDamageable victim, DamageInfo damageInfo)
        {

        }

        public void HitSomething(IDamageable victim, DamageInfo damageInfo)
        {

        }

        public GameObject HitVfx()
        {
            return null;
        }

        public void KilledSomething(IDamageable victim, DamageInfo damageInfo)
        {

        }

        public bool Unblockable
        {
            get { return true; }
            // The setter ignores assignments, so this handler always reports itself as
            // unblockable.
            set { }
        }

        public bool CheckZPosition
        {
            get { return true; }
        }

        /// <summary>
        /// Unique ID which says that YOU Hit only ONE OF Their body parts
        /// TODONT: Don`t Create the ID, new ID means that YOU Hit a separate body part and therefore Extra damage
        /// </summary> 
        public int HitId { get; set; }
    }
}
