/*
 * Sends screen views and events to a Google Analytics component, which Awake spawns from a prefab
 * and keeps alive across scene loads. Awake must create that component before any Event overload
 * runs, since each overload logs through it. One second after Start, the current scene is
 * reported. Device details are then sent as SystemInfo events, once per PlayerPrefs store.
 * StandardMetrics gathers shared game state into a dictionary for callers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RCGAnalytics : Singleton<RCGAnalytics>, IAssetable {
	[SerializeField]
	private GameObject _googleAnalyticsPrefab;

	/// <summary>
	/// PlayerPrefs key marking that the device details were already sent.
	/// </summary>
	private const string GA_SystemInfoSubmited = "GA_SystemInfoSubmited";

	private const string GA_SystemInfo = "SystemInfo";

	private GoogleAnalyticsV4 _googleAnalytics;

	void Awake () {
		DontDestroyOnLoad (gameObject);
		GameObject googleAnalytics = Instantiate (_googleAnalyticsPrefab) as GameObject;
		_googleAnalytics = googleAnalytics.GetComponent<GoogleAnalyticsV4> ();
	}

	void Start () {
		StartCoroutine (Initialize ());
	}

	IEnumerator Initialize () {
		yield return new WaitForSeconds (1f);
		ScreenHit (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		SubmitUniqueSystemInfo ();
	}

	/// <summary>
	/// Logs the screen view, then sends two ScreenHit events through the dictionary overload: the
	/// world number from SceneLoader and the scene name.
	/// </summary>
	public void ScreenHit (string sceneName) {
		_googleAnalytics.LogScreen (sceneName);
		var data = new Dictionary<string, object> {
			{"World", SceneLoader.GetCurrentWorld()},
			{"Scene", sceneName}
		};
		Event ("ScreenHit", data);
	}

	public void Event (string eventName) {
		EventHitBuilder eventBuilder = new EventHitBuilder ().SetEventCategory (eventName);
		_googleAnalytics.LogEvent (eventBuilder);
	}

	/// <summary>
	/// int.MinValue marks an omitted value, so it can never be sent as a real value; a null label
	/// is likewise left unset.
	/// </summary>
	public void Event (string eventName, string action, string label = null, int value = int.MinValue) {
		EventHitBuilder eventBuilder = new EventHitBuilder ().SetEventCategory (eventName);
		eventBuilder.SetEventAction (action);
		if (label != null) eventBuilder.SetEventLabel (label);
		if (value != int.MinValue) eventBuilder.SetEventValue (value);
		_googleAnalytics.LogEvent (eventBuilder);
	}

	/// <summary>
	/// Sends one event per dictionary entry, with the key as action and the value's text as label.
	/// The same builder is reused, so each entry overwrites the previous action and label. The
	/// played time in seconds is attached as the value whenever PersistentData exists.
	/// </summary>
	public void Event (string eventName, IDictionary<string, object> eventData) {
		EventHitBuilder eventBuilder = new EventHitBuilder ().SetEventCategory (eventName);
		foreach (KeyValuePair<string, object> item in eventData) {
			eventBuilder.SetEventAction (item.Key);
			eventBuilder.SetEventLabel (item.Value.ToString ());
			if (PersistentData.HasInstance) {
				eventBuilder.SetEventValue (PersistentData.Instance.PlayedTimeInSeconds);
			}
			_googleAnalytics.LogEvent (eventBuilder);
		}
		
	}

	void SubmitUniqueSystemInfo () {
		// The flag is saved before any event is sent, so the batch is attempted once per
		// PlayerPrefs store.
		if (PlayerPrefs.HasKey (GA_SystemInfoSubmited)) return;
		PlayerPrefs.SetInt(GA_SystemInfoSubmited, 1);
		Event (GA_SystemInfo, "deviceModel", SystemInfo.deviceModel);
		Event (GA_SystemInfo, "deviceName", SystemInfo.deviceName);
		Event (GA_SystemInfo, "deviceType", SystemInfo.deviceType.ToString());
		Event (GA_SystemInfo, "graphicsDeviceID", SystemInfo.graphicsDeviceID.ToString(), SystemInfo.graphicsDeviceID);
		Event (GA_SystemInfo, "graphicsDeviceVendorID", SystemInfo.graphicsDeviceVendorID.ToString(), SystemInfo.graphicsDeviceVendorID);
		Event (GA_SystemInfo, "graphicsDeviceName", SystemInfo.graphicsDeviceName);
		Event (GA_SystemInfo, "graphicsDeviceVendor", SystemInfo.graphicsDeviceVendor);
		Event (GA_SystemInfo, "graphicsDeviceVersion", SystemInfo.graphicsDeviceVersion);
		Event (GA_SystemInfo, "graphicsShaderLevel", SystemInfo.graphicsShaderLevel.ToString(), SystemInfo.graphicsShaderLevel);
		// Memory sizes carry the unit in the label only: 2048 becomes label 2048MB with value
		// 2048.
		Event (GA_SystemInfo, "graphicsMemorySize", SystemInfo.graphicsMemorySize.ToString() + "MB", SystemInfo.graphicsMemorySize);
		Event (GA_SystemInfo, "systemMemorySize", SystemInfo.systemMemorySize.ToString() + "MB", SystemInfo.systemMemorySize);
		Event (GA_SystemInfo, "systemLanguage", Application.systemLanguage.ToString());
		Event (GA_SystemInfo, "operatingSystem", SystemInfo.operatingSystem);
		Event (GA_SystemInfo, "processorType", SystemInfo.processorType);
		Event (GA_SystemInfo, "processorCount", SystemInfo.processorCount.ToString(), SystemInfo.processorCount);
		// Booleans go out as a true/false label with 1 or 0 as the value.
		Event (GA_SystemInfo, "supportsAccelerometer", SystemInfo.supportsAccelerometer ? "true" : "false", SystemInfo.supportsAccelerometer ? 1 : 0);
		Event (GA_SystemInfo, "supportsLocationService", SystemInfo.supportsLocationService ? "true" : "false", SystemInfo.supportsLocationService ? 1 : 0);
		Event (GA_SystemInfo, "supportsVibration", SystemInfo.supportsVibration ? "true" : "false", SystemInfo.supportsVibration ? 1 : 0);
		Event (GA_SystemInfo, "supportsImageEffects", SystemInfo.supportsImageEffects ? "true" : "false", SystemInfo.supportsImageEffects ? 1 : 0);
		Event (GA_SystemInfo, "supportsShadows", SystemInfo.supportsShadows ? "true" : "false", SystemInfo.supportsShadows ? 1 : 0);
	}

	/// <summary>
	/// Builds a new dictionary on each call; timeplayed is always 0, and PersistentData.Instance
	/// and GlobalSettings.instance must already exist.
	/// </summary>
	public static Dictionary<string, object> StandardMetrics {
		get {
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict.Add("newgameplus", PersistentData.Instance.IsNewGamePlus);
			dict.Add("singleplayer", GlobalSettings.instance.SinglePlayer);
			dict.Add("timeplayed", 0);
			dict.Add("characterone", GlobalSettings.instance.Player0Character);
			dict.Add("charactertwo", GlobalSettings.instance.Player1Character);
			return dict;
		}
	}
}
