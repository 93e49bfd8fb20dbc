/*
 * Switches every child Graphic between a default and a selected material; TextMeshProUGUI text
 * gets only the material's color. Start collects the graphics once and drops any under a
 * UI_GraphicMaterialSetter_Ignore, so the setters must not be called before Start.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class UI_GraphicMaterialSetter : MonoBehaviour 
{
    [SerializeField]
    private Material _defaultMaterial;

    [SerializeField]
    private Material _selectedMaterial;

    private Graphic[] _graphics;

    //====================

    public void SetDefaultMaterial()
    {
        SetMaterial(_defaultMaterial);
    }

    public void SetSelectedMaterial()
    {
        SetMaterial(_selectedMaterial);
    }

    private void SetMaterial(Material _mat)
    {
        for (int i = 0; i < _graphics.Length; i++)
        {
            if (_graphics[i].GetComponent<TextMeshProUGUI>() != null)
            {
                _graphics[i].GetComponent<TextMeshProUGUI>().color = _mat.color;
            }
            else
            {
                _graphics[i].material = _mat;
            }
        }
    }

    private void Start()
    {
        _graphics = GetComponentsInChildren<Graphic>();

        List<Graphic> _ignoreGraphicss = new List<Graphic>(_graphics);
        for (int i = 0; i < _ignoreGraphicss.Count; i++)
        {
            if (_ignoreGraphicss[i].GetComponentInParent<UI_GraphicMaterialSetter_Ignore>() != null)
            {
                _ignoreGraphicss.RemoveAt(i);
                // Step back after RemoveAt so the element that shifted into this index is still
                // checked.
                i--;
            }
        }

        _graphics = _ignoreGraphicss.ToArray();
    }
}
