// Palette indices: 0-3 are the standard variations (Variations.RandomVariation), 4+ the special ones.
public enum CharacterVariationTypes
{
    None,
    Default,
    Variation1,
    Tough = 4,
    Nightmare,
    Special,
    Count
}
