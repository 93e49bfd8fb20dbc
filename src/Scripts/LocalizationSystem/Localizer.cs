/*
 * Singleton front end to Data_LocalizationDatabase that applies the current subtitle language from
 * GlobalSettings. Callers can also force a language or pass a text component to restyle. Init runs
 * when LoadRequiredAssets reports that all assets are loaded. It subscribes to settings changes,
 * gathers every ILocalizeable in the scene, and localizes them once. Each later settings change
 * makes OnRelocalize call LocalizeStaticTexts on the gathered objects. Each scene load gathers
 * them again but does not relocalize.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class Localizer : Singleton<Localizer>, IAssetable
{
	[SerializeField] private Data_LocalizationDatabase _database;
	[SerializeField] private GlobalSettings _settings;

	/// <summary>
	/// Filled by FindAllLocalizeables. OnRelocalize loops over it, so that method must have run
	/// first.
	/// </summary>
	private ILocalizeable[] _localizeables;
	private GameObject[] _localizeableObjects;

	/// <summary>
	/// Ignores the subtitle setting and uses the given language for both the text and the font
	/// choice.
	/// </summary>
	public string GetTranslatedKeyForcedLanguage( string _key, FontType _font, LocalizationLanguages _language, ref TextMeshProUGUI _text )
	{
		return _database.GetTranslatedKey( _key, _language, _font, ref _text );
	}

	public string GetTranslatedKey( string _key, TextMeshProUGUI _textField = null )
	{
		// Printing the font and material names is the only use of _textField; the lookup itself
		// never changes it.
		if( _textField != null )
		{
			print( "<color=blue>" + _textField.font.name + "</color>" );
			print( "<color=blue>" + _textField.fontMaterial.name + "</color>" );
		}

		// _settings is set lazily from the GlobalSettings singleton, so lookups made before Init
		// still resolve a language.
		if( _settings == null )
		{
			_settings = GlobalSettings.instance;
		}

		return _database.GetTranslatedKey( _key, _settings.SubtitleLanguage );
	}

	public string GetTranslatedKey( string _key, FontType _font, ref TextMeshProUGUI _text )
	{
		if( _settings == null )
		{
			_settings = GlobalSettings.instance;
		}

		return _database.GetTranslatedKey( _key, _settings.SubtitleLanguage, _font, ref _text );
	}

	public void GetFontAssetMaterial( FontType _font, ref TMP_FontAsset _fontAsset, ref Material _fontMat )
	{
		// Unlike the overloads above, this reads _settings without filling it lazily first, so it
		// relies on Init or an earlier lookup having set it.
		_database.GetFontAssetMaterial( _settings.SubtitleLanguage, _font, ref _fontAsset, ref _fontMat );
	}
	public void GetFontAssetMaterial( LocalizationLanguages language, FontType _font, ref TMP_FontAsset _fontAsset, ref Material _fontMat )
	{
		_database.GetFontAssetMaterial( language, _font, ref _fontAsset, ref _fontMat );
	}

	/// <summary>
	/// Translates in place: the caller's array is overwritten and the same array is returned.
	/// Example: {"a","b"} becomes {translation of a, translation of b}.
	/// </summary>
	public string[] GetTranslatedKeyArray( string[] _keys )
	{
		for ( int i = 0; i < _keys.Length; i++ )
		{
			_keys[i] = GetTranslatedKey( _keys[i], null );
		}
		return _keys;
	}

	public void FindAllLocalizeables()
	{
		// The false argument is passed through to InterfaceHelper.FindObjects; the result is
		// copied into an array, and each entry's GameObject is stored in a parallel array with the
		// same index.
		IList<ILocalizeable> localizeableList = InterfaceHelper.FindObjects<ILocalizeable>( false );
		_localizeables = new ILocalizeable[localizeableList.Count];

		for ( int i = 0; i < localizeableList.Count; i++ )
		{
			_localizeables[i] = localizeableList[i];
		}

		_localizeableObjects = new GameObject[_localizeables.Length];
		for ( int i = 0; i < _localizeables.Length; i++ )
		{
			_localizeableObjects[i] = _localizeables[i].GameObject;
		}
	}

	public void OnRelocalize()
	{
		for ( int i = 0; i < _localizeables.Length; i++ )
		{
			_localizeables[i].LocalizeStaticTexts();
		}
	}

	protected void OnSceneLoaded( UnityEngine.SceneManagement.Scene _scene, UnityEngine.SceneManagement.LoadSceneMode _mode )
	{
		FindAllLocalizeables();
	}

	/// <summary>
	/// Runs once per subscription because it unsubscribes itself at the end. Settings are hooked up
	/// before the first OnRelocalize, so later changes relocalize too.
	/// </summary>
	void Init( GameObject[] _assets )
	{
		_settings = GlobalSettings.instance;
		_settings.OnSettingsChanged += OnRelocalize;
		FindAllLocalizeables();
		OnRelocalize();

		LoadRequiredAssets.OnAllAssetsLoaded -= Init;
	}

	void OnEnable()
	{
		LoadRequiredAssets.OnAllAssetsLoaded += Init;
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
		// Keeps the localizer alive across scene loads; the sceneLoaded hook then refreshes its
		// list of localizeables for each new scene.
		DontDestroyOnLoad( this );
	}
}
