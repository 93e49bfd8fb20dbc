/*
 * Runs a player-controlled fighter on top of CombatEntity. Input comes from the PlayerInput
 * component, and each FixedUpdate the GroundControl and AirControl helpers update before Move.
 * Gameplay decisions such as attacks, grabs, hit reactions, pickups, doors, pits and dying are
 * made by switching states on Fsm with a priority. The class also keeps a Special meter that hits
 * refill and moves spend. Stamina, Special cap, speed, damage and luck come from PlayerAttributes
 * through UpdateFromAttributes. Awake builds the helper objects, and Start loads persisted values
 * and registers Save as a pre-save action; OnDestroy saves again and unsubscribes, in that order.
 */
using FMODUnity;
using NaughtyAttributes;
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using RalleLio;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.AI;
using UnityEngine.Profiling;
using quaveLia;

namespace VALLARIA
{
    /// <summary>
    /// Awake fetches PlayerRecruit with GetComponent and calls Setup on it without a null check, so
    /// this attribute makes sure the component is always there.
    /// </summary>
    [RequireComponent(typeof(PlayerRecruit))]
    public class Player : CombatEntity
    {
        /// <summary>
        /// Upper bound for Special, enforced by AddSpecial. UpdateFromAttributes overwrites it from
        /// the Special stat, and Load can overwrite it from session values. A value of 0 makes
        /// SpecialPercent a float division by zero.
        /// </summary>
        [BoxGroup("Stats")]
        public int MaxSpecial = 100;

        /// <summary>
        /// Awake copies this into Special. Load, which Start calls, then replaces it with 0 or with
        /// the saved amount, depending on the saved stamina.
        /// </summary>
        [BoxGroup("Stats")]
        public int StartingSpecial;

        /// <summary>
        /// Base speed WalkRunSpeed uses outside the run states.
        /// </summary>
        [BoxGroup("Movement")]
        public float WalkSpeed = 3.0f;

        /// <summary>
        /// Base speed WalkRunSpeed uses while in PlayerRun or PlayerObjectCarryRun.
        /// </summary>
        [BoxGroup("Movement")]
        public float RunSpeed = 4.0f;

        /// <summary>
        /// Depth fraction returned by WalkRunZSpeedPercentage when not running.
        /// </summary>
        [BoxGroup("Movement")]
        public float SpeedZPercent = 0.5f;

        /// <summary>
        /// Depth fraction returned by WalkRunZSpeedPercentage while in a run state.
        /// </summary>
        [BoxGroup("Movement")]
        public float RunSpeedZPercent = 0.3f;

        /// <summary>
        /// Vertical impulse, also readable and writable through DebugJumpImpulse. Jump(impulse)
        /// writes the value straight into the Y velocity rather than adding to it.
        /// </summary>
        [BoxGroup("Movement")]
        public float JumpImpulse = 18f;

        [BoxGroup("Movement")]
        public Vector2 WallJumpImpulse = new Vector2(6,15);

        [BoxGroup("Movement")]
        public float DodgeSpeed = 7;

        [BoxGroup("Movement")]
        public float DodgeTime = 0.1f;

        [BoxGroup("Combat")]
        public string HumanWeaponMoveName = "MOVE_NAME_HUMAN_WEAPON";	// The move to use with the weapon, retrieved from the moves inventory data table (Animator_WrestlerCharacter_STD_MovesData)

        /// <summary>
        /// Item name searched for in this character's move inventory by AttemptGrab. If no item has
        /// this name, or the item is not Acquired, air throws are refused unless
        /// GameplayTweaks.UnlockAllMoves is set.
        /// </summary>
        [BoxGroup("Combat")]
        public string AirThrowMoveName;

        /// <summary>
        /// FMOD event played by PlayVFX_Parry, but only when this string is non-empty.
        /// </summary>
        [BoxGroup("Sounds")]
        [EventRef]
        public string ParrySfx;

        [BoxGroup("Sounds")]
        [EventRef]
        public string LandSfx;

        [BoxGroup("Sounds")]
        [EventRef]
        public string JumpClimbSfx;

        [BoxGroup("Sounds")]
        [EventRef]
        public string KnockdownLandSfx;

        /// <summary>
        /// For Debugging?
        /// </summary>
        /// <value>The debug jump impulse.</value>
        public float DebugJumpImpulse
        {
            get
            {
                return JumpImpulse;
            }
            set
            {
                JumpImpulse = value;
            }
        }

        /// <summary>
        /// Checked by CanGetHit alongside the static debug flag. Either one being true blocks every
        /// hit.
        /// </summary>
        public bool Invincible { get; set; }

        /// <summary>
        /// Amount granted by DebugUpdate when AddXp is set. It is truncated to int, so 12.9 grants
        /// 12.
        /// </summary>
        public float XpToAdd { get; set; }
        /// <summary>
        /// One-shot trigger: DebugUpdate clears it on the same frame it grants XpToAdd.
        /// </summary>
        public bool AddXp { get; set; }
        /// <summary>
        /// DebugUpdate activates or deactivates _debugSpriteExtentsGameObject to match this flag.
        /// </summary>
        public bool DebugSpriteExtents { get; set; }

        /// <summary>
        /// Wraps a static field, so setting it on one Player changes invincibility for every Player
        /// instance.
        /// </summary>
        public bool DebugInvincible
        {
            get
            {
                return _debugInvincible;
            }
            set
            {
                _debugInvincible = value;
            }
        }
        /// <summary>
        /// Shared by all players. Save writes it into the session values, and Load restores it when
        /// those values are set.
        /// </summary>
        [BoxGroup("Debug")]
        private static bool _debugInvincible = false;

        /// <summary>
        /// Reads the recruit's class as its enum integer. The setter ignores values below 0 or at
        /// 14 and above; otherwise it installs a recruit with fixed arguments and refreshes the
        /// HUD.
        /// </summary>
        public int DebugRecruitClass
        {
            get
            {
                return (int)_playerRecruit.GetEnemyClassType();
            }
            set
            {
                int inEnemyClassType = value;

                if (inEnemyClassType < 0)
                    return;

                if (inEnemyClassType >= 14)
                    return;

                // The other recruit arguments are constants: 3, -1, Normal difficulty and no
                // character variation.
                _playerRecruit.SetRecruit((CombatEnitityMainManager.EnemyClassType)inEnemyClassType, 3, -1, EnemyEnitity.enumDifficultyType.Normal, CharacterVariationTypes.None);
                UI_HUDManager.Instance.UpdatePlayerHUD();
            }
        }

        /// <summary>
        /// Fill ratio of the Special meter. For example, Special 25 with MaxSpecial 100 gives 0.25.
        /// Nothing clamps it to 0..1 if MaxSpecial is lowered below Special.
        /// </summary>
        public float SpecialPercent { get { return ((float)Special / (float)MaxSpecial);  } }
        /// <summary>
        /// Special start
        /// </summary>
        public int Special { get; set; }
            
        /// <summary>
        /// Raised by AddSpecial, by SubtractSpecial and by the session-values branch of Load.
        /// Direct assignments to Special, as in Awake, Reset and OnLevelUp, do not raise it.
        /// </summary>
        public System.Action OnSpecialChanged;

        /// <summary>
        /// Debug marker whose active state DebugUpdate keeps in step with DebugSpriteExtents.
        /// </summary>
        [BoxGroup("Debug")]
        [SerializeField]
        private GameObject _debugSpriteExtentsGameObject;

        /// <summary>
        /// Prefab spawned by OnLevelUp, attached to the player's transform.
        /// </summary>
        [BoxGroup("Vfx")]
        public GameObject VfxLevelUp;
        /// <summary>
        /// Handle to the most recent level-up effect. SetAreaWhereToLevelUpVFX hides the area
        /// marker once this effect's object becomes inactive.
        /// </summary>
        private VfxObject vfxobjectLevelUp;

        /// <summary>
        /// Marker that LateUpdate moves under the player every frame. OnLevelUp activates it, and
        /// it is deactivated when the level-up effect ends.
        /// </summary>
        [BoxGroup("AreaWhereLevelUp")]
        public GameObject _AreaWhereToLevelUp;

        /// <summary>
        /// Played on the held victim's sprite each time AnimEvent_ApplyGrabHitDamage lands a grab
        /// hit.
        /// </summary>
        [BoxGroup("Vfx")]
        public VfxPlayOnEnableDisable vfxToggle_GrabHit_Hitspak;

        /// <summary>
        /// Spawned in world space by PlayVFX_Parry. Its first child is the part rotated to match
        /// facing.
        /// </summary>
        [BoxGroup("Blocking")]
        [SerializeField]
        private GameObject _prefabVFX_Parry = default;

        /// <summary>
        /// Parry window. BlockHit_PushBack only turns a block into a parry when
        /// GetTimeSinceLastBlock is at most this value.
        /// </summary>
        [BoxGroup("Blocking")]
        [SerializeField]
        private float _TimeInSinceBlockForPushback = 0.1f;

        /// <summary>
        /// Returns false while the player is either side of a grab (master or slave). Otherwise
        /// grabbing is allowed in walk, jump or fall, or during any jump move that has an air
        /// throw.
        /// </summary>
        public override bool CanGrab
        {
            get
            {
                if (Puppet.IsMaster)
                    return false;

                if (Puppet.IsSlave)
                    return false;

                // The air-throw allowance is read only from a current move that is a
                // JumpMoveDescription; any other move leaves it false.
                JumpMoveDescription jumpMove = null;
                bool bUsingAirThrow = false;
                if (CurrentMove != null && CurrentMove is JumpMoveDescription) // are we using jump moves??
                {
                    jumpMove = CurrentMove as JumpMoveDescription;
                    bUsingAirThrow = jumpMove.HaveAirThrow;
                }

                // We can only grab in these following states
                if (!Fsm.IsCurrentState<PlayerWalk>())
                    if (!Fsm.IsCurrentState<PlayerJump>())
                        if (!Fsm.IsCurrentState<PlayerFall>())
                            if (!bUsingAirThrow)
                                return false;
                return true;
            }
        }
        
        /// <summary>
        /// Set once in Awake by parsing ClassName as a PlayerCharacters name.
        /// </summary>
        private PlayerCharacters _playerCharacter;

        /// <summary>
        /// Effective horizontal speed. It starts from the walk or run base times the movement, stat
        /// and athletic-top multipliers, then applies at most one speed effect from skills and
        /// equipment, chosen by the slow and fast flags below.
        /// </summary>
        public float WalkRunSpeed
        {
            get
            {
                bool moving = (Fsm.IsCurrentState<PlayerRun>() || Fsm.IsCurrentState<PlayerObjectCarryRun>());
                // Carry-run counts as running, so carrying an object at a run uses RunSpeed too.
                float speed = (moving) ? RunSpeed : WalkSpeed;
                float athleticTopMulit = PlayerEquipEffectManager.Instance.AthleticTopEffect(this);
                // For example, RunSpeed 4 with all three multipliers at 1 gives an originalSpeed
                // of 4.
                float originalSpeed = speed * MovementSpeedModifier * StatSpeedMultiplier * athleticTopMulit;
                
                bool useuableSlow = false;
                bool useuableFast = false;
                // Unset multipliers stay at 1.0, so the Max and Min choices below only move away
                // from 1 because of an effect that is actually active.
                float useuableSlowSpeed = 1.0f;
                float useableSpecialSpeed = 1.0f;
                float equipmentSpeed = 1.0f;

                //SKILLS
                if (PlayerUseableEffectManager.Instance.IsInEffectSpecial(ClassNameToPlayerCharacter, UseableSpecialEffect.SlowBy10Levels30Seconds)) // Slow > 0.5
                {
                    useuableSlowSpeed = 0.5f;
                    useuableSlow = true;
                }
                if (PlayerUseableEffectManager.Instance.IsInEffectSpecial(ClassNameToPlayerCharacter, UseableSpecialEffect.MaxAG20Seconds)) // speed 2.0
                {
                    useableSpecialSpeed = 2.0f;
                    useuableFast = true;
                }

                //Equipment
                bool isSpeed6x = PlayerEquipEffectManager.Instance.IsInEffect(ClassNameToPlayerCharacter, EquipEffect.Speed6x);
                bool isDamage10x_15PercSpeed = PlayerEquipEffectManager.Instance.IsInEffect(ClassNameToPlayerCharacter, EquipEffect.Damage10x_15PercSpeed);
                // If both equipment effects are active, the second block overwrites equipmentSpeed
                // with 0.35 and sets both flags, so the check below returns originalSpeed
                // unchanged.
                if (isSpeed6x || isDamage10x_15PercSpeed)
                {
                    if (isSpeed6x) // speed 3.5
                    {
                        equipmentSpeed = 3.5f;
                        useuableFast = true;
                    }
                    if (isDamage10x_15PercSpeed) // speed 0.35
                    {
                        equipmentSpeed = 0.35f;
                        useuableSlow = true;
                    }
                }

                // When slow and fast effects are both present, or neither is, they cancel out. For
                // example, the slow skill (0.5) together with Speed6x (3.5) leaves the speed at
                // originalSpeed.
                if (useuableSlow == useuableFast)
                    return originalSpeed;
                // With only fast effects, the stronger one wins. For example, MaxAG20Seconds (2.0)
                // with Speed6x (3.5) turns 4 into 14.
                if (useuableFast)
                    return originalSpeed * Mathf.Max(useableSpecialSpeed, equipmentSpeed);
                else // must be useuable slow
                    return originalSpeed * Mathf.Min(useuableSlowSpeed, equipmentSpeed);
            }
        }

        /// <summary>
        /// Returns the extra speed a multiplier adds on top of the original. For example, 4 with
        /// 1.5 gives 2, and a multiplier of 1 gives 0.
        /// </summary>
        public float newWalkSpeedToAdd(float originalSpeed,float multiplier)
        {
            return (originalSpeed * (multiplier - 1));
        }

        /// <summary>
        /// Returns a fraction (SpeedZPercent or RunSpeedZPercent), not a speed. Run and carry-run
        /// states pick the run value.
        /// </summary>
        public float WalkRunZSpeedPercentage
        {
            get
            {
                bool isRunning = (Fsm.IsCurrentState<PlayerRun>() || Fsm.IsCurrentState<PlayerObjectCarryRun>());
                float percent = (isRunning) ? RunSpeedZPercent : SpeedZPercent;
                return percent;
            }
        }

        /// <summary>
        /// Non-zero values make CustomFixedMove call SetFrameVelocity(0, 0, DodgeVelocity) every
        /// fixed step.
        /// </summary>
        public float DodgeVelocity { get; set; }

        /// <summary>
        /// Created in Awake and ticked every Update.
        /// </summary>
        public PlayerDeath PlayerDeath { get; set; }

        /// <summary>
        /// Created in Awake and ticked every Update. EnterDoor stores the door on it.
        /// </summary>
        public PlayerDoorSwitch DoorSwitch { get; set; }

        /// <summary>
        /// Set to 1 in Awake and multiplied into WalkRunSpeed.
        /// </summary>
        public float MovementSpeedModifier { get; set; }
        /// <summary>
        /// Read through the PlayerInput fetched in Awake, so it is only usable after Awake.
        /// </summary>
        public int PlayerID { get { return _playerInput.PlayerID; } }

        public PlayerCharacters PlayerCharacter { get { return _playerCharacter; } }

        /// <summary>
        /// Set to 1 in Awake. UpdateFromAttributes then clamps the Luck stat into 1..9999.
        /// </summary>
        public float LuckModifier { get; set; }

        /// <summary>
        /// Sprite used by the dying sequence. PlayerDying_SetAngel moves, scales and shows or hides
        /// it; ToggleDeathAngel changes only its alpha; PlayerFadeOutAngel fades its effect.
        /// </summary>
        [BoxGroup("References")]
        [SerializeField]
        private SpriteComponent _deathAngel;

        /// <summary>
        /// Played at the player's position by RikiPlayProjectileStartVFX and mirrored when facing
        /// left.
        /// </summary>
        [BoxGroup("Riki shadow comb")]
        public GameObject _vfx_RikiProjectile_Start;
        /// <summary>
        /// Played by RikiPlayProjectileEndHitVFX, with the same facing and sorting handling as the
        /// start effect.
        /// </summary>
        [BoxGroup("Riki shadow comb")]
        public GameObject _vfx_RikiProjectile_End_Hit;

        /// <summary>
        /// Both controls are constructed in Awake around this player and updated at the start of
        /// every FixedUpdate, before Move.
        /// </summary>
        private GroundControl _groundControl;
        private AirControl _airControl;

        /// <summary>
        /// The same component as CombatInput, kept with its concrete type for PlayerID, LockInput
        /// and the button flags.
        /// </summary>
        private PlayerInput _playerInput;

        [HideInInspector]
        [SerializeField]
        private PlayerSave _playerSave;

        /// <summary>
        /// This is the the script that determines the current Stamina, etc and upgrades their stats
        /// </summary>
        [BoxGroup("EXP")]
        public PlayerStatSystem _PlayerStatSystem;
        /// <summary>
        /// Every write also refreshes the HUD when it exists, so regeneration, pit damage and
        /// loading all update the display without extra calls.
        /// </summary>
        public override int Stamina
        {
            get { return base.Stamina; }
            set {
                base.Stamina = value;

                if (UI_HUDManager.Instance != null)
                    UI_HUDManager.Instance.UpdatePlayerHUD();
            }
        }
        /// <summary>
        /// Taken from the required component in Awake. It is reset on death, updated by grabs and
        /// persisted by Save and Load.
        /// </summary>
        public PlayerRecruit _playerRecruit;

        /// <summary>
        /// Incremented by AddSuccessfulParry. Save always writes it, but Load restores it only when
        /// session values are set.
        /// </summary>
        private int _successfulParries;
        public int SuccessfulParries { get { return _successfulParries; } }

        private bool bTouchingWallStuff = false;

        /// <summary>
        /// Built from the class name and player id. For example, ClassName Foo with PlayerID 1
        /// gives PlayerSave_Foo1.
        /// </summary>
        private string PlayerSaveName { get { return "PlayerSave_" + ClassName + PlayerID.ToString(); } }

        /// <summary>
        /// Set while CoPauseGame waits a fixed step, so repeated start presses in that gap cannot
        /// queue a second pause.
        /// </summary>
        private bool waitingToPause = false;

        /// <summary>
        /// Delay passed to FallIntoPit, stored here for the pit state to read.
        /// </summary>
        public float _FallIntoPit_Delay;

        [BoxGroup("PlayerDying")]
        [SerializeField] private GameObject _PlayerDying_vfx_constance;
        [BoxGroup("PlayerDying")]
        [SerializeField] private GameObject _PlayerDying_vfx_revive;
        /// <summary>
        /// Seconds of dying before death becomes final; default 5.
        /// </summary>
        [BoxGroup("PlayerDying")]
        public float _PlayerDying_TimeUntilTrueDeath = 5.0f;
        public float _PlayerDying_Counter { get; set; }
        /// <summary>
        /// Local position of the angel at percentage 0 in PlayerDying_SetAngel.
        /// </summary>
        [BoxGroup("PlayerDying")]
        public Vector3 _PlayerDying_Angel_StartPos = new Vector3(-0.719f, 0.43f, 0);
        /// <summary>
        /// Local position of the angel at percentage 1. Only Y differs from the start position, so
        /// the angel rises straight up.
        /// </summary>
        [BoxGroup("PlayerDying")]
        public Vector3 _PlayerDying_Angel_EndPos = new Vector3(-0.719f, 5f, 0);
        public float _PlayerDying_Speed { get; set; }

        [BoxGroup("PlayerDying")]
        [HideInInspector]
        private Transform _PlayerDying_Transform_Angel;
        /// <summary>
        /// Percentage at which the angel reaches full scale. Below it the scale grows linearly from
        /// 0.
        /// </summary>
        [BoxGroup("PlayerDying")]
        public float _PlayerDying_Angle_WhenToMaxScale = 0.2f;
        public bool _PlayerDying_MovingAngel_Stop { get; set; }


        [BoxGroup("PlayerDying")]
        [SerializeField] private GameObject _PlayerDying_vfx_hitspackWhenHit;

        [BoxGroup("PlayerDying")]
        [SerializeField] private AnimationCurve _PlayerDying_Curve_AngelGoingDown;

        /// <summary>
        /// Positions and scales the death angel for a progress value. With the default fields, 0.1
        /// gives scale 0.5 and Y ≈ 0.887, while 0.5 gives scale 1 and Y ≈ 2.715. The position uses
        /// LerpUnclamped, so values outside 0..1 carry on past the end points, but scale stays in
        /// 0..1.
        /// </summary>
        public void PlayerDying_SetAngel(float bPercentage, bool bHideAtZero = false)
        {
            // The transform is looked up once and cached for later calls.
            if (_PlayerDying_Transform_Angel == null)
                _PlayerDying_Transform_Angel = _deathAngel.GetComponent<Transform>();
            if (_PlayerDying_Transform_Angel == null)
            {
                Debug.LogError("Something is wrong! cannot get transform of Angel");
                return;
            }

            // A zero or negative value hides the angel only when bHideAtZero is set. Otherwise it
            // is shown at the start position with scale 0.
            if (bPercentage <= 0 && bHideAtZero)
            {
                _deathAngel.gameObject.SetActive(false);
                return;
            }
            _deathAngel.gameObject.SetActive(true);

            _PlayerDying_Transform_Angel.localPosition = Vector3.LerpUnclamped(_PlayerDying_Angel_StartPos, _PlayerDying_Angel_EndPos, bPercentage);
            float fScale = Mathf.Clamp01(bPercentage / _PlayerDying_Angle_WhenToMaxScale);
            _PlayerDying_Transform_Angel.localScale = new Vector3(fScale, fScale, fScale);
        }
        private VfxObject _PlayerDying_vfxObject_constance;
        /// <summary>
        /// Keeps at most one looping dying effect. Enabling while a handle is held does nothing,
        /// and disabling stops emission and drops the handle so the next enable spawns a new
        /// effect.
        /// </summary>
        public void PlayerDying_PlayVFX_Constance(bool bEnable)
        {
            if (bEnable)
            {
                if (_PlayerDying_vfxObject_constance == null)
                {
                    VfxManager.Flags f = VfxManager.Flags.None;
                    f |= VfxManager.Flags.InheritParentPosition;
                    f |= VfxManager.Flags.NoAutoKill;
                    f |= VfxManager.Flags.InheritParentRotation;
                    _PlayerDying_vfxObject_constance = VfxManager.Get.Play(_PlayerDying_vfx_constance, transform, f, Vector3.zero);
                    // Sorts the effect against the character sprite with an offset of -25.
                    VfxHelper.SetSortProxy(_PlayerDying_vfxObject_constance, 0, CharacterSprite.gameObject, -25);
                }
            }
            else
            {
                if (_PlayerDying_vfxObject_constance != null)
                {
                    _PlayerDying_vfxObject_constance.StopEmitting();
                    _PlayerDying_vfxObject_constance = null;
                }
            }
        }
        /// <summary>
        /// Attaches a VfxFader to the angel's current effect, if one is playing, and points the
        /// fader at that effect.
        /// </summary>
        public void PlayerFadeOutAngel()
        {
            VfxPlayOnEnableDisable vfxAngelDeathFX = _deathAngel.GetComponent<VfxPlayOnEnableDisable>();
            if (vfxAngelDeathFX.mVFXObject != null)
            {
                VfxFader fader = vfxAngelDeathFX.mVFXObject.Vfx.AddComponent<VfxFader>();
                fader._myVFX = vfxAngelDeathFX.mVFXObject;
            }
        }
        /// <summary>
        /// Unlike the disable path of PlayerDying_PlayVFX_Constance, this kills the effect outright
        /// instead of only stopping emission. OnDestroy calls it so no effect is left behind.
        /// </summary>
        public void PlayerDying_KillVFX_Constance()
        {
            if (_PlayerDying_vfxObject_constance != null)
            {
                VfxManager.Get.KillVfxObject(_PlayerDying_vfxObject_constance);
                _PlayerDying_vfxObject_constance = null;
            }
        }
        /// <summary>
        /// Spawns the revive effect on the player without keeping a handle, then sorts it just
        /// above the character sprite when it has a SortProxy.
        /// </summary>
        public void PlayerDying_PlayVFX_Revive()
        {
            VfxManager.Flags f = VfxManager.Flags.None;
            f |= VfxManager.Flags.InheritParentPosition;
            f |= VfxManager.Flags.InheritParentRotation;
            Vector3 vPos = transform.position;
            VfxObject pAngel = VfxManager.Get.Play(_PlayerDying_vfx_revive, transform, f, new Vector3(0, 0, 0));
            SortProxy sort = pAngel.Vfx.GetComponentInChildren<SortProxy>();
            if (sort != null)
            {
                sort.updateTarget(null);
                sort.sortWithObj = this.CharacterSprite.gameObject;
                sort.sortWithPriority = 1;
            }
        }
        /// <summary>
        /// Gives the dying states the hit-spark prefab and, below, the curve for the angel's
        /// descent.
        /// </summary>
        public GameObject PlayerDying_GetHitSpack()
        {
            return _PlayerDying_vfx_hitspackWhenHit;
        }
        public AnimationCurve PlayerDying_GetAnimationCurveGoingDown()
        {
            return _PlayerDying_Curve_AngelGoingDown;
        }

        public void ResetAccessories_RingPop()
        {
        }

        /// <summary>
        /// Health regeneration from two equipment effects, each added per frame into its own float
        /// accumulator. Only the whole part is applied, and the fraction is carried over. For
        /// example, 0.3 per frame applies 1 stamina on the fourth frame and keeps 0.2. A total
        /// below 1, including a negative one, is never applied.
        /// </summary>
        private void HealthRegenUpdate()
        {
            _AthlethicBottom_HealthToAdd += PlayerEquipEffectManager.Instance.AthleticBottomEffect(this);
            bool bHealthUpdated = false;
            
            if ((int)_AthlethicBottom_HealthToAdd > 0)
            {                
                this.Stamina += (int)_AthlethicBottom_HealthToAdd;
                _AthlethicBottom_HealthToAdd -= (int)_AthlethicBottom_HealthToAdd;
                bHealthUpdated = true;
            }

            _RingPop_HealthToAdd += PlayerEquipEffectManager.Instance.RingPopEffect(this);
            if ((int)_RingPop_HealthToAdd > 0)
            {
                this.Stamina += (int)_RingPop_HealthToAdd;
                _RingPop_HealthToAdd -= (int)_RingPop_HealthToAdd;
                bHealthUpdated = true;
            }

            // The Stamina setter already refreshes the HUD when it exists. This call is made only
            // when regeneration applied something, and it assumes the HUD manager exists.
            if (bHealthUpdated) UI_HUDManager.Instance.UpdatePlayerHUD();
        }
        private float _AthlethicBottom_HealthToAdd = 0;
        private float _RingPop_HealthToAdd = 0;

        /// <summary>
        /// Found on the first projectile fire and cached.
        /// </summary>
        private AboboProjectileController _ProjectileController;
        /// <summary>
        /// Fires a projectile from a child AboboProjectileController, using facing and team. If
        /// none is found, it logs an error and does nothing; the lookup is retried on the next
        /// call.
        /// </summary>
        public void _ANIMATION_FireProjectile()
        {
            if (_ProjectileController == null)
            {
                _ProjectileController = GetComponentInChildren<AboboProjectileController>();
                if (_ProjectileController == null)
                {
                    Debug.LogError("Missing _ProjectileController");
                    return;
                }
            }

            _ProjectileController.FireProjectile(Facing.FacingSign, Team.TeamType);
        }

        #region Riki Projectile
        /// \brief: Denotes which function should be called
        /// 1. For when the animation for RikiProjectileStart ends. (Firing the projectile)
        /// 2. For when the animation RikiProjectileEnd ends. (Playing the end vfx right after finishing)
        
        public void RikiProjectile_LastProjectileThrown()
        {
            // Priority -1 is passed to the state change.
            Fsm.ChangeState<PlayerRiki_ProjectileStarts>(-1);
        }
        /// <summary>
        /// Spawns the start effect at the player's current world position without parenting it. It
        /// is rotated 180° about Y when facing left and sorted just above the character sprite.
        /// </summary>
        public void RikiPlayProjectileStartVFX()
        {
            if (_vfx_RikiProjectile_Start != null)
            {
                VfxManager.Flags flag = VfxManager.Flags.FireAndForget;
                
                VfxObject obj = VfxManager.Get.PlayInWorld(_vfx_RikiProjectile_Start, flag, transform.position);
                if (Facing.FacingSign == -1)
                    obj.Vfx.transform.rotation = Quaternion.Euler(0, 180, 0);

                SortProxy sort = obj.Vfx.GetComponentInChildren<SortProxy>();
                if (sort != null)
                {
                    sort.sortWithObj = CharacterSprite.gameObject;
                    sort.sortWithPriority = 1;
                    sort.updateTarget(null);
                }
            }
        }
        public void RikiProjectile_LastProjectileFinish(bool bHitSomething)
        {
            // Always moves to the end-hit state with priority 999.
            Fsm.ChangeState<PlayerRiki_ProjectileEnd_Hit>(999);
        }
        /// <summary>
        /// Same spawning, mirroring and sorting as the start effect, using the end-hit prefab.
        /// </summary>
        public void RikiPlayProjectileEndHitVFX()
        {
            if (_vfx_RikiProjectile_End_Hit != null)
            {
                VfxManager.Flags flag = VfxManager.Flags.FireAndForget;
                
                VfxObject obj = VfxManager.Get.PlayInWorld(_vfx_RikiProjectile_End_Hit, flag, transform.position);
                if (Facing.FacingSign == -1)
                    obj.Vfx.transform.rotation = Quaternion.Euler(0, 180, 0);

                SortProxy sort = obj.Vfx.GetComponentInChildren<SortProxy>();
                if (sort != null)
                {
                    sort.sortWithObj = CharacterSprite.gameObject;
                    sort.sortWithPriority = 1;
                    sort.updateTarget(null);
                }
            }
        }
        #endregion

        /// <summary>
        /// Reset to false in Awake. When set, OnDestroy skips its Save call.
        /// </summary>
        public bool _DoNotSaveOnDestroy { get; set; }

        public void AddSuccessfulParry()
        {
            _successfulParries++;
        }

        /// <summary>
        /// Dropping the object while swinging or throwing it would leave the player in an object
        /// state with nothing held, so those states go back to idle.
        /// </summary>
        public override void AfterDrop()
        {
            base.AfterDrop();

            // returning to idle state after dropping object
            if (Fsm.IsCurrentState<PlayerObjectSwing>() || Fsm.IsCurrentState<PlayerObjectSwingInAir>() || Fsm.IsCurrentState<PlayerObjectThrow>())
            {
                Fsm.ChangeState<PlayerIdle>(-1);
            }
        }
        
        private GameObject _NavMeshObsticle;
        /// <summary>
        /// Caches the GameObject of the first NavMeshObstacle found in the children, if there is
        /// one.
        /// </summary>
        private void InitNavMeshObsticle()
        {
            if (_NavMeshObsticle == null)
            {
                NavMeshObstacle comp = GetComponentInChildren<NavMeshObstacle>();
                if (comp != null)
                {
                    _NavMeshObsticle = comp.gameObject;
                }
            }
        }
        public void EnableNavMeshobsticle(bool bEnable)
        {
        }

        /// <summary>
        /// Builds the helpers that need this entity before anything else runs. Start's Load then
        /// relies on _playerRecruit, PlayerDeath and ClassNameToPlayerCharacter being ready.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            _DoNotSaveOnDestroy = false;

            // Calls Awake on the UI_TestBed singleton directly, before the input and helpers are
            // set up.
            UI_TestBed.Instance.Awake();


            CombatInput = GetComponent<PlayerInput>();
            
            _groundControl = new GroundControl(this);
            _airControl = new AirControl(this);
            DoorSwitch = new PlayerDoorSwitch(this);
            PlayerDeath = new PlayerDeath(this);

            _PlayerStatSystem = new PlayerStatSystem(this);
            
            // Temporary starting value; Load in Start replaces it.
            Special = StartingSpecial;

            _playerRecruit = GetComponent<PlayerRecruit>();
            _playerRecruit.Setup(this);

            _playerInput = GetComponent<PlayerInput>();
            // Enum.Parse throws ArgumentException if ClassName is not a PlayerCharacters name,
            // which stops the rest of Awake.
            _playerCharacter = ((PlayerCharacters)System.Enum.Parse(typeof(PlayerCharacters), ClassName));
            
            MovementSpeedModifier = 1f;
            LuckModifier = 1f;

            InitNavMeshObsticle();
        }

        /// <summary>
        /// Puts the player in the idle state that matches what it carries, then loads persisted
        /// state and hooks into saving and scene loading.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            _PlayerDying_MovingAngel_Stop = false;
            ChangeStateWeaponCheckWeapon_Idle(0);

            // Registers Save so the persistent store pulls this player's values before it writes.
            if (PersistentData.InstanceNoReload != null)
                PersistentData.InstanceNoReload.RegisterPreSaveAction(Save);

            // Load reads PersistentData.Instance without checking HasInstance.
            Load();

            // Sanity for FPS so that in the build we can see the correct FPS.
            Application.targetFrameRate = 60;

            // OnSceneLoaded unlocks input after a load unless an intro with portraits is active.
            // OnDestroy removes this handler.
            Singleton<SceneLoader>.instance.OnLoadingSceneFinished += OnSceneLoaded;

            // Attribute data may not exist yet at Start, so the coroutine waits for it before
            // applying stats and refreshing the HUD.
            StartCoroutine(CoUpdateFromAttributes());
        }

        /// <summary>
        /// Kills the dying effect, saves unless told not to, then detaches Save and the scene
        /// callback so the singletons stop calling into a destroyed object.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            PlayerDying_KillVFX_Constance();

            if (_DoNotSaveOnDestroy == false)
            {
                Save();
            }
           
            // Removing Save here keeps the persistent store from calling a destroyed player on
            // later saves.
            if (PersistentData.InstanceNoReload != null)
                PersistentData.Instance.DeregisterPreSaveAction(Save);

            if (Singleton<SceneLoader>.HasInstance() && Singleton<SceneLoader>.instance.OnLoadingSceneFinished != null)
                Singleton<SceneLoader>.instance.OnLoadingSceneFinished -= OnSceneLoaded;
        }

        /// <summary>
        /// Per-frame work runs in order: animator velocities, death and door helpers, debug
        /// toggles, then regeneration.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            AnimatorParameters();
            
            PlayerDeath.Update();
            DoorSwitch.Update();

            DebugUpdate();
            HealthRegenUpdate();
        }

        /// <summary>
        /// Physics-step work: the controls update before Move uses their output, then the recruit
        /// button is handled, then the pause check.
        /// </summary>
        protected override void FixedUpdate()
        {
            base.FixedUpdate();


            _groundControl.Update();
            _airControl.Update();

            Move();    

            if (CombatInput.Recruit)
            {
                _playerRecruit.RecruitButtonPressed();
            }

            // Pausing is disabled while the dying sequence runs.
            if (!PlayerDeath.IsDying())
                CheckPause(true);
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();

            SetAreaWhereToLevelUpVFX();
        }

        /// <summary>
        /// Keeps the level-up area marker just under the player (Z + 0.01). While the marker is
        /// active, it is hidden once the level-up effect's object has gone inactive. If there is no
        /// effect handle or Vfx object, the marker stays active.
        /// </summary>
        public void SetAreaWhereToLevelUpVFX()
        {
            if (_AreaWhereToLevelUp != null)
            {
                Vector3 originalPosition = transform.position;
                originalPosition.z += 0.01f;
                _AreaWhereToLevelUp.transform.position = originalPosition;

                if (_AreaWhereToLevelUp.activeSelf)
                {
                    bool bVfxObjectLevelUpNull = false;
                    if (vfxobjectLevelUp != null)
                    {
                        if (vfxobjectLevelUp.Vfx != null)
                        {
                            if (vfxobjectLevelUp.Vfx.activeSelf == false)
                            {
                                bVfxObjectLevelUpNull = true;
                            }
                        }
                    }

                    if (bVfxObjectLevelUpNull)
                    {
                        _AreaWhereToLevelUp.SetActive(false);
                    }
                }
            }
        }

        private void OnSceneLoaded()
        {
            // Input is unlocked only when there is no intro, or its component is inactive;
            // otherwise the intro keeps control.
            StartSceneWithPortraits intro = FindObjectOfType<StartSceneWithPortraits>();
            if (intro == null || !intro.isActiveAndEnabled)
                _playerInput.LockInput = false;
        }

        public void SetFacingFromInput()
        {
            // A zero horizontal direction leaves facing unchanged, so standing still or moving
            // only in depth keeps the last facing.
            if (CombatInput.HorizontalDir != 0)
                Facing.SetFacingFromSign(CombatInput.HorizontalDir);
        }
        
        private void AnimatorParameters()
        {
            // Absolute values are sent, so the animator sees speed without direction.
            Animator.SetFloat("VelocityX", Mathf.Abs(EntityPhysics.Velocity.x));
            Animator.SetFloat("VelocityY", Mathf.Abs(EntityPhysics.Velocity.y));
        }

        /// <summary>
        /// Forces locked air velocity even if air control is already running unlocked, and stops
        /// facing changes during the attack.
        /// </summary>
        public void AirAttack()
        {
            EnableAirControl(true, true);
            AirControlDisallowFacing();
        }

        public bool CanWalk()
        {
            // Needs some directional input. While ZNavLock is enabled there must also be a
            // horizontal component, so pure depth input does not count.
            return CombatInput.HasDirectionalInput && (!ZNavLock.Enabled || CombatInput.HorizontalDir != 0);
        }

        /// <summary>
        /// True only when starting a run is possible: run held, not already running, not carrying a
        /// heavy object and able to walk. It returns false while a run state is already active.
        /// </summary>
        public bool CanRun()
        {
            if ((!CombatInput.Run))
                return false;

            if ((Fsm.IsCurrentState<PlayerRun>() || Fsm.IsCurrentState<PlayerObjectCarryRun>()))
                return false;

            if (IsCarryingHeavyPickupObject())
                return false;

            if (!CanWalk())
                return false;

            return true;
        }

        #region Ground Control
        public void EnableGroundControl()
        {
            _groundControl.Enabled = true;
        }

        public void DisableGroundControl()
        {
            _groundControl.Enabled = false;
        }
        #endregion

        #region Air Control
        /// <summary>
        /// If air control is already enabled and force is false, the current locked mode is kept
        /// and the argument is ignored. For example, calling with true while unlocked stays
        /// unlocked.
        /// </summary>
        public void EnableAirControl(bool lockedVelocity, bool force = false)
        {
            if (_airControl.Enabled && !force)
                lockedVelocity = _airControl.LockedVelocity;

            if (lockedVelocity)
            {
                _airControl.EnableLockedVelocity();
            }
            else
            {
                _airControl.EnableUnlockedVelocity();
            }
        }

        public void DisableAirControl()
        {
            _airControl.Enabled = false;
        }

        public void AirControlDisallowFacing()
        {
            _airControl.AllowFacingControl = false;
        }

        /// <summary>
        /// Clears the locked air velocity to zero. The second argument is true, as in
        /// SetAirControlLockedVelocity.
        /// </summary>
        public void ResetAirControlLockedVelocity()
        {
            _airControl.SetLockedVelocity(Vector3.zero, true);
        }

        public void SetAirControlLockedVelocity(Vector3 velocity)
        {
            _airControl.SetLockedVelocity(velocity, true);
        }

        /// <summary>
        /// When locked-velocity air control touches a side wall and is not rising faster than 0.5,
        /// X speed is limited to magnitude 1 with its sign kept. Touching a one-way surface skips
        /// the rising check. For example, -4 becomes -1 and 0.6 is kept. Front and back contact
        /// limit Z the same way, without the one-way exemption. The locked velocity is written back
        /// even when nothing changed.
        /// </summary>
        public void CheckForHitWallWhileInAirLock_JumpFall()
        {
            if (CounterWallSlide.IsTouchingSide() || CounterWallSlide.IsTouchingSideBigBox() || CounterWallSlide.IsTouchingOneWay())
            {
                if (_airControl.LockedVelocity)
                {
                    if (EntityPhysics.Velocity.y <= 0.5f || CounterWallSlide.IsTouchingOneWay())
                    {
                        Vector3 currentVelocity = _airControl.GetVelocity();

                        if (Mathf.Abs(currentVelocity.x) > 1f)
                        {
                            if (currentVelocity.x > 0)
                            {
                                Debug.Log("CheckForHitWallWhileInAirLock_JumpFall  (currentVelocity.x > 0)");
                                currentVelocity.x = 1f;
                            }
                            else
                            {
                                Debug.Log("CheckForHitWallWhileInAirLock_JumpFall  else");
                                currentVelocity.x = -1f;
                            }
                        }

                        SetAirControlLockedVelocity(currentVelocity);
                    }
                }
            }

            if (CounterWallSlide.IsTouchingFront() || CounterWallSlide.IsTouchingBack())
            {
                if (_airControl.LockedVelocity)
                {
                    if (EntityPhysics.Velocity.y <= 0.5f)
                    {
                        Vector3 currentVelocity = _airControl.GetVelocity();

                        if (Mathf.Abs(currentVelocity.z) > 1f)
                        {
                            if (currentVelocity.z > 0)
                            {
                                Debug.Log("CheckForHitWallWhileInAirLock_JumpFall  (currentVelocity.x > 0)");
                                currentVelocity.z = 1f;
                            }
                            else
                            {
                                Debug.Log("CheckForHitWallWhileInAirLock_JumpFall  else");
                                currentVelocity.z = -1f;
                            }
                        }

                        SetAirControlLockedVelocity(currentVelocity);
                    }
                }
            }
        }
        #endregion

        #region Jump
        public void Jump(float impulse)
        {
            // Replaces the vertical velocity rather than adding to it, and clears IsGrounded
            // straight away so ground checks on the same step do not treat the player as landed.
            EntityPhysics.SetVelocityY(impulse);

            IsGrounded = false;
        }
        #endregion

        public void PublicChangeToAttackState()
        {
            ChangeToAttackState();
        }

        /// <summary>
        /// Charges the move's SpecialCost, truncated to int, before the state change. A grab master
        /// goes to master throw or master attack, and a throw also makes the held victim enter its
        /// thrown state. Otherwise the player attacks in the air when air attacks are allowed or
        /// when climbing, and on the ground in every other case.
        /// </summary>
        protected override void ChangeToAttackState()
        {
            SubtractSpecial((int)CurrentMove.SpecialCost);

            if (Puppet.IsMaster)
            {
                if (CurrentMove is ThrowMoveDescription)
                {
                    ChangeState<PlayerMasterThrow>(10);
                    Puppet.Slave.Thrown();
                }
                else
                {
                    ChangeState<PlayerMasterAttack>(10);
                }
            }
            else if (CanAirAttack || Climb.IsClimbing)
            {
                ChangeState<PlayerJumpAttack>(5);
            }
            else
            {
                ChangeState<PlayerAttack>(5);
            }
        }

        public override void BlockEvent(DamageInfo damageInfo)
        {
            base.BlockEvent(damageInfo);
            // Rumbles this player's controller and plays the class-specific blocked-hit animation,
            // named ClassName + "BlockedHit".
            Rumble.RumbleController(PlayerID, Singleton<RumbleDefs>.instance.PlayerBlock);

            PlayAnimation(ClassName + "BlockedHit", 0f);
        }

        /// <summary>
        /// Adjusts frame velocity after the base move. It stores the velocity for air control,
        /// applies a dodge if any, adds one-shot extra velocity, and finally stops movement that
        /// would leave the camera view.
        /// </summary>
        protected override void CustomFixedMove()
        {
            base.CustomFixedMove();

            // While not climbing, air control keeps a copy of this step's velocity, passing false
            // as the second argument where the public setters pass true.
            if (!Climb.IsClimbing)
                _airControl.SetLockedVelocity(FrameVelocity, false);

            // will apply dodge velocity directly... Force the dodge move forward.
            if (Math.Abs(DodgeVelocity) > float.Epsilon)
            {
                SetFrameVelocity(0, 0, DodgeVelocity);
            }

            // ExtraFrameVelocity is applied once and then cleared, so AddAdditionalVelocity only
            // affects the next fixed step.
            SetFrameVelocity(ExtraFrameVelocity.x, ExtraFrameVelocity.y, ExtraFrameVelocity.z);
            ExtraFrameVelocity = Vector3.zero;
            CheckCameraBounds();
        }

        public override bool ValidateHit(Collider attackCollider, Collider defenseCollider, IAttacking attacker, IDamageable damagerable)
        {
            // special case where we can revive players if we attack them when they are down (or dead)
            if (Fsm.IsCurrentState<PlayerDeathLie_Down>())
            {
                return ValidateHitWhenDown(attackCollider, defenseCollider, attacker);
            }
            return base.ValidateHit(attackCollider, defenseCollider, attacker, damagerable);
        }

        /// <summary>
        /// Accepts a hit on a downed player only if it passes every check: both colliders have a
        /// Team, the attacker is on Player or Player2, the Z gap is within tolerance when the move
        /// checks Z, this hit id has not hit before, the reaction is not Whiff, and the damage is
        /// marked _ToRevivePlayer. An accepted hit goes to DamageEvent with 0 damage and records
        /// the attacker.
        /// </summary>
        private bool ValidateHitWhenDown(Collider attackCollider, Collider defenseCollider, IAttacking attacker)
        {
            CombatEntity attackerEntity = attackCollider.GetComponentInParent<CombatEntity>();
            CombatEntity victimEntity = defenseCollider.GetComponentInParent<CombatEntity>();
            DamageInfo damageInfo = attacker.GetDamageInfo(transform);
            // The hit position is recorded before any check, so it also changes on hits that are
            // then rejected.
            LastHitPosition.SetPositionFromColliders(attackCollider, defenseCollider);
            
            Team attackerTeam = attackCollider.GetComponentInParent<Team>();
            Team victimTeam = defenseCollider.GetComponentInParent<Team>();
            
            if (attackerTeam == null || victimTeam == null)
            {
                Debug.LogErrorFormat("Missing Team:\nAttacker = {0} ||| victim = {1}", attackerTeam, victimTeam);
                return false;
            }
            // Hit * my * team
            if (attackerTeam.TeamType != TeamType.Player && attackerTeam.TeamType != TeamType.Player2)
                return false;
            
            bool checkZPosition = attacker.CheckZPosition;
            if (checkZPosition)
            {
                if (Mathf.Abs(attacker.GetGameObject().transform.position.z - transform.position.z) > ZDiffHitTolerance)
                    return false;
            }


            if (VictimReaction.HasBeenHitByAttackerMoveId(attacker.HitId))
                return false;

            AttackReaction groundReaction = damageInfo.GroundedReaction;
            if (groundReaction.ReactionType == ReactionType.Whiff)
                return false;

            if (!damageInfo._ToRevivePlayer)
                return false;

            DamageEvent(damageInfo, 0);
            
            LastHitBy_NonKnockdown = attackCollider.GetComponentInParent<CombatEntity>();
            return true;
        }

        /// <summary>
        /// Uses the sprite renderer position, with Z set to 0, in viewport space. For example, a
        /// viewport X of 1.02 while moving right sets X velocity to 0, while moving left is still
        /// allowed. If there is no gameplay camera, nothing is limited.
        /// </summary>
        private void CheckCameraBounds()
        {
            // Lean towards a camera boundaries solution for just the character's model instead of this script (pivot points)
            Vector3 characterWorldPosition = new Vector3(CharacterSprite.RendererPosition.x, CharacterSprite.RendererPosition.y, 0);

            if (!Singleton<GameplayCamera>.HasInstance())
                return;
            
            Camera cam = Singleton<GameplayCamera>.instance.Camera;
            if (cam != null)
            {
                Vector3 camWorldToViewportPoint = cam.WorldToViewportPoint(characterWorldPosition);

                if (((camWorldToViewportPoint.x >= 1) && ((EntityPhysics.Velocity.x > 0) || FrameVelocity.x > 0)) ||
                    ((camWorldToViewportPoint.x <= 0) && ((EntityPhysics.Velocity.x < 0) || FrameVelocity.x < 0)))
                {
                    EntityPhysics.SetVelocityX(0);
                    FrameVelocity.x = 0;
                }
            }
        }

        /// <summary>
        /// AddAdditionalVelocity replaces this value, so when it is called several times before a
        /// fixed step, only the last value is applied.
        /// </summary>
        Vector3 ExtraFrameVelocity = Vector3.zero;
        public void AddAdditionalVelocity(Vector3 extraVelocity)
        {
            ExtraFrameVelocity = extraVelocity;
        }

        /// <summary>
        /// Checked in order: static debug invincibility, Invincible, hit pause, then death and the
        /// base rules. Any of them blocks the hit.
        /// </summary>
        public override bool CanGetHit()
        {
            if (_debugInvincible)
                return false;

            if (Invincible)
                return false;

            if (PauseOnHit.IsPaused)
                return false;
            
            return !IsDead && base.CanGetHit();
        }

        public override void DeathEvent(DamageInfo damageInfo)
        {
            base.DeathEvent(damageInfo);
            // The recruit is reset before the death sequence starts.
            _playerRecruit.Reset();
            PlayerDeath.Die(damageInfo);
        }

        /// <summary>
        /// Every landed hit refills Special by the current move's SpecialToAdd and reports a weapon
        /// hit for this frame.
        /// </summary>
        public override void HitSomething(IDamageable victim, DamageInfo damageInfo)
        {
            base.HitSomething(victim, damageInfo);
            AddSpecial(CurrentMove.SpecialToAdd);
            WeaponHitThisFrame();
        }

        /// <summary>
        /// Records the kill on the test bed when the input is a PlayerInput and the victim is a
        /// CombatEntity, adds Special if there is a current move, then grants XP for enemy victims.
        /// </summary>
        public override void KilledSomething(IDamageable victim, DamageInfo damageInfo)
        {
            base.KilledSomething(victim, damageInfo);

            PlayerInput playerIn = CombatInput as PlayerInput;
            CombatEntity cEntity = victim as CombatEntity;
            if (playerIn != null && cEntity != null)
            {
                UI_TestBed.Instance.AddDeathByPlayer(playerIn.PlayerID, cEntity.ClassName);
            }

            if (CurrentMove != null)
                AddSpecial(CurrentMove.SpecialToAdd);
            WeaponHitThisFrame();


            EnemyEnitity KilledEnemy = (victim as EnemyEnitity);
            AddEXPFromDefeatedEnemey(KilledEnemy);
        }

        /// <summary>
        /// Victims that are not EnemyEnitity are ignored. An enemy gives its EXP to this character
        /// only, or to every player when GiveEXPToAllPlayers is set. The gym-shorts effect runs
        /// after either grant.
        /// </summary>
        public void AddEXPFromDefeatedEnemey(EnemyEnitity inEnemy)
        {
            if (inEnemy != null)
            {
                if (inEnemy.GiveEXPToAllPlayers == false)
                {
                    PlayerAttributes.Instance.GainXP(ClassNameToPlayerCharacter, inEnemy.EXPToGive);
                }
                else
                {
                    PlayerAttributes.Instance.GainXPAll(inEnemy.EXPToGive);
                }
                PlayerEquipEffectManager.Instance.GymShortsEffect(ClassNameToPlayerCharacter, this);
            }
        }

        /// <summary>
        /// Does nothing in any active scene whose name contains "cutscene", in any letter case.
        /// With checkInput false the start button is not required. In both cases the game must not
        /// already be paused, the phones must be available and allowed to open, the scene must not
        /// be fading out, and no pause may already be waiting.
        /// </summary>
        public void CheckPause(bool checkInput = true)
        {
            if (SceneManager.GetActiveScene().name.ToLower().Contains("cutscene"))
                return;

            if ((checkInput && CombatInput.StartInput ||
                !checkInput))
            {
                if (GameState.CurrentState != GameStates.Paused
                    && UI_PhoneManager.instance != null
                    && !LoadRequiredAssets.GetLoadedComponent<UI_SceneTransitioner>().FadingOut
                    && !waitingToPause
                    && UI_PhoneManager.instance.CanOpenPhones
                    )
                {
                    StartCoroutine(CoPauseGame());
                }
            }
        }

        /// <summary>
        /// Waits one fixed step before pausing, and does not pause if the player has no stamina
        /// left. While a map notification plays, this player's map indicators are shown instead of
        /// the phones.
        /// </summary>
        private IEnumerator CoPauseGame()
        {
            waitingToPause = true;
            yield return new WaitForFixedUpdate();
            waitingToPause = false;

            if (Stamina > 0)
            {
                GameState.CurrentState = GameStates.Paused;
                MusicManager.instance.OnPause();
                if (!UI_MapIndicator.Instance.NotificationIsPlaying)
                {
                    UI_PhoneManager.instance.OpenPhones();
                }
                else
                {
                    UI_PhoneManager.instance.ShowMapIndicators(_playerInput.PlayerID);
                }
            }
        }

        protected bool CheckDebug()
        {
            return false;
        }

        private void DebugUpdate()
        {
            // The level is logged right after granting, so any level-up from this XP shows in the
            // message.
            if (AddXp)
            {
                AddXp = false;
                PlayerAttributes.Instance.GainXP(ClassNameToPlayerCharacter, (int)XpToAdd);
                Debug.LogFormat("<color=green>{0} Level: {1}</color>", ClassName, PlayerAttributes.Instance.Players[(int)ClassNameToPlayerCharacter].Level);
            }

            if (_debugSpriteExtentsGameObject != null)
            {
                if (DebugSpriteExtents && !_debugSpriteExtentsGameObject.activeInHierarchy)
                {
                    _debugSpriteExtentsGameObject.SetActive(true);
                }
                else if (!DebugSpriteExtents && _debugSpriteExtentsGameObject.activeInHierarchy)
                {
                    _debugSpriteExtentsGameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Starts falling only on the step where GroundCheck reports the ground was just left.
        /// </summary>
        public void CheckFall()
        {
            if (GroundCheck.LeftGround)
                ChangeState<PlayerFall>(10);
        }

        public override void ReactGetHit()
        {
            // Hit, knockdown and blownback reactions all use priority 9999, the same value Grabbed
            // uses.
            ChangeState<PlayerGetHit>(9999);
        }

        public override void ReactKnockdown()
        {
            ChangeState<PlayerKnockdown>(9999);
        }

        public override void ReactBlownback()
        {
            ChangeState<PlayerBlownback>(9999);
        }

        public override void ReactGroundhit()
        {
            // Ground hits on a player lying in the death state play the death get-hit reaction
            // instead of the normal ground hit.
            if (Fsm.IsCurrentState<PlayerDeathLie_Down>())
                ChangeState<PlayerDeathLie_GetHit>(15);
            else
                ChangeState<PlayerGroundhit>(15);
        }

        public override void ReactHeldhit()
        {
            ChangeState<PlayerHeldhit>(15);
        }

        /// <summary>
        /// Grabs are refused for lying victims, victims already in a grab, a Z gap beyond
        /// tolerance, hit pause, or the same team. When both sides are grounded, a groggy victim at
        /// nearly the same height can be grabbed from the front or from behind. When this player is
        /// airborne, an air throw may be tried instead.
        /// </summary>
        public override void AttemptGrab(CombatEntity victim)
        {
            if (victim.IsLying)
                return;

            if (victim.Puppet.InPuppet)
                return;

            if (Mathf.Abs(transform.position.z - victim.transform.position.z) > ZDiffHitTolerance)
                return;

            if (PauseOnHit.IsPaused)
                return;

            if (Team.TeamType == victim.Team.TeamType)
                return;

            if ((IsGrounded && victim.IsGrounded))
            {
                if (victim.IsGroggy == false)
                    return;

                // Height must match within 0.2, so a victim standing on a raised surface cannot be
                // grabbed.
                if (Mathf.Abs(transform.position.y - victim.transform.position.y) > 0.2f)
                    return;


                Vector3 dif = victim.transform.position - transform.position;
                // Facing opposite ways, the grab works when the victim is on the side this player
                // faces. For example, facing +1 with the victim at dif.x 0.5 is a front grab.
                if (Facing.FacingSign != victim.Facing.FacingSign)
                {
                    bool grabSuccess = false;
                    if (Facing.FacingSign > 0 && dif.x > 0)
                    {
                        grabSuccess = true;
                    }
                    else if (Facing.FacingSign < 0 && dif.x < 0)
                    {
                        grabSuccess = true;
                    }
                    if (grabSuccess)
                    {
                        LastHitBy_NonKnockdown = victim;

                        SuccessfulGrab(victim);
                    }
                }
                else
                {
                    // Facing the same way with the victim in front means this player is behind the
                    // victim. A begging enemy cannot be grabbed from behind.
                    bool grabFromBehind = false;
                    if (Facing.FacingSign > 0 && dif.x > 0)
                    {
                        grabFromBehind = true;
                    }
                    else if (Facing.FacingSign < 0 && dif.x < 0)
                    {
                        grabFromBehind = true;
                    }
                    if (victim.Fsm.IsCurrentState<EnemyBegging>())
                        grabFromBehind = false;

                    if (grabFromBehind)
                    {
                        LastHitBy_NonKnockdown = victim;

                        SuccessfulGrab(victim);
                    }
                }
            }
            else if (IsGrounded == false)
            {
                string moveName = ClassName + "MasterAirThrow";
                if (CharacterDescription.Moves.ContainsKey(moveName) == false)
                {
                    Debug.LogErrorFormat("Missing {0} in Animator", moveName);
                    return;
                }
                MoveDescription moveDescriptionAirThrow = CharacterDescription.Moves[moveName];

                if ((Special <= moveDescriptionAirThrow.SpecialCost) && !DebugIgnoreSpecialValue)
                    return;

                // While the shadow object is active, a local shadow Y of -2 or higher refuses the
                // air throw.
                if (ShadowObject.activeSelf)
                {
                    if (ShadowObject.transform.localPosition.y >= -2.0f)
                        return;
                }

                // If the move is locked, don't allow it.
                bool unlockedAllMoves = Singleton<GameplayTweaks>.instance.UnlockAllMoves;
                Data_Item movesAirThrow = PlayerGlobalInventory.instance.PlayerInventories[(int)ClassNameToPlayerCharacter].MoveInventory.Items.Find(x => x.ItemName == AirThrowMoveName);
                bool unlockedThisMove = true;
                if ((movesAirThrow == null) || !((Data_MovesItem)movesAirThrow).Acquired)
                    unlockedThisMove = false;

                if (unlockedAllMoves)
                    unlockedThisMove = true;

                if (!unlockedThisMove)
                    return;

                // Only regular EnemyEnitity victims can be air thrown; bosses, sub-bosses, NPCs
                // and recruit assists are excluded.
                if (_playerInput.Heavy && _playerInput.Special)
                {
                    if (victim is BossBaseEntity)
                        return;
                    if (victim is SubBossBaseEntity)
                        return;
                    if (victim is NPCEntity)
                        return;
                    if (!(victim is EnemyEnitity))
                        return;

                    EnemyEnitity enemy = victim as EnemyEnitity;
                    if (enemy.IsRecruitAssistEntity())
                        return;

                    SuccessfulAirThrow(victim);
                }
            }
        }

        protected override void SuccessfulGrab(CombatEntity victim)
        {
            // Set before the base grab. It is true when both entities face the same way, which is
            // the from-behind case in AttemptGrab.
            _SuccessGrab_FromBehind = (Facing.FacingSign == victim.Facing.FacingSign);

            base.SuccessfulGrab(victim);
            _playerRecruit.SetLastGrabbed(victim);
            ChangeState<PlayerMasterIdle>(10);
        }
        /// <summary>
        /// Performs the base grab without entering PlayerMasterIdle, then starts the air throw at
        /// once. ChangeToAttackState charges its Special cost and chooses the state.
        /// </summary>
        private void SuccessfulAirThrow(CombatEntity victim)
        {
            base.SuccessfulGrab(victim);

            // Air Throwing of our own
            _playerRecruit.SetLastGrabbed(victim);
            CurrentMove = CharacterDescription.Moves[ClassName + "MasterAirThrow"];
            ChangeToAttackState();
        }

        protected override void Grabbed()
        {
            base.Grabbed();
            // Being grabbed uses the top reaction priority so it overrides whatever the player was
            // doing.
            ChangeState<PlayerSlaveIdle>(9999);
        }

        public override void Thrown()
        {
            base.Thrown();
            ChangeState<PlayerSlaveThrow>(-1);
        }

        public override void ThrowBreak()
        {
            base.ThrowBreak();
        }

        /// <summary>
        /// Applies the current move's damage to the held victim, credits this player as attacker,
        /// counts a grab hit, refills Special, and plays the hit spark on the victim's sprite, or
        /// with no target if the victim has no sprite. Does nothing when nothing is held.
        /// </summary>
        public void AnimEvent_ApplyGrabHitDamage()
        {
            if (Puppet.Slave == null)
                return;

            DamageInfo damageInfo = CurrentMove.DamageInfo;
            damageInfo.Attacker = this;
            Puppet.Slave.DamageEvent(damageInfo);
            Puppet.AddGrabHit();
            AddSpecial(CurrentMove.SpecialToAdd);

            if (vfxToggle_GrabHit_Hitspak != null)
            {
                GameObject attachedObject = null;
                var spriteComponent = Puppet.Slave.CharacterSprite;
                if (spriteComponent != null)
                    attachedObject = spriteComponent.gameObject;

                vfxToggle_GrabHit_Hitspak.PlayNow(attachedObject, 1);
            }
        }

        public override void ThrowPickup()
        {
            ThrowPickup(false);
        }

        public override void ThrowPickup(bool fromBlockPushedByPlayer = false)
        {
            // Throwing a quest item withdraws its pending interact events and its quest
            // requirement before the throw.
            if (PickupObject.IsQuestItem)
            {
                InteractEntity_HeavyDrop questItem = PickupObject.GetComponent<InteractEntity_HeavyDrop>();
                EventManager.instance.RemoveCalledEvents(questItem.OnInteractEvents);

                Singleton<QuestManager>.instance.RemoveQuestItemRequirement(questItem.Item as Data_QuestItemRequirement);
            }

            // Kept in a local so the weapon check after the base throw uses the object that was
            // held.
            PickupObject pickup = this.PickupObject;
            base.ThrowPickup(fromBlockPushedByPlayer);

            bool isWeapon = pickup is Weapon;
            if (isWeapon)
            {
                Weapon weapon = (pickup as Weapon);
                // A thrown weapon deals double damage when its remaining uses are at or below the
                // multi-tool threshold for that weapon.
                if (weapon.GetWeaponUsesLeft() <= PlayerEquipEffectManager.Instance.MultiToolEffect(weapon))
                {
                    weapon._DoubleDamageOnThrown = true;
                }
            }
        }

        public override bool CanSwingPickup()
        {
            // Swinging a held object also needs the Quick button.
            return base.CanSwingPickup() && CombatInput.Quick;
        }

        public override bool QuickHeavySpecialPerformThrow()
        {
            // Throwing also needs one of Quick, Heavy or Special.
            return base.QuickHeavySpecialPerformThrow() && (CombatInput.Quick || CombatInput.Heavy || CombatInput.Special);
        }

        /// <summary>
        /// Clears death and lying, resets the death helper and re-reads attributes before refilling
        /// Stamina, so StartingStamina is current. Special is emptied without raising
        /// OnSpecialChanged. OnEntityDamaged is raised so its listeners refresh.
        /// </summary>
        public void Reset(bool bResetHealth = true)
        {
            IsDead = false;
            SetIsLying(false);
            PlayerDeath.Reset();
            UpdateFromAttributes();

            if (bResetHealth)
                Stamina = StartingStamina;

            Special = 0;

            _playerInput.LockStandardButtonPress = false;

            if (OnEntityDamaged != null)
                OnEntityDamaged();
        }

        protected void SpecialChanged()
        {
            if (OnSpecialChanged != null)
                OnSpecialChanged();
        }

        /// <summary>
        /// The fake-tattoos effect can change the amount by reference before it is added. The
        /// result is capped at MaxSpecial: 90 + 25 gives 100. There is no lower clamp, so a
        /// negative amount can take Special below 0.
        /// </summary>
        public void AddSpecial(int amount)
        {
            PlayerEquipEffectManager.Instance.FakeTatoosEffect(ClassNameToPlayerCharacter, ref amount);
            Special += amount;
            Special = Mathf.Min(Special, MaxSpecial);
            SpecialChanged();
        }

        /// <summary>
        /// Either infinite-Special effect turns the cost into 0. The result is floored at 0: 10 -
        /// 25 gives 0.
        /// </summary>
        public void SubtractSpecial(int amount)
        {
            if (PlayerUseableEffectManager.Instance.IsInEffectSpecial(ClassNameToPlayerCharacter, UseableSpecialEffect.InfiniteSP20Seconds) ||
                PlayerEquipEffectManager.Instance.IsInEffect(PlayerCharacter, EquipEffect.InfiniteSP))
            {
                amount = 0;
            }
            Special -= amount;
            Special = Mathf.Max(Special, 0);
            SpecialChanged();
        }

        public override void OnCatchObject(PickupObject pickupObject)
        {
            // A caught object goes through the base pickup handling but enters the catch state
            // instead of the pickup state.
            base.OnPickupObject(pickupObject);
            ChangeState<PlayerCatchObject>(10);
        }

        public override void OnPickupObject(PickupObject pickupObject)
        {
            base.OnPickupObject(pickupObject);
            ChangeState<PlayerPickupObject>(10);
        }

        public override void SceneTransitionPickup(PickupObject pickupObject)
        {
            base.SceneTransitionPickup(pickupObject);
            // Objects carried across a scene transition go straight to carry idle without the
            // pickup animation.
            ChangeState<PlayerObjectCarryIdle>(10);
        }

        public override void RemovePickup()
        {
            base.RemovePickup();
            // After the pickup is removed, the idle state is chosen from whatever is still
            // carried.
            ChangeStateWeaponCheckWeapon_Idle(10);
        }

        #region Save Data

        /// <summary>
        /// Writes this character's values into PersistentData, keyed by ClassName. Stats and money
        /// come from the entries indexed by ClassNameToPlayerCharacter. The debug and multiplier
        /// values go into the shared session structure. Returns without writing when no
        /// PersistentData exists.
        /// </summary>
        public void Save()
        {
            if (!PersistentData.HasInstance)
                return;

            PersistentData.Instance.Stamina.Set(ClassName, Stamina);
            PersistentData.Instance.Special.Set(ClassName, Special);
            PersistentData.Instance.Level.Set(ClassName, PlayerAttributes.Instance.Players[(int)ClassNameToPlayerCharacter].Level);
            PersistentData.Instance.Experience.Set(ClassName, PlayerAttributes.Instance.Players[(int)ClassNameToPlayerCharacter].CurrentXPAmount);
            PersistentData.Instance.TotalExperience.Set(ClassName, PlayerAttributes.Instance.Players[(int)ClassNameToPlayerCharacter].TotalXPEarned);
            PersistentData.Instance.Money.Set(ClassName, PlayerGlobalInventory.instance.PlayerInventories[(int)ClassNameToPlayerCharacter].Money);
            PersistentData.Instance.AddedStamina.Set(ClassName, PlayerAttributes.Instance.Players[(int)ClassNameToPlayerCharacter].AddedStamina);
            PersistentData.Instance.AddedSpecial.Set(ClassName, PlayerAttributes.Instance.Players[(int)ClassNameToPlayerCharacter].AddedSpecial);
            PersistentData.Instance.AddedAgility.Set(ClassName, PlayerAttributes.Instance.Players[(int)ClassNameToPlayerCharacter].AddedAgility);
            PersistentData.Instance.AddedWeapons.Set(ClassName, PlayerAttributes.Instance.Players[(int)ClassNameToPlayerCharacter].AddedWeapons);
            PersistentData.Instance.AddedAttack.Set(ClassName, PlayerAttributes.Instance.Players[(int)ClassNameToPlayerCharacter].AddedAttack);
            PersistentData.Instance.AddedLuck.Set(ClassName, PlayerAttributes.Instance.Players[(int)ClassNameToPlayerCharacter].AddedLuck);
            PersistentData.Instance.PlayerRecruit.Set(ClassName, _playerRecruit.GetSaveData_PlayerRecruitData());
            PersistentData.Instance.SuccessfulParries.Set(ClassName, _successfulParries);

            PersistentData.Instance.SessionValueDataStructure.IsInvincible_Debug = _debugInvincible;
            PersistentData.Instance.SessionValueDataStructure.StartingStamina_Debug = StartingStamina;
            PersistentData.Instance.SessionValueDataStructure.DamageMultipler_Debug = DamageMultiplier;
            PersistentData.Instance.SessionValueDataStructure.WeaponDamageMultiplier_Debug = WeaponDamageMultiplier;
            PersistentData.Instance.SessionValueDataStructure.SpeedMultiplier_Debug = StatSpeedMultiplier;
            PersistentData.Instance.SessionValueDataStructure.MaxSpecial_Debug = MaxSpecial;
        }

        /// <summary>
        /// Reapplies attributes first so StartingStamina is valid for the zero-stamina case, then
        /// restores level (at least 1), XP, added stats, money and the recruit. A saved stamina of
        /// 0 or less restarts at StartingStamina with empty Special. Session debug values are
        /// applied only when they have been set.
        /// </summary>
        public void Load()
        {
            UpdateFromAttributes();
            
            PlayerAttributes.Instance.Players[(int)ClassNameToPlayerCharacter].Level = Mathf.Max(PersistentData.Instance.Level.Get(ClassName), 1);
            PlayerAttributes.Instance.Players[(int)ClassNameToPlayerCharacter].CurrentXPAmount = PersistentData.Instance.Experience.Get(ClassName);
            PlayerAttributes.Instance.Players[(int)ClassNameToPlayerCharacter].TotalXPEarned = PersistentData.Instance.TotalExperience.Get(ClassName);
            PlayerAttributes.Instance.Players[(int)ClassNameToPlayerCharacter].AddedStamina = PersistentData.Instance.AddedStamina.Get(ClassName);
            PlayerAttributes.Instance.Players[(int)ClassNameToPlayerCharacter].AddedSpecial = PersistentData.Instance.AddedSpecial.Get(ClassName);
            PlayerAttributes.Instance.Players[(int)ClassNameToPlayerCharacter].AddedAgility = PersistentData.Instance.AddedAgility.Get(ClassName);
            PlayerAttributes.Instance.Players[(int)ClassNameToPlayerCharacter].AddedWeapons = PersistentData.Instance.AddedWeapons.Get(ClassName);
            PlayerAttributes.Instance.Players[(int)ClassNameToPlayerCharacter].AddedAttack = PersistentData.Instance.AddedAttack.Get(ClassName);
            PlayerAttributes.Instance.Players[(int)ClassNameToPlayerCharacter].AddedLuck = PersistentData.Instance.AddedLuck.Get(ClassName);
            PlayerGlobalInventory.instance.PlayerInventories[(int)ClassNameToPlayerCharacter].Money = PersistentData.Instance.Money.Get(ClassName);

            _playerRecruit.Load(PersistentData.Instance.PlayerRecruit.Get(ClassName));

            // We don't want the player to respawn at 0 health
            if (PersistentData.Instance.Stamina.Get(ClassName) <= 0)
            {
                Stamina = StartingStamina;
                Special = 0;
            }
            else
            {
                Special = PersistentData.Instance.Special.Get(ClassName);
                StartingStamina = (int) PlayerAttributes.Instance.GetStatValue(PlayerAttributeEnum.Stamina, (int)ClassNameToPlayerCharacter);
                Stamina = PersistentData.Instance.Stamina.Get(ClassName);
            }

            if (PersistentData.Instance.SessionValueDataStructure.AreValuesSet)
            {
                _debugInvincible = PersistentData.Instance.SessionValueDataStructure.IsInvincible_Debug;
                DamageMultiplier = PersistentData.Instance.SessionValueDataStructure.DamageMultipler_Debug;
                WeaponDamageMultiplier = PersistentData.Instance.SessionValueDataStructure.WeaponDamageMultiplier_Debug;
                StatSpeedMultiplier = PersistentData.Instance.SessionValueDataStructure.SpeedMultiplier_Debug;
                MaxSpecial = PersistentData.Instance.SessionValueDataStructure.MaxSpecial_Debug;
                _successfulParries = PersistentData.Instance.SuccessfulParries.Get(ClassName);

                // After the session values, derived properties and attributes are refreshed and
                // Special listeners are notified.
                UpdatePropertyValues();
                UpdateFromAttributes();
                SpecialChanged();
            }
        }
        #endregion

        /// <summary>
        /// Works out the final damage through DamageEvent_GetDamage and forwards the unchanged info
        /// with that amount.
        /// </summary>
        public override void DamageEvent(DamageInfo damageInfo)
        {
            DamageInfo newDamageInfo = damageInfo;
            int damageToCause = DamageEvent_GetDamage(damageInfo);

            DamageEvent(newDamageInfo, damageToCause);
        }

        public void EnterDoor(Door doorEntered)
        {
            DoorSwitch.DoorEntered = doorEntered;

            // Only a carried enemy body is dropped before entering the door; other pickups go
            // through with the player.
            Weapon_EnemyBody body = PickupObject as Weapon_EnemyBody;
            if (body != null)
                DropPickupObject();

            ChangeState<PlayerEnterDoor>(10);
        }

        /// <summary>
        /// Turns a block into a parry only when the player is blocking and the block started within
        /// _TimeInSinceBlockForPushback. With the default 0.1, a block 0.05 ago parries and one 0.2
        /// ago does not.
        /// </summary>
        public bool BlockHit_PushBack()
        {
            if (IsBlocking == false)
                return false;

            if (GetTimeSinceLastBlock() > _TimeInSinceBlockForPushback)
                return false;

            ChangeState<PlayerParry>(-1);
            return true;
        }


        public void PlayVFX_Parry()
        {
            if (!string.IsNullOrEmpty(ParrySfx))
            {
                // The parry sound is played at Vector3.zero, not at the player's position.
                RCGAudio.instance.PlayOneShot(ParrySfx, Vector3.zero);
            }

            if (_prefabVFX_Parry != null)
            {
                VfxObject bug = VfxManager.Get.PlayInWorld(_prefabVFX_Parry, VfxManager.Flags.None, transform.position);
                // Only the first child is rotated for facing, and it is set explicitly both ways
                // so a reused effect never keeps an old mirror.
                if (Facing.FacingSign == -1)
                    bug.Vfx.transform.GetChild(0).rotation = Quaternion.Euler(0, 180, 0);
                else
                    bug.Vfx.transform.GetChild(0).rotation = Quaternion.identity;

                SortProxy proxy = bug.Vfx.GetComponent<SortProxy>();

                if (CharacterSprite != null)
                    proxy.sortWithObj = CharacterSprite.gameObject;
            }
        }

        /// <summary>
        /// Changes only the angel's alpha (1 or 0). Unlike PlayerDying_SetAngel, it never changes
        /// the angel's active state, position or scale.
        /// </summary>
        public void ToggleDeathAngel(bool toggle)
        {
            if (_deathAngel == null)
                return;

            Color newColor = _deathAngel.color;
            newColor.a = toggle ? 1 : 0;
            _deathAngel.color = newColor;
        }

        /// <summary>
        /// Stores the respawn delay and applies pit damage, unless any enemy-team boss already has
        /// zero stamina, in which case the damage is 0. Reaching zero stamina reports a player
        /// death, and the pit state is entered in every case.
        /// </summary>
        public override void FallIntoPit(float fDelayBeforeRespawning = 0.0f, int nDamage = 0)
        {
            _FallIntoPit_Delay = fDelayBeforeRespawning;

            // Happens after a fight is won but the Boss slides off the map
            List<CombatEntity> listCombatEntity = CombatEnitityMainManager.GetInstance(true).GetListOfCombatEntity(TeamType.Enemy);
            for (int i = 0; i < listCombatEntity.Count; i++)
            {
                var HasBossDeadCheck = listCombatEntity[i] as BossBaseEntity;
                if (HasBossDeadCheck != null)
                {
                    if (HasBossDeadCheck.Stamina <= 0)
                    {
                        nDamage = 0;
                    }
                }
            }
            
            Stamina -= nDamage;

            if (Stamina <= 0)
                CombatEnitityMainManager.GetInstance(true).OnPlayerDeathCallback();
            ChangeState<PlayerFallIntoPit>(999);
        }
        
        public void ChangeStateWeaponCheckWeapon_Idle(int priority = 0)
        {
            // get player weapon and preview to see what type of state we want to be in.
            PickupObject pickup = this.PickupObject;
            // Chooses between plain idle and carry idle from whether anything is held.
            if (!IsCarryingPickupObject())
            {
                Fsm.ChangeState<PlayerIdle>(priority);
            }
            else
            {
                Fsm.ChangeState<PlayerObjectCarryIdle>(priority);
            }
        }
        public string GetPlayerIdleAnimationName()
        {
            if (!IsCarryingPickupObject())
            {
                return ClassName + "Idle";
            }
            else
            {
                // Carry idles are named after the object weight, for example ClassName +
                // "HeavyObjectCarryIdle".
                return ClassName + ((PickupObject.IsHeavy) ? "Heavy" : "Light") + "ObjectCarryIdle";
            }
        }

        /// <summary>
        /// Besides the base rule, wall bounces happen only in knockdown or blownback while vertical
        /// velocity is -0.5 or higher. For example, -0.3 bounces and -1 does not.
        /// </summary>
        protected override bool CanWallBounce()
        {
            bool baseBounce = base.CanWallBounce();
            if (baseBounce)
            {
                if (Fsm.IsCurrentState<PlayerKnockdown>())
                {
                    const float canFlyInTheAirVelocity = -0.5f;
                    if (EntityPhysics.Velocity.y >= canFlyInTheAirVelocity) // bounce off while in the air
                        return true;
                }
                else if (Fsm.IsCurrentState<PlayerBlownback>())
                {
                    const float canFlyInTheAirVelocity = -0.5f;
                    if (EntityPhysics.Velocity.y >= canFlyInTheAirVelocity) // bounce off while in the air
                        return true;
                }
            }
            return false;
        }

        protected override void ChangeStateForWallbounce()
        {
            ChangeState<PlayerWallHitIntro>(-1);
            if (ScreenLock.Instance != null)
            {
                // The screen lock, if present, is told about the wall hit after the state change.
                ScreenLock.Instance.ReportCharacterWallHit(this);
            }
        }

        /// <summary>
        /// Polls once per frame until attribute data exists, applies it, then waits for the HUD
        /// before refreshing it.
        /// </summary>
        protected IEnumerator CoUpdateFromAttributes()
        {
            while (PlayerAttributes.Instance.AttributeData == null)
                yield return null;

            UpdateFromAttributes();

            while (UI_HUDManager.Instance == null)
                yield return null;

            UI_HUDManager.Instance.UpdatePlayerHUD();
        }

        /// <summary>
        /// Overwrites StartingStamina, MaxSpecial and the speed, weapon, damage and luck
        /// multipliers with this character's current stat values. Luck is clamped into 1..9999, so
        /// 0.5 becomes 1.
        /// </summary>
        public void UpdateFromAttributes()
        {
            StartingStamina = (int) PlayerAttributes.Instance.GetStatValue(PlayerAttributeEnum.Stamina, (int)ClassNameToPlayerCharacter);
            MaxSpecial = (int) PlayerAttributes.Instance.GetStatValue(PlayerAttributeEnum.Special, (int)ClassNameToPlayerCharacter);
            StatSpeedMultiplier = (float) PlayerAttributes.Instance.GetStatValue(PlayerAttributeEnum.Agility, (int)ClassNameToPlayerCharacter);
            WeaponDamageMultiplier = (float) PlayerAttributes.Instance.GetStatValue(PlayerAttributeEnum.Weapons, (int)ClassNameToPlayerCharacter);
            DamageMultiplier = (float) PlayerAttributes.Instance.GetStatValue(PlayerAttributeEnum.Attack, (int)ClassNameToPlayerCharacter);
            LuckModifier = (float) Mathf.Clamp((float) PlayerAttributes.Instance.GetStatValue(PlayerAttributeEnum.Luck, (int)ClassNameToPlayerCharacter), 1f, 9999f);
        }

        /// <summary>
        /// Reapplies attributes and refills both Stamina and Special to their new maximums before
        /// refreshing the HUD. Effects are skipped while any loaded scene name contains
        /// "Cinematics" or "Credits".
        /// </summary>
        public void OnLevelUp()
        {
            UpdateFromAttributes();
            Stamina = StartingStamina;
            Special = MaxSpecial;

            UI_HUDManager.Instance.UpdatePlayerHUD();

            // Do not play this in the cinematic scenes when cutting to a character
            if (!Singleton<SceneLoader>.instance.TotalScenesLoaded.Exists(o => o.SceneName.Contains("Cinematics") || o.SceneName.Contains("Credits")))
            {
                SetAreaWhereToLevelUpVFX();
                // Vector3.forward * 0 is a zero offset, so the effect sits exactly on the player.
                vfxobjectLevelUp = VfxManager.Get.Play(VfxLevelUp, transform, VfxManager.Flags.InheritParentPosition, Vector3.forward * 0);
                
                if (_AreaWhereToLevelUp != null)
                {
                    _AreaWhereToLevelUp.SetActive(true);
                    // The area marker is shown and used as the effect's sort target, with priority
                    // Int32.MinValue. SetAreaWhereToLevelUpVFX hides the marker again once the
                    // effect ends.
                    VfxHelper.SetSortProxy(vfxobjectLevelUp, Int32.MinValue, _AreaWhereToLevelUp, 0);
                }
            }
        }
    }
}
