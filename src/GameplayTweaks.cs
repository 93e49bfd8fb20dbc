/*
 * Persistent singleton holding gameplay and debug toggles that a debug tool reads and writes by
 * property name through reflection. Most properties are plain flags read elsewhere. Several
 * setters instead fire an action when the value changes: deleting save files, removing every enemy
 * entity, muting music, stunning enemies or granting money. UpdatePropertyValues copies Hashtable
 * entries into the properties named in the serialized debug arrays, going through SetPropertyValue
 * so numbers arrive as float.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

public class GameplayTweaks : Singleton<GameplayTweaks>, IAssetable, IDebuggable
{
	[BoxGroup("IDebuggable")]
	[SerializeField]
	private string _debugDataKey;

	[BoxGroup("IDebuggable")]
	[SerializeField]
	private string[] _debugHashKeys;

	[BoxGroup("IDebuggable")]
	[SerializeField]
	private string[] _debugProperties;
	
	[SerializeField]
	private float _RevivalAmount = 0.2f;
	
#region Booleans
	private bool _resetSaveData;
	private bool _deleteAllEnemyEntity;
	private bool _musicMuted;
#endregion Booleans

#region Properties
	public bool CombatScreenShake { get; set; }
	public float CameraZoom { get; set; }
	public bool DamageText { get; set; }
	public bool DamageText_B { get; set; }
	public bool UnlockAllMoves { get; set; }
	public bool X10PlayerDamage { get; set; }
	public bool DebugHUDText { get; set; }
	public bool DisableWatermark { get; set; }
	public float RevivalAmount 
	{ 
		get { return _RevivalAmount; }
		set { _RevivalAmount = value; }
	}
#endregion Properties

// ################################ MonoBehaviour ################################ //
	private void Awake()
	{
		DontDestroyOnLoad(this.gameObject);
		gameObject.name = "GameplayTweaks";

		CombatScreenShake = true;
		this.DamageText = false;
	}

	/// <summary>
	/// Write-only trigger: the getter always reports 0, and setting a value gives that amount to
	/// the player's global inventory under the Collection quest type.
	/// </summary>
	public float AddMoney
	{
		get { return 0; }
		set
		{
			PlayerGlobalInventory.instance.ReceiveMoniesAll(QuestSuperTypes.Collection, value);
		}
	}

	
	public bool weapon_Schoolgirl { get; set; }
	public bool DefaultToBegging { get; set; }
	
	/// <summary>
	/// Toggling in either direction deletes all persisted files once; setting the value it already
	/// has does nothing.
	/// </summary>
	public bool _ResetSaveData 
	{ 
		get
		{
			return _resetSaveData;
		}
		set
		{
			if(value != _resetSaveData)
			{
				PersistentData.Instance.DeleteAllFiles();
				_resetSaveData = value;
			}
		}
	}
	public bool WeaponBreakOnOneHit { get; set; }
	
	public bool _DeleteAllEnemyEntity
	{
		get
		{
			return _deleteAllEnemyEntity;
		}
		set
		{
			if(value != _deleteAllEnemyEntity)
			{
				VALLARIA.EnemyEnitity[] enemies = FindObjectsOfType<VALLARIA.EnemyEnitity>();
				for(int i=0; i<enemies.Length; ++i)
				{
					enemies[i].DeleteThisPlayer(false);
				}
				_deleteAllEnemyEntity = value;
			}
		}
	}

	/// <summary>
	/// The getter always returns false, so the toggle reads as off; each set to true stuns all
	/// enemies again.
	/// </summary>
	public bool DebugStunAll
	{
		get { return false; }
		set
		{
			if(value)
			{
				DebugStunAllFunction();
			}
		}
	}
	private void DebugStunAllFunction()
	{
		VALLARIA.CombatEnitityMainManager _instance = VALLARIA.CombatEnitityMainManager.GetInstance(false);
		if(_instance != null)
		{
			List<CombatEntity> enemyList = _instance.GetListOfCombatEntity(TeamType.Enemy);
			if(enemyList != null)
			{
				for(int i=0; i<enemyList.Count; ++i)
				{
					enemyList[i].Stun.ForceStun(true);
				}
			}
		}
	}
	public bool MuteMusic
	{
		get
		{
			return _musicMuted;
		}
		set
		{
			if(value != _musicMuted)
			{
				MusicManager.instance.Mute(value);
				_musicMuted = value;
			}
		}
	}

	public bool ForceToughEnemies { get; set; }
	public bool ForceNightmareEnemies { get; set; }
	public bool ShowAllDebug { get; set; }
// ############################## End MonoBehaviour ############################## //

// ################################### IDebuggable ################################## //

	public string DebugDataKey { get { return _debugDataKey; } }
	public string[] DebugHashKeys { get { return _debugHashKeys; } }
	public string[] DebugProperties { get { return _debugProperties; } }

	/// <summary>
	/// Properties are found by name. With _nestedName, property _nestedName is read first and _name
	/// is then read from that object. An unknown name makes GetProperty return null, so the call
	/// throws.
	/// </summary>
	public object GetPropertyValue(string _name, string _nestedName = null)
	{
		if(!string.IsNullOrEmpty(_nestedName))
		{
			object nestedObject = GetType().GetProperty(_nestedName).GetValue(this, null);
			object value = nestedObject.GetType().GetProperty(_name).GetValue(nestedObject, null);
			return value;
		}
		else
		{
			return GetType().GetProperty(_name).GetValue(this, null);
		}
	}
	public void SetPropertyValue(string _name, object _value)
	{
		// Some objects will be Int32 instead of float, so cast to get keep types correct
		if(_value is int || _value is float)
		{
			GetType().GetProperty(_name).SetValue(this, Convert.ToSingle(_value), null);
		}
		else
		{
			GetType().GetProperty(_name).SetValue(this, _value, null);
		}
	}
	public void UpdatePropertyValues(Hashtable _data)
	{
		// Applies only when the table holds the data key. Entry i of _debugHashKeys names the
		// table key for property i, so that array must be at least as long as _debugProperties. A
		// missing key yields null from the Hashtable.
		if(_data != null && _data.ContainsKey(_debugDataKey))
		{
			for(int i=0; i<_debugProperties.Length; ++i)
			{
				SetPropertyValue(_debugProperties[i], _data[_debugHashKeys[i]]);
			}
		}
	}
}
