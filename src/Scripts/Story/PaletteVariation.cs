/*
 * Asset that pairs a material with a name and can be created from the editor's asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PaletteVariation", menuName = "Assets/PaletteVariation", order = 10)]
public class PaletteVariation : ScriptableObject
{
    public Material Material;
    public string VariationName;
}
