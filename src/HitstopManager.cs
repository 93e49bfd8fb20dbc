/*
 * Persistent singleton holding global hitstop settings: pause length, whether victims also pause,
 * and whether combos may continue mid-pause. PauseOnHit reads these on each hit and replaces its
 * own pause length with PauseTime unless PauseTime is near zero. The debug helpers read and write
 * properties by name through reflection from a Hashtable, in the same way as GameplayTweaks.
 */
using System;
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

public class HitstopManager : Singleton<HitstopManager>, IAssetable, IDebuggable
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

	public float PauseTime { get; set; }
    public bool CanComboDuringPause { get; set; }
    public bool ShouldPauseVictim { get; set; }

	private void Awake()
	{
		DontDestroyOnLoad(this.gameObject);
		gameObject.name = "HitstopManager";
		// Defaults: a 0.15 s pause, victims paused too, and no combo input until the full pause
		// ends.
		CanComboDuringPause = false;
        ShouldPauseVictim = true;
        PauseTime = 0.15f;
	}

	public string DebugDataKey { get { return _debugDataKey; } }
	public string[] DebugHashKeys { get { return _debugHashKeys; } }
	public string[] DebugProperties { get { return _debugProperties; } }
	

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
		if(_data != null && _data.ContainsKey(_debugDataKey))
		{
			for(int i=0; i<_debugProperties.Length; ++i)
			{
				SetPropertyValue(_debugProperties[i], _data[_debugHashKeys[i]]);
			}
		}
	}
    /// <summary>
    /// Any magnitude under 0.01 counts as zero, e.g. 0.005; PauseOnHit then keeps the per-hit pause
    /// length.
    /// </summary>
    public bool IsPauseTimeZero()
    {
        return Mathf.Abs(PauseTime) < 0.01f;
    }
}
