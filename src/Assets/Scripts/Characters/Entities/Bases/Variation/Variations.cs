/*
 * Chooses a palette variation for a character and applies it by assigning one material from an
 * indexed list to each sprite component in a second list. The integer value of a
 * CharacterVariationTypes is used directly as the list index, so the list order must match the
 * enum. Init is the usual entry point: it keeps a variation that is already applied, forces Tough
 * or Nightmare when configured, and otherwise may draw a random entry from the first four slots.
 * _setVariation records what was last applied, and GetVariationSelected reports it.
 */
using System.Collections.Generic;
using RalleLio;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.PlayerLoop;

[System.Serializable]
public class Variations
{
    /// <summary>
    /// Inspector-chosen starting variation that Init reads; the variation actually applied is kept
    /// in _setVariation.
    /// </summary>
    [SerializeField]
    private CharacterVariationTypes currentVariation = CharacterVariationTypes.None;
    private CharacterVariationTypes  _setVariation = CharacterVariationTypes.None;
	[SerializeField] bool RandomStandardVariation = false;
	
	[SerializeField] List<PaletteVariation> _paletteVariations = new List<PaletteVariation>(7);

    [SerializeField] List<SpriteComponent> _spritesToPalettize = null;
    
	public void Init()
	{
		// Once SetVariation has succeeded, later Init calls leave the materials unchanged.
		if(_setVariation != CharacterVariationTypes.None)
			return; //variation already set
		
		if(currentVariation == CharacterVariationTypes.Tough 
            || currentVariation == CharacterVariationTypes.Nightmare)
		{
			SetVariation(currentVariation);
		}
		else if(RandomStandardVariation)
		{
			RandomVariation();
		}
        else if(currentVariation != CharacterVariationTypes.None)
        {
            SetVariation(currentVariation);
        }
	}

    public CharacterVariationTypes GetVariationSelected()
    {
        return _setVariation;
    }
    
    public void SetVariation(CharacterVariationTypes variationType)
    {
        // A missing or null entry leaves both the materials and _setVariation untouched, so
        // GetVariationSelected still reports the previous value.
        if((int)variationType >= _paletteVariations.Count || _paletteVariations[((int)variationType)] == null)
        {
            Debug.Log("CharacterVariationType not found in Variations.SetVariation(): " + variationType);
            return;
        }

        foreach(SpriteComponent sprite in _spritesToPalettize)
        {
            sprite.material = _paletteVariations[((int)variationType)].Material;
        }
        _setVariation = variationType;
    }

    public void RandomVariation()
    {
        // Only the first four slots can be drawn, so at least one of them must be non-null or the
        // retry loop below would never end; with five entries where only slot 4 is set, this guard
        // logs and returns.
        if (_paletteVariations.Count == 0 || VariationsListAllNull()
            || _paletteVariations.FindIndex(0, Mathf.Min(4, _paletteVariations.Count), p => p != null) < 0)
        {
            Debug.Log("Attempting to set character random variation but no variations in the list");
            return;
        }

        int index = 0;
        do
        {
            // The int overload of Random.Range excludes its upper bound, so draws fall in 0 to 3;
            // a draw past the end of a short list or on a null slot is retried.
            index = UnityEngine.Random.Range(0, 4);
        } 
        while (index >= _paletteVariations.Count || _paletteVariations[(index)] == null);

        SetVariation((CharacterVariationTypes)index);
    }

    bool VariationsListAllNull()
    {
        foreach (PaletteVariation p in _paletteVariations)
        {
            if (p != null)
                return false;
        }

        return true;
    }

	public bool IsRandomStandardVariation()
	{
		return RandomStandardVariation;
	}
	
    public void SetToFirstValidVariation()
    {
        if (_paletteVariations.Count == 0 || VariationsListAllNull())
        {
            Debug.Log("Attempting to set character variation but no variations in the list");
            return;
        }

        for(int i = 0; i < _paletteVariations.Count; i++)
        {
            // The first non-null slot is used only while currentVariation is None; otherwise no
            // slot matches and the log line after the loop runs.
            if (_paletteVariations[i] != null && currentVariation == CharacterVariationTypes.None)
            {
                SetVariation((CharacterVariationTypes)i);
                return;
            }
        }
        
        Debug.Log("Attempting to set character variation but no variations in the list are valid");
    }

    public void SetTough()
    {
        SetVariation(CharacterVariationTypes.Tough);
    }

    public void SetNightmare()
    {
        SetVariation(CharacterVariationTypes.Nightmare);
    }
}
