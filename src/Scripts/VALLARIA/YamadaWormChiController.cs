/*
 * Moves a worm hazard in the horizontal plane from a start point toward a randomly chosen living
 * player, and blows up its whole trail when any point on it touches a player. StartWormChi picks
 * the target, spawns the head effect and sets m_bActive. While that flag is set, Update calls
 * MoveWormChiHead every frame, which drops a detector object each time the head has covered
 * TrailNodeSpacing. Detectors are kept in spawn order, and their PlayerDetected events start the
 * Explode coroutine from the reporting detector's index. Explode bursts the head, clears
 * m_bActive, detonates detectors outward in rings, then destroys the rest and tells the
 * YamadaEntity the attack has ended.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;

namespace VALLARIA
{
    public class YamadaWormChiController : MonoBehaviour
    {
        [BoxGroup("Worm Chi General Settings")]
        public float WormChiSpeed = 5f;

        /// <summary>
        /// Scales only the world Z part of each step after its length is set, so a pure Z step of
        /// 0.1 becomes 0.07 with the default.
        /// </summary>
        [BoxGroup("Worm Chi General Settings")]
        public float WormChiZSpeedMultiplier = 0.7f;

        /// <summary>
        /// Compared with Random.value each frame: a roll below this steers at the target, and
        /// otherwise the last direction is kept.
        /// </summary>
        [BoxGroup("Worm Chi General Settings")]
        public float WormChiAccuracy = 0.5f;

        [BoxGroup("Worm Chi General Settings")]
        public int WormChiMaxLength = 20;

        [BoxGroup("Worm Chi General Settings")]
        public LayerMask WormChiDetectionLayers;

        [BoxGroup("Prefabs")]
        public YamadaWormChiHandler WormChiTrail;

        [BoxGroup("Prefabs")]
        public GameObject WormChiExplosion;

        [BoxGroup("Prefabs")]
        public YamadaWormChiDetector WormChiDetector;

        [BoxGroup("Worm Chi Head")]
        public int HeadDamageToPLayer = 20;

        /// <summary>
        /// Raised to at least 0.1 wherever it is read.
        /// </summary>
        [BoxGroup("Worm Chi Segments")]
        public float TrailNodeSpacing = 0.5f;

        [BoxGroup("Worm Chi Segments")]
        public float TrailNodeRadius = 0.5f;

        [BoxGroup("Worm Chi Segments")]
        public float TrailSpeedVariance = 0.25f;

        /// <summary>
        /// Each frame the direction is turned about the vertical axis by a random angle within plus
        /// or minus this many degrees.
        /// </summary>
        [BoxGroup("Worm Chi Segments")]
        public float TailSegmentJitterAngle = 8f;

        [BoxGroup("Worm Chi Explosion")]
        public int ExplosionDamageToPlayer = 20;

        [BoxGroup("Worm Chi Explosion")]
        public float ExplosionSequenceDelay = 0.1f;

        /// <summary>
        /// The live head created by StartWormChi. It is nulled when the head bursts, which makes
        /// MoveWormChiHead do nothing.
        /// </summary>
        YamadaWormChiHandler m_WormChiTrail;
        Player m_TargetPlayer;

        bool m_bActive;
        float m_fTailSpawnTime;
        /// <summary>
        /// Distance left before the next detector is dropped; it counts down by each step's length.
        /// </summary>
        float m_LengthSinceLastNode;
        int m_iTailCount;
        YamadaEntity _yamadaEntity;

        /// <summary>
        /// Held in spawn order, so index 0 is the oldest, farthest back on the trail, and the last
        /// is nearest the head. Explode relies on this order.
        /// </summary>
        List<YamadaWormChiDetector> m_WormChiDetectors = new List<YamadaWormChiDetector>();
        /// <summary>
        /// A new id is taken on each StartWormChi and stamped on every explosion of that run.
        /// </summary>
        private int currentHitID = -1;

        /// <summary>
        /// Stored before jitter is applied, so jitter does not pile up across frames.
        /// </summary>
        Vector3 m_vLastDir;

        // Start is called before the first frame update
        void Start()
        {
            // Looked up once. It is used as the head's sort target and told when the attack ends,
            // and it may be null.
            _yamadaEntity = FindObjectOfType<YamadaEntity>();
        }

        // Update is called once per frame
        void Update()
        {
            if (!m_bActive)
            {
                return;
            }

            MoveWormChiHead();
        }

        public void StartWormChi(Vector3 Pos_, int Phase_)
        {
            // Without a living target the worm is neither spawned nor activated.
            m_TargetPlayer = GetRandomActivePlayer();
            if (!m_TargetPlayer)
            {
                return;
            }
            currentHitID = UniqueHitId.GetId();
            if (WormChiTrail)
            {
                var vfx = quaveLia.VfxManager.Get.PlayInWorld(
                    WormChiTrail.gameObject,
                    quaveLia.VfxManager.Flags.NoAutoKill,
                    Pos_);

                // The spawned instance's handler becomes the head that MoveWormChiHead moves.
                m_WormChiTrail = vfx.Vfx.GetComponent<YamadaWormChiHandler>();
                if (m_WormChiTrail)
                {
                    var sortProxy = m_WormChiTrail.GetComponent<RalleLio.SortProxy>();
                    if (sortProxy)
                    {
                        sortProxy.sortWithObj = _yamadaEntity
                            ? _yamadaEntity.gameObject
                            : null;
                    }
                }
            }

            // Used as the heading whenever the first accuracy roll fails.
            m_vLastDir = (m_TargetPlayer.transform.position -Pos_).normalized;

            // The first detector is dropped after one full spacing.
            m_LengthSinceLastNode = Mathf.Max(TrailNodeSpacing, 0.1f);
            m_fTailSpawnTime = WormChiSpeed;

            m_bActive = true;
        }

        void MoveWormChiHead()
        {
            if (m_WormChiTrail == null)
            {
                return;
            }

            Vector3 startPos, newPosition;
            startPos = m_WormChiTrail.transform.position;

            Vector3 dir = ((Random.value < WormChiAccuracy) ? (m_TargetPlayer.transform.position -startPos) : m_vLastDir);
            // Flattening keeps the head at its start height.
            dir.y = 0;

            m_vLastDir = dir;

            dir = Quaternion.Euler(
                    0f,
                    Random.Range(-TailSegmentJitterAngle, TailSegmentJitterAngle),
                    0f) * dir;

            dir = dir.normalized;

            dir *= (WormChiSpeed + Random.Range(0f, TrailSpeedVariance));

            // The step is WormChiSpeed times deltaTime, capped at the varied speed. For example,
            // at speed 5 and deltaTime 0.02 the step is 0.1, well under the cap of at least 5.
            dir = Vector3.ClampMagnitude(dir.normalized * WormChiSpeed * Time.deltaTime, dir.magnitude);

            dir.z *= WormChiZSpeedMultiplier;

            newPosition = startPos + dir;

            m_WormChiTrail.transform.position = newPosition;

            // The length after Z scaling is counted, so Z-heavy travel drops detectors at shorter
            // world spacing.
            m_LengthSinceLastNode -= dir.magnitude;

            // The counter must go below zero. With 0.1 steps and 0.5 spacing, a detector appears
            // after about five or six frames.
            if (m_LengthSinceLastNode < 0f && WormChiDetector != null)
            {
                YamadaWormChiDetector detectorObject = Instantiate(WormChiDetector, newPosition, Quaternion.identity);
                detectorObject.transform.parent = transform;
                // Each detector reports players back into this controller.
                detectorObject.PlayerDetected += PlayerDetectedHandler;
                m_WormChiDetectors.Add(detectorObject);

                m_LengthSinceLastNode = Mathf.Max(TrailNodeSpacing, 0.1f);
            }
        }

        void PlayerDetectedHandler(YamadaWormChiDetector sender, Player player)
        {
            if (m_bActive && sender != null && player != null)
            {
                // The detonation rings are centred on this index.
                int startingIndex = m_WormChiDetectors.IndexOf(sender);
                StartCoroutine(Explode(startingIndex));
            }
        }

        //Each explosion deals the worm chi's damage, under its one hit
        void SetExplosionDamage(Hazard haz)
        {
            if (haz)
            {
                haz.GetDamageInfo(null).DamageAmount = ExplosionDamageToPlayer;
                haz.HitId = currentHitID;
            }
        }

        IEnumerator Explode(int startingIndex)
        {
            // The head bursts first. Clearing m_bActive before any yield stops movement and makes
            // later detector reports and BurstWormChi calls do nothing.
            if (m_bActive)
            {
                //Send head first
                if (m_WormChiTrail)
                {
                    var vfx = quaveLia.VfxManager.Get.PlayInWorld(WormChiExplosion,
                        quaveLia.VfxManager.Flags.None,
                        m_WormChiTrail.transform.position);

                    m_WormChiTrail.Burst();

                    m_WormChiTrail = null;
                }

                m_bActive = false;

                //Detonate from the calling detector outwards to all the others
                for (int i = 0; i < m_WormChiDetectors.Count; ++i)
                {
                    // The starting detector is only destroyed here when an explosion prefab is
                    // set; otherwise the cleanup below removes it.
                    if (i == 0)
                    {
                        //Just destroy the caller
                        if (WormChiExplosion)
                        {
                            var vfx = quaveLia.VfxManager.Get.PlayInWorld(
                                WormChiExplosion,
                                quaveLia.VfxManager.Flags.None,
                                m_WormChiDetectors[startingIndex].transform.position);

                            var haz = vfx.Vfx.GetComponent<Hazard>();
                            SetExplosionDamage(haz);

                            m_WormChiDetectors[startingIndex].PlayerDetected -= PlayerDetectedHandler;
                            Destroy(m_WormChiDetectors[startingIndex].gameObject);
                        }
                    }
                    else
                    {
                        int next = startingIndex + i;
                        int prev = startingIndex - i;
                        if (next >= m_WormChiDetectors.Count && prev < 0)
                        {
                            break;
                        }

                        if (next < m_WormChiDetectors.Count)
                        {
                            if (WormChiExplosion)
                            {
                                var vfx = quaveLia.VfxManager.Get.PlayInWorld(
                                    WormChiExplosion,
                                    quaveLia.VfxManager.Flags.None,
                                    m_WormChiDetectors[next].transform.position);

                                var haz = vfx.Vfx.GetComponent<Hazard>();
                                SetExplosionDamage(haz);
                            }

                            // Destroyed Unity objects compare equal to null, so entries already
                            // removed are skipped.
                            if (m_WormChiDetectors[next] != null)
                            {
                                m_WormChiDetectors[next].PlayerDetected -= PlayerDetectedHandler;
                                Destroy(m_WormChiDetectors[next].gameObject);
                            }
                        }

                        if (prev >= 0)
                        {
                            if (WormChiExplosion)
                            {
                                var vfx = quaveLia.VfxManager.Get.PlayInWorld(
                                    WormChiExplosion,
                                    quaveLia.VfxManager.Flags.None,
                                    m_WormChiDetectors[prev].transform.position);

                                var haz = vfx.Vfx.GetComponent<Hazard>();
                                SetExplosionDamage(haz);
                            }

                            if (m_WormChiDetectors[prev] != null)
                            {
                                m_WormChiDetectors[prev].PlayerDetected -= PlayerDetectedHandler;
                                Destroy(m_WormChiDetectors[prev].gameObject);
                            }
                        }

                        // No wait follows i=0, so the starting detector and its two neighbours go
                        // off in the same frame.
                        yield return new WaitForSeconds(ExplosionSequenceDelay);
                    }
                }
            }

            //Clean up the trail
            for (int i = 0; i < m_WormChiDetectors.Count; ++i)
            {
                if (m_WormChiDetectors[i] != null)
                {
                    Destroy(m_WormChiDetectors[i].gameObject);
                }
            }

            m_WormChiDetectors.Clear();
            if(_yamadaEntity)
            {
                // Hands control back to the entity once every ring has finished.
                _yamadaEntity.ChangeStateToYamadaWormChiEnd();
            }
        }

        void CleanupWormChi()
        {

        }

        public void BurstWormChi()
        {
            //Immediately blow the worm chi up from the trail back so it doesn't hit anyone
            if (m_bActive)
            {
                // Starts at the newest detector, nearest the head. With no detectors the ring loop
                // does not run, and only the head bursts.
                StartCoroutine(Explode(m_WormChiDetectors.Count - 1));
            }
        }

        public bool IsActive()
        {
            return m_bActive;
        }

        public Player GetRandomActivePlayer()
        {
            // Returns null before players are loaded, so StartWormChi aborts.
            if (!PlayerManager.Instance.PlayersLoaded)
            {
                return null;
            }
            Player[] t_Players = PlayerManager.Instance.Players;
            int playerSelected = Random.Range(0, t_Players.Length);

            // A null or dead pick is replaced by slot 0, or by slot 1 when slot 0 was the pick.
            // For example, with four players and slot 2 dead, players[0] is returned.
            return t_Players[(t_Players[playerSelected] == null || t_Players[playerSelected].IsDead) ? ((playerSelected == 0) ? 1 : 0) : playerSelected];
        }
    }
}
