/// <summary>
/// Font styles that Localizer.GetTranslatedKey can apply to translated text; the tutorial card asks
/// for KOMTITA and KOMTXTB.
/// </summary>
public enum FontType
{
	Skytree,
	Skytree_Blackoutline,
	Marker,
	Marker_Blackoutline,
	OhFourB,
	OhFourB_Blackoutline,
	OdinRounded,
	OdinRounded_Blackoutline,
	KOMTITA,
	KOMTITA_BlueOutline,
	KOMTITA_BlackOutline,
	KOMTITA_BlackShadowR,
	KOMTXTB,
	KOMTXTB_BlackOutline
}
