/*
 * Tracks one player's recruited enemy ally: it recruits a grabbed enemy, summons the stored
 * recruit as an assist attack, and times the cooldown between uses. RecruitButtonPressed chooses
 * between recruiting the last grabbed enemy (recorded through SetLastGrabbed) and summoning the
 * stored recruit. Recruiting fills the data struct and starts a cooldown, while summoning stores
 * the spawned EnemyEnitity. Update then moves State from DoAttack to OnCooldown once the summon is
 * gone, and to Idle once the counter reaches the cooldown duration. The property setters copy each
 * changed field into PersistentData under the player's class name, while Load and CapHealthToMax
 * write the struct directly, and Setup must run before anything that touches _Player.
 */
using System;
using UnityEngine;
using Rewired;
using NaughtyAttributes;

namespace VALLARIA
{
    public class PlayerRecruit : MonoBehaviour
    {
        //---
        public enum RecruitState
        {
            Idle,       //not assisting, meand Master Idle state
            OnCooldown,
            DoAttack
        }
        //---
        [Serializable]
        public struct data
        {
            public int _EnemyType;
            public int _Health;
            public int _LastCompletedAct;
            public EnemyEnitity.enumDifficultyType _DifficaltyType;
            public CharacterVariationTypes _CharacterVariationTypes;
        }
        /// <summary>
        /// Saved recruit state. _EnemyType holds an EnemyClassType cast to int, and the properties
        /// below read and write its fields.
        /// </summary>
        private data _data;
        //---
        public RecruitState State;
        //---
        [BoxGroup("Setup")]
        public Player _Player;
        private PlayerInput _PlayerInput;
        /// <summary>
        /// Set through SetLastGrabbed. RecruitButtonPressed tests it, and RecruitLastGrabbed turns
        /// it into the stored recruit.
        /// </summary>
        private CombatEntity _LastGrabbed;

        //---
        [BoxGroup("Recruit Data")]
        [SerializeField]
        float mTimeToCoolDownSpeed = 0.1f;
        [BoxGroup("Recruit Data")]
        public float mTimeToCoolDownCounter;
        /// <summary>
        /// Seconds that Update waits in OnCooldown before returning to Idle. SetRecruit and
        /// SetCooldownDurationFromData replace it with the summon's configured duration, or with 1
        /// when that duration is zero or less.
        /// </summary>
        private float _CoolDownDuration = 1.0f;  // for summon replay changing cooldown duration

        /// <summary>
        /// Live summon spawned by DoAssistAttack. While it is non-null, neither a new summon nor a
        /// recruit is allowed, and Update treats its becoming null as the end of the attack
        /// (Unity's == also reports destroyed objects as null).
        /// </summary>
        public EnemyEnitity _EnemySummon;
        //---
        [BoxGroup("Sounds_Fire")]
        [FMODUnity.EventRef]
        public string _sfx_recruit;

        //------------------------------------------
        public data Data
        {
            get { return _data; }

            set
            {
                _data = value;
                // Replaces the whole struct and persists it as one record, unlike the per-field
                // setters below. Reset uses this to clear the saved recruit.
                PersistentData.Instance.PlayerRecruit.Set(_Player.ClassName, _data);
            }
        }

        //------------------------------------------
        private enum enumRecruitButtonAction
        {
            Nothing,
            AssistAttack,
            RecruitLastGrabbed,
        }

        //------------------------------------------
        private void Update()
        {
            // Per-frame driver. DoAttack and OnCooldown advance on their own, while Idle waits for
            // a button press to leave.
            switch (State)
            {
            case RecruitState.OnCooldown:
                // Counts real seconds. With a 2.5 s duration at 60 fps, about 150 frames pass
                // before the switch to Idle.
                mTimeToCoolDownCounter += Time.deltaTime;
                if( mTimeToCoolDownCounter >= _CoolDownDuration )
                {
                    State = RecruitState.Idle;
                    // Leaves the counter at a large value instead of zero. It restarts from zero
                    // only when a recruit or summon begins.
                    mTimeToCoolDownCounter = 9999;
                    UI_HUDManager.Instance.UpdatePlayerHUD();
                }
                break;
            case RecruitState.DoAttack:
                // The cooldown begins only after the summon has left, so the time the summon was
                // active adds to the wait before the next use.
                if (_EnemySummon == null)
                {
                    State = RecruitState.OnCooldown;
                    UI_HUDManager.Instance.UpdatePlayerHUD();
                }
                break;
            }
        }

        //------------------------------------------
        public void Setup( Player inPlayer )
        {
            _Player = inPlayer;
            _PlayerInput = inPlayer.GetComponent<PlayerInput>();
        }

        public void SetLastGrabbed( CombatEntity LastGrabbed )
        {
            _LastGrabbed = LastGrabbed;
        }

        //------------------------------------------
        public void RecruitButtonPressed()
        {
            // Assist is the default. The recruit path replaces it only when every condition below
            // holds.
            enumRecruitButtonAction nAction = enumRecruitButtonAction.AssistAttack;

            // Only recruit if the enemy isn't a boss. 
            if (
                _Player.Fsm.IsCurrentState<PlayerMasterIdle>() &&               //must be in idle state
                _LastGrabbed != null &&                                         //must have a enemy last grabbed
                _LastGrabbed is EnemyEnitity &&                                 //the last grabbed is an enemy
                ((EnemyEnitity)_LastGrabbed)._CanBeRecruted &&                  //the enemy can be recruited
                _LastGrabbed is BossBaseEntity == false &&                      // the enemy is not a boss (neurilith redhead is an example, override for cutscenes if needed)
                _LastGrabbed.Variations.GetVariationSelected() != CharacterVariationTypes.Special &&

                _EnemySummon == null                                            //there is not a summon
                )
            {
                nAction = enumRecruitButtonAction.RecruitLastGrabbed;
				
				// Rumble fires here, before RecruitLastGrabbed runs its own checks.
				Rumble.RumbleController(_Player.PlayerID, Singleton<RumbleDefs>.instance.EnemyRecruited);
            }

            switch (nAction)
            {
                case enumRecruitButtonAction.AssistAttack:
                    DoAssistAttack();
                    break;
                case enumRecruitButtonAction.RecruitLastGrabbed:
                    RecruitLastGrabbed(_Player.PlayerID);
                    break;
            }
        }

        public void SetRecruitByForce(CombatEnitityMainManager.EnemyClassType inRecruted)
        {
        }
        
        //------------------------------------------
        CombatEnitityMainManager.EnemyClassType mCurrentAssist
        {
            // Stored as int in the serializable struct and cast back to EnemyClassType on read.
            get { return (CombatEnitityMainManager.EnemyClassType) _data._EnemyType; }

            set
            {
                _data._EnemyType = (int) value;
                // Persists only the type field, to its own Recruit_Type slot.
                PersistentData.Instance.Recruit_Type.Set(_Player.ClassName, _data._EnemyType);
            }
        }

        // update for summon cooldown replay
        public void SetCooldownDurationFromData()
        {
            //Get Info
            RecruitAndAssistManager.SummonInfo nSummonInfo = RecruitAndAssistManager.Instance.GetSummonInfo((CombatEnitityMainManager.EnemyClassType) _data._EnemyType);
            
            // With no summon info for the type, the previous duration and speed are kept
            // unchanged.
            if( nSummonInfo == null )
            {
                return;
            }
                        
            if( nSummonInfo.mCoolDownDuration <= 0.0f )
            {
                mTimeToCoolDownSpeed = 1.0f;
                _CoolDownDuration = 1.0f;
            }
            else
            {
                // Speed is the reciprocal of the duration; for example, a 4 s cooldown gives 0.25
                // per second.
                mTimeToCoolDownSpeed = 1.0f / nSummonInfo.mCoolDownDuration;
                _CoolDownDuration = nSummonInfo.mCoolDownDuration;
            }
        }

        //------------------------------------------
        public int mAssistHealth
        {
            get { return _data._Health; }

            set
            {
                // The HUD refreshes only on an actual change and only when a HUD manager exists.
                // The persistent write happens every time.
                bool bRefresh = _data._Health != value;
                _data._Health = value;
                PersistentData.Instance.Recruit_Health.Set(_Player.ClassName, _data._Health);
                if (UI_HUDManager.Instance != null)
                {
                    if (bRefresh)
                    {
                        UI_HUDManager.Instance.UpdatePlayerHUD();
                    }

                }
            }
        }

        // Enemy scaling based on act completed
        //------------------------------------------
        public int mLastCompletedAct
        {
            get { return _data._LastCompletedAct; }

            set
            {
                _data._LastCompletedAct = value;
                PersistentData.Instance.Recruit_LastCompletedAct.Set(_Player.ClassName, _data._LastCompletedAct);
            }
        }

        //------------------------------------------
        public CombatEnitityMainManager.EnemyClassType GetEnemyClassType()
        {
            return mCurrentAssist;
        }

        public void CapHealthToMax()
        {
            // Writes the field directly, so the clamp is neither persisted nor shown on the HUD
            // here. With no player the ID is -1 and the equipment bonus is skipped; for example,
            // health 6 on Tough becomes 4.
            _data._Health = Mathf.Min(_data._Health, GetMaxHealth(_data._DifficaltyType, _Player ? _Player.PlayerID : -1));
        }

        public static int GetMaxHealth(EnemyEnitity.enumDifficultyType difficulty, int playerID = -1)
        {
            // Difficulty sets the base: Normal 3, Tough 4, Nightmare 5, and any other value keeps
            // 3.
            int  maxHealth = 3;
            switch ( difficulty )
            {
            case EnemyEnitity.enumDifficultyType.Normal:
                maxHealth = 3;
                break;
            case EnemyEnitity.enumDifficultyType.Tough:
                maxHealth = 4;
                break;
            case EnemyEnitity.enumDifficultyType.Nightmare:
                maxHealth = 5;
                break;
            }

            // Adds one point when a player ID above -1 is given and that player's character has
            // the virtual pet effect; for example, Nightmare with the effect yields 6. playerID
            // indexes PlayerManager's Players directly.
            if( playerID > -1 && PlayerEquipEffectManager.Instance.VirtualPetEffect(PlayerManager.Instance.Players[playerID].ClassNameToPlayerCharacter) )
            {
                maxHealth++;
            }

            return maxHealth;
        }

        //------------------------------------------
        public void SetRecruit(CombatEnitityMainManager.EnemyClassType inRecruit, int nHealth, 
            int nLastCompletedAct = -1, EnemyEnitity.enumDifficultyType inDifficultyType = EnemyEnitity.enumDifficultyType.Normal, 
            CharacterVariationTypes inCharacterVariantionTypes = CharacterVariationTypes.None)
        {
            // Nothing and MAX are rejected before any field changes, so the old recruit and its
            // saved data stay as they were.
            if (inRecruit == CombatEnitityMainManager.EnemyClassType.Nothing ||
                inRecruit == CombatEnitityMainManager.EnemyClassType.MAX)
            {
                return;
            }

            // These three go through property setters and are each persisted to their own slot.
            // Difficulty and variation below are written only to the struct.
            mCurrentAssist = inRecruit;
            mAssistHealth = nHealth;
            mLastCompletedAct = nLastCompletedAct;
            _data._DifficaltyType = inDifficultyType;

            if (inCharacterVariantionTypes == CharacterVariationTypes.None)
            {
                // A recruit always ends up with a concrete variation, defaulting to Variation1.
                inCharacterVariantionTypes = CharacterVariationTypes.Variation1;
            }

            _data._CharacterVariationTypes = inCharacterVariantionTypes;
            PersistentData.Instance.UnlockRecruit(inRecruit, inCharacterVariantionTypes);

            // update for summon cooldown replay
            RecruitAndAssistManager.SummonInfo nSummonInfo = RecruitAndAssistManager.Instance.GetSummonInfo(inRecruit);

            // Same duration rule as SetCooldownDurationFromData: a configured duration of zero or
            // less means one second.
            if (nSummonInfo.mCoolDownDuration <= 0.0f)
            {
                mTimeToCoolDownSpeed = 1.0f;
                _CoolDownDuration = 1.0f;
            }
            else
            {
                mTimeToCoolDownSpeed = 1.0f / nSummonInfo.mCoolDownDuration;
                _CoolDownDuration = nSummonInfo.mCoolDownDuration;
            }
        }

        //------------------------------------------
        public data GetSaveData_PlayerRecruitData()
        {
            return _data;
        }
        
        //------------------------------------------
        public int GetSaveData_RecruitType()
        {
            return (int) mCurrentAssist;
        }

        //------------------------------------------
        public int GetSaveData_Health()
        {
            return mAssistHealth;
        }

        //------------------------------------------
        public int GetSaveData_LastCompletedAct()
        {
            return mLastCompletedAct;
        }

        //------------------------------------------
        public void Load(data inData)
        {
            // Restores the struct without persistence writes, marks the cooldown as finished and
            // returns to Idle, so a loaded recruit can be summoned at once.
            _data = inData;
            mTimeToCoolDownCounter = 9999;
            // Must follow the assignment above, because the duration is looked up from the loaded
            // enemy type.
            SetCooldownDurationFromData();
            State = RecruitState.Idle;
        }

        //------------------------------------------
        private bool RecruitLastGrabbed(int playerID)
        {
            if (_LastGrabbed == null)
            {
                return false;
            }
            
            //  is The _enemey
            if (_LastGrabbed is EnemyEnitity && !( _LastGrabbed is BossBaseEntity))
            {
                EnemyEnitity enemy = (EnemyEnitity)_LastGrabbed;
                if (enemy.ClassType == CombatEnitityMainManager.EnemyClassType.Nothing)
                {
                    return false;
                }

                // A new recruit starts at full health for its difficulty, including this player's
                // equipment bonus.
                int maxHealth = GetMaxHealth(enemy._DifficultyType, playerID);
                if (!string.IsNullOrEmpty(_sfx_recruit))
                {
                    RCGAudio.instance.PlayOneShot(_sfx_recruit, default(Vector3));
                }

                SetRecruit(enemy.ClassType, maxHealth, Singleton<ActTracker>.instance.LastActCompleted(), enemy._DifficultyType, 
                    enemy.Variations.GetVariationSelected());

                // Calls Puppet.Break(false) on both the player and the enemy before the enemy
                // changes state.
                _Player.Puppet.Break(false);
                enemy.Puppet.Break(false);

                // The enemy becomes unhittable and moves to EnemyRecruit, while the player returns
                // to the weapon-aware idle.
                enemy._CanNotGetHit = true;
                enemy.ChangeState<EnemyRecruit>(-1);
                enemy.ShowRecruitTutorial();
                _Player.ChangeStateWeaponCheckWeapon_Idle( 0 );

                // Starting the cooldown from zero blocks a summon of the new recruit until the
                // duration has passed.
                mTimeToCoolDownCounter = 0.0f;
                State = RecruitState.OnCooldown;
                UI_HUDManager.Instance.UpdatePlayerHUD();

                if (ScreenLock.Instance != null)
                {
                    // Reported as a death, so the screen lock tracks the recruited enemy like a
                    // defeated one.
                    ScreenLock.Instance.ReportEnemyDeath(enemy);
                }

                return true;

            }
            return false;
        }

        //------------------------------------------
        void DoAssistAttack()
        {
            // Each guard returns silently: when there is no recruit, no health left, a summon
            // still out, or a HUD that does not show the recruit as Idle.
            if (mCurrentAssist == CombatEnitityMainManager.EnemyClassType.Nothing)
            {
                return;
            }

            if (mAssistHealth <= 0)
            {
                return;
            }

            if (_EnemySummon != null)
            {
                return;
            }

            UI_HUD_Player huddata = UI_HUDManager.Instance.GetPlayerHud(_Player.PlayerID);

            // The HUD's recruit state is checked here rather than State, and a missing HUD does
            // not block the summon.
            if (huddata != null && huddata.GetRecruitState() != RecruitState.Idle)
            {
                return;
            }

            // The counter is zeroed here, but it only advances once Update moves to OnCooldown.
            _EnemySummon = RecruitAndAssistManager.Instance.SummonAssistAttack(this, mCurrentAssist);

            mTimeToCoolDownCounter = 0;
            State = RecruitState.DoAttack;
        }

        public void Reset()
        {
            // Goes through the Data setter, so the all-default struct is also written to
            // PersistentData.
            Data = new data();
        }
    }
}
