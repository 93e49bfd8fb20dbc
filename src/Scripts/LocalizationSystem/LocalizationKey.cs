/*
 * Data shapes for the localization JSON. LocalizationKeyArray groups keys into ten category
 * arrays, which Data_LocalizationDatabase.SetKeys flattens into one list. Each LocalizationKey
 * holds one string per supported language and returns the one asked for.
 */
using UnityEngine;

[System.Serializable]
public class LocalizationKeyArray
{
	/// <summary>
	/// Field names must match the JSON property names exactly for JsonUtility to fill them.
	/// </summary>
	public LocalizationKey[] Non_Dialog_Keys;
	public LocalizationKey[] Useables_Keys;
	public LocalizationKey[] Quest_Keys;
	public LocalizationKey[] Move_Keys;
	public LocalizationKey[] Equip_Keys;
	public LocalizationKey[] Store_Keys;
	public LocalizationKey[] Dialog_Keys;
	public LocalizationKey[] QuestItem_Keys;
	public LocalizationKey[] Tutorial_Keys;
	public LocalizationKey[] MetaData_Keys;
}

[System.Serializable]
public class LocalizationKey
{
	public string Key;
	/// <summary>
	/// Private but marked SerializeField, so JsonUtility and the inspector still fill it; the value
	/// can only be read through GetTranslatedKey.
	/// </summary>
	[SerializeField] private string English;
	[SerializeField] private string Japanese;
	[SerializeField] private string French;
	[SerializeField] private string German;
	[SerializeField] private string Italian;
	[SerializeField] private string Spanish;
	[SerializeField] private string Korean;
	[SerializeField] private string ChineseSimplified;
	[SerializeField] private string ChineseTraditional;
	[SerializeField] private string Russian;

	/// <summary>
	/// Maps the language enum onto the matching field. A language value not listed returns null,
	/// unlike the database's "null" string for a missing key.
	/// </summary>
	public string GetTranslatedKey( LocalizationLanguages _lang )
	{
		switch ( _lang )
		{
			case LocalizationLanguages.English:
				return English;
			case LocalizationLanguages.Japanese:
				return Japanese;
			case LocalizationLanguages.French:
				return French;
			case LocalizationLanguages.German:
				return German;
			case LocalizationLanguages.Italian:
				return Italian;
			case LocalizationLanguages.Spanish:
				return Spanish;
			case LocalizationLanguages.Korean:
				return Korean;
			case LocalizationLanguages.ChineseSimplified:
				return ChineseSimplified;
			case LocalizationLanguages.ChineseTraditional:
				return ChineseTraditional;
			case LocalizationLanguages.Russian:
				return Russian;
			default:
				return null;
		}
	}
}
