/*
 * Drives a two-sided crusher attack aimed at living players: StartMatterCrusher spawns a left and
 * a right crusher on either side of each target, and SlamMatterCrusher switches Update into the
 * Slam state, which drives each pair toward its target's x position. The calls are meant to run in
 * order, Start then Slam, since Update moves nothing until Start sets m_bActive and the state is
 * Slam. When a pair meets, both halves are destroyed and a hit effect is spawned at the meeting
 * point. Phase 2 can add a second pair for the second player slot.
 */
using UnityEngine;

namespace VALLARIA
{
    public class YamadaMatterCrusherController : MonoBehaviour
    {
        public enum eCrusherState
        {
            Start,
            Slam
        }

        [NaughtyAttributes.BoxGroup("Prefabs")]
        public GameObject MatterCrusherLeftPrefab;
        [NaughtyAttributes.BoxGroup("Prefabs")]
        public GameObject MatterCrusherRightPrefab;
        [NaughtyAttributes.BoxGroup("Prefabs")]
        public GameObject MatterCrusherHitPrefab;

        [NaughtyAttributes.BoxGroup("Matter Crusher General Settings")]
        public float MatterCrusherDistance = 2f;

        [NaughtyAttributes.BoxGroup("Matter Crusher General Settings")]
        public float MatterCrusherSlamSpeed = 1f;

        /// <summary>
        /// A null m_TargetPlayer2 is what tells Update that no second pair exists.
        /// </summary>
        Player m_TargetPlayer1;
        Player m_TargetPlayer2;


        YamadaMatterCrusherHandler m_MatterCrusher1Left;
        YamadaMatterCrusherHandler m_MatterCrusher1Right;

        YamadaMatterCrusherHandler m_MatterCrusher2Left;
        YamadaMatterCrusherHandler m_MatterCrusher2Right;

        /// <summary>
        /// The x of each end position is where its pair meets; y has been taken from this
        /// controller.
        /// </summary>
        Vector3 m_vSlamEndPosPlayer1;
        Vector3 m_vSlamEndPosPlayer2;

        /// <summary>
        /// Current closing speed in units per second; it starts at zero on each slam and grows
        /// every frame.
        /// </summary>
        float m_fSlamSpeed = 0f;

        eCrusherState m_CrusherState;

        /// <summary>
        /// Gates Update; it is set by StartMatterCrusher and cleared when the first pair lands.
        /// </summary>
        bool m_bActive = false;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if (!m_bActive)
                return;

            switch (m_CrusherState)
            {
                case eCrusherState.Start:
                    break;
                case eCrusherState.Slam:
                    GameObject obj = null;
                    Vector3 pos = Vector3.zero;
                    bool bFinalDamage = false;

                    // Both halves move by the same step in opposite directions, so with equal
                    // starting distances they reach the end x on the same frame; either one
                    // reaching it is enough to finish the pair.
                    if (m_TargetPlayer1)
                    {
                        pos = m_MatterCrusher1Left.transform.position;
                        pos.x += m_fSlamSpeed * Time.deltaTime;
                        if (pos.x >= m_vSlamEndPosPlayer1.x)
                        {
                            pos.x = m_vSlamEndPosPlayer1.x;
                            bFinalDamage = true;
                        }
                        m_MatterCrusher1Left.transform.position = pos;

                        pos = m_MatterCrusher1Right.transform.position;
                        pos.x -= m_fSlamSpeed * Time.deltaTime;
                        if (pos.x <= m_vSlamEndPosPlayer1.x)
                        {
                            pos.x = m_vSlamEndPosPlayer1.x;
                            bFinalDamage = true;
                        }
                        m_MatterCrusher1Right.transform.position = pos;

                        if (bFinalDamage)
                        {
                            Destroy(m_MatterCrusher1Left.gameObject);
                            Destroy(m_MatterCrusher1Right.gameObject);

                            obj = Instantiate(MatterCrusherHitPrefab, m_vSlamEndPosPlayer1, Quaternion.identity);

                            Destroy(obj, 2f);

                            // Only this branch clears m_bActive, so once the first pair lands,
                            // later frames skip Update and any second pair still in flight stops
                            // moving.
                            m_bActive = false;
                        }
                    }

                    if (m_TargetPlayer2)
                    {
                        // Reset so the first pair's result cannot end the second pair.
                        bFinalDamage = false;
                        pos = m_MatterCrusher2Left.transform.position;
                        pos.x += m_fSlamSpeed * Time.deltaTime;
                        if (pos.x >= m_vSlamEndPosPlayer2.x)
                        {
                            pos.x = m_vSlamEndPosPlayer2.x;
                            bFinalDamage = true;
                        }
                        m_MatterCrusher2Left.transform.position = pos;

                        pos = m_MatterCrusher2Right.transform.position;
                        pos.x -= m_fSlamSpeed * Time.deltaTime;
                        if (pos.x <= m_vSlamEndPosPlayer2.x)
                        {
                            pos.x = m_vSlamEndPosPlayer2.x;
                            bFinalDamage = true;
                        }
                        m_MatterCrusher2Right.transform.position = pos;

                        if (bFinalDamage)
                        {
                            Destroy(m_MatterCrusher2Left.gameObject);
                            Destroy(m_MatterCrusher2Right.gameObject);

                            obj = Instantiate(MatterCrusherHitPrefab, m_vSlamEndPosPlayer2, Quaternion.identity);

                            Destroy(obj, 2f);
                        }
                    }

                    // Speed grows after the move, so the first Slam frame moves nothing. The
                    // factor of 60 makes MatterCrusherSlamSpeed the gain per frame at 60 fps: with
                    // 1, speed rises by about 1 each frame, an acceleration of 60 units per second
                    // squared.
                    m_fSlamSpeed += MatterCrusherSlamSpeed * 60f * Time.deltaTime;
                    break;
            }


        }

        public void StartMatterCrusher(int Phase_)
        {
            // Returns early without activating, leaving the previous state untouched.
            if (!PlayerManager.Instance.PlayersLoaded)
                return;

            m_TargetPlayer1 = null;
            m_TargetPlayer2 = null;

            Player[] players = PlayerManager.Instance.Players;

            // bFirstPlayer is true when slot 0 is empty or dead, and then the crusher targets slot
            // 1 instead.
            bool bFirstPlayer = players[0] == null || players[0].IsDead;

            m_TargetPlayer1 = players[bFirstPlayer ? 1 : 0];

            // position for slam
            Vector3 pos = m_TargetPlayer1.transform.position;
            // The crushers and the meeting point use the controller's height, not the player's.
            pos.y = transform.position.y;

            // With MatterCrusherDistance 2 and a player at x 5, the halves spawn at x 3 and x 7
            // and later meet at x 5.
            GameObject go = Instantiate(MatterCrusherLeftPrefab, pos + Vector3.left * MatterCrusherDistance, Quaternion.identity);
            m_MatterCrusher1Left = go.GetComponent<YamadaMatterCrusherHandler>();
            go = Instantiate(MatterCrusherRightPrefab, pos + Vector3.right * MatterCrusherDistance, Quaternion.identity);
            m_MatterCrusher1Right = go.GetComponent<YamadaMatterCrusherHandler>();
            m_vSlamEndPosPlayer1 = pos;

            // A second pair is added only in phase 2, and only when slot 0 was the first target
            // and slot 1 holds a player.
            if (Phase_ == 2 && !bFirstPlayer && players.Length > 1 && players[1] != null)
            {
                m_TargetPlayer2 = players[1];
                pos = m_TargetPlayer2.transform.position;
                pos.y = transform.position.y;

                go = Instantiate(MatterCrusherLeftPrefab, pos + Vector3.left * MatterCrusherDistance, Quaternion.identity);
                m_MatterCrusher2Left = go.GetComponent<YamadaMatterCrusherHandler>();
                go = Instantiate(MatterCrusherRightPrefab, pos + Vector3.right * MatterCrusherDistance, Quaternion.identity);
                m_MatterCrusher2Right = go.GetComponent<YamadaMatterCrusherHandler>();
                m_vSlamEndPosPlayer2 = pos;
            }

            m_CrusherState = eCrusherState.Start;

            m_bActive = true;
        }

        /// <summary>
        /// The Phase_ argument is not read here; each existing handler is put into its slam-damage
        /// mode before movement starts.
        /// </summary>
        public void SlamMatterCrusher(int Phase_)
        {
            if (m_MatterCrusher1Left)
            {
                m_MatterCrusher1Left.SetSlamDamage();
            }

            if (m_MatterCrusher1Right)
            {
                m_MatterCrusher1Right.SetSlamDamage();
            }

            if (m_MatterCrusher2Left)
            {
                m_MatterCrusher2Left.SetSlamDamage();
            }

            if (m_MatterCrusher2Right)
            {
                m_MatterCrusher2Right.SetSlamDamage();
            }

            m_CrusherState = eCrusherState.Slam;
            m_fSlamSpeed = 0f;
        }
    }
}
