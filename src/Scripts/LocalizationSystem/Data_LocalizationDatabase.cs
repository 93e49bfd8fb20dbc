/*
 * Resolves localization keys to translated strings and chooses the TextMeshPro font asset and
 * material for a given font style and language. Translations sit in a flat key list that is filled
 * from a JSON file in StreamingAssets. The lookup overloads search that list. Some callers also
 * pass a text component, which is restyled through GetLanguageFont. GetFontAssetMaterial uses a
 * second GetLanguageFont overload that hands the material back instead of touching a text
 * component. Both overloads pick the font family from the FontType, then the material from the
 * style and language, then the font asset from the language alone.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using TMPro;
using NaughtyAttributes;

[CreateAssetMenu( fileName = "LocalizationDatabase", menuName = "Assets/LocalizationDatabase", order = 1 )]
public class Data_LocalizationDatabase : ScriptableObject
{
	/// <summary>
	/// One font family per field, each holding per-language font assets and style materials.
	/// GetLanguageFont maps every FontType, outline variants included, onto one of these six
	/// fields.
	/// </summary>
	[SerializeField] private LocalizationLanguageFont _fontSkytree;
	[SerializeField] private LocalizationLanguageFont _fontMarker;
	[SerializeField] private LocalizationLanguageFont _font04B;
	[SerializeField] private LocalizationLanguageFont _fontOdinRounded;
	[SerializeField] private LocalizationLanguageFont _fontKOMTITA;
	[SerializeField] private LocalizationLanguageFont _fontKOMTXTB;

	/// <summary>
	/// Searched front to back by key, so when keys repeat the earliest entry wins. SetKeys replaces
	/// the whole list.
	/// </summary>
	[SerializeField] private List<LocalizationKey> _keyList;

	/// <summary>
	/// Relative to Application.streamingAssetsPath; combined with it in LoadLocalizationData.
	/// </summary>
	[SerializeField] private string _localizationDataPath = "data.json";

	public LocalizationLanguageFont FontSkytree
	{
		get { return _fontSkytree; }
	}
	public LocalizationLanguageFont FontMarker
	{
		get { return _fontMarker; }
	}
	public LocalizationLanguageFont Font04B
	{
		get { return _font04B; }
	}
	public LocalizationLanguageFont FontKOMTITA
	{
		get { return _fontKOMTITA; }
	}
	public List<LocalizationKey> Keys
	{
		get { return _keyList; }
	}

	/// <summary>
	/// Finds the first entry whose Key equals _key exactly (ordinal, case-sensitive) and asks that
	/// entry for the chosen language's string. This takes time linear in the number of keys.
	/// </summary>
	public string GetTranslatedKey( string _key, LocalizationLanguages _currentLanguage )
	{
		int _arrayIndex = -1;

		for ( int i = 0; i < Keys.Count; i++ )
		{
			if ( Keys[i].Key.Equals( _key ) )
			{
				_arrayIndex = i;
				break;
			}
		}

		// An unknown key logs an error and returns the four-letter string "null", not a null
		// reference, so it can be shown as text.
		if ( _arrayIndex == -1 )
		{
			Debug.LogError( "Key " + _key + " does not exist! Please double check what you're sending in!" );
			return "null";
		}

		return Keys[_arrayIndex].GetTranslatedKey( _currentLanguage );
	}

	/// <summary>
	/// Same lookup as the overload above, but it also restyles _text: GetLanguageFont sets its
	/// shared material, and the returned font asset is assigned to its font.
	/// </summary>
	public string GetTranslatedKey( string _key, LocalizationLanguages _currentLanguage, FontType _fontType, ref TextMeshProUGUI _text )
	{
		int _arrayIndex = -1;

		for ( int i = 0; i < Keys.Count; i++ )
		{
			if ( Keys[i].Key.Equals( _key ) )
			{
				_arrayIndex = i;
				break;
			}
		}

		// On a missing key the method returns before touching _text, so the component keeps its
		// old font and material.
		if ( _arrayIndex == -1 )
		{
			Debug.LogError( "Key " + _key + " does not exist! Please double check what you're sending in!" );
			return "null";
		}

		// GetLanguageFont writes _text.fontSharedMaterial as a side effect, and this line then
		// sets the font from its return value.
		_text.font = GetLanguageFont( _fontType, _currentLanguage, ref _text );

		return Keys[_arrayIndex].GetTranslatedKey( _currentLanguage );
	}

	/// <summary>
	/// Gives the font asset and material for a style and language without a text component; both
	/// come back through the ref parameters.
	/// </summary>
	public void GetFontAssetMaterial( LocalizationLanguages _currentLanguage, FontType _fontType, ref TMP_FontAsset _fontAsset, ref Material _material )
	{
		_fontAsset = GetLanguageFont( _fontType, _currentLanguage, ref _material );
	}

	/// <summary>
	/// Builds a new list from the ten category arrays in a fixed order: Non_Dialog, Useables,
	/// Equip, Quest, Move, Store, Dialog, QuestItem, Tutorial, MetaData. Because lookups take the
	/// first match, a key repeated across categories resolves to the one in the earliest category
	/// in this order.
	/// </summary>
	public void SetKeys( LocalizationKeyArray _keys )
	{
		_keyList = new List<LocalizationKey>();
		for ( int i = 0; i < _keys.Non_Dialog_Keys.Length; i++ )
		{
			_keyList.Add( _keys.Non_Dialog_Keys[i] );
		}

		for ( int i = 0; i < _keys.Useables_Keys.Length; i++ )
		{
			_keyList.Add( _keys.Useables_Keys[i] );
		}

		for ( int i = 0; i < _keys.Equip_Keys.Length; i++ )
		{
			_keyList.Add( _keys.Equip_Keys[i] );
		}

		for ( int i = 0; i < _keys.Quest_Keys.Length; i++ )
		{
			_keyList.Add( _keys.Quest_Keys[i] );
		}

		for ( int i = 0; i < _keys.Move_Keys.Length; i++ )
		{
			_keyList.Add( _keys.Move_Keys[i] );
		}

		for ( int i = 0; i < _keys.Store_Keys.Length; i++ )
		{
			_keyList.Add( _keys.Store_Keys[i] );
		}

		for ( int i = 0; i < _keys.Dialog_Keys.Length; i++ )
		{
			_keyList.Add( _keys.Dialog_Keys[i] );
		}

		for ( int i = 0; i < _keys.QuestItem_Keys.Length; i++ )
		{
			_keyList.Add( _keys.QuestItem_Keys[i] );
		}

		for ( int i = 0; i < _keys.Tutorial_Keys.Length; i++ )
		{
			_keyList.Add( _keys.Tutorial_Keys[i] );
		}

		for ( int i = 0; i < _keys.MetaData_Keys.Length; i++ )
		{
			_keyList.Add( _keys.MetaData_Keys[i] );
		}
	}

	/// <summary>
	/// The NaughtyAttributes Button attribute shows this as an inspector button, so keys are loaded
	/// on demand in the editor rather than by other code in this class.
	/// </summary>
	[Button("Load Keys")]
	void LoadLocalizationData()
	{
		string _filePath = Path.Combine( Application.streamingAssetsPath, _localizationDataPath );

		if( File.Exists( _filePath ) )
		{
			LocalizationKeyArray _loadedData;
			string _dataString = File.ReadAllText( _filePath );
			// JsonUtility matches JSON field names to LocalizationKeyArray's category array names,
			// and each key's fields to LocalizationKey's language fields.
			_loadedData = JsonUtility.FromJson<LocalizationKeyArray>( _dataString );

			SetKeys( _loadedData );
		}
		else
		{
			Debug.LogError( _filePath + " not found! Please double check the file path" );
		}
	}

	/// <summary>
	/// Picks the font family from _font, then the material from the style group and language, and
	/// assigns that material to _text. It then returns the family's font asset for the language.
	/// Example: KOMTITA_BlueOutline with Korean gives _fontKOMTITA and MatKoreanBlueOutline, and
	/// returns its Korean font asset.
	/// </summary>
	protected TMP_FontAsset GetLanguageFont( FontType _font, LocalizationLanguages _language, ref TextMeshProUGUI _text )
	{
		// Skytree is the fallback family; the default case below uses it for any FontType not
		// listed.
		LocalizationLanguageFont _font_assets = _fontSkytree;

		switch ( _font )
		{
			case FontType.Skytree:
			case FontType.Skytree_Blackoutline:
				_font_assets = _fontSkytree;
				break;
			case FontType.Marker:
			case FontType.Marker_Blackoutline:
				_font_assets = _fontMarker;
				break;
			case FontType.OhFourB:
			case FontType.OhFourB_Blackoutline:
				_font_assets = _font04B;
				break;
			case FontType.OdinRounded:
			case FontType.OdinRounded_Blackoutline:
				_font_assets = _fontOdinRounded;
				break;
			case FontType.KOMTITA:
			case FontType.KOMTITA_BlueOutline:
			case FontType.KOMTITA_BlackOutline:
			case FontType.KOMTITA_BlackShadowR:
				_font_assets = _fontKOMTITA;
				break;
			case FontType.KOMTXTB:
			case FontType.KOMTXTB_BlackOutline: 
				_font_assets = _fontKOMTXTB;
				break;
			default:
				_font_assets = _fontSkytree;
				break;
		}

		// The English default material is the starting value. It covers French, German, Italian,
		// Spanish and English in the plain styles, since none of them has its own material.
		Material _material = _font_assets.MatEnglishDefault;

		// The style groups are plain, black outline, blue outline (KOMTITA only) and black shadow
		// (KOMTITA only). Each group then picks a material by language, and languages not listed
		// fall back to the English material of that style.
		switch ( _font )
		{
			case FontType.Skytree:
			case FontType.Marker:
			case FontType.OhFourB:
			case FontType.OdinRounded:
			case FontType.KOMTITA:
			case FontType.KOMTXTB:
				switch ( _language )
				{
					case LocalizationLanguages.Japanese:
						_material = _font_assets.MatJapaneseDefault;
						break;
					case LocalizationLanguages.Korean:
						_material = _font_assets.MatKoreanDefault;
						break;
					case LocalizationLanguages.ChineseSimplified:
						_material = _font_assets.MatChineseSimplifiedDefault;
						break;
					case LocalizationLanguages.ChineseTraditional:
						_material = _font_assets.MatChineseDefault;
						break;
					case LocalizationLanguages.Russian:
						_material = _font_assets.MatRussianDefault;
						break;
					default:
						_material = _font_assets.MatEnglishDefault;
						break;
				}
				break;
			case FontType.Skytree_Blackoutline:
			case FontType.Marker_Blackoutline:
			case FontType.OhFourB_Blackoutline:
			case FontType.OdinRounded_Blackoutline:
			case FontType.KOMTITA_BlackOutline:
			case FontType.KOMTXTB_BlackOutline:
				switch ( _language )
				{
					case LocalizationLanguages.Japanese:
						_material = _font_assets.MatJapaneseBlackOutline;
						break;
					case LocalizationLanguages.Korean:
						_material = _font_assets.MatKoreanBlackOutline;
						break;
					case LocalizationLanguages.ChineseSimplified:
						_material = _font_assets.MatChineseSimplifiedBlackOutline;
						break;
					case LocalizationLanguages.ChineseTraditional:
						_material = _font_assets.MatChineseBlackOutline;
						break;
					case LocalizationLanguages.Russian:
						_material = _font_assets.MatRussianBlackOutline;
						break;
					default:
						_material = _font_assets.MatEnglishBlackOutline;
						break;
				}
				break;
			case FontType.KOMTITA_BlueOutline:
				switch ( _language )
				{
					case LocalizationLanguages.Japanese:
						_material = _font_assets.MatJapaneseBlueOutline;
						break;
					case LocalizationLanguages.Korean:
						_material = _font_assets.MatKoreanBlueOutline;
						break;
					case LocalizationLanguages.ChineseSimplified:
						_material = _font_assets.MatChineseSimplifiedBlueOutline;
						break;
					case LocalizationLanguages.ChineseTraditional:
						_material = _font_assets.MatChineseBlueOutline;
						break;
					case LocalizationLanguages.Russian:
						_material = _font_assets.MatRussianBlueOutline;
						break;
					default:
						_material = _font_assets.MatEnglishBlueOutline;
						break;
				}
				break;
			// Only English has a black-shadow material here; Japanese, Korean, both Chinese
			// variants and Russian get their black-outline material instead.
			case FontType.KOMTITA_BlackShadowR:
				switch (_language)
				{
					case LocalizationLanguages.Japanese:
						_material = _font_assets.MatJapaneseBlackOutline;
						break;
					case LocalizationLanguages.Korean:
						_material = _font_assets.MatKoreanBlackOutline;
						break;
					case LocalizationLanguages.ChineseSimplified:
						_material = _font_assets.MatChineseSimplifiedBlackOutline;
						break;
					case LocalizationLanguages.ChineseTraditional:
						_material = _font_assets.MatChineseBlackOutline;
						break;
					case LocalizationLanguages.Russian:
						_material = _font_assets.MatRussianBlackOutline;
						break;
					default:
						_material = _font_assets.MatEnglishBlackShadowR;
						break;
				}
				break;
		}

		// The shared material is assigned, so the change applies wherever that material asset is
		// used, not only on this one text component.
		_text.fontSharedMaterial = _material;

		// French, German, Italian and Spanish use the English font asset, and ChineseTraditional
		// uses the family's Chinese asset. Example: Spanish with Marker returns
		// _fontMarker.English.
		switch ( _language )
		{
			case LocalizationLanguages.English:
				return _font_assets.English;
			case LocalizationLanguages.Japanese:
				return _font_assets.Japanese;
			case LocalizationLanguages.French:
			case LocalizationLanguages.German:
			case LocalizationLanguages.Italian:
			case LocalizationLanguages.Spanish:
				return _font_assets.English;
			case LocalizationLanguages.Korean:
				return _font_assets.Korean;
			case LocalizationLanguages.ChineseSimplified:
				return _font_assets.ChineseSimplified;
			case LocalizationLanguages.ChineseTraditional:
				return _font_assets.Chinese;
			case LocalizationLanguages.Russian:
				return _font_assets.Russian;
			default:
				return _font_assets.English;
		}
	}

	/// <summary>
	/// Same family, material and font-asset choice as the overload above. Here the material goes
	/// out through _material and no text component is changed. The material branches are written as
	/// if/else chains over a preset fallback instead of nested switches.
	/// </summary>
	protected TMP_FontAsset GetLanguageFont( FontType _font, LocalizationLanguages _language, ref Material _material )
	{
		LocalizationLanguageFont _font_assets = _fontSkytree;

		switch ( _font )
		{
			case FontType.Skytree:
			case FontType.Skytree_Blackoutline:
				_font_assets = _fontSkytree;
				break;
			case FontType.Marker:
			case FontType.Marker_Blackoutline:
				_font_assets = _fontMarker;
				break;
			case FontType.OhFourB:
			case FontType.OhFourB_Blackoutline:
				_font_assets = _font04B;
				break;
			case FontType.OdinRounded:
			case FontType.OdinRounded_Blackoutline:
				_font_assets = _fontOdinRounded;
				break;
			case FontType.KOMTITA:
			case FontType.KOMTITA_BlueOutline:
			case FontType.KOMTITA_BlackOutline:
			case FontType.KOMTITA_BlackShadowR:
				_font_assets = _fontKOMTITA;
				break;
			case FontType.KOMTXTB:
			case FontType.KOMTXTB_BlackOutline: 
				_font_assets = _fontKOMTXTB;
				break;
			default:
				_font_assets = _fontSkytree;
				break;
		}

		// This stays in place for plain styles in any language not tested below, for example
		// French with Skytree.
		Material _assignedMat = _font_assets.MatEnglishDefault;

		switch (_font)
		{
			case FontType.Skytree:
			case FontType.Marker:
			case FontType.OhFourB:
			case FontType.OdinRounded:
			case FontType.KOMTITA:
			case FontType.KOMTXTB:
					if ( _language == LocalizationLanguages.Japanese )
					{
						_assignedMat = _font_assets.MatJapaneseDefault;
					}
					else if ( _language == LocalizationLanguages.Korean )
					{
						_assignedMat = _font_assets.MatKoreanDefault;
					}
					else if ( _language == LocalizationLanguages.ChineseSimplified )
					{
						_assignedMat = _font_assets.MatChineseSimplifiedDefault;
                }
					else if ( _language == LocalizationLanguages.ChineseTraditional )
					{
						_assignedMat = _font_assets.MatChineseDefault;
					}
					else if ( _language == LocalizationLanguages.Russian )
					{
						_assignedMat = _font_assets.MatRussianDefault;
					}
					break;
					case FontType.Skytree_Blackoutline:
					case FontType.Marker_Blackoutline:
					case FontType.OhFourB_Blackoutline:
					case FontType.OdinRounded_Blackoutline:
					case FontType.KOMTITA_BlackOutline:
					case FontType.KOMTXTB_BlackOutline:
					// In the black-outline group, the English black-outline material is the preset
					// fallback that the language tests below may replace.
					_assignedMat = _font_assets.MatEnglishBlackOutline;
					if ( _language == LocalizationLanguages.Japanese )
					{
						_assignedMat = _font_assets.MatJapaneseBlackOutline;
					}
					else if ( _language == LocalizationLanguages.Korean )
					{
						_assignedMat = _font_assets.MatKoreanBlackOutline;
					}
					else if ( _language == LocalizationLanguages.ChineseSimplified )
					{
						_assignedMat = _font_assets.MatChineseSimplifiedBlackOutline;
					}
					else if ( _language == LocalizationLanguages.ChineseTraditional )
					{
						_assignedMat = _font_assets.MatChineseBlackOutline;
					}
					else if ( _language == LocalizationLanguages.Russian )
					{
						_assignedMat = _font_assets.MatRussianBlackOutline;
					}
					break;
				case FontType.KOMTITA_BlueOutline:
					_assignedMat = _font_assets.MatEnglishBlueOutline;
					if (_language == LocalizationLanguages.Japanese)
					{
						_assignedMat = _font_assets.MatJapaneseBlueOutline;
					}
					else if (_language == LocalizationLanguages.Korean)
					{
						_assignedMat = _font_assets.MatKoreanBlueOutline;
					}
					else if (_language == LocalizationLanguages.ChineseSimplified)
					{
						_assignedMat = _font_assets.MatChineseSimplifiedBlueOutline;
					}
					else if (_language == LocalizationLanguages.ChineseTraditional)
					{
						_assignedMat = _font_assets.MatChineseBlueOutline;
					}
					else if (_language == LocalizationLanguages.Russian)
					{
						_assignedMat = _font_assets.MatRussianBlueOutline;
					}
					break;
				case FontType.KOMTITA_BlackShadowR:
					// As in the other overload, black-shadow English keeps the shadow material,
					// while the other tested languages take black-outline materials.
					_assignedMat = _font_assets.MatEnglishBlackShadowR;
					if (_language == LocalizationLanguages.Japanese)
					{
						_assignedMat = _font_assets.MatJapaneseBlackOutline;
					}
					else if (_language == LocalizationLanguages.Korean)
					{
						_assignedMat = _font_assets.MatKoreanBlackOutline;
					}
					else if (_language == LocalizationLanguages.ChineseSimplified)
					{
						_assignedMat = _font_assets.MatChineseSimplifiedBlackOutline;
					}
					else if (_language == LocalizationLanguages.ChineseTraditional)
					{
						_assignedMat = _font_assets.MatChineseBlackOutline;
					}
					else if (_language == LocalizationLanguages.Russian)
					{
						_assignedMat = _font_assets.MatRussianBlackOutline;
					}
					break;
			}

		// Written only once the material has been fully chosen, so callers never see a partial
		// value.
		_material = _assignedMat;

		switch ( _language )
		{
			case LocalizationLanguages.English:
				return _font_assets.English;
			case LocalizationLanguages.Japanese:
				return _font_assets.Japanese;
			case LocalizationLanguages.French:
			case LocalizationLanguages.German:
			case LocalizationLanguages.Italian:
			case LocalizationLanguages.Spanish:
				return _font_assets.English;
			case LocalizationLanguages.Korean:
				return _font_assets.Korean;
			case LocalizationLanguages.ChineseSimplified:
				return _font_assets.ChineseSimplified;
			case LocalizationLanguages.ChineseTraditional:
				return _font_assets.Chinese;
			case LocalizationLanguages.Russian:
				return _font_assets.Russian;
			default:
				return _font_assets.English;
		}
	}
}
