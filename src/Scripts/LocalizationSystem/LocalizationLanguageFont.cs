/*
 * One font family's assets, set in the inspector and read-only at runtime. The family has a TMP
 * font asset per script group (English, Japanese, Korean, Chinese, ChineseSimplified and Russian)
 * and a set of style materials for each. Data_LocalizationDatabase picks an asset and a material
 * from here based on language and FontType. Languages without an entry of their own, such as
 * French, are served by the English group there, and ChineseTraditional by the Chinese group.
 */
using UnityEngine;
using TMPro;

[System.Serializable]
public class LocalizationLanguageFont
{
	//English Font
	[SerializeField] private TMP_FontAsset _english;
	public TMP_FontAsset English
	{
		get { return _english; }
	}

	[SerializeField] private Material _matEnglishDefault;
	public Material MatEnglishDefault
	{
		get { return _matEnglishDefault; }
	}

	[SerializeField] private Material _matEnglishBlackOutline;
	public Material MatEnglishBlackOutline
	{
		get { return _matEnglishBlackOutline; }
	}

	/// <summary>
	/// The only black-shadow material in the class; other languages asked for this style get their
	/// black-outline material in the database.
	/// </summary>
	[SerializeField] private Material _matEnglishBlackShadowR;
	public Material MatEnglishBlackShadowR
	{
		get { return _matEnglishBlackShadowR; }
	}

	[SerializeField] private Material _matEnglishBlueOutline;
	public Material MatEnglishBlueOutline
	{
		get { return _matEnglishBlueOutline; }
	}

	//Japanese Font
	[SerializeField] private TMP_FontAsset _japanese;
	public TMP_FontAsset Japanese
	{
		get { return _japanese; }
	}

	[SerializeField] private Material _matJapaneseDefault;
	public Material MatJapaneseDefault
	{
		get { return _matJapaneseDefault; }
	}

	[SerializeField] private Material _matJapaneseBlackOutline;
	public Material MatJapaneseBlackOutline
	{
		get { return _matJapaneseBlackOutline; }
	}

	[SerializeField] private Material _matJapaneseBlueOutline;
	public Material MatJapaneseBlueOutline
	{
		get { return _matJapaneseBlueOutline; }
	}

	//Korean Font
	[SerializeField] private TMP_FontAsset _korean;
	public TMP_FontAsset Korean
	{
		get { return _korean; }
	}

	[SerializeField] private Material _matKoreanDefault;
	public Material MatKoreanDefault
	{
		get { return _matKoreanDefault; }
	}

	[SerializeField] private Material _matKoreanBlackOutline;
	public Material MatKoreanBlackOutline
	{
		get { return _matKoreanBlackOutline; }
	}

	[SerializeField] private Material _matKoreanBlueOutline;
	public Material MatKoreanBlueOutline
	{
		get { return _matKoreanBlueOutline; }
	}

	//Chinese Font
	[SerializeField] private TMP_FontAsset _chinese;
	public TMP_FontAsset Chinese
	{
		get { return _chinese; }
	}

	[SerializeField] private Material _matChineseDefault;
	public Material MatChineseDefault
	{
		get { return _matChineseDefault; }
	}

	[SerializeField] private Material _matChineseBlackOutline;
	public Material MatChineseBlackOutline
	{
		get { return _matChineseBlackOutline; }
	}

	[SerializeField] private Material _matChineseBlueOutline;
	public Material MatChineseBlueOutline
	{
		get { return _matChineseBlueOutline; }
	}

	//Chinese Simplified Font
	[SerializeField] private TMP_FontAsset _chineseSimplified;
	public TMP_FontAsset ChineseSimplified
	{
		get { return _chineseSimplified; }
	}

	[SerializeField] private Material _matChineseSimplifiedDefault;
	public Material MatChineseSimplifiedDefault
	{
		get { return _matChineseSimplifiedDefault; }
	}

	[SerializeField] private Material _matChineseSimplifiedBlackOutline;
	public Material MatChineseSimplifiedBlackOutline
	{
		get { return _matChineseSimplifiedBlackOutline; }
	}

	[SerializeField] private Material _matChineseSimplifiedBlueOutline;
	public Material MatChineseSimplifiedBlueOutline
	{
		get { return _matChineseSimplifiedBlueOutline; }
	}

	//Russian Font
	[SerializeField] private TMP_FontAsset _russian;
	public TMP_FontAsset Russian
	{
		get { return _russian; }
	}

	[SerializeField] private Material _matRussianDefault;
	public Material MatRussianDefault
	{
		get { return _matRussianDefault; }
	}

	[SerializeField] private Material _matRussianBlackOutline;
	public Material MatRussianBlackOutline
	{
		get { return _matRussianBlackOutline; }
	}

	[SerializeField] private Material _matRussianBlueOutline;
	public Material MatRussianBlueOutline
	{
		get { return _matRussianBlueOutline; }
	}
}
