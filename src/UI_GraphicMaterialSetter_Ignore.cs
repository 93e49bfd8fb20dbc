/*
 * Marker: graphics on this object or its children are skipped by UI_GraphicMaterialSetter.
 */
using UnityEngine;

public class UI_GraphicMaterialSetter_Ignore : MonoBehaviour 
{
}
