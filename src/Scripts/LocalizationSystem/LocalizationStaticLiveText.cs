/*
 * Inspector-set pairing of a localization key, the target text field and the FontType used for it.
 */
using UnityEngine;

using TMPro;

[System.Serializable]
public struct LocalizationStaticLiveText
{
	[SerializeField] private string _key;
	public string Key
	{
		get { return _key; }
	}

	[SerializeField] public TextMeshProUGUI TextField;

	[SerializeField] private FontType _font;
	public FontType Font
	{
		get { return _font; }
	}
}
