/*
 * Answers, for each equipment effect, whether a player character has a matching item equipped and
 * what modifier follows from it. Each effect method works out the character, either passed in
 * directly or looked up through PlayerManager from a Player entity's PlayerID. It then calls
 * IsInEffect, which scans that character's Equips in the PlayerAttributes on the same GameObject.
 * The result is a neutral value (0, 1 or false) or a bonus built from an inspector field. Percent
 * bonuses go through PercentageOfValue, which truncates to an int with a minimum of 1, and chance
 * effects go through RandomChance, a roll from 0 to 99. Awake must run first: it registers the
 * instance, fetches PlayerAttributes and lowercases the song names.
 */
using UnityEngine;


namespace VALLARIA
{
	public class PlayerEquipEffectManager : MonoBehaviour
	{
		/// <summary>
		/// Fetched from this GameObject in Awake; IsInEffect indexes its Players array by the
		/// character enum value.
		/// </summary>
		private PlayerAttributes				_playerAttributes = null;

		#region Inspector Variables
		[SerializeField]
		private float							_FrillyBottomEffect_PercentageOfPlayerLieTimeDown;

		[SerializeField]
		private string[]						_MusicPlayer_VocalSongName = null;

		[SerializeField]
		private float							_AthleticBottom_PercentPerSecond = 0.001f;

		[SerializeField]
		public float							_AthlethicTop_SpeedUp = 1.5f;

		[SerializeField]
		private int								_BombBottom_Chance = 5;

		[SerializeField]
		private int								_BombBra_Chance = 1;

		[SerializeField]
		private float							_Choker_DamageToGroundedEnemiesPercentage = 0.05f;

		[SerializeField]
		private int								_CoinPurse_ExtraMoneyChance = 5;

		[SerializeField]
		private float							_DecoNails_StunMultiply = 1.1f;

		[SerializeField]
		private int								_EyeShadow_PreventKnockDownChance = 5;

		/// <summary>
		/// FakeTatoosEffect adds this fraction through PercentageOfValue, so a fill of 10 becomes
		/// 10 + max(1, (int)0.5) = 11.
		/// </summary>
		[SerializeField]
		private float							_FakeTatoos_FillSpecialMultiply = 0.05f;

		[SerializeField]
		private float							_FalseEyelashesEffect_DamageSubtractFromCheerleader = 0.05f;

		[SerializeField]
		private float							_FishnetTop_ExtraThrowEnemyDamage = 0.1f;

		[SerializeField]
		private float							_FrillBra_TimeToInvincibleAdd = 1f;

		[SerializeField]
		private float							_Garter_ExtraDamageToKick = 0.05f;

		[SerializeField]
		public float							_GiftCard_MoneyToReturnPercent = 0.05f;

		[SerializeField]
		private float							_GymShorts_PercentageToRefill = 0.01f;

		[SerializeField]
		private float							_HairRibbonEffect_AngelFlyUpSpeed = 0.5f;

		[SerializeField]
		private float							_HeartEarrings_RecruitExtraDamagePercentage = 0.1f;

		[SerializeField]
		private float							_KnifeEarrings_MetalWeaponExtraDamagePercentage = 0.1f;

		[SerializeField]
		private float							_LoveLetter_ExtraDamageToMalePercentage = 0.1f;

		[SerializeField]
		private float							_MakeupKit_ExtraDamageToFemalePercentage = 0.1f;
		[SerializeField]
		private float							_MultiTool_SubtractFromWeaponUsage = 0.75f;

		[SerializeField]
		private float							_MusicPlayer_AdditionalDamagePercentage = 0.1f;

		[SerializeField]
		private float							_PepperSpary_MoneyToAddPercentage = 0.5f;

		[SerializeField]
		private float							_RingPop_PercentPerSecond = 0.001f;

		[SerializeField]
		private float							_SafetyPinEarrings_HealthRegenPercentage = 0.05f;

		[SerializeField]
		private int								_Scissors_IncreasingPlayerValue = 2;

		[SerializeField]
		public float							_SmartWatch_ExtraDamageToSchoolGB_Percent = 0.05f;

		#endregion


		/// <summary>
		/// When no instance has run Awake, this getter logs an error and still returns null.
		/// </summary>
		public static PlayerEquipEffectManager Instance 
		{
			get 
			{
				if (s_instance == null) 
				{
					Debug.LogError ("[PlayerEquipEffectManager::Instance] - Singleton link doesn't exist.");
				}
				return s_instance;
			}
		}

		private void Awake() 
		{
			// Make this singleton
			if (s_instance != null) 
			{
				// A second instance destroys its own GameObject and returns before it touches
				// PlayerAttributes or the song names; the first instance is kept across scene
				// loads.
				if (s_instance != this) 
				{
					Destroy (gameObject);
				}
				// Already an instance active.
				Debug.Log ("[PlayerEquipEffectManager::Awake] - Duplicate instance found!");
				return;
			}
			// Set Instance
			s_instance = this;
			// Don't destroy the instance
			DontDestroyOnLoad (gameObject);

			_playerAttributes = GetComponent<PlayerAttributes> ();

			for (int i = 0; i < _MusicPlayer_VocalSongName.Length; i++) 
			{
				_MusicPlayer_VocalSongName [i] = _MusicPlayer_VocalSongName [i].ToLower ();
			}
		}

		/// <summary>
		/// Returns true on the first equipped item whose EquipEffect matches and skips empty slots;
		/// the character index must be in range for Players, or the lookup throws before the null
		/// check runs.
		/// </summary>
		public bool IsInEffect(PlayerCharacters inPlayerID, EquipEffect inEffect)
		{
			PlayerAttributes.Attributes playerCharacter = _playerAttributes.Players [(int)inPlayerID];

			if (playerCharacter == null) 
			{
				Debug.LogErrorFormat ("playerAttributes is null PlayerID = {0}", inPlayerID);
				return false;
			}

			for (int i = 0; i < playerCharacter.Equips.Length; i++) 
			{
				Data_EquipItem equipItem = playerCharacter.Equips [i];

                if (equipItem == null)
                {
                    continue;
                }
				if (playerCharacter.Equips [i].EquipEffect == inEffect) 
				{
					return true;
				}
			}
			return false;

		} // IsInEffect()

		/// <summary>
		/// Returns stamina to add for this frame, but only for a Player with DoubleJump equipped
		/// who is carrying a Weapon_EnemyBody; every other case returns 0.
		/// </summary>
		public float AthleticBottomEffect(CombatEntity inCombatEntity)
		{
			Player playerEntity = inCombatEntity as Player;
			if (playerEntity == null)
			{
				return 0f;
			}
			
			if (!IsInEffect (PlayerManager.Instance.Players[playerEntity.PlayerID].ClassNameToPlayerCharacter, EquipEffect.DoubleJump)) 
			{
				// Not in effect
				return 0f;
			}
			// First check... am I carrying a body enemy
			if (!playerEntity.IsCarryingPickupObject ()) 
			{
				return 0f;
			}

			if (!(playerEntity.PickupObject is Weapon_EnemyBody)) 
			{
				return 0f;
			}

			return inCombatEntity.StartingStamina * _AthleticBottom_PercentPerSecond * Time.deltaTime; 
		}

		/// <summary>
		/// Returns a speed multiplier: 1 unless the Player carries a heavy pickup with NoSlowHeavy
		/// equipped, in which case it returns _AthlethicTop_SpeedUp (1.5 by default).
		/// </summary>
		public float AthleticTopEffect(CombatEntity inCombatEntity)
		{
			Player playerEntity = inCombatEntity as Player;
			if (playerEntity != null)
			{
				if (!playerEntity.IsCarryingHeavyPickupObject ())
				{
					return 1f;
				}
			
				if (IsInEffect (PlayerManager.Instance.Players[playerEntity.PlayerID].ClassNameToPlayerCharacter, EquipEffect.NoSlowHeavy)) 
				{
					return _AthlethicTop_SpeedUp;
				}
			}
			return 1f;
		}

		public bool BombBottomEffect(PlayerCharacters inPlayerID)
		{
			if (IsInEffect (inPlayerID, EquipEffect.SuperArmorChance15) && RandomChance (_BombBottom_Chance)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Rejects null targets, non-enemies, bosses and recruit-assist enemies before the
		/// equipment scan; the roll is made only once ExplosiveHitChance5 is equipped, and it
		/// passes on 0 out of 0–99 at the default chance of 1.
		/// </summary>
		public bool BombBraEffect(PlayerCharacters inPlayerID, CombatEntity inToDamage)
		{
			if (inToDamage == null)
			{
				return false;
			}

			if (!(inToDamage is EnemyEnitity))
			{
				return false;
			}

			if (inToDamage is BossBaseEntity) 
			{
				return false;
			}

			EnemyEnitity enemy = inToDamage as EnemyEnitity;
			if (enemy.IsRecruitAssistEntity()) 
			{
				return false;
			}

			if (!IsInEffect (inPlayerID, EquipEffect.ExplosiveHitChance5)) 
			{
				return false;
			}
			
			if (RandomChance (_BombBra_Chance)) 
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Extra damage against enemies that are lying down; for example, 30 damage * 0.05 = 1.5
		/// truncates to 1, and the minimum of 1 also applies.
		/// </summary>
		public int ChokerEffect(PlayerCharacters inPlayerID, CombatEntity inCombatEntity, int refDamage) 
		{
			if (!(inCombatEntity is EnemyEnitity)) 
			{
				return 0;
			}
				
			if (!inCombatEntity.IsLying) {
				return 0;
			}

			if (!IsInEffect (inPlayerID, EquipEffect.GroundHitDamage10)) 
			{
				return 0;
			}

			return PercentageOfValue (refDamage, 0.05f) ;
		} 

		/// <summary>
		/// On success this doubles the drop amount in place, so 12 becomes 24; on failure the value
		/// is left unchanged.
		/// </summary>
		public bool CoinPurseEffect(PlayerCharacters inPlayerID, ref float refMoneyToDrop)
		{
			if (!IsInEffect (inPlayerID, EquipEffect.Percent20MoreMoneyChance10)) {
				return false;
			}

			if (RandomChance (_CoinPurse_ExtraMoneyChance)) 
			{
				refMoneyToDrop = refMoneyToDrop + refMoneyToDrop;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Scales stun in place by _DecoNails_StunMultiply, so 20 becomes 22 at the default of 1.1.
		/// </summary>
		public bool DecoNailsEffect(PlayerCharacters inPlayerID, ref float refStunAmount)
		{
			if (!IsInEffect (inPlayerID, EquipEffect.StunDamage10)) 
			{
				return false;
			}

			refStunAmount = refStunAmount * _DecoNails_StunMultiply;

			return true;
		}

		public bool EyeshadowEffect(PlayerCharacters inPlayerID)
		{
			if (!IsInEffect (inPlayerID, EquipEffect.ReducedKnockdownChance10)) 
			{
				return false;
			}

			if (!RandomChance (_EyeShadow_PreventKnockDownChance))
			{
				return false;
			}

			return true;
		}

		public bool FakeTatoosEffect(PlayerCharacters inPlayerID, ref int refSpecialToAdd)
		{
			if (!IsInEffect (inPlayerID, EquipEffect.SpecialFill)) 
			{
				return false;
			}

			refSpecialToAdd = refSpecialToAdd + PercentageOfValue (refSpecialToAdd, _FakeTatoos_FillSpecialMultiply);

			return true;
		}

		/// <summary>
		/// Returns an amount to subtract from damage when the attacker's lowercased ClassName
		/// equals "cheerleader"; for example, 40 * 0.05 gives 2. ClassName must be non-null.
		/// </summary>
		public int FalseEyelashesEffect(PlayerCharacters inPlayerID, CombatEntity inCombatEntity, int nDamageToPlayer)
		{
			if (inCombatEntity == null)
			{
				return 0;
			}

			if (!inCombatEntity.ClassName.ToLower().Equals("cheerleader"))
			{
				return 0;
			}
			
			if (!IsInEffect (inPlayerID, EquipEffect.FloatyJump))
			{
				return 0;
			}

			return PercentageOfValue (nDamageToPlayer, _FalseEyelashesEffect_DamageSubtractFromCheerleader);
		}

		/// <summary>
		/// Applies only when a Player's current move is a ThrowMoveDescription that is not a grab
		/// hit.
		/// </summary>
		public int FishnetTopEffect(CombatEntity inAttackerAsPlayer, int nDamageToDefender)
		{
			Player attackingPlayer = inAttackerAsPlayer as Player;
			if (attackingPlayer == null)
			{
				return 0;
			}

			ThrowMoveDescription throwMove = inAttackerAsPlayer.CurrentMove as ThrowMoveDescription;
			if (throwMove == null)
			{
				return 0;
			}

			if (throwMove.GrabHit)
			{
				return 0;
			}

			if (!IsInEffect (PlayerManager.Instance.Players[attackingPlayer.PlayerID].ClassNameToPlayerCharacter, EquipEffect.ThrowDamage10))
			{
				return 0;
			}

			return PercentageOfValue (nDamageToDefender, _FishnetTop_ExtraThrowEnemyDamage); 
		}

		public float FrillyBottomEffect(PlayerCharacters inPlayerID)
		{
			if (!IsInEffect (inPlayerID, EquipEffect.GetUpFaster)) 
			{
				return 1f;
			}	

			return _FrillyBottomEffect_PercentageOfPlayerLieTimeDown;
		}

		/// <summary>
		/// Adds _FrillBra_TimeToInvincibleAdd seconds (1 by default) to the invincibility time in
		/// place.
		/// </summary>
		public bool FrillBraEffect(PlayerCharacters inPlayerID, ref float fInvinibleTime)
		{
			if (!IsInEffect (inPlayerID, EquipEffect.IncreasedInvulnerability2Seconds)) 
			{
				return false;
			}

			fInvinibleTime = fInvinibleTime + _FrillBra_TimeToInvincibleAdd;

			return true;
		}

		/// <summary>
		/// The attacker's CurrentMove must be non-null, because it is read before the equipment
		/// check.
		/// </summary>
		public int GarterEffect(CombatEntity inCombatEntityAttacker, int inDamage)
		{
			Player playerEntity = inCombatEntityAttacker as Player;
			if (playerEntity == null)
			{
				return 0;
			}

			if (!playerEntity.CurrentMove._IsKickMove) 
			{
				return 0;
			}

			int nPlayerID = playerEntity.PlayerID;
			if (!IsInEffect (PlayerManager.Instance.Players[playerEntity.PlayerID].ClassNameToPlayerCharacter, EquipEffect.MoreItemsChance10)) 
			{
				return 0;
			}

			return PercentageOfValue (inDamage, _Garter_ExtraDamageToKick);
		}

		public float GiftCardEffect(PlayerCharacters inPlayerID, float fMoney)
		{
			// The inventory lookup happens before the money check, so inPlayerID must be a valid
			// index even when fMoney is 0.
			PlayerFullInventory playerInventory = PlayerGlobalInventory.instance.PlayerInventories [(int)inPlayerID];

			if (fMoney <= 0.0f) {
				return 0f;
			}

			if (playerInventory == null) 
			{
				return 0f;
			}

			if (playerInventory.EquipInventory == null) 
			{
				return 0f;
			}

			if (playerInventory.EquipInventory.Items == null) {
				return 0f;
			}

			if (!IsInEffect (inPlayerID, EquipEffect.LowerPrices10))
			{
				return 0f;
			}

			bool isInList = false; 
			isInList = true;

			if (isInList)
			{
				float percent = fMoney * _GiftCard_MoneyToReturnPercent;
				// This truncates down to a quarter step; for example, 37 * 0.05 = 1.85, and 1.85
				// minus (1.85 % 0.25 = 0.1) gives 1.75.
				percent -= percent % 0.25f;
				return percent;
			}
	
			return 0f;
		}

		public bool GymShortsEffect(PlayerCharacters inPlayerID, Player inPlayer)
		{
			if (!IsInEffect (inPlayerID, EquipEffect.SprintKnockdown)) 
			{
				return false;
			}
			
			// This changes the player's stamina directly as a side effect, adding at least 1.
			inPlayer.Stamina += PercentageOfValue (inPlayer.StartingStamina, _GymShorts_PercentageToRefill);

			return true;
		}

		public float HairRibbonEffect(PlayerCharacters inPlayerID)
		{
			if (!IsInEffect (inPlayerID, EquipEffect.PreventStun)) 
			{
				return 1f;
			}

			return _HairRibbonEffect_AngelFlyUpSpeed;
		}

		public int HeartEarringsEffect(PlayerCharacters inPlayerID, float nDamageToDeal)
		{
			if (!IsInEffect (inPlayerID, EquipEffect.RecruitDamage10)) 
			{
				return 0;
			}
				
			// The damage is truncated to an int before the percentage, so 19.9 counts as 19; 19 *
			// 0.1 = 1.9 gives 1.
			return PercentageOfValue ((int)nDamageToDeal, 0.1f);
		}

		/// <summary>
		/// The owner comes from GetLastOwner because a thrown weapon may no longer be held;
		/// inWeapon must be non-null.
		/// </summary>
		public int KnifeEarringsEffect_Thrown(Weapon inWeapon, int nBaseDamage)
		{
			CombatEntity owner = inWeapon.GetLastOwner ();

			Player attackingPlayer = owner as Player;
			if (attackingPlayer == null)
			{
				return 0;
			}

			if (!IsInEffect (PlayerManager.Instance.Players[attackingPlayer.PlayerID].ClassNameToPlayerCharacter, EquipEffect.HitThrownWeaponsBack))
			{
				return 0;
			}

			if (!inWeapon.GetWeaponData()._IsMetalOrBladed) 
			{
				return 0;
			}

			return PercentageOfValue (nBaseDamage, _KnifeEarrings_MetalWeaponExtraDamagePercentage);
		}

		public int KnifeEarringsEffect_Swing(CombatEntity inPlayer, int nBaseDamage)
		{
			Player attackingPlayer = inPlayer as Player;
			// inPlayer is read for its PickupObject before the Player check, so it must be
			// non-null.
			Weapon weapon = inPlayer.PickupObject as Weapon;

			if (weapon == null)
			{
				return 0;
			}

			if (attackingPlayer == null)
			{
				return 0;
			}

			if (!IsInEffect (PlayerManager.Instance.Players[attackingPlayer.PlayerID].ClassNameToPlayerCharacter, EquipEffect.HitThrownWeaponsBack))
			{
				return 0;
			}

			if (!weapon.GetWeaponData()._IsMetalOrBladed) 
			{
				return 0;
			}

			return PercentageOfValue (nBaseDamage, _KnifeEarrings_MetalWeaponExtraDamagePercentage);
		}

		public int LoveLetterEffect(PlayerCharacters nPlayerID, CombatEntity inDefender, int inDamageBase)
		{ 
			if (!IsInEffect (nPlayerID, EquipEffect.MaleDamage10)) 
			{
				return 0;
			}
				
			if (!inDefender.CharacterDescription._IsMale) 
			{ 
				return 0;
			} 
								
			return PercentageOfValue (inDamageBase, _LoveLetter_ExtraDamageToMalePercentage);
		} 

		public int MakeupKitEffect(PlayerCharacters nPlayerID, CombatEntity inDefender, int inDamageBase)
		{ 
			if (!IsInEffect (nPlayerID, EquipEffect.FemaleDamage10)) 
			{
				return 0;
			}
				
			if (!inDefender.CharacterDescription._IsFemale) 
			{ 
				return 0;
			} 
								
			return PercentageOfValue (inDamageBase, _MakeupKit_ExtraDamageToFemalePercentage);
		} 

		public float MultiToolEffect(Weapon inWeapon)
		{
			if (inWeapon == null) 
			{
				return 1f;
			}

			// When nobody currently holds the weapon, the last owner stands in for the owner.
			CombatEntity owner = inWeapon.GetOwner ();
			CombatEntity lastOwner = inWeapon.GetLastOwner ();
			// I can attack with the weapon without owning it.  
			// HACK
			if (owner == null) 
			{
				owner = lastOwner;
			}

			if (owner == null) 
			{
				return 1f;
			}

			Player playerEntity = owner as Player;
			if (playerEntity == null) 
			{
				return 1f;
			}

			if (!IsInEffect (PlayerManager.Instance.Players[playerEntity.PlayerID].ClassNameToPlayerCharacter, EquipEffect.AndroidDamage10)) 
			{
				return 1f;
			}

			// A weapon-usage multiplier: 0.75 when AndroidDamage10 is equipped, otherwise 1.
			return 0.75f;
		}

		public int MusicPlayerEffect(PlayerCharacters nPlayerID, int inDamageBase)
		{ 
			if (!IsInEffect (nPlayerID, EquipEffect.EnemiesTaunt10)) {
				return 0;
			}

			// Both sides of the comparison are lowercased, so the song match ignores case; the
			// scene-name check below is case-sensitive.
			string songName = MusicManager.instance.SongName.ToLower ();

			Debug.LogFormat ("---PlayerEquipEffectManager: Songname: {0}", songName);

			bool isInList = false;
			for (int i = 0; i < _MusicPlayer_VocalSongName.Length; i++) 
			{
				if (songName.Equals (_MusicPlayer_VocalSongName [i])) 
				{
					isInList = true;
					break;
				}
			}

			// Any active scene whose name contains "Yacht" grants the bonus whatever song is
			// playing.
			if (Singleton<SceneLoader>.instance.ActiveScene.SceneName.Contains ("Yacht")) 
			{
				isInList = true;
			}


			if (isInList)
			{
				return PercentageOfValue (inDamageBase, _MusicPlayer_AdditionalDamagePercentage);
			}
										
			return 0;
		} 

		public bool PadlockBraEffect(PlayerCharacters inPlayerID, ref float refVelocityX)
		{
			if (!IsInEffect (inPlayerID, EquipEffect.ThrownWeaponSpeed15))
			{
				return false;
			}

			// Doubles the horizontal velocity in place, so 6 becomes 12.
			refVelocityX = refVelocityX + refVelocityX;

			return true;
		}

		public float PepperSprayEffect(PlayerCharacters inPlayerID, float fMoney)
		{
			print ("PLAYER ID: " + inPlayerID);
			print (IsInEffect (inPlayerID, EquipEffect.PoisonChance10));

			if (!IsInEffect (inPlayerID, EquipEffect.PoisonChance10))
			{
				return 0f;
			}

			float money = fMoney * _PepperSpary_MoneyToAddPercentage;
			return money;
		}

		public bool RibbonBraEffect(PlayerCharacters inPlayerID)
		{
			if (!IsInEffect (inPlayerID, EquipEffect.Reflect1Damage))
			{
				return false;
			}
			return true;
		}

		public float RingPopEffect(CombatEntity inCombatEntity)
		{
			Player playerEntity = inCombatEntity as Player;
			if (playerEntity == null)
			{
				return 0f;
			}

			if (!IsInEffect (PlayerManager.Instance.Players[playerEntity.PlayerID].ClassNameToPlayerCharacter, EquipEffect.Regain1Stamina2Minutes)) 
			{
				// Not in effect
				return 0f;
			}
			// Ring Pop effect, recover my stamina.			
			if (!playerEntity.Fsm.IsCurrentState<PlayerWalk>() && !playerEntity.Fsm.IsCurrentState<PlayerRun>()) 
			{
				return 0f;
			}

			return inCombatEntity.StartingStamina * _RingPop_PercentPerSecond * Time.deltaTime; 
		}

		public bool SafetyPinEarringsEffect(PlayerCharacters inPlayerID, ref float refStatimaToAdd)
		{
			if (!IsInEffect (inPlayerID, EquipEffect.Refill5StaminaOnKill)) 
			{
				return false;
			}

			// Truncates before taking the percentage but keeps the fraction in the sum; for
			// example, 7.9 becomes 7, 7 * 0.05 = 0.35 is raised to 1, and the result is 8.9.
			int refillStamina = PercentageOfValue ((int)refStatimaToAdd, _SafetyPinEarrings_HealthRegenPercentage);

			refStatimaToAdd = refStatimaToAdd + refillStamina;

			return true;
		}

		public bool SafetyPinEarringsEffect(PlayerCharacters inPlayerID, ref int refStatimaToAdd)
		{
			if (!IsInEffect (inPlayerID, EquipEffect.Refill5StaminaOnKill)) 
			{
				return false;
			}
			
			// For example, 40 * 0.05 gives 2, so 40 becomes 42; small values still gain 1.
			int refillStamina = PercentageOfValue (refStatimaToAdd, _SafetyPinEarrings_HealthRegenPercentage);

			refStatimaToAdd = refStatimaToAdd + refillStamina;

			return true;
		}

		public int ScissorsEffect(PlayerCharacters inPlayerID)
		{
			
			if (!IsInEffect (inPlayerID, EquipEffect.AGminus2APplus2)) {
				return 0;
			}
			
			// Returns the flat value (2 by default) when AGminus2APplus2 is equipped, otherwise 0.
			return _Scissors_IncreasingPlayerValue;
		}

		public int SmartWatchEffect(PlayerCharacters inPlayerID, CombatEntity inEnemy, int refDamage) 
		{
			if (!(inEnemy is EnemyEnitity)) 
			{
				return 0;
			}

			if (!IsInEffect (inPlayerID,EquipEffect.SlowTimeOnPopUp3Seconds)) 
			{
				return 0;
			}

			// Applies only to enemies whose lowercased ClassName is "schoolboy" or "schoolgirl".
			string className = inEnemy.ClassName.ToLower();
			if (!className.Equals("schoolboy") && !className.Equals("schoolgirl")) 
			{
				return 0;
			}

			return PercentageOfValue(refDamage, _SmartWatch_ExtraDamageToSchoolGB_Percent);
		}

		public bool VirtualPetEffect(PlayerCharacters inPlayerID)
		{
			return IsInEffect (inPlayerID, EquipEffect.ExtraRecruitHeart);
		}

		public bool VirtualPetEffect(PlayerCharacters inPlayerID, ref int refHeartsAmount)
		{
			if (!IsInEffect (inPlayerID, EquipEffect.ExtraRecruitHeart))
			{
				return false; 
			}

			// Adds exactly one heart in place.
			refHeartsAmount = refHeartsAmount + 1;

			return true;
		}

		private bool RandomChance(int nChance)
		{
			// Random.Range with ints excludes the maximum, so the roll is 0–99; a chance of 0
			// never passes and a chance of 100 or more always passes.
			int randomNumber = Random.Range (0, 100);

			if (randomNumber < nChance) 
			{
				return true;
			}

			return false;
		}

		private int PercentageOfValue(int inTotalAmount, float inPercentage)
		{
			int damageToReduce = 0;
			// The cast truncates toward zero, and any result of zero or less becomes 1, so even a
			// total of 0 or a negative total yields 1; for example, 30 * 0.05 = 1.5 gives 1.
			damageToReduce = (int)(inTotalAmount * inPercentage);
			if (damageToReduce <= 0)
			{
				damageToReduce = 1;
			}
			return damageToReduce;
		}

		private static PlayerEquipEffectManager s_instance = null;
	} // PlayerEquipEffectManager

} 
