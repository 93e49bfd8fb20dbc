/*
 * Runs one needle-thread pattern. StartShooting picks a group of stitch data, and the needles fire
 * one at a time: each is positioned from its entry and launched when the previous one reports
 * ReadyToSetOnFire. After the last needle arrives, WaitThenSetOnFire fades the trail colors along
 * a gradient, then sets every needle on fire, burns them away, resets them, deactivates this
 * object and calls the end callback. SaveDataToIndex and LoadDataToIndex copy needle transforms to
 * and from a stored group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RalleLio;
using UnityEngine;
using UnityEngine.Serialization;
using VALLARIA;

namespace VALLARIA
{
    public class NeedleStichsController : MonoBehaviour
    {
        [System.Serializable]
        public class GroupOfStichBulletPositionAndRotation
        {
            public SingleStichBulletData[] mSitchData;
        }

        [System.Serializable]
        public class SingleStichBulletData
        {
            /// <summary>
            /// Local position, Z rotation in degrees and travel distance applied to one needle
            /// before it shoots.
            /// </summary>
            public Vector2 m_vec2_Position;
            public float m_fRotationZ;
            public float m_fDistanceToMove;
        }

        [Header("Settings")]
        public Gradient mGradientBeforeDisburse;

        [SerializeField]
        [Header("SFX")]
        [FMODUnity.EventRef]
        public string sfx_thread_burnAway;

        [SerializeField]
        private GroupOfStichBulletPositionAndRotation[] m_GroupOfSingleStichData;

        /// <summary>
        /// Seconds spent fading the trail colors after the last needle stops.
        /// </summary>
        [SerializeField]
        float m_fWaitSecondsBeforeSetOnFire = 3;
        [SerializeField]
        private float m_fSetOnFireDuration = 5;
        [SerializeField]
        private float m_fBurnAwayDuration = 1f;

        [SerializeField]
        private SeamstressThreadDamageInfo _DamageInfo;

        [Header("ChildObjects")]
        [SerializeField]
        NeedleStichBullet[] allNeedleStichbullet;

        System.Action m_ActionEndOfFire;
        /// <summary>
        /// Group chosen by the last StartShooting call.
        /// </summary>
        int m_IndexDataToSet;
        /// <summary>
        /// Counts the needles that have reached ReadyToSetOnFire, which is also the index of the
        /// next needle to fire.
        /// </summary>
        int m_finishShooting;

        /// <summary>
        /// Optional callback that receives the index of each needle as it starts; every
        /// StartShooting call replaces it, even with null.
        /// </summary>
        System.Action<int> OnStartShooting;
        List<ParticleSystem> allParticleSystemBeforeDisburse = new List<ParticleSystem>();
        /// <summary>
        /// Gradient and key arrays reused on every frame by SetParticleSystemTrailGradiantColor.
        /// </summary>
        Gradient gradient = new Gradient();
        GradientColorKey[] gradientColorKey = new GradientColorKey[2];
        GradientAlphaKey[] gradientAlphaKey = new GradientAlphaKey[2];

        public NeedleStichBullet[] GetAllNeedleStichBullet()
        {
            return allNeedleStichbullet;
        }

        /// <summary>
        /// Subscribes to every needle's state changes; the whole firing chain after the first
        /// needle depends on these listeners.
        /// </summary>
        public void Awake()
        {
            for (int i = 0; i < allNeedleStichbullet.Length; i++)
            {
                allNeedleStichbullet[i].m_Action_StateChange.AddListener(StateChangeOfBullet_Callback);
            }
        }

        public void Start()
        {
        }
        /// <summary>
        /// When bFireRandom is false, an out-of-range index is logged and clamped: with 3 groups,
        /// -1 becomes 0 and 7 becomes 2. When it is true, Random.Range with an int maximum picks 0
        /// to Length - 1. An empty group array logs and returns before anything is reset or fired.
        /// </summary>
        public void StartShooting(Action inAction_End = null, bool bFireRandom=false, int nIndexToShoot=0, System.Action<int> OnStartShooting = null)
        {

            this.OnStartShooting = OnStartShooting;
            if (m_GroupOfSingleStichData.Length <= 0)
            {
                Debug.LogError("There are nothing inside the m_GroupOfSingleStichData. please set in Inspector");
                return;
            }

            if (!bFireRandom)
            {
                if (nIndexToShoot < 0)
                {
                    Debug.LogErrorFormat("Trying to shoot a negative Index setting it to 0\nIndexToShoot = {0}", nIndexToShoot);
                    nIndexToShoot = 0;
                }
                else if (nIndexToShoot >= m_GroupOfSingleStichData.Length)
                {
                    Debug.LogErrorFormat("Trying to shoot a index that doesn't exist set to max\nIndexToShoot = {0}\nm_GroupOfSingleStichData.Length = {1}", nIndexToShoot, m_GroupOfSingleStichData.Length);
                    nIndexToShoot = m_GroupOfSingleStichData.Length - 1;
                }
            }
            else
            {
                nIndexToShoot = UnityEngine.Random.Range(0, m_GroupOfSingleStichData.Length);
            }

            m_IndexDataToSet = nIndexToShoot;
            Debug.Log("Attempting to shoot NeedleStich index " + m_IndexDataToSet);
            // Activated here because the end of WaitThenSetOnFire deactivates it.
            gameObject.SetActive(true);
            m_finishShooting = 0;
            m_ActionEndOfFire = inAction_End;
            // Only the first needle fires here; the rest follow from StateChangeOfBullet_Callback.
            SetAndShoot(m_IndexDataToSet, m_finishShooting);
        }

        /// <summary>
        /// Places needle nIndexStichToShoot from its entry in group nIndexDataGroup and starts its
        /// warning. An index past either array is caught and logged with no needle fired, and the
        /// method returns true in every case.
        /// </summary>
        public bool SetAndShoot(int nIndexDataGroup, int nIndexStichToShoot)
        {
            try
            {
                SingleStichBulletData mData = m_GroupOfSingleStichData[nIndexDataGroup].mSitchData[nIndexStichToShoot];
                NeedleStichBullet mNeedle = allNeedleStichbullet[nIndexStichToShoot];
                Transform mTransform_Needle = mNeedle.transform;
                mTransform_Needle.localPosition = mData.m_vec2_Position;
                mTransform_Needle.localRotation = Quaternion.Euler(0, 0, mData.m_fRotationZ);
                mNeedle.m_fDistanceToMove = mData.m_fDistanceToMove;
                mNeedle.ShootStichBullet();
                if (OnStartShooting != null)
                {
                    OnStartShooting.Invoke(nIndexStichToShoot);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            return true;
        }

        /// <summary>
        /// Reacts only to ReadyToSetOnFire. With 5 needles, the first four arrivals fire needles 1
        /// to 4, and the fifth brings the count to 5 and starts the fire sequence.
        /// </summary>
        public void StateChangeOfBullet_Callback(NeedleStichBullet.State inState)
        {
            if (inState != NeedleStichBullet.State.ReadyToSetOnFire)
            {
                return;
            }

            m_finishShooting++;
            if ( m_finishShooting < allNeedleStichbullet.Length )
            {
                SetAndShoot( m_IndexDataToSet, m_finishShooting);
            }
            else
            {
                StartCoroutine(WaitThenSetOnFire());
            }
        }

        /// <summary>
        /// Particle systems are collected first, while each needle's paused projectile effect still
        /// exists, because SetOnFire kills those effects. With a wait of 3 seconds, Curtime gains a
        /// third of deltaTime each frame, so the color loop runs about 180 frames at 60 fps. Only
        /// the color changes, since both alpha keys stay at 1.
        /// </summary>
        IEnumerator WaitThenSetOnFire()
        {
            GetAllParticleSystem();
            gradientColorKey[0] = new GradientColorKey(Color.white, 0f);
            gradientColorKey[1] = new GradientColorKey(Color.white, 1f);
            gradientAlphaKey[0] = new GradientAlphaKey(1f, 0f);
            gradientAlphaKey[1] = new GradientAlphaKey(1f, 1f);
            float fSpeed = 1f / m_fWaitSecondsBeforeSetOnFire;
            float Curtime = 0f;
            Color mCurrentColor = mGradientBeforeDisburse.Evaluate(Curtime);
            SetParticleSystemTrailGradiantColor(mCurrentColor);
            yield return null;
            while (Curtime <= 1f)
            {
                Curtime += fSpeed * Time.deltaTime;
                mCurrentColor = mGradientBeforeDisburse.Evaluate(Curtime);
                SetParticleSystemTrailGradiantColor(mCurrentColor);
                yield return null;
            }
            // Trails are set back to white once the fade ends, before the needles burn.
            SetParticleSystemTrailGradiantColor(Color.white);

            // Played at the world origin rather than at any needle.
            RCGAudio.instance.PlayOneShot(sfx_thread_burnAway,Vector3.zero);
            for (int i = 0; i < allNeedleStichbullet.Length; i++)
            {
                allNeedleStichbullet[i].SetOnFire();
            }
            yield return new WaitForSeconds(m_fSetOnFireDuration);
            for (int i = 0; i < allNeedleStichbullet.Length; i++)
            {
                allNeedleStichbullet[i].SetBurnAway();
            }
            yield return new WaitForSeconds(m_fBurnAwayDuration);
            for (int i = 0; i < allNeedleStichbullet.Length; i++)
            {
                // ReadyToShoot leaves each thread white, its movable part at the origin and its
                // collision object off before the next StartShooting.
                allNeedleStichbullet[i].SetToDefault();
            }

            gameObject.SetActive(false);

            if (m_ActionEndOfFire != null)
            {
                m_ActionEndOfFire.Invoke();
            }
        }

        private void GetAllParticleSystem()
        {
            allParticleSystemBeforeDisburse.Clear();
            for (int i = 0; i < allNeedleStichbullet.Length; i++)
            {
                allParticleSystemBeforeDisburse.AddRange( allNeedleStichbullet[i].GetParticleSystems() );
            }
        }

        /// <summary>
        /// Both color keys get the same color, so each trail is one solid color over its lifetime;
        /// the same Gradient instance is assigned to every trail module.
        /// </summary>
        private void SetParticleSystemTrailGradiantColor( Color inColor )
        {
            gradientColorKey[0].color = inColor;
            gradientColorKey[1].color = inColor;
            for ( int i=0; i < allParticleSystemBeforeDisburse.Count; i++ )
            {
                // TrailModule is a handle onto the system, so assigning through this local copy
                // changes the particle system itself.
                ParticleSystem.TrailModule tM = allParticleSystemBeforeDisburse[i].trails;
                gradient.SetKeys(gradientColorKey, gradientAlphaKey);
                tM.colorOverLifetime = gradient;
            }
        }

        /// <summary>
        /// Writes the current local position, Z rotation and travel distance of each needle into
        /// group nIndex, which must hold at least 5 entries. Rotation is read from eulerAngles, so
        /// it is stored as 0 to 360 degrees: a needle at -30 saves as 330.
        /// </summary>
        public bool SaveDataToIndex(int nIndex)
        {

            if (nIndex < 0)
            {
                Debug.LogErrorFormat("SaveDataToIndex out of range 0\nIndex = {0}", nIndex);
                return false;
            }

            if (nIndex >= m_GroupOfSingleStichData.Length)
            {
                Debug.LogErrorFormat("SaveDataToIndex out of range max\nIndex = {0}\nm_GroupOfSingleStichData.Length = {1}", nIndex, m_GroupOfSingleStichData.Length);
                return false;
            }

            if (m_GroupOfSingleStichData[nIndex].mSitchData.Length < 5)
            {
                Debug.LogErrorFormat("m_GroupOfSingleStichData is not size 5\nIndex = {0}\nm_GroupOfSingleStichData.Length = {1}\nm_GroupOfSingleStichData[nIndex].mSitchData.Length = {2}", nIndex, m_GroupOfSingleStichData.Length, m_GroupOfSingleStichData[nIndex].mSitchData.Length);
                return false;
            }


            for (int i = 0; i < allNeedleStichbullet.Length; i++)
            {
                Transform mTransform_Needle = allNeedleStichbullet[i].transform;
                NeedleStichBullet mNeedle = allNeedleStichbullet[i];
                SingleStichBulletData mData = m_GroupOfSingleStichData[nIndex].mSitchData[i];
                mData.m_vec2_Position = mTransform_Needle.localPosition;
                mData.m_fRotationZ = mTransform_Needle.localRotation.eulerAngles.z;
                mData.m_fDistanceToMove = mNeedle.m_fDistanceToMove;
            }
            return true;
        }

        /// <summary>
        /// Applies group nIndex to every needle's transform and travel distance without firing,
        /// using the same index and size checks as SaveDataToIndex.
        /// </summary>
        public bool LoadDataToIndex(int nIndex)
        {

            if (nIndex < 0)
            {
                Debug.LogErrorFormat("SaveDataToIndex out of range 0\nIndex = {0}", nIndex);
                return false;
            }

            if (nIndex >= m_GroupOfSingleStichData.Length)
            {
                Debug.LogErrorFormat("SaveDataToIndex out of range max\nIndex = {0}\nm_GroupOfSingleStichData.Length = {1}", nIndex, m_GroupOfSingleStichData.Length);
                return false;
            }

            if (m_GroupOfSingleStichData[nIndex].mSitchData.Length < 5)
            {
                Debug.LogErrorFormat("m_GroupOfSingleStichData is not size 5\nIndex = {0}\nm_GroupOfSingleStichData.Length = {1}\nm_GroupOfSingleStichData[nIndex].mSitchData.Length = {2}", nIndex, m_GroupOfSingleStichData.Length, m_GroupOfSingleStichData[nIndex].mSitchData.Length);
                return false;
            }


            for (int i = 0; i < allNeedleStichbullet.Length; i++)
            {
                Transform mTransform_Needle = allNeedleStichbullet[i].transform;
                NeedleStichBullet mNeedle = allNeedleStichbullet[i];
                SingleStichBulletData mData = m_GroupOfSingleStichData[nIndex].mSitchData[i];
                mTransform_Needle.localPosition = mData.m_vec2_Position;
                mTransform_Needle.localRotation = Quaternion.Euler(0, 0,  mData.m_fRotationZ);
                mNeedle.m_fDistanceToMove = mData.m_fDistanceToMove;
            }
            return true;
        }
    }
}
