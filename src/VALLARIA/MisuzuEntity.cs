/*
 * Drives a boss enemy on top of BossBaseEntity. Each frame, Update keeps the boss inside a height
 * band, and Update_DoSuperSpecialAttacks then picks between a phase-change getup roar, a shoulder
 * tackle, a meteor jump or a taunt. That choice reads request flags set by the range check, the
 * tackle timer, HealthBelowChange and the hit reactions. A started move turns off FsmAIBrain and
 * enters a Misuzu state; the matching End method (EndSholderTackle, EndMeteor, EndRoar, EndTaunt)
 * turns the brain back on and returns to EnemyIdle, so each Start needs its End. Breakable pillars
 * are shared state: tackles and meteor landings hide them, the tackle timer runs only while some
 * stand, and on defeat the broken ones fire stored events.
 */
using NaughtyAttributes;
using VALLARIA;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace VALLARIA
{
    /// <summary>
    /// Boss entity whose special moves run through Misuzu_* FSM states, which call back into the
    /// public Start, End, Find and Tackle_ methods here. The mbAI_ flags are requests that
    /// Update_DoSuperSpecialAttacks serves once the boss is idle or walking.
    /// </summary>
    public class MisuzuEntity : BossBaseEntity
    {
        /// <summary>
        /// Smoke effect that _ANIMATION_TurnOnSmoking switches on and DeathEvent switches off.
        /// </summary>
        [BoxGroup("Phase 3")]
        [SerializeField]
        private GameObject _Phase3_vfx_Smoking = null;

        [BoxGroup("Extra")]
        [SerializeField]
        private GameObject mGameObject_Door = null;

        /// <summary>
        /// Backing field for m_bChangingPhase. HealthBelowChange sets it true, and only EndRoar
        /// clears it.
        /// </summary>
        bool mChangingPhase_Hidden = false;
        /// <summary>
        /// True if is chaning Phase
        /// </summary>
        public bool m_bChangingPhase
        {
            get { return mChangingPhase_Hidden; }
            set
            {
                // Every assignment is logged, even one that leaves the value unchanged.
                Debug.LogFormat("ChangingPhase to {0}", value);
                mChangingPhase_Hidden = value;
            }
        }
        [BoxGroup("Extra")]
        [SerializeField]
        [Range(0, 100)]
        private int m_DoGetupAttackPercent = 25;

        [BoxGroup("Phase 3")]
        [SerializeField]
        private int m_Phase3_ArmorOverallToSetTo = 10;

        /// <summary>
        /// Health percent at which phase 2 begins. Start turns it into a stamina value: for
        /// example, 80 percent of 500 starting stamina gives 400.
        /// </summary>
        [SerializeField]
        [BoxGroup("Change Phase")]
        [Range(0, 100)]
        private float m_HealthPercentToPhase2 = 80;
        /// <summary>
        /// Stays -1 until Start computes it.
        /// </summary>
        private int m_StatimaToChangeToPhase2 = -1;
        [SerializeField]
        [BoxGroup("Change Phase")]
        [Range(0, 100)]
        private float m_HealthPercentToPhase3 = 20;
        private int m_StatimaToChangeToPhase3 = -1;

        /// <summary>
        /// AI_AttemptTackleAttack compares this against -1 to decide whether a requested tackle is
        /// marked roar-first.
        /// </summary>
        private int nCurrentThressholdCountdown = 3;

        #region Basic
        /// <summary>
        /// Reports false while the current move is MisuzuGetup, MisuzuRoar, MisuzuRoarTurnRed or
        /// MisuzuMeteorLanding, and true for every other move.
        /// </summary>
        public override bool CheckZPosition
        {
            get
            {
                switch (CurrentMove.MoveName)
                {
                    case "MisuzuGetup":
                    case "MisuzuRoar":
                    case "MisuzuRoarTurnRed":
                    case "MisuzuMeteorLanding":
                        return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Public entry that switches the smoke on; the matching switch-off is
        /// EnableVFXSmoking(false) in DeathEvent.
        /// </summary>
        public void _ANIMATION_TurnOnSmoking()
        {
            EnableVFXSmoking(true);
        }
        void EnableVFXSmoking(bool bEnable)
        {
            _Phase3_vfx_Smoking.SetActive(bEnable);
        }
        #endregion

        #region Unique Color
        /// <summary>
        /// Falls back to white when there is no CharacterSprite, so callers always receive a color.
        /// </summary>
        public Color GetColorFromCharacterSprite()
        {
            if (CharacterSprite != null)
            {
                return CharacterSprite.color;
            }
            else
            {
                return Color.white;
            }
        }
        /// <summary>
        /// Does nothing when there is no CharacterSprite.
        /// </summary>
        public void SetColorToCharacterSprite(Color color)
        {
            if (CharacterSprite != null)
            {
                CharacterSprite.color = color;
            }
        }
        #endregion

        /// <summary>
        /// After base.Awake, subscribes Meteor_AttackColliderOnCollision_Callback to every
        /// collision response whose object name starts with AttackCollider. This is how a meteor
        /// landing learns that it touched someone.
        /// </summary>
        void Awake()
        {
            base.Awake();

            for (int i = 0; i < mAllCollisionResponse.Length; i++)
            {
                if (mAllCollisionResponse[i].name.StartsWith("AttackCollider"))
                {
                    mAllCollisionResponse[i].m_Action_Collision.AddListener(this.Meteor_AttackColliderOnCollision_Callback);
                }
            }
        }
        void Start()
        {
            base.Start();

            // The float product is truncated to an int: for example, 20 * 0.01 * 503 = 100.6
            // becomes 100.
            m_StatimaToChangeToPhase2 = (int)(m_HealthPercentToPhase2 * 0.01f * StartingStamina);
            m_StatimaToChangeToPhase3 = (int)(m_HealthPercentToPhase3 * 0.01f * StartingStamina);

            // Integer division splits the starting stamina into five equal bands. With 500, the
            // four inner boundaries are 100, 200, 300 and 400; with 503 they are the same, because
            // the remainder is dropped.
            int nSegment = (StartingStamina / 5);
            StatumaThresshold = new int[4];// 5 - 1
            StatumaThresshold[0] = (1 * nSegment);
            StatumaThresshold[1] = (2 * nSegment);
            StatumaThresshold[2] = (3 * nSegment);
            StatumaThresshold[3] = (4 * nSegment);

            // Subscribes to FSM state changes, so that entering idle, getup or walk reloads the
            // tackle lie-down countdown (see ActionCallback_FSM_StateChange).
            Fsm._action_stateChange += ActionCallback_FSM_StateChange;
        }
        // Update is called once per frame
        void Update()
        {
            base.Update();
            // At a height of 11 or more, the boss is put back at y 0 while keeping its x and z.
            if (base.transform.position.y >= 11f)
            {
                vec3_DebugTooHigh = base.transform.position;
                vec3_DebugTooHigh.y = 0;
                base.transform.position = vec3_DebugTooHigh;
            }
            // Once stamina is gone, no AI decisions are made; the high clamp above still runs.
            if (Stamina <= 0)
            {
                return;
            }
            // With every player dead, the only action taken is moving from idle into the taunt
            // state at priority 999.
            if (bAllPlayerDead)
            {
                if (Fsm.IsCurrentState<EnemyIdle>())
                {
                    Fsm.ChangeState<BossTauntAfterAllPlayerDeath>(999);
                }
                return;
            }

            // Dropping to -0.5 or below also snaps y back to 0. Because of the early returns
            // above, this clamp is skipped when stamina is 0 or all players are dead.
            if (base.transform.position.y <= -0.5f)
            {
                Vector3 v3CurrentPosition=base.transform.position;
                v3CurrentPosition.y=0f;
                base.transform.position=v3CurrentPosition;
            }

            Update_DoSuperSpecialAttacks();
        }
        /// <summary>
        /// Starts at most one special action per frame. During a phase change it only waits for the
        /// boss to be down and then sends it to Misuzu_GetupRoar. Otherwise, once m_HealthPhase is
        /// above 0 and the boss is not lying, pending requests are served in the order tackle,
        /// meteor, taunt. The meteor range check and the tackle timer run only when none of these
        /// is pending.
        /// </summary>
        void Update_DoSuperSpecialAttacks()
        {
            if (this.m_bChangingPhase)
            {
                bool bGetupToPhaseChange = false;

                // The dizzy clip can play on animator layer 0 or layer 1, so both layers are
                // scanned. A match on either one counts as being down and ready to get up into the
                // roar.
                AnimatorClipInfo[] clipInfo = Animator.GetCurrentAnimatorClipInfo(0);
                if (clipInfo != null)
                {
                    for (int i = 0; i < clipInfo.Length; i++)
                    {
                        if (clipInfo[i].clip.name == "MisuzuTackleLieDizzy")
                        {
                            bGetupToPhaseChange = true;
                        }
                    }
                }

                clipInfo = Animator.GetCurrentAnimatorClipInfo(1);
                if (clipInfo != null)
                {
                    for (int i = 0; i < clipInfo.Length; i++)
                    {
                        if (clipInfo[i].clip.name == "MisuzuTackleLieDizzy")
                        {
                            bGetupToPhaseChange = true;
                        }
                    }
                }

                bool bIsCurrentState_CollideWithPillarLie = Fsm.IsCurrentState<Misuzu_ShoulderTackle_CollideWithPillarLie>();
                bool bIsCurrentState_LieDown = Fsm.IsCurrentState<Misuzu_SpecialLieDown>();

                // Both branches enter the same state at priority 99999; they differ only in the
                // audio index, which is 2 when m_HealthPhase is 2 and 1 otherwise.
                if (bIsCurrentState_CollideWithPillarLie || bIsCurrentState_LieDown || bGetupToPhaseChange)
                {
                    if (m_HealthPhase == 2)
                    {
                        Fsm.ChangeState<Misuzu_GetupRoar>(99999);
                        PlayPhaseChangeAudio(2);
                    }
                    else
                    {
                        Fsm.ChangeState<Misuzu_GetupRoar>(99999);
                        PlayPhaseChangeAudio(1);
                    }

                    // A meteor request made before or during the phase change is dropped, so it
                    // does not fire right after the roar.
                    mbAI_MeteorAttack = false;
                    return;
                }
                // Until the boss is down, the phase change blocks every other special attack.
                return;
            }
            else
            {
                // Phase 0 never starts tackles, meteors or taunts from here.
                if (m_HealthPhase <= 0)
                {
                    return;
                }
            }

            // Requests stay set while the boss is lying down and are tried again on later frames.
            if (IsMisuzuLyingDown())
            {
                return;
            }
            if (mbAI_AttemptSholderTackle)
            {
                ForceTackle();
            }
            else if (mbAI_MeteorAttack)
            {
                // The meteor starts only from idle or walk, against a target that is standing;
                // otherwise the request waits. Starting it clears all four request flags, so one
                // request launches one attack.
                if (_target != null)
                {
                    if (Fsm.IsCurrentState<EnemyWalk>() || Fsm.IsCurrentState<EnemyIdle>())
                    {
                        if (_target.IsLying == false)
                        {
                            mbAI_AttemptSholderTackle = false;
                            mbAI_MeteorAttack = false;
                            mbAI_AttemptSholderTackle_DoRoarFirst = false;
                            mbAI_Taunting = false;
                            StartMeteor();
                        }
                    }
                }
            }
            else if (mbAI_Taunting)
            {
                // The taunt uses the same idle-or-walk gate but needs no target.
                if (Fsm.IsCurrentState<EnemyWalk>() || Fsm.IsCurrentState<EnemyIdle>())
                {
                    mbAI_AttemptSholderTackle = false;
                    mbAI_MeteorAttack = false;
                    mbAI_AttemptSholderTackle_DoRoarFirst = false;
                    mbAI_Taunting = false;
                    StartTaunt();
                }
            }
            else
            {
                // The range check and the tackle timer are frozen while a meteor or a tackle is in
                // progress.
                if (mbMeteorAttack == false &&
                    mbCurrentlyTackle == false)
                {
                    Update_CheckForPlayerOutOfRangeForMeteor();
                    Update_CheckForCountdownForTackle();
                }
            }
        }
        #region Tackle
        /// <summary>
        /// Serves a tackle request. The request waits, still set, until there is a target, the boss
        /// is idle or walking and the target is standing.
        /// </summary>
        public void ForceTackle()
        {
            // With no active breakable pillar left, the request is dropped instead of waiting.
            if(HowManyBreakablePillarAreLeft()<=0)
            {
                mbAI_AttemptSholderTackle=false;
                return;
            }
            if (_target != null)
            {
                if (Fsm.IsCurrentState<EnemyWalk>() ||
                    Fsm.IsCurrentState<EnemyIdle>())
                {
                    if (_target.IsLying == false)
                    {
                        mbAI_AttemptSholderTackle = false;
                        mbAI_MeteorAttack = false;
                        mbAI_Taunting = false;
                        // When mbAI_AttemptSholderTackle_DoRoarFirst is set, this pass only clears
                        // it. Since mbAI_AttemptSholderTackle was already cleared above, no tackle
                        // starts from that request.
                        if (mbAI_AttemptSholderTackle_DoRoarFirst)
                        {
                            mbAI_AttemptSholderTackle_DoRoarFirst = false;
                        }
                        else
                        {
                            mbAI_AttemptSholderTackle_DoRoarFirst = false;
                            StartSholderTackle();
                        }

                        mbAI_AttemptSholderTackle_DoRoarFirst = false;
                    }
                }
            }
        }

        /// <summary>
        /// Seconds between automatic tackle requests, counted down in
        /// Update_CheckForCountdownForTackle only while pillars remain.
        /// </summary>
        [BoxGroup("SholderTackle")]
        [SerializeField] private float mfTackle_TackleIntermission = 30;
        /// <summary>
        /// Copied into mfTackle_LieDownTime_Countdown each time a tackle starts.
        /// </summary>
        [BoxGroup("SholderTackle")]
        [SerializeField] private float mfTackle_LieDownTime = 10;
        /// <summary>
        /// Also rewritten to fGetupTimeFromStandard on entering idle, getup or walk, and to 0.5
        /// when Tackle_GetHitTooMuch reports true.
        /// </summary>
        [HideInInspector] public float mfTackle_LieDownTime_Countdown = 10;
        [BoxGroup("SholderTackle")]
        [FMODUnity.EventRefAttribute]
        public string _sfx_CollideWithPillar;


        /// <summary>
        /// Starts at 30 whatever the inspector value is, so the first automatic request comes after
        /// 30 counted seconds; later rounds reload from mfTackle_TackleIntermission.
        /// </summary>
        private float mfTackle_TackleIntermission_Countdown = 30;

        /// <summary>
        /// Four stamina boundaries filled in by Start.
        /// </summary>
        private int[] StatumaThresshold;
        /// <summary>
        /// Scratch vector used by the high clamp in Update.
        /// </summary>
        Vector3 vec3_DebugTooHigh;

        [BoxGroup("Misuzu Other attack")]
        [FMODUnity.EventRefAttribute]
        public string _sfx_SlapImpact;

        /// <summary>
        /// Direction set by the running turn-around triggers: 1 after the left trigger, -1 after
        /// the right one, and 0 after leaving a trigger or ending the tackle.
        /// </summary>
        [HideInInspector] public int mnDirectionToChase_SholderTackle = 0;
        /// <summary>
        /// True from StartSholderTackle until EndSholderTackle. While it is set, hit reactions go
        /// to Misuzu_ShoulderTackle_GetHit and the AI timers stop.
        /// </summary>
        [HideInInspector] public bool mbCurrentlyTackle = false;
        /// <summary>
        /// Backing field for _healthAtTackleStart.
        /// </summary>
        int healthAtTackleStart = 0;
        /// <summary>
        /// Stamina that may be lost below the recorded value before Tackle_GetHitTooMuch reports
        /// true.
        /// </summary>
        [BoxGroup("SholderTackle")]
        [SerializeField]
        private int _sholdertackle_DamageBeforeGetup = 30;
        /// <summary>
        /// When true, landing a hit or a kill during a tackle switches to Misuzu_Taunt; ending that
        /// taunt also ends the tackle.
        /// </summary>
        [BoxGroup("SholderTackle")]
        [SerializeField]
        private bool mbTackle_StopAfterHittingPlayer = false;
        /// <summary>
        /// Pillars that tackles and meteor landings can break. An entry counts as standing while it
        /// is non-null and active, and its index pairs with _EventCallsForBreakPillar.
        /// </summary>
        [BoxGroup("SholderTackle")]
        [SerializeField]
        private GameObject[] tackle_GameObjectOfBreakablePillar;
        /// <summary>
        /// Events fired on defeat for each broken pillar, matched by index.
        /// </summary>
        [BoxGroup("SholderTackle")]
        [SerializeField]
        private RCG_Event[] _EventCallsForBreakPillar;

        /// <summary>
        /// Players with a clear line from the boss, rebuilt on every Tackle_FindTarget call.
        /// </summary>
        List<Player> mLstPlayerToChase = new List<Player>();

        /// <summary>
        /// The player he is chasing
        /// </summary>
        [HideInInspector]
        public Player mPlayerToChaseDuringTackle_Previous;
        [HideInInspector]
        public Player mPlayerToChaseDuringTackle;

        float mfSholderTackle_CurrentPercent = 1.0f;
        [BoxGroup("SholderTackle")]
        [SerializeField]
        public float _sholdertackle_fTargetBehindTime = 1.0f;

        [BoxGroup("SholderTackle")]
        [SerializeField]
        public float _sholdertackle_DoNotMoveZInital = 1.0f;
        /// <summary>
        /// Tackle request flag, set by the tackle timer, HealthBelowChange and
        /// AI_AttemptTackleAttack, and served by ForceTackle.
        /// </summary>
        bool mbAI_AttemptSholderTackle = false;
        bool mbAI_AttemptSholderTackle_DoRoarFirst = false;

        /// <summary>
        /// Picks the tackle target. A player is skipped when the line from the boss, raised 0.5 at
        /// both ends, first hits a Default-layer collider named Pillar*. Among the remaining
        /// players it finds the nearest one with a larger x and the nearest one with an equal or
        /// smaller x. It prefers the one on the side the boss faces and falls back to the other
        /// side.
        /// </summary>
        public void Tackle_FindTarget()
        {
            List<CombatEntity> lstPlayers =
                                    CombatEnitityMainManager.
                                    GetInstance(true).
                                    GetListOfPlayers(false);

            mLstPlayerToChase.Clear();
            RaycastHit hit;
            // Only the Default layer is tested. A hit on a collider not named Pillar* is logged
            // but does not block the player.
            int nLayerMask = 1 << LayerMask.NameToLayer("Default");
            for (int i = 0; i < lstPlayers.Count; i++)
            {
                // Check if there is anything between the boss and player
                Vector3 v3Start = base.transform.position;
                Vector3 v3End = lstPlayers[i].transform.position;
                v3Start.y += 0.5f;
                v3End.y += 0.5f;
                bool bBlock = false;
                if (Physics.Linecast(v3Start, v3End, out hit, nLayerMask))
                {
                    if (hit.collider.name.StartsWith("Pillar"))
                    {
                        bBlock = true;
                    }
                    Debug.Log("Something inbetween");
                }

                if (bBlock == false)
                {
                    // The as-cast yields null for any entry that is not a Player.
                    mLstPlayerToChase.Add(lstPlayers[i] as Player);
                }
            }

            // When nobody is visible, both the current and the previous target are cleared.
            if (mLstPlayerToChase.Count <= 0)
            {
                mPlayerToChaseDuringTackle_Previous = mPlayerToChaseDuringTackle = null;
                return;
            }

            Player PLayerToFront = null;
            Player PlayerToSide = null;
            // The left pick keeps the largest non-positive offset, which is the nearest player at
            // or left of the boss; the right pick keeps the smallest positive offset.
            float fFrontTargetDistance = float.MinValue;
            float fSideTargetDistance = float.MaxValue;

            for (int i = 0; i < mLstPlayerToChase.Count; i++)
            {
                // Example: with the boss at x 0 and players at -3, -1 and 4, the left pick is the
                // player at -1 and the right pick is the player at 4.
                float fDistance = mLstPlayerToChase[i].transform.position.x -
                                       base.transform.position.x;
                // A player at exactly the same x counts as the left side.
                if (fDistance > 0)
                {
                    if (fDistance < fSideTargetDistance)
                    {
                        PlayerToSide = mLstPlayerToChase[i];
                        fSideTargetDistance = fDistance;
                    }
                }
                else // the other side
                {
                    if (fDistance > fFrontTargetDistance)
                    {
                        PLayerToFront = mLstPlayerToChase[i];
                        fFrontTargetDistance = fDistance;
                    }
                }

            }
            // Get facing
            int nFacing = Facing.FacingSign;
            // A facing sign of 1 prefers the right pick; any other sign prefers the left one. In
            // the example above, facing 1 chases the player at 4 and facing -1 chases the one at
            // -1.
            if (nFacing == 1)// right side
            {
                if (PlayerToSide != null)
                {
                    mPlayerToChaseDuringTackle = PlayerToSide;
                }
                else // if not, choose the other
                {
                    mPlayerToChaseDuringTackle = PLayerToFront;
                }

            }
            else
            {
                if (PLayerToFront != null)
                {
                    mPlayerToChaseDuringTackle = PLayerToFront;
                }
                else // if not, choose the other
                {
                    mPlayerToChaseDuringTackle = PlayerToSide;
                }
            }
        }
        /// <summary>
        /// Marks the tackle as active, reloads the lie-down countdown, stops movement input, and
        /// hands control from FsmAIBrain to the tackle states, starting with the opening taunt at
        /// priority 100. EndSholderTackle must follow to turn the brain back on.
        /// </summary>
        public void StartSholderTackle()
        {
            mbCurrentlyTackle = true;
            mfTackle_LieDownTime_Countdown = mfTackle_LieDownTime;
            Debug.LogFormat("<color=#990000ff>MisuzuController</color> Direction = {0}", mnDirectionToChase_SholderTackle);
            mInput.Move(0, 0);
            FsmAIBrain.enabled = false;
            Fsm.ChangeState<Misuzu_ShoulderTackle_TauntAtStart>(100);

        }
        /// <summary>
        /// Undoes StartSholderTackle: turns the brain on, clears the direction, enters idle at
        /// priority -1, and sets a 1 second lie-down time.
        /// </summary>
        public void EndSholderTackle(bool bDoRoar = true)
        {
            FsmAIBrain.enabled = true;
            mnDirectionToChase_SholderTackle = 0;
            Fsm.ChangeState<EnemyIdle>(-1);
            _LieDownTime = 1f;
            mbCurrentlyTackle = false;
        }
        /// <summary>
        /// Entering a turn-around trigger sets the direction: the left trigger sends the boss right
        /// (1) and the right trigger sends it left (-1).
        /// </summary>
        public void Tackle_TriggerEnter(CollisionResponse collisionResponse, Collider inCollider)
        {
            if (inCollider.name == "LeftCollisionRunningTurnAround")
            {
                Tackle_TurnAround(1);
            }
            else if (inCollider.name == "RightCollisionRunningTurnAround")
            {
                Tackle_TurnAround(-1);
            }
        }
        public void Tackle_TurnAround(int nDirection)
        {
            mnDirectionToChase_SholderTackle = nDirection;
            // The direction is stored even outside the running state; only the switch to the
            // turning state needs the boss to be running.
            if (Fsm.IsCurrentState<Misuzu_ShoulderTackle_Running>())
            {
                Fsm.ChangeState<Misuzu_ShoulderTackle_Turning>(-1);
            }
        }
        /// <summary>
        /// Leaving either turn-around trigger resets the direction to 0.
        /// </summary>
        public void Tackle_TriggerExit(CollisionResponse collisionResponse, Collider inCollider)
        {
            switch (inCollider.name)
            {
                case "LeftCollisionRunningTurnAround":
                case "RightCollisionRunningTurnAround":
                    mnDirectionToChase_SholderTackle = 0;
                    break;
            }
        }


        /// <summary>
        /// When the tackle collider touches an object holding a MisuzuSinglePillar while the boss
        /// is in the running state, it sets a 10 second lie-down time, enters the pillar-collision
        /// state, breaks the pillar and shakes the camera. In any other state the touch is ignored.
        /// </summary>
        public void CollisionResponse_SholderTackleToPillar(CollisionResponse inCollisionResponse, Collider inOther)
        {
            MisuzuSinglePillar pillar = inOther.GetComponentInChildren<MisuzuSinglePillar>();
            if (pillar != null)
            {
                if (Fsm.IsCurrentState<Misuzu_ShoulderTackle_Running>())
                {
                    // Long stagger on the pillar
                    _LieDownTime=10f;
                    this.ChangeState<Misuzu_ShoulderTackle_CollideWithPillar>(999);

                    BreakPillar(pillar);

                    ANIMATION_DoCameraShake();
                }
            }
        }
        /// <summary>
        /// Plays the VFX and the on-disable event found under the pillar's main object, if present.
        /// It then hides that object and plays the pillar-collision sound when one is set.
        /// </summary>
        void BreakPillar(MisuzuSinglePillar inPillar)
        {
            VfxPlayOnEnableDisable vfx = inPillar._MainObject.GetComponentInChildren<VfxPlayOnEnableDisable>();
            if (vfx != null)
            {
                vfx.PlayNow();
            }
            RCG_Event_CallOnDisable cbDisable =
                                inPillar._MainObject.GetComponentInChildren<RCG_Event_CallOnDisable>();

            if (cbDisable != null)
            {
                cbDisable.CallEvent();
            }

            inPillar._MainObject.SetActive(false);

            if (!string.IsNullOrEmpty(_sfx_CollideWithPillar))
            {
                RCGAudio.instance.PlayOneShot(_sfx_CollideWithPillar, base.transform.position);
            }
        }
        /// <summary>
        /// Breaks at most one standing pillar inside a box around the boss, by default up to 3 in x
        /// and up to 1 in z. For example, a pillar 2.5 away in x and 0.5 in z breaks, while one 2.5
        /// and 1.2 away does not. An X limit of 0 or less turns the search off.
        /// </summary>
        public void BreakNearByPillar()
        {
            if (_Meteor_HowCloseToPillarToDestroy_X <= 0)
            {
                return;
            }

            for (int i = 0; i < tackle_GameObjectOfBreakablePillar.Length; i++)
            {
                GameObject go = tackle_GameObjectOfBreakablePillar[i];
                if (go == null)
                {
                    continue;
                }

                if (go.activeSelf == false)
                {
                    continue;
                }


                MisuzuSinglePillar pillar = go.GetComponentInChildren<MisuzuSinglePillar>();

                Vector3 v3Distance = this.transform.position - pillar.transform.position;
                if (Mathf.Abs(v3Distance.x) <= _Meteor_HowCloseToPillarToDestroy_X &&
                    Mathf.Abs(v3Distance.z) <= _Meteor_HowCloseToPillarToDestroy_Z)
                {
                    BreakPillar(pillar);
                    return;
                }
            }
        }
        #endregion Tackle

        #region MeteorAttack

        /// <summary>
        /// Half-width in x of the box around the boss inside which a player counts as in range for
        /// the meteor check.
        /// </summary>
        [BoxGroup("Meteor")]
        public float mfMeteor_OutOfRange_X = 2.5f;
        [BoxGroup("Meteor")]
        public float mfMeteor_OutOfRange_Z = 1.0f;
        [BoxGroup("Meteor")]
        public float mfMeteor_JumpSpeed = 1.0f;
        [BoxGroup("Meteor")]
        public float mfMeteor_JumpTilHeight = 10;
        [BoxGroup("Meteor")]
        public float mfMeteor_AirTime = 10;
        [BoxGroup("Meteor")]
        public AnimationCurve mAnimationCurve_AirMoving;
        [BoxGroup("Meteor")]
        public float mfMeteor_AimAhead_X = 1.5f;
        [BoxGroup("Meteor")]
        public float mfMeteor_AimAhead_Z = 10;
        [BoxGroup("Meteor")]
        public float mfMeteor_FallSpeed = 1.0f;
        /// <summary>
        /// Set by OnCollisionEnter with an object named Ceiling, and cleared when a meteor starts.
        /// </summary>
        [BoxGroup("Meteor")]
        [HideInInspector] public bool mbMeteor_CollideWithCeiling = false;
        [BoxGroup("Meteor")]
        [HideInInspector] public bool mbMeteor_CollideWithFloor = false;

        /// <summary>
        /// Copied into mfMeteor_MissDizzyTime_Countdown by ForceMeteorAttack.
        /// </summary>
        [BoxGroup("Meteor")]
        [SerializeField]
        private float mfMeteor_MissDizzyTime = 10;
        [HideInInspector]
        public float mfMeteor_MissDizzyTime_Countdown = 10;

        /// <summary>
        /// Attempt count a meteor starts with when m_HealthPhase is 2; in other phases it starts
        /// with 1.
        /// </summary>
        [BoxGroup("Meteor")]
        [SerializeField]
        private int mMetor_AttackAttempsStartAtPhase3 = 3;


        /// <summary>
        /// Chance, 0 to 100, that a meteor is requested at the moment every player leaves range.
        /// </summary>
        [BoxGroup("Meteor")]
        [SerializeField]
        [Range(0, 100)]
        private float mfPercentageOfMeteorAttackWhenFarAwayFromPlayer = 40;

        /// <summary>
        /// Box half-sizes used by BreakNearByPillar.
        /// </summary>
        [BoxGroup("Meteor")]
        private float _Meteor_HowCloseToPillarToDestroy_X = 3.0f;
        [BoxGroup("Meteor")]
        private float _Meteor_HowCloseToPillarToDestroy_Z = 1.0f;

        /// <summary>
        /// Set by the attack-collider callback when the landing touches another team; reset by
        /// ForceMeteorAttack.
        /// </summary>
        [HideInInspector] public bool mbMeteor_HitSomeoneWhileLanding = false;
        /// <summary>
        /// Meteor in-progress flag. EndMeteor acts only while it is true, and StartMeteor does
        /// nothing while it is true.
        /// </summary>
        [HideInInspector] public bool mbMeteorAttack = false;
        private bool mbAI_MeteorAttack = false;

        /// <summary>
        /// Attempt counter seeded by StartMeteor.
        /// </summary>
        [HideInInspector] public int mMetor_AttackAttemps = 1;

        /// <summary>
        /// Cleared by StartMeteor and filled in by Meteor_FindTarget.
        /// </summary>
        [HideInInspector] public Player mMeteor_Target;

        /// <summary>
        /// The previous frame's all-out-of-range result, so the meteor roll happens only on the
        /// change from in range to out of range.
        /// </summary>
        bool mbAllOutOfRange = false;

        /// <summary>
        /// Touching an object named Ceiling sets the ceiling flag and clears the floor flag.
        /// Touching Floor sets only the floor flag, so the ceiling flag stays set until
        /// ForceMeteorAttack clears it.
        /// </summary>
        void OnCollisionEnter(Collision inCollision)
        {
            if (inCollision.gameObject.name == "Ceiling")
            {
                mbMeteor_CollideWithCeiling = true;
                mbMeteor_CollideWithFloor = false;
                return;
            }
            if (inCollision.gameObject.name == "Floor")
            {
                mbMeteor_CollideWithFloor = true;
                return;
            }
        }

        /// <summary>
        /// Seeds the attempt count and clears the target, so the first Meteor_FindTarget call picks
        /// at random.
        /// </summary>
        void StartMeteor()
        {
            if (mbMeteorAttack == false)
            {
                mMetor_AttackAttemps = 1;
                if (m_HealthPhase == 2)
                {
                    mMetor_AttackAttemps = mMetor_AttackAttempsStartAtPhase3;
                }
                mMeteor_Target = null;
                ForceMeteorAttack();
            }
        }
        /// <summary>
        /// Chooses the meteor target. A lone player is always the target. With more players, an
        /// empty target is filled at random; otherwise the loop moves off the current target. With
        /// A and B and target A, index 0 matches and index 1 switches to B. With A, B and C and
        /// target A, the target moves to B and then to C.
        /// </summary>
        public void Meteor_FindTarget()
        {
            List<CombatEntity> aListOfTarget = CombatEnitityMainManager.GetInstance(true).
                                                                    GetListOfPlayers(false);
            if (aListOfTarget.Count == 1)
            {
                mMeteor_Target = aListOfTarget[0] as Player;
            }
            else
            {
                if (mMeteor_Target == null)
                {
                    // Random.Range with ints excludes the upper bound, so any index from 0 to
                    // Count-1 can be chosen.
                    int nRandomIndex = Random.Range(0, aListOfTarget.Count);
                    mMeteor_Target = aListOfTarget[nRandomIndex] as Player;
                }
                else
                {
                    for (int i = 0; i < aListOfTarget.Count; i++)
                    {
                        if (mMeteor_Target != aListOfTarget[i])
                        {
                            mMeteor_Target = aListOfTarget[i] as Player;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Launches a meteor jump. It reloads the miss-dizzy countdown, stops input, turns the AI
        /// brain off, clears the ceiling and hit flags, removes air and ground control, zeroes
        /// gravity and velocity, and then enters the jump-start state at priority 100.
        /// </summary>
        public void ForceMeteorAttack()
        {
            mfMeteor_MissDizzyTime_Countdown = mfMeteor_MissDizzyTime;
            mInput.Move(0, 0);
            FsmAIBrain.enabled = false;
            mbMeteor_CollideWithCeiling = false;
            DisableAirControl();
            DisableGroundControl();
            EntityPhysics.Gravity = Vector3.zero;
            EntityPhysics.Velocity = Vector3.zero;
            mbMeteor_HitSomeoneWhileLanding = false;
            Fsm.ChangeState<Misuzu_Meteor_JumpUpStart>(100);
        }
        /// <summary>
        /// After Landing
        /// </summary>
        public void EndMeteor(bool bRoar = false)
        {
            // Restores gravity to -9.8 on y, zeroes velocity and gives ground control back. With
            // bRoar false, it also returns the AI to idle and retargets through
            // ChangeState_GoToTargetBaseOnIndexOfAttackBy. With bRoar true, the brain stays off
            // and the state is left for the caller to change.
            if (mbMeteorAttack)
            {
                EntityPhysics.Gravity = new Vector3(0, -9.8f, 0);
                EntityPhysics.Velocity = Vector3.zero;
                EnableGroundControl();
                mbMeteorAttack = false;

                if (!bRoar)
                {
                    FsmAIBrain.enabled = true;
                    Fsm.ChangeState<EnemyIdle>(-1);
                    ChangeState_GoToTargetBaseOnIndexOfAttackBy(false);
                }
            }
        }

        /// <summary>
        /// Reacts only during a meteor. A collider with no Team in its parents is ignored; any team
        /// type different from the boss's own marks the landing as a hit.
        /// </summary>
        public void Meteor_AttackColliderOnCollision_Callback(CollisionResponse collisionResponse, Collider collider)
        {
            if (this.mbMeteorAttack)
            {
                Team enemyTeam = collider.GetComponentInParent<Team>();
                Team bossTeam = base.GetComponentInChildren<Team>();
                if (enemyTeam == null)
                {
                    return;
                }

                if (enemyTeam.TeamType != bossTeam.TeamType)
                {
                    mbMeteor_HitSomeoneWhileLanding = true;
                }
            }
        }
        #endregion

        #region AI - Tackle or Meteor

        /// <summary>
        /// Hit-spark object returned by GetVFX_HitSpeckAtVictim_Override while m_HealthPhase is 2.
        /// </summary>
        [BoxGroup("Phase 3")]
        [SerializeField]
        GameObject _Phase3_HitSpeckOverride=null;

        /// <summary>
        /// Tests whether every player is outside the box of mfMeteor_OutOfRange_X in x and
        /// mfMeteor_OutOfRange_Z in z around the boss. With the defaults, a player 3 away in x is
        /// out of range, while one 2 away in x and 0.5 in z is in range. An empty player list
        /// counts as all out of range.
        /// </summary>
        private void Update_CheckForPlayerOutOfRangeForMeteor()
        {
            if (mbMeteorAttack || mbCurrentlyTackle)
            {
                return;
            }
            // Meteor?
            Vector3 v3ThisPosition = base.transform.position;
            bool bAllOutOfRange = true;
            List<CombatEntity> lstPlayers = CombatEnitityMainManager.GetInstance(true).GetListOfPlayers(false);
            for (int i = 0; i < lstPlayers.Count; i++)
            {
                Vector3 v3Playerpos = lstPlayers[i].transform.position;
                if (Mathf.Abs(v3ThisPosition.x - v3Playerpos.x) <= mfMeteor_OutOfRange_X &&
                    Mathf.Abs(v3ThisPosition.z - v3Playerpos.z) <= mfMeteor_OutOfRange_Z)
                {
                    bAllOutOfRange = false;
                    break;
                }
            }

            // The roll happens only on the frame where the result changes from in range to all out
            // of range. Staying out of range does not roll again until someone comes back into
            // range.
            if (bAllOutOfRange == true &&
                mbAllOutOfRange == false)
            {
                // Trigger a random percentage
                float fPercent = Random.Range(0.0f, 100.0f);
                if (fPercent <= mfPercentageOfMeteorAttackWhenFarAwayFromPlayer)
                {
                    mbAI_MeteorAttack = true;
                }
            }

            mbAllOutOfRange = bAllOutOfRange;

        }
        /// <summary>
        /// Counts down only while a pillar stands; with no pillars the timer keeps its value. With
        /// 30 seconds, the tackle request is raised after 30 counted seconds, and the timer then
        /// reloads for the next round.
        /// </summary>
        private void Update_CheckForCountdownForTackle()
        {
            if (HowManyBreakablePillarAreLeft() > 0)
            {
                mfTackle_TackleIntermission_Countdown -= Time.deltaTime;
                if (mfTackle_TackleIntermission_Countdown <= 0)
                {
                    mbAI_AttemptSholderTackle = true;
                    mfTackle_TackleIntermission_Countdown = mfTackle_TackleIntermission;
                }
            }
        }
        /// <summary>
        /// Counts listed pillars that are non-null and active. A null or empty array gives 0, which
        /// makes ForceTackle drop tackle requests and stops the tackle timer.
        /// </summary>
        private int HowManyBreakablePillarAreLeft()
        {
            if (tackle_GameObjectOfBreakablePillar == null ||
                tackle_GameObjectOfBreakablePillar.Length <= 0)
            {
                return 0;
            }

            int nCount = 0;
            for (int j = 0; j < tackle_GameObjectOfBreakablePillar.Length; j++)
            {
                if (tackle_GameObjectOfBreakablePillar[j] != null &&
                    tackle_GameObjectOfBreakablePillar[j].activeSelf)
                {
                    nCount++;
                }
            }

            return nCount;
        }

        /// <summary>
        /// For each listed pillar that is null or inactive, fires the event with the same index
        /// through EventManager, and logs an error when that index has no event. Standing pillars
        /// are skipped, and nothing fires when _EventCallsForBreakPillar is null.
        /// </summary>
        void OnDefeated_SaveBrokenPillars()
        {
            for (int j = 0; j < tackle_GameObjectOfBreakablePillar.Length; j++)
            {
                if (tackle_GameObjectOfBreakablePillar[j] != null &&
                    tackle_GameObjectOfBreakablePillar[j].activeSelf)
                {
                    continue;
                }

                if (_EventCallsForBreakPillar != null)
                {
                    RCG_Event inEvent = null;
                    if (j < _EventCallsForBreakPillar.Length)
                    {
                        inEvent = _EventCallsForBreakPillar[j];
                    }
                    if (inEvent != null)
                    {
                        EventManager.instance.CallEvent(inEvent);
                    }
                    else
                    {
                        Debug.LogError("Error with pillar " + j);
                    }
                }
            }
        }
        #endregion

        #region Taunt, Roar
        /// <summary>
        /// Callback passed to StartRoar; EndRoar runs it once.
        /// </summary>
        System.Action mAction_RoarEnded;
        /// <summary>
        /// Turns the brain off and enters Misuzu_Roar_TurnRed at priority 100, whatever bTurnRed
        /// is. The new callback replaces any earlier one that EndRoar has not yet run.
        /// </summary>
        public void StartRoar(System.Action actionRoarEnded = null, bool bTurnRed = false)
        {
            FsmAIBrain.enabled = false;
            Fsm.ChangeState<Misuzu_Roar_TurnRed>(100);

            mAction_RoarEnded = actionRoarEnded;
        }
        /// <summary>
        /// Turns the brain on and enters idle, then runs and clears the stored callback. Last, it
        /// ends the phase change, which returns Update_DoSuperSpecialAttacks to normal attack
        /// selection.
        /// </summary>
        public void EndRoar()
        {
            FsmAIBrain.enabled = true;
            Fsm.ChangeState<EnemyIdle>(-1);
            if (mAction_RoarEnded != null)
            {
                mAction_RoarEnded();
                mAction_RoarEnded = null;
            }
            m_bChangingPhase = false;
        }

        /// <summary>
        /// Taunt request flag, served in Update_DoSuperSpecialAttacks and cleared whenever another
        /// special attack starts.
        /// </summary>
        bool mbAI_Taunting = false;

        private bool mbTaunting = false;

        /// <summary>
        /// Hands control to Misuzu_Taunt; EndTaunt must follow to turn the brain back on.
        /// </summary>
        public void StartTaunt()
        {
            mbTaunting = true;
            FsmAIBrain.enabled = false;
            Fsm.ChangeState<Misuzu_Taunt>(100);
        }
        /// <summary>
        /// A taunt that ends during a tackle, as after a hit with mbTackle_StopAfterHittingPlayer
        /// on, ends the whole tackle through EndSholderTackle, which also restores the brain and
        /// idle. Otherwise the taunt goes straight back to idle.
        /// </summary>
        public void EndTaunt()
        {

            if (mbCurrentlyTackle)
            {
                mbTaunting = false;
                EndSholderTackle(false);
            }
            else
            {
                mbTaunting = false;
                Fsm.ChangeState<EnemyIdle>(-1);
                FsmAIBrain.enabled = true;
            }
        }

        #endregion Taunt

        #region ANIMATION
        /// <summary>
        /// Shakes the gameplay camera with strength 0.15; the pillar collision calls it.
        /// </summary>
        public void ANIMATION_DoCameraShake()
        {
            Debug.Log("<color=#ff0000ff>MISUZU</color>: groundshake");
            Singleton<GameplayCamera>.instance.Shake(0.15f);
        }
        #endregion ANIMATION

        private void DebugLog(string szLog)
        {
            Debug.LogFormat("<color=#ff00ffff>MisuzuEnity: </color>{0}", szLog);
        }

        #region OVERRIDE
        /// <summary>
        /// After the base handles the health drop, marks the phase change, queues a tackle and sets
        /// _CanNotGetHit. Reaching m_HealthPhase 2 also raises DamageMultiplier to 1.1. The change
        /// ends once the boss is down, gets up into the roar, and EndRoar runs.
        /// </summary>
        protected override void HealthBelowChange()
        {
            base.HealthBelowChange();
            m_bChangingPhase = true;
            // Force Misuzu to do a tackle in a bit
            mbAI_AttemptSholderTackle = true;
            _CanNotGetHit = true;
            if (m_HealthPhase == 2)
            {
                DamageMultiplier = 1.1f;
            }
        }
        public override void ChangeToLieState()
        {
            // Lying down always means the special lie-down state, entered at priority 99999.
            this.ChangeState<Misuzu_SpecialLieDown>(99999);
        }

        public override bool IsCurrentlyLieState()
        {
            return Fsm.IsCurrentState<Misuzu_SpecialLieDown>();
        }
        /// <summary>
        /// Entering idle, getup or walk reloads the tackle lie-down countdown with
        /// fGetupTimeFromStandard, 1.5 seconds by default.
        /// </summary>
        private void ActionCallback_FSM_StateChange()
        {
            if (Fsm.IsCurrentState<EnemyIdle>() ||
                Fsm.IsCurrentState<EnemyGetup>()||
                Fsm.IsCurrentState<EnemyWalk>())
            {
                mfTackle_LieDownTime_Countdown=fGetupTimeFromStandard;
                return;
            }
        }


        /// <summary>
        /// Runs the base defeat handling first, then fires the broken-pillar events, then enters
        /// the defeat state at priority 9999.
        /// </summary>
        protected override void PlayDefeatedState()
        {
            base.PlayDefeatedState();
            OnDefeated_SaveBrokenPillars();
            Fsm.ChangeState<Boss_DefeatStart>(9999);
        }

        #endregion OVERRIDE 
        /// <summary>
        /// Value the state-change callback loads into the lie-down countdown.
        /// </summary>
        [SerializeField]
        float fGetupTimeFromStandard=1.5f;


        /// <summary>
        /// Only m_HealthPhase 2 supplies an override hit spark; every other phase returns null.
        /// </summary>
        public override UnityEngine.GameObject GetVFX_HitSpeckAtVictim_Override()
        {
            if(m_HealthPhase==2)
            {
                return _Phase3_HitSpeckOverride;
            }
            return null;
        }

        /// <summary>
        /// Selects which voice event PlaySpecialMoveVO plays. MAX has no event and falls into the
        /// default case, which logs an error.
        /// </summary>
        public enum VO_meteor
        {
            butt_rubb,
            falling,
            jump_up,
            landed_hit,
            landed_miss,
            tackle,
            MAX,
        }
        [BoxGroup("SpecialMove VO")]
        [SerializeField]
        [FMODUnity.EventRefAttribute]
        public string _vo_meteor_butt_rub = null;
        [BoxGroup("SpecialMove VO")]
        [SerializeField]
        [FMODUnity.EventRefAttribute]
        public string _vo_meteor_falling = null;
        [BoxGroup("SpecialMove VO")]
        [SerializeField]
        [FMODUnity.EventRefAttribute]
        public string _vo_meteor_jump_up = null;
        [BoxGroup("SpecialMove VO")]
        [SerializeField]
        [FMODUnity.EventRefAttribute]
        public string _vo_meteor_landed_hit = null;
        [BoxGroup("SpecialMove VO")]
        [SerializeField]
        [FMODUnity.EventRefAttribute]
        public string _vo_meteor_landed_miss = null;
        [BoxGroup("SpecialMove VO")]
        [SerializeField]
        [FMODUnity.EventRefAttribute]
        public string _vo_Tackle = null;
        /// <summary>
        /// Maps the enum to its event string and plays it once at the world origin, since new
        /// Vector3() is (0, 0, 0). A null or empty string plays nothing.
        /// </summary>
        public void PlaySpecialMoveVO(MisuzuEntity.VO_meteor inVO)
        {
            string szEvent = string.Empty;
            switch (inVO)
            {
                case MisuzuEntity.VO_meteor.butt_rubb: szEvent = _vo_meteor_butt_rub; break;
                case MisuzuEntity.VO_meteor.falling: szEvent = _vo_meteor_falling; break;
                case MisuzuEntity.VO_meteor.jump_up: szEvent = _vo_meteor_jump_up; break;
                case MisuzuEntity.VO_meteor.landed_hit: szEvent = _vo_meteor_landed_hit; break;
                case MisuzuEntity.VO_meteor.landed_miss: szEvent = _vo_meteor_landed_miss; break;
                case MisuzuEntity.VO_meteor.tackle: szEvent = _vo_Tackle; break;
                default: Debug.LogError("invalid switch_case :" + inVO); break;
            }
            if (!string.IsNullOrEmpty(szEvent))
            {
                RCGAudio.instance.PlayOneShot(szEvent, new Vector3());
            }
        }

        /// <summary>
        /// Routes a normal hit. Health is checked first, so a phase change it flags already steers
        /// this hit. The routing then goes, in order: tackle get-hit, ground hit while lying,
        /// meteor end, knockdown during a phase change, and finally the generic get-hit state.
        /// </summary>
        public override void ReactGetHit()
        {
            DebugLog("ReactGetHit:" + string.Format("Statuma = {0}", Stamina));
            CheckForHealthChange();
            if (Cross20PercentDamage())
            {
                AI_AttemptTackleAttack();
            }

            if (mbCurrentlyTackle)
            {
                this.ChangeState<Misuzu_ShoulderTackle_GetHit>(1000);
                return;
            }

            if (IsMisuzuLyingDown())
            {
                this.ChangeState<Misuzu_SpecialGroundHit>(1000);
                return;
            }

            if (this.mbMeteorAttack)
            {
                EndMeteor();
            }

            if (m_bChangingPhase)
            {
                ReactKnockdown();
                return;
            }

            // Raises Countdown_AttackTime to at least the stun-from-hit value and never lowers a
            // larger one.
            if (Countdown_AttackTime < _AISetting.AttackTime_StunFromHit)
            {
                Countdown_AttackTime = _AISetting.AttackTime_StunFromHit;
            }
            // A slam is turned into a heavy reaction with no push. Because the phase-change case
            // returned above, the last argument is false only while the boss is in the
            // missed-landing loop. If the override returns true, no get-hit state is entered.
            if (VictimReaction.GetReactionType(false) == ReactionType.Slammed)
            {
                if (OnAttacked_OverrideDamageInfo(ReactionType.Heavy, new Vector2(0f, 0f),
                     !m_bChangingPhase &&
                     !Fsm.IsCurrentState<Misuzu_Meteor_Landing_Missed_Loop>()))
                {
                    return;
                }
            }

            IsAggressive = true;
            Debug.LogFormat("<color=#00ff00ff>ReactGetHit</color> Stamina = {0}", Stamina);
            m_Blocking_LastHitCountdown = _AISetting.Blocking_LastHitDoNotBlockUntil;
            this.ChangeState<EnemyGetHit>(9999);
        }
        /// <summary>
        /// Follows the same routing as ReactGetHit, with four differences: the tackle get-hit uses
        /// priority 10, and lying starts being tracked before the lying check. The fallback is a
        /// heavy reaction with a 5 unit push, or else EnemyKnockdown.
        /// </summary>
        public override void ReactKnockdown()
        {
            DebugLog("ReactKnockdown:" + string.Format("Statuma = {0}", Stamina));
            CheckForHealthChange();
            if (Cross20PercentDamage())
            {
                AI_AttemptTackleAttack();
            }
            if (mbCurrentlyTackle)
            {
                this.ChangeState<Misuzu_ShoulderTackle_GetHit>(10);
                return;
            }
            // Records stamina at the first knockdown since the last SetEndLyingSpecial; later
            // calls keep that first value.
            SetStartLyingSpecial();
            if (IsMisuzuLyingDown())
            {
                this.ChangeState<Misuzu_SpecialGroundHit>(-1);
                return;
            }
            if (this.mbMeteorAttack)
            {
                EndMeteor();
            }
            if (OnAttacked_OverrideDamageInfo(ReactionType.Heavy, new Vector2(5f, 0f),
                    !m_bChangingPhase &&
                     !Fsm.IsCurrentState<Misuzu_Meteor_Landing_Missed_Loop>()))
            {
                return;
            }

            IsAggressive = false;
            // Before the knockdown state, other attackers are switched to aggressive and the
            // anti-infinite tracker is reset.
            CombatEnitityMainManager.GetInstance(true).EnemyKnockDown_SetTheOtherWhoIsAttackingToAgressive(this);
            antiInfinite.Reset();
            this.ChangeState<EnemyKnockdown>(9999);
        }
        /// <summary>
        /// Works like ReactKnockdown, except that lying is recorded before the tackle check. The
        /// heavy override reuses the push impulse from the attack's stand reaction, and the
        /// fallback state is EnemyBlownback.
        /// </summary>
        public override void ReactBlownback()
        {
            DebugLog("ReactBlownback:" + string.Format("Statuma = {0}", Stamina));
            CheckForHealthChange();
            if (Cross20PercentDamage())
            {
                AI_AttemptTackleAttack();
            }
            SetStartLyingSpecial();
            if (mbCurrentlyTackle)
            {
                this.ChangeState<Misuzu_ShoulderTackle_GetHit>(10);
                return;
            }

            if (IsMisuzuLyingDown())
            {
                this.ChangeState<Misuzu_SpecialGroundHit>(-1);
                return;
            }
            if (mbMeteorAttack)
            {
                EndMeteor();
            }
            if (OnAttacked_OverrideDamageInfo(ReactionType.Heavy, VictimReaction.GetAttackDamageInfo().StandReaction.PushImpulse,
                    !m_bChangingPhase &&
                     !Fsm.IsCurrentState<Misuzu_Meteor_Landing_Missed_Loop>()))
            {
                return;
            }

            IsAggressive = false;
            CombatEnitityMainManager.GetInstance(true).EnemyKnockDown_SetTheOtherWhoIsAttackingToAgressive(this);
            this.ChangeState<EnemyBlownback>(9999);
        }

        /// <summary>
        /// Ground hits never end a meteor or use the heavy override. They go to the tackle get-hit
        /// while tackling, to the special ground hit while lying, and to the generic ground-hit
        /// state otherwise.
        /// </summary>
        public override void ReactGroundhit()
        {
            CheckForHealthChange();
            DebugLog("ReactGroundhit:" + string.Format("Statuma = {0}", Stamina));
            if (Cross20PercentDamage())
            {
                AI_AttemptTackleAttack();
            }
            if (mbCurrentlyTackle)
            {
                this.ChangeState<Misuzu_ShoulderTackle_GetHit>(10);
                return;
            }

            if (IsMisuzuLyingDown())
            {
                this.ChangeState<Misuzu_SpecialGroundHit>(-1);
            }
            else
            {
                IsAggressive = false;
                this.ChangeState<EnemyGroundhit>(9999);
            }
        }

        /// <summary>
        /// Held hits go to the tackle get-hit while tackling, and to EnemyHeldhit at priority 15
        /// otherwise.
        /// </summary>
        public override void ReactHeldhit()
        {
            CheckForHealthChange();
            DebugLog("ReactHeldhit:" + string.Format("Statuma = {0}", Stamina));
            if (Cross20PercentDamage())
            {
                AI_AttemptTackleAttack();
            }
            if (mbCurrentlyTackle)
            {
                this.ChangeState<Misuzu_ShoulderTackle_GetHit>(10);
                return;
            }

            IsAggressive = false;
            this.ChangeState<EnemyHeldhit>(15);
        }

        /// <summary>
        /// Sets a 60 second lie-down time before the base death handling, then turns off the smoke.
        /// An active tackle is ended and sent straight into the lie-down state. Finally, controls
        /// are disabled on every player.
        /// </summary>
        public override void DeathEvent(DamageInfo damageInfo)
        {
            DebugLog("DeathEvent:" + string.Format("Statuma = {0}", Stamina));
            _LieDownTime = 60f;
            base.DeathEvent(damageInfo);
            EnableVFXSmoking(false);

            if (this.mbCurrentlyTackle)
            {
                EndSholderTackle(false);
                ChangeToLieState();
            }
            CombatEnitityMainManager.GetInstance(true).EnableControlsOnAllPlayers(false);
        }
        public override void FinishGetup()
        {
            base.FinishGetup();
            int n = UnityEngine.Random.Range(0, 100);
            if (n < m_DoGetupAttackPercent)
            {
            }
        }

        #region OVERRIDE - DAMAGE

        /// <summary>
        /// Plays the slap sound for slap moves. During a tackle with
        /// mbTackle_StopAfterHittingPlayer on, a hit switches to Misuzu_Taunt, whose EndTaunt ends
        /// the tackle.
        /// </summary>
        public override void HitSomething(IDamageable victim, DamageInfo damageInfo)
        {
            base.HitSomething(victim, damageInfo);
            Helper_PlaySlapImpact();
            if (mbCurrentlyTackle && mbTackle_StopAfterHittingPlayer)
            {
                this.ChangeState<Misuzu_Taunt>(100);
            }
        }
        /// <summary>
        /// Does the same as HitSomething, for a hit that kills.
        /// </summary>
        public override void KilledSomething(IDamageable victim, DamageInfo damageInfo)
        {
            base.KilledSomething(victim, damageInfo);
            Helper_PlaySlapImpact();
            if (mbCurrentlyTackle && mbTackle_StopAfterHittingPlayer)
            {
                this.ChangeState<Misuzu_Taunt>(100);
            }
        }

        /// <summary>
        /// Matches any move whose name contains slap in any letter case, for example Slap or
        /// BIGSLAP.
        /// </summary>
        void Helper_PlaySlapImpact()
        {
            if (CurrentMove.MoveName.ToLower().Contains("slap"))
            {
                if (!string.IsNullOrEmpty(_sfx_SlapImpact))
                {
                    RCGAudio.instance.PlayOneShot(_sfx_SlapImpact, transform.position);
                }
            }
        }


        #endregion OVERRIDE - DAMAGE

        /// <summary>
        /// Slows time to a third, then waits one frame and one scaled second, which at that scale
        /// is about three real seconds. It then waits for the special lie-down state before
        /// restoring normal time and entering the defeat state.
        /// </summary>
        IEnumerator CoDeathBlow()
        {
            Time.timeScale = 0.3333f;
            yield return null;
            yield return new WaitForSeconds(1f);
            while (Fsm.IsCurrentState<Misuzu_SpecialLieDown>() == false)
            {
                yield return null;
            }
            Time.timeScale = 1.0f;
            Fsm.ChangeState<Boss_DefeatStart>(9999);
            yield return new WaitForSeconds(5f);

        }

        /// <summary>
        /// Retaliates from a block by sending the Special input with value 1.
        /// </summary>
        protected override void BlockingRetaliate()
        {
            mInput.DoInput(EnemyInput.typeOfInput.Special, 1f);
        }

        public override bool ValidateHit(Collider attackCollider, Collider defenseCollider, IAttacking attacker, IDamageable damagerable)
        {
            bool bValidate = base.ValidateHit(attackCollider, defenseCollider, attacker, damagerable);
            return (bValidate);
        }

        #region SOMETHING
        /// <summary>
        /// Stamina recorded by SetStartLyingSpecial; each write is logged.
        /// </summary>
        public int _healthAtTackleStart
        {
            get
            {
                return healthAtTackleStart;
            }
            set
            {
                healthAtTackleStart = value;
                DebugLog(string.Format("healthAtTackleStart = {0}", healthAtTackleStart));
            }
        }
        /// <summary>
        /// Reports whether the boss has lost at least its allowance below the recorded stamina. For
        /// example, with 200 recorded and an allowance of 30, stamina of 170 or less returns true
        /// and cuts the lie-down countdown to 0.5, while 171 returns false. It also returns false
        /// when not tackling or when stamina is 0 or less.
        /// </summary>
        public bool Tackle_GetHitTooMuch()
        {
            if (mbCurrentlyTackle == false)
            {
                return false;
            }

            if (Stamina <= 0)
            {
                return false;
            }

            if (Stamina <= _healthAtTackleStart - _sholdertackle_DamageBeforeGetup)
            {
                mfTackle_LieDownTime_Countdown = 0.5f;
                return (true);
            }
            else
            {
                return (false);
            }
        }
        /// <summary>
        /// True between SetStartLyingSpecial and SetEndLyingSpecial; while it is true, the recorded
        /// stamina is not overwritten.
        /// </summary>
        public bool _IsLyingDownSpecial { set; get; }
        public void SetStartLyingSpecial()
        {
            if (_IsLyingDownSpecial == false)
            {
                _IsLyingDownSpecial = true;
                _healthAtTackleStart = Stamina;
            }
        }
        public void SetEndLyingSpecial()
        {
            _IsLyingDownSpecial = false;
        }
        #endregion

        #region Stamina Thressshold
        
        private bool Cross20PercentDamage()
        {
            return false;
        }
        /// <summary>
        /// Queues a tackle in any phase above 0. When nCurrentThressholdCountdown is -1 or below,
        /// the tackle is also marked roar-first, which makes ForceTackle clear the request instead
        /// of starting a tackle.
        /// </summary>
        private void AI_AttemptTackleAttack()
        {
            if(m_HealthPhase<=0)
            {
                return;
            }

            if (nCurrentThressholdCountdown <= -1)
            {
                mbAI_AttemptSholderTackle = true;
                mbAI_AttemptSholderTackle_DoRoarFirst = true;
            }
            else
            {
                mbAI_AttemptSholderTackle = true;
                mbAI_AttemptSholderTackle_DoRoarFirst = false;
            }

        }
        #endregion

        /// <summary>
        /// Returns current as a fraction of starting, clamped to 0..1. For example, 50 of 200 gives
        /// 0.25, 0 or less gives 0, and 250 of 200 gives 1. A starting value of 0 with a positive
        /// current returns 1 from the second test, so that case never divides by zero.
        /// </summary>
        private float CalculatePercentage(float fCurrent, float fStarting)
        {
            if (fCurrent <= 0f)
            {
                return 0.0f;
            }
            else if (fCurrent >= fStarting)
            {
                return 1.0f;
            }
            else
            {
                return (fCurrent / fStarting);
            }
        }
        /// <summary>
        /// Counts the special lie-down, special ground-hit and knockdown-bounce states as lying.
        /// The result blocks special attacks and routes hits to Misuzu_SpecialGroundHit.
        /// </summary>
        bool IsMisuzuLyingDown()
        {
            return Fsm.IsCurrentState<Misuzu_SpecialLieDown>()
                        || Fsm.IsCurrentState<Misuzu_SpecialGroundHit>()
                        || Fsm.IsCurrentState<EnemyKnockdownBounce>();
        }

    }


}
