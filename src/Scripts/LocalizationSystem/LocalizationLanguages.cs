/// <summary>
/// Languages the localization can choose from; by declaration order English is 0 and Russian is 9.
/// </summary>
public enum LocalizationLanguages
{
	English,
	Japanese,
	French,
	German,
	Italian,
	Spanish,
	Korean,
	ChineseSimplified,
	ChineseTraditional,
	Russian
}
