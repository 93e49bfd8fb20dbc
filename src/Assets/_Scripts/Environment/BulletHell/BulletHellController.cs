/*
 * Fires bullet-hell patterns from a pool of reusable bullet objects and switches the muzzle effect
 * and sounds around them. FireBulletHell runs one pattern's groups in order. FireGroup picks a
 * coroutine by the concrete type of each group's pattern component, and each coroutine spawns
 * bullets through GetBullet or CreateBulletToAimAtPlayer, which take a pooled object that is not
 * active. Each group that runs to its end reports twice, once after its last bullet and once after
 * its end delay, and the second report counts the groups down to the finish callback. Aimed shots
 * cycle through the players via GetTarget.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

namespace VALLARIA
{
    public class BulletHellController : MonoBehaviour
    {
		/// <summary>
		/// Instantiated once in Awake as a child of m_FireLocation; only the copy held in
		/// mMuzzleVFX is shown or hidden afterwards.
		/// </summary>
		public GameObject mPrefab_MuzzleVFX;
		GameObject mMuzzleVFX;
        public Transform m_FireLocation;
        public Transform m_FireLocation_NeedleHunter;
        public GameObject m_prefab_Bullets;
        /// <summary>
        /// Pool size: CreatePoolOfBullets makes this many objects, and GetBullet() and
        /// CreateBulletToAimAtPlayer scan indices up to it, so it must match the pool built in
        /// Start.
        /// </summary>
        public int nPoolAmount = 64;
        public int _OverrideSorting = int.MinValue;
        /// <summary>
        /// Sort value handed to the next bullet from getBulletFromLoop, which adds 3 each time;
        /// FireBulletHell resets it to _BulletSorting_Start, so one pattern's bullets get 999,
        /// 1002, 1005 and so on.
        /// </summary>
        int _BulletSorting = 999;
        int _BulletSorting_Start = 999;

        /// <summary>
        /// One entry of mAllPattern: its groups start in order, fWaitForNext seconds apart, and
        /// bPlaySummonSFX decides whether FireBulletsGroup plays a sound before the first group.
        /// </summary>
        [System.Serializable]
        class BulletHellPattern
        {
            public SingleBulletVarGroup[] allBulletGroup;
            public float fWaitForNext = .5f;
            public bool bPlaySummonSFX = true;
        }

        /// <summary>
        /// Holds one pattern component whose concrete subclass decides in FireGroup which firing
        /// coroutine runs and with which settings.
        /// </summary>
        [System.Serializable]
        class SingleBulletVarGroup
        {
            public BulletHellPattern_base m_Pattern;
        }
        [System.Serializable]
        class SingleBulletVar
        {
        }

        /// <summary>
        /// The pool itself; an inactive object is a free slot and an active one is in flight, with
        /// no other bookkeeping.
        /// </summary>
        GameObject[] m_arrayCreated;
        BulletProjectiles[] m_arrayCreatedBulletProjectiles;
        /// <summary>
        /// Both lists are cleared and refilled on every GetTargets call rather than reallocated.
        /// </summary>
        List<Player> _AllTargets = new List<Player>();
        List<Transform> _AllTransformTarget = new List<Transform>();

        /// <summary>
        /// Indexed by the nVersion argument of FireBulletHell.
        /// </summary>
        [SerializeField]
        BulletHellPattern[] mAllPattern;

        /// <summary>
        /// Player transforms rebuilt by GetTargets; may hold zero, one or two entries.
        /// </summary>
        Transform[] m_allTargets;
        /// <summary>
        /// Index of the target GetTarget returned last; -1 makes it pick a random start, and
        /// DelayAndFire resets it to -1 at the start of each run.
        /// </summary>
        int m_delayAndFire_currentTarget = -1;
        /// <summary>
        /// Added to the z of every spawn position and passed on to aimed bullets.
        /// </summary>
        float m_bulletZOffset = 0f;

        /// <summary>
        /// Placed above the first target in DelayAndFire and used as a fixed aim point when a
        /// pattern does not follow its target.
        /// </summary>
        [SerializeField]
        GameObject m_WarningIcon;
        [SerializeField]
        BulletReflectiveController m_BulletReflectiveController;

        [FMODUnity.EventRef]
        [BoxGroup("Sounds_Summon")]
        public string sfx_Summon_Normal;

        [FMODUnity.EventRef]
        [BoxGroup("Sounds_Summon")]
        public string sfx_Summon_5_Projectile;

        [FMODUnity.EventRef]
        [BoxGroup("Sounds_Fire")]
        public string sfx_Fire_Normal;
        
        [FMODUnity.EventRef]
        [BoxGroup("Sounds_Fire")]
        public string sfx_Fire_5_Projectile;
        [FMODUnity.EventRef]
        [BoxGroup("Sounds_Fire")]
        public string sfx_Fire_Snake;


        [FMODUnity.EventRef]
        [BoxGroup("Sounds_Hit_Player")]
        public string sfx_Projectile_HitPlayer_Normal;

        [FMODUnity.EventRef]
        [BoxGroup("Sounds_Hit_Player")]
        public string sfx_Projectile_HitPlayer_5_Projectile;

        [FMODUnity.EventRef]
        [BoxGroup("Sounds_Hit_Ground")]
        public string sfx_Projectile_ImpactGround_Normal;

        [FMODUnity.EventRef]
        [BoxGroup("Sounds_Hit_Ground")]
        public string sfx_Projectile_ImpactGround_5_Projectile;

        [FMODUnity.EventRef]
        [BoxGroup("Sounds_Hit_Ground")]
        public string sfx_Projectile_ImpactGround_Snake;



        /// <summary>
        /// The muzzle effect is created at the fire location with zero local offset and hidden
        /// until a group starts firing.
        /// </summary>
        private void Awake()
		{
			mMuzzleVFX = Instantiate(mPrefab_MuzzleVFX, m_FireLocation, false);
			mMuzzleVFX.transform.localPosition = Vector3.zero;
			SetMuzzle(false);
		}

		/// <summary>
		/// Does nothing when the effect was never created or is already in the requested state.
		/// </summary>
		private void SetMuzzle(bool bEnable)
		{
			if (null == mMuzzleVFX)
				return;

			if (bEnable == true)
			{
				int aBreakpoint = 432;
			}

			if (mMuzzleVFX.activeSelf == bEnable)
				return;

			mMuzzleVFX.SetActive(bEnable);
		}

		// Start is called before the first frame update
		void Start()
        {
            // The pool must exist before any pattern fires, since every spawn path indexes
            // m_arrayCreated.
            CreatePoolOfBullets();
            StartCoroutine(Update_CheckBulletToWall());
        }

        // Update is called once per frame
        void Update()
        {
        }

        IEnumerator Update_CheckBulletToWall()
        {
            yield return null;
            int nCurrentIndex = 0;
        }

        /// <summary>
        /// Builds the pool once: each copy is parented to this controller, deactivated so it counts
        /// as free, flagged with bInit, and parked at the fire location's world position, which
        /// replaces the zero local position set just before.
        /// </summary>
        void CreatePoolOfBullets()
        {
            List<GameObject> aListAllGameObject = new List<GameObject>();
            List<BulletProjectiles> aListBulletProjectiles = new List<BulletProjectiles>();

            for ( int n = 0; n < nPoolAmount; n++)
            {
                GameObject a_go = Instantiate(m_prefab_Bullets);
                var a_bullet = a_go.GetComponent<BulletProjectiles>();

                a_go.transform.SetParent(transform);
                a_go.transform.localPosition = Vector3.zero;
                a_go.SetActive(false);

                a_bullet.bInit = true;
                var a_transform = a_go.GetComponent<Transform>();
                a_transform.position = m_FireLocation.position;
                aListAllGameObject.Add(a_go);
                aListBulletProjectiles.Add(a_bullet);
            }

            m_arrayCreated = aListAllGameObject.ToArray();
            m_arrayCreatedBulletProjectiles = aListBulletProjectiles.ToArray();
        }

        /// <summary>
        /// Rebuilds m_allTargets from PlayerManager on each call, so a player who joins or leaves
        /// is picked up the next time a target is chosen; player one, when present, comes first.
        /// </summary>
        void GetTargets()
        {
            _AllTargets.Clear();
            if(PlayerManager.Instance.PlayerOne != null)
            {
                _AllTargets.Add(PlayerManager.Instance.PlayerOne);
            }
            if (PlayerManager.Instance.PlayerTwo != null)
            {
                _AllTargets.Add(PlayerManager.Instance.PlayerTwo);
            }

            _AllTransformTarget.Clear();
            for(int i = 0; i < _AllTargets.Count; i++)
            {
                _AllTransformTarget.Add(_AllTargets[i].transform);
            }

            m_allTargets = _AllTransformTarget.ToArray();
        }

        /// <summary>
        /// Activates and returns the first free bullet without setting position, velocity or
        /// sounds, which the caller must do; returns null when every pooled bullet is active.
        /// </summary>
        public GameObject GetBullet()
        {
            for (int n = 0; n < nPoolAmount; n++)
            {
                if( m_arrayCreated[n].activeSelf == false)
                {
                    m_arrayCreated[n].SetActive(true);
                    return m_arrayCreated[n];
                }
            }
            return null;
        }

        /// <summary>
        /// Where the next scan starts, one past the bullet handed out last, so successive spawns
        /// walk forward through the pool instead of rechecking low indices.
        /// </summary>
        int nLastBulletIndex = 0;
        /// <summary>
        /// Tries from nLastBulletIndex first and, if nothing from there to the end is free, scans
        /// again from 0; for a 64-bullet pool with the last index at 10, indices 10 to 63 are
        /// tried, then 0 to 63. Returns null only when the whole pool is active.
        /// </summary>
        public GameObject GetBullet(Vector3 position, float fRotationInDegree, float fBulletSpeed)
        {
            GameObject aBullet = null;
            aBullet = getBulletFromLoop(position, fRotationInDegree, fBulletSpeed, nLastBulletIndex);
            if (aBullet == null)
            {
                return getBulletFromLoop(position, fRotationInDegree, fBulletSpeed, 0);
            }
            else
            {
                return aBullet;
            }
        }

        /// <summary>
        /// Spawns one free bullet at the position, moving at fBulletSpeed in the direction given by
        /// fRotationInDegree, with the normal hit sounds and the current group's bounce count.
        /// </summary>
        GameObject getBulletFromLoop(Vector3 position, float fRotationInDegree, float fBulletSpeed, int loopstart = 0)
        {
            Quaternion rotation = Quaternion.Euler(0, fRotationInDegree, 0);
            position.z += m_bulletZOffset;
            for (int n = loopstart; n < m_arrayCreated.Length; n++)
            {
                if (m_arrayCreated[n].activeSelf == false)
                {
                    m_arrayCreated[n].transform.position = position;
                    m_arrayCreated[n].transform.rotation = rotation;

                    var a_bullet = m_arrayCreated[n].GetComponent<BulletProjectiles>();
                    a_bullet.mSFX_WhenHitPlayer = sfx_Projectile_HitPlayer_Normal;
                    a_bullet.mSFX_WhenHitWall = sfx_Projectile_ImpactGround_Normal;
                    a_bullet.m_BounceCountBeforeDestroy = m_HowManyBounceBeforeDestroy;

                    a_bullet.SetAngleInDegree(fRotationInDegree);

                    // The yaw becomes motion in the XY plane: the forward vector of a y-rotation
                    // is (sin a, 0, cos a), and its z is used as minus y, so 0 degrees moves
                    // straight down at (0, -speed, 0) and 90 degrees moves right at (speed, 0, 0).
                    Vector3 velocity = m_arrayCreated[n].transform.forward;
                    velocity = velocity * fBulletSpeed;
                    var rigidbody = m_arrayCreated[n].GetComponent<Rigidbody>();
                    rigidbody.velocity = new Vector3(velocity.x, -velocity.z, 0);
                    // The rotation was only needed to derive the direction; the bullet itself is
                    // left unrotated.
                    m_arrayCreated[n].transform.rotation = Quaternion.identity;
                    m_arrayCreated[n].SetActive(true);

                    a_bullet._OverrideSortValue = _BulletSorting;
                    _BulletSorting += 3;

                    a_bullet.TurnOnVFXBody(true, false);

                    // Can equal the pool length; the next GetBullet then finds nothing from there
                    // and falls back to a scan from 0.
                    nLastBulletIndex = n + 1;
                    return m_arrayCreated[n];
                }
            }
            return null;
        }

        [SerializeField]
        bool bFireAtPlayer = false;
        /// <summary>
        /// Bounce count of the group FireGroup started last, copied into each bullet at spawn.
        /// </summary>
        int m_HowManyBounceBeforeDestroy;

        /// <summary>
        /// Activates the first free bullet at the position and passes it the target, delay, speed
        /// and OnFireAfterDelay_Callback through FireBullet; returns null when the pool is
        /// exhausted. bTurnOnMuzzleVFX chooses between the two hit-sound sets, and the summon sound
        /// plays at once only when a name is given.
        /// </summary>
        public GameObject CreateBulletToAimAtPlayer(Vector3 position, Transform target, float fDelayTime, float fBulletSpeed, 
            bool bTurnOnMuzzleVFX = false, string sfx_toPlayWhenFired = "", string sfx_toPlayWhenSummon = "")
        {
            bFireAtPlayer = true;
            position.z += m_bulletZOffset;
            for (int n = 0; n < nPoolAmount; n++)
            {
                if (m_arrayCreated[n].activeSelf == false)
                {
                    m_arrayCreated[n].transform.position = position;
                    m_arrayCreated[n].SetActive(true);

                    var a_bullet = m_arrayCreated[n].GetComponent<BulletProjectiles>();
                    if (bTurnOnMuzzleVFX)
                    {
                        a_bullet.mSFX_WhenHitPlayer = sfx_Projectile_HitPlayer_5_Projectile;
                        a_bullet.mSFX_WhenHitWall = sfx_Projectile_ImpactGround_5_Projectile;
                    }
                    else
                    {
                        a_bullet.mSFX_WhenHitPlayer = sfx_Projectile_HitPlayer_Normal;
                        a_bullet.mSFX_WhenHitWall = sfx_Projectile_ImpactGround_Snake;
                    }
                    a_bullet.m_BounceCountBeforeDestroy = m_HowManyBounceBeforeDestroy;

                    if (!string.IsNullOrEmpty(sfx_toPlayWhenSummon))
                    {
                        RCGAudio.instance.PlayOneShot(sfx_toPlayWhenSummon, position);
                    }

                    a_bullet.FireBullet(target, fDelayTime, fBulletSpeed, m_bulletZOffset, bTurnOnMuzzleVFX, OnFireAfterDelay_Callback, sfx_toPlayWhenFired);
                    return m_arrayCreated[n];
                }
            }
            return null;
        }

        /// <summary>
        /// Count callbacks within the current DelayAndFire run, which resets both and sets the
        /// last-shot count to shotNum.
        /// </summary>
        int nFireAfterDelay_CurrentlyShot = 0;
        int nFireAfterDelay_LastShot;
        /// <summary>
        /// Turns the muzzle on at the first callback, but only while a firing coroutine handle is
        /// held, and off once the count reaches shotNum - 1. With shotNum 5 the calls numbered 0 to
        /// 4 turn it on at 0 and off at 4; with shotNum 1 the single call turns it on and straight
        /// off.
        /// </summary>
        void OnFireAfterDelay_Callback()
        {
            if (nFireAfterDelay_CurrentlyShot == 0)
			{
                bool isRunFire = true;
                if (_Coroutine_FireProjectile == null && _Coroutine_FireProjectile_FireGroup == null)
                    isRunFire = false;

                if (isRunFire)
                {
                    SetMuzzle(true);
                }
            }

            if (nFireAfterDelay_CurrentlyShot >= (nFireAfterDelay_LastShot - 1))
            {
                SetMuzzle(false);
            }

            nFireAfterDelay_CurrentlyShot++;
        }

        /// <summary>
        /// Resets the sort counter so each pattern's bullets start from the same value, and keeps
        /// the sequencer handle so StopCorutine_FireProjectile can end it.
        /// </summary>
        public void FireBulletHell(int nVersion = 0, System.Action inActionFinish = null, float fWaitBeforeFiring = 1f)
        {
            _BulletSorting = _BulletSorting_Start;
            _Coroutine_FireProjectile_FireGroup = StartCoroutine(FireBulletsGroup(nVersion, inActionFinish, fWaitBeforeFiring));
        }

        /// <summary>
        /// nVersion must be a valid index into mAllPattern.
        /// </summary>
        IEnumerator FireBulletsGroup(int nVersion = 0, System.Action inActionFinish = null, float fWaitBeforeFiring = 1f)
        {
            BulletHellPattern currPattern = mAllPattern[nVersion];
            // The sound played here is sfx_Fire_Normal, not one of the summon sounds.
            if (currPattern.bPlaySummonSFX == true)
            {
                RCGAudio.instance.PlayOneShot(sfx_Fire_Normal, m_FireLocation.position);
            }

            // One frame and then the requested wait pass before the first group starts.
            yield return null;
            yield return new WaitForSeconds(fWaitBeforeFiring);
            // The count and finish action are set after the wait, just before the groups start;
            // each group's FireGroup_Finish_AfterDelay decrements the count, so with 3 groups the
            // action runs when the third one reports.
            m_GroupsToFire = currPattern.allBulletGroup.Length;
            m_ActionBulletHellFinish = inActionFinish;

            for ( int i = 0; i < currPattern.allBulletGroup.Length; ++i)
            {
                var currGroup = currPattern.allBulletGroup[i];
                FireGroup(currGroup);
                // Groups start fWaitForNext apart without waiting for the previous one to end, so
                // long groups overlap.
                yield return new WaitForSeconds(currPattern.fWaitForNext);
            }
        }

        Transform mTransfromNeedleHunterTarget;
        /// <summary>
        /// Chooses the next target with GetTarget and stores it for Fire_NeedleHunter.
        /// </summary>
        public void FireReflector(System.Action inAction_Missed = null, System.Action inAction_Hit = null)
		{
            mTransfromNeedleHunterTarget = GetTarget();
            m_BulletReflectiveController.FireBullet(m_FireLocation_NeedleHunter.position, mTransfromNeedleHunterTarget, 3f, 10f, -0.1f, true, inAction_Missed, inAction_Hit);

        }
        /// <summary>
        /// Uses the target stored by the last FireReflector call, so FireReflector must run first.
        /// </summary>
        public void Fire_NeedleHunter()
		{
            m_BulletReflectiveController.FireBullet_NowGo(mTransfromNeedleHunterTarget, 0f, 10f, -.1f);
        }

        /// <summary>
        /// Resets per-group state first: rotating m_FireLocation to identity makes Blast and Spiral
        /// start from yaw 0, and the bounce count applies to every bullet this group spawns.
        /// </summary>
        void FireGroup(SingleBulletVarGroup group)
        {
            bFireAtPlayer = false;
            m_FireLocation.rotation = Quaternion.identity;
            m_HowManyBounceBeforeDestroy = group.m_Pattern.HowManyBounceBeforeDestroy;

            if ( group.m_Pattern is BulletHellPattern_blast)
            {
                var pattern = group.m_Pattern as BulletHellPattern_blast;
                SetMuzzle(true);
                _Coroutine_FireProjectile = StartCoroutine(Blast(m_FireLocation, null, 
                    pattern.shotNum, pattern.volly, pattern.spread, pattern.shotTime, pattern.bulletspeed, pattern.m_EndDelay));
            }

            else if (group.m_Pattern is BulletHellPattern_spiral)
            {
                var pattern = group.m_Pattern as BulletHellPattern_spiral;
                SetMuzzle(true);
                _Coroutine_FireProjectile = StartCoroutine(Spiral(m_FireLocation, null, 
                    pattern.shotNum, pattern.volly, pattern.shotTime, pattern.clockwise, pattern.bulletspeed, pattern.m_EndDelay));
            }

            else if (group.m_Pattern is BulletHellPattern_burst)
            {
                var pattern = group.m_Pattern as BulletHellPattern_burst;

                SetMuzzle(true);
                _Coroutine_FireProjectile = StartCoroutine(Burst(m_FireLocation, null, pattern.shotNum, pattern.volly, 
                    pattern.vollyTime, pattern.bulletspeed, pattern.ignoreRange
                    , pattern.fIgnoreRangeMin, pattern.fIgnoreRangeMax, pattern.m_EndDelay));
            }

            else if (group.m_Pattern is BulletHellPattern_flower)
            {
                var pattern = group.m_Pattern as BulletHellPattern_flower;

                SetMuzzle(true);
                var rotTime = pattern.rotTime;
                // Random.Range(0, 2) returns 0 or 1, so the flower turns either way with even
                // odds.
                var randomLefrRight = UnityEngine.Random.Range(0, 2);
                if (randomLefrRight == 1)
                    rotTime *= -1;

                _Coroutine_FireProjectile = StartCoroutine( Flower2(m_FireLocation, pattern.directions , 
                    rotTime, pattern.waitTime, pattern.bulletspeed, pattern.m_nBulletPerBurst, pattern.m_nAmountOfBurst, pattern.m_nBulletGapBetweenBurst, pattern.m_EndDelay,
                    pattern.m_nInnerGapBetweenBurst));
            }
            else if (group.m_Pattern is BulletHellPattern_delayAimAtTarget)
            {
                var pattern = group.m_Pattern as BulletHellPattern_delayAimAtTarget;

                // Splits the total duration over shotNum + 2 slots: a duration of 3 with 4 shots
                // gives 0.5 seconds per wait. No SetMuzzle call here, as OnFireAfterDelay_Callback
                // handles the muzzle for aimed shots.
                float fDelayTimeEachProjectile = pattern.m_AllShootDuration / (pattern.shotNum + 2);
                _Coroutine_FireProjectile = StartCoroutine(DelayAndFire(m_FireLocation, null, 
                    pattern.shotNum, fDelayTimeEachProjectile , pattern.delayTime, pattern.bulletspeed, 
                    pattern.m_bFollowTarget, pattern.m_fShowWarning, pattern.m_EndDelay, pattern.m_bTurnOnMuzzleUntilFire));
            }

            // Every started group coroutine is kept in the list, since _Coroutine_FireProjectile
            // only holds the newest one.
            if (_Coroutine_FireProjectile != null)
                _AllCoroutine_FireProjectile.Add(_Coroutine_FireProjectile);
        }

        List<Coroutine> _AllCoroutine_FireProjectile = new List<Coroutine>();
        Coroutine _Coroutine_FireProjectile;
        Coroutine _Coroutine_FireProjectile_FireGroup;
        /// <summary>
        /// Stops all group coroutines and the sequencer and hides the muzzle. Because the
        /// coroutines end before their finish steps, m_ActionBulletHellFinish is not invoked for
        /// them, and bullets already in flight keep moving.
        /// </summary>
        public void StopCorutine_FireProjectile()
        {
            for (int i = 0; i < _AllCoroutine_FireProjectile.Count; i++)
            {
                if (_AllCoroutine_FireProjectile[i] != null)
                    StopCoroutine(_AllCoroutine_FireProjectile[i]);
            }
            _AllCoroutine_FireProjectile.Clear();
            if(_Coroutine_FireProjectile != null)
            {
                StopCoroutine(_Coroutine_FireProjectile);
                _Coroutine_FireProjectile = null;
            }
            if(_Coroutine_FireProjectile_FireGroup != null)
            {
                StopCoroutine(_Coroutine_FireProjectile_FireGroup);
                _Coroutine_FireProjectile_FireGroup = null;
            }
            SetMuzzle(false);
        }

        public void ForceTurnOffMuzzle()
		{
            SetMuzzle(false);
        }

        /// <summary>
        /// Groups still to report in the current FireBulletHell run.
        /// </summary>
        int m_GroupsToFire = 0;
        System.Action m_ActionBulletHellFinish;
        /// <summary>
        /// Called once a group has spawned its last bullet, before its end delay.
        /// </summary>
        void FireGroup_Finish_BeforeDelay()
        {
            if (bFireAtPlayer == false)
            {
                SetMuzzle(false);
            }
        }
        /// <summary>
        /// Called after the end delay; the finish action runs when the count reaches zero or below.
        /// </summary>
        void FireGroup_Finish_AfterDelay()
        {
            m_GroupsToFire--;
            if (m_GroupsToFire <= 0 && m_ActionBulletHellFinish != null)
            {
                m_ActionBulletHellFinish();
            }
        }

        /// <summary>
        /// Fans shotNum bullets evenly across spread degrees centred on the shooter's yaw, volly
        /// times. With shotNum 20 and spread 120 at yaw 0, the first bullet goes at -60, each next
        /// one 120/19, about 6.3 degrees further, and the last at +60. With shotNum 1 or less a
        /// single bullet fires along the yaw, volly is ignored, and the division by shotNum - 1 is
        /// never reached.
        /// </summary>
        IEnumerator Blast(Transform shooter, Transform bulletTrans, int shotNum, int volly, float spread, float shotTime, float fBulletSpeed =1, float fEndDelay= 0)
        {
            float bulletRot = shooter.eulerAngles.y;
            if (shotNum <= 1)
            {
                RCGAudio.instance.PlayOneShot(sfx_Fire_Normal, shooter.position);
                GetBullet(shooter.position, bulletRot, fBulletSpeed);
            }
            else
            {
                while (volly > 0)
                {
                    bulletRot -= spread / 2;
                    for (int i = 0; i < shotNum; i++)
                    {
                        RCGAudio.instance.PlayOneShot(sfx_Fire_Normal, shooter.position);
                        GetBullet(shooter.position, bulletRot, fBulletSpeed);
                        bulletRot += spread / (shotNum - 1);
                        // A shotTime of 0 or less fires the whole fan in the same frame.
                        if (shotTime > 0)
                        {
                            yield return new WaitForSeconds(shotTime);
                        }
                    }
                    bulletRot = shooter.eulerAngles.y;
                    volly--;
                }
            }
            FireGroup_Finish_BeforeDelay();

            yield return new WaitForSeconds(fEndDelay);
            FireGroup_Finish_AfterDelay();
        }

        /// <summary>
        /// Fires shotNum bullets per volley around a full circle, stepping 360/shotNum degrees per
        /// shot in the chosen direction; the angle carries over between volleys, so with shotNum 8
        /// each volley is eight shots 45 degrees apart, continuing from where the last one stopped.
        /// </summary>
        IEnumerator Spiral(Transform shooter, Transform bulletTrans, int shotNum, int volly, float shotTime, bool clockwise, float fBulletSpeed, float fEndDelay = 0)
        {
            float bulletRot = shooter.eulerAngles.y;
            while (volly > 0)
            {
                for (int i = 0; i < shotNum; i++)
                {
                    RCGAudio.instance.PlayOneShot(sfx_Fire_Normal, shooter.position);
                    GetBullet(shooter.position, bulletRot, fBulletSpeed);

                    if (clockwise)
                    {
                        bulletRot += 360f / shotNum;
                    }
                    else
                    {
                        bulletRot -= 360f / shotNum;
                    }

                    if (shotTime > 0)
                    {
                        yield return new WaitForSeconds(shotTime);
                    }
                }
                volly--;
            }

            FireGroup_Finish_BeforeDelay();

            yield return new WaitForSeconds(fEndDelay);
            FireGroup_Finish_AfterDelay();
        }

        /// <summary>
        /// Fires rings of shotNum bullets from angle 0, ignoring the shooter's rotation, and waits
        /// vollyTime after every ring, the last included. With bIgnoreRange set, angles inside the
        /// inclusive range are skipped but the angle still advances, leaving a gap: 12 shots at
        /// 30-degree steps with a range of 60 to 120 drop the shots at 60, 90 and 120, so 9 fire.
        /// </summary>
        IEnumerator Burst(Transform shooter, Transform bulletTans, int shotNum, int volly, float vollyTime, 
            float fBulletSpeed, bool bIgnoreRange, float fIgnoreRangeMin, float fIgnoreRangeMax, float fEndDelay = 0)
        {
            float bulletRot = 0;
            while (volly > 0)
            {
                RCGAudio.instance.PlayOneShot(sfx_Fire_Normal, shooter.position);
                for (int i = 0; i < shotNum; i++)
                {
                    if (bIgnoreRange && bulletRot >= fIgnoreRangeMin && bulletRot <= fIgnoreRangeMax)
                    {
                        bulletRot += (360f / shotNum);
                    }
                    else
                    {
                        
                        GetBullet(shooter.position, bulletRot, fBulletSpeed);
                        bulletRot += (360f / shotNum);
                    }
                }
                bulletRot = 0;
                volly--;
                yield return new WaitForSeconds(vollyTime);
            }
            FireGroup_Finish_BeforeDelay();

            yield return new WaitForSeconds(fEndDelay);
            FireGroup_Finish_AfterDelay();
        }
        /// <summary>
        /// Fires a ring of directions bullets every waitTime and turns the ring by rotTime each
        /// time, keeping the angle within 0 to 360. It runs while the summed firing time is at most
        /// flowerTime, so flowerTime 1 with waitTime 0.25 gives 5 rings. When fGapTime_Start is
        /// positive, each fGapTime_Start of firing time starts a pause of fGapTime_Duration in
        /// which the ring turns without firing; pause steps don't add to the firing time, so pauses
        /// lengthen the run.
        /// </summary>
        IEnumerator Flower(Transform shooter, Transform bulletTrans, float flowerTime, int directions, float rotTime, float waitTime, float fBulletSpeed, Vector2[] inRangeToFire = null,
            float fGapTime_Start = -1, float fGapTime_Duration = -1, float fEndDelay = 0)
        {
            float bulletRot = 0;
            float fCurrentFlowerTime = 0;
            float fCurrentTime_ForGap = 0;
            float fCurrentTime_ForGapDuration = 0;
            while (fCurrentFlowerTime <= flowerTime)
            {
                if( fCurrentTime_ForGapDuration > 0)
				{
                    fCurrentTime_ForGapDuration -= waitTime;
                    bulletRot += rotTime;

                    if (bulletRot > 360)
                        bulletRot -= 360;
                    else if (bulletRot < 0)
                        bulletRot += 360;

                    yield return new WaitForSeconds(waitTime);
                    continue;
                }

                RCGAudio.instance.PlayOneShot(sfx_Fire_Normal, shooter.position);
                for (int i = 0; i < directions; i++)
                {
                    GetBullet(shooter.position, bulletRot, fBulletSpeed);
                    bulletRot += 360f/directions;
                }
                bulletRot += rotTime;

                if (bulletRot > 360)
                    bulletRot -= 360;
                else if (bulletRot < 0)
                    bulletRot += 360;

                if (fGapTime_Start > 0)
				{
                    fCurrentTime_ForGap += waitTime;
                    if( fCurrentTime_ForGap >= fGapTime_Start)
					{
                        fCurrentTime_ForGap = 0;
                        fCurrentTime_ForGapDuration = fGapTime_Duration;
                    }
                }

                fCurrentFlowerTime += waitTime;

                yield return new WaitForSeconds(waitTime);
            }
            FireGroup_Finish_BeforeDelay();
            yield return new WaitForSeconds(fEndDelay);
            FireGroup_Finish_AfterDelay();
        }

        /// <summary>
        /// Each step waits fWaitTime and turns the angle by fRotTime, but only some steps fire a
        /// ring of nDirections bullets. Steps repeat in periods of nBulletPerBurst firing slots
        /// plus nBulletGapBetweenBurst silent ones, and slots listed in nBulletGapInner are silent
        /// too. With 3 per burst, 2 bursts and a gap of 2 there are 3*2 + 2*1 = 8 steps in periods
        /// of 5: steps 0-2 and 5-7 fire, 3 and 4 don't. nBulletGapInner must not be null.
        /// </summary>
        IEnumerator Flower2(Transform transformShooter, int nDirections, float fRotTime, float fWaitTime, float fBulletSpeed, int nBulletPerBurst, int nAmountOfBurst, int nBulletGapBetweenBurst, float fEndDelay, int[] nBulletGapInner)
        {
            float bulletRot = 0;

            int nTotalBulletCount = (nBulletPerBurst * nAmountOfBurst);
            nTotalBulletCount += (nBulletGapBetweenBurst * (nAmountOfBurst - 1));

            int nBulletBurstAndGap = (nBulletPerBurst + nBulletGapBetweenBurst);

            // Reciprocal taken once so each step around the ring is a multiplication.
            float fOptimize_Direction = 1.0f/nDirections;
            yield return null;
            for (int n = 0; n < nTotalBulletCount; n++)
			{
                int nCounter = (n % nBulletBurstAndGap);

                bool IsBulletGapInner = false;
                for( int i = 0; i < nBulletGapInner.Length; i++)
				{
                    if(nCounter == nBulletGapInner[i])
					{
                        IsBulletGapInner = true;
                    }
				}

                if (nCounter <= nBulletPerBurst - 1 && IsBulletGapInner == false)
                {
                    RCGAudio.instance.PlayOneShot(sfx_Fire_Normal, transformShooter.position);
                    for (int i = 0; i < nDirections; i++)
                    {
                        GetBullet(transformShooter.position, bulletRot, fBulletSpeed);
                        bulletRot += 360 * fOptimize_Direction;
                    }
                }

                // The angle turns on silent steps too, so the next burst starts further round.
                bulletRot += fRotTime;
                if (bulletRot > 360)
                    bulletRot -= 360;
                else if (bulletRot < 0)
                    bulletRot += 360;

                yield return new WaitForSeconds(fWaitTime);
            }

            FireGroup_Finish_BeforeDelay();
            yield return new WaitForSeconds(fEndDelay);
            FireGroup_Finish_AfterDelay();
        }

        bool IsInRange_Angle(float fAngleSource, Vector2[] inRangeToFire)
		{
            // A null range array means no restriction and returns true.
            if (inRangeToFire == null)
                return true;

            // The angle is normalised into [0, 360) first, so -30 becomes 330 and 725 becomes 5.
            while ( fAngleSource < 0 )
            {
                fAngleSource += 360;
            }
            while (fAngleSource >= 360)
            {
                fAngleSource -= 360;
            }

            for ( int n = 0; n < inRangeToFire.Length; n++)
			{
                var currentTarget = inRangeToFire[n];
			}


			return false;
		}

		/// <summary>
		/// Fires shotNum aimed shots, waiting waitBetweenShot before each one including the first,
		/// and takes the next player for every shot via GetTarget. It resets the target rotation
		/// and the callback counters, and bTurnOnMuzzleVFX picks the fire and summon sounds, with
		/// no summon sound otherwise.
		/// </summary>
		IEnumerator DelayAndFire(Transform shooter, Transform bulletTrans, int shotNum, float waitBetweenShot, float delayTime, float fSpeed, bool bFollowTarget = true, float fWarningDisplay = 0, float fEndDelay = 0, bool bTurnOnMuzzleVFX = false)
        {
            m_delayAndFire_currentTarget = -1;
            nFireAfterDelay_CurrentlyShot = 0;
            nFireAfterDelay_LastShot = shotNum;

            string sfxToPlay_Fire = string.Empty;
            string sfxToPlay_Summon = string.Empty;
            if (bTurnOnMuzzleVFX)
			{
                sfxToPlay_Fire = sfx_Fire_5_Projectile;
                sfxToPlay_Summon = sfx_Summon_5_Projectile;
            }
            else
			{
                sfxToPlay_Fire = sfx_Fire_Snake;
                sfxToPlay_Summon = string.Empty;
            }

            for ( int n = 0; n < shotNum; n++)
            {
                yield return new WaitForSeconds(waitBetweenShot);

                var currTarget = GetTarget();
                // With no player present the coroutine ends here, so neither finish step runs for
                // this group.
                if( currTarget == null)
                {
                    yield break;
                }
                // Only the first shot places the warning icon, one unit above its target; later
                // shots leave it where it is.
                if (n == 0)
                {

                    Vector3 icon_pos = currTarget.position;
                    icon_pos.y += 1f;
                    m_WarningIcon.transform.position = icon_pos;

                    if (bFollowTarget == false && fWarningDisplay > 0)
                    {
                        StartCoroutine(ShowWarningIcon(fWarningDisplay));
                    }
                }

                // Following shots aim at the player's live transform; otherwise every shot aims at
                // the icon's position from the first shot.
                if (bFollowTarget)
                {
                    CreateBulletToAimAtPlayer(shooter.position, currTarget, delayTime, fSpeed, bTurnOnMuzzleVFX, sfxToPlay_Fire, sfxToPlay_Summon);
                }
                else
                {
                    CreateBulletToAimAtPlayer(shooter.position, m_WarningIcon.transform, delayTime, fSpeed, bTurnOnMuzzleVFX, sfxToPlay_Fire, sfxToPlay_Summon);
                }
            }

            FireGroup_Finish_BeforeDelay();
            yield return new WaitForSeconds(fEndDelay);
            FireGroup_Finish_AfterDelay();
        }

        /// <summary>
        /// Returns the next player in turn, starting after a random one following a reset, or null
        /// when there is none. With two players and a random start of 1, the index goes to 2, wraps
        /// to 0 and player one is returned; the next call returns player two. With no players
        /// Random.Range(0, 0) gives 0, the index wraps to 0 and null is returned.
        /// </summary>
        Transform GetTarget()
        {
            GetTargets();
            if (m_delayAndFire_currentTarget < 0)
            {
                m_delayAndFire_currentTarget = UnityEngine.Random.Range(0, m_allTargets.Length);
            }

            m_delayAndFire_currentTarget++;
            if (m_delayAndFire_currentTarget >= m_allTargets.Length)
            {
                m_delayAndFire_currentTarget = 0;
            }

            if (m_delayAndFire_currentTarget == 0)
            {
                if (m_allTargets.Length <= 0)
                    return null;
            }

            return m_allTargets[m_delayAndFire_currentTarget];
        }

        /// <summary>
        /// Started without keeping its handle, so StopCorutine_FireProjectile does not stop it.
        /// </summary>
        IEnumerator ShowWarningIcon(float fDuration)
        {
            m_WarningIcon.SetActive(true);
            yield return new WaitForSeconds(fDuration);
            m_WarningIcon.SetActive(false);
        }
    }
}
