/*
 * Base for settings rows that tracks whether the row is selected. ToggleSelect switches the
 * optional label between _normalColor and _selectedColor, activates or hides every object in
 * _selectedGameObjects, and records the state that subclasses read through _isSelected, for
 * example to decide arrow visibility.
 */
using UnityEngine;
using TMPro;
using NaughtyAttributes;

public class UI_SettingsSelector : MonoBehaviour
{
    [BoxGroup("Selected State")]
    [SerializeField]
    protected Color _normalColor;
    [BoxGroup("Selected State")]
    [SerializeField]
    protected Color _selectedColor;
    [BoxGroup("Selected State")]
    [SerializeField]
    protected TextMeshProUGUI _selectedText;
    [BoxGroup("Selected State")]
    [SerializeField]
    protected GameObject[] _selectedGameObjects;

    protected bool _isSelected;

    public bool IsSelected { get { return _isSelected; } }

    public virtual void ToggleSelect(bool _selected)
    {
        if (_selectedText)
            _selectedText.color = _selected ? _selectedColor : _normalColor;
        for (int i = 0; i < _selectedGameObjects.Length; ++i)
            _selectedGameObjects[i].SetActive(_selected);
        _isSelected = _selected;
    }

    /// <summary>
    /// Inspector buttons for previewing the two states.
    /// </summary>
    [Button]
    protected void ToggleSelected()
    {
        ToggleSelect(true);
    }
    [Button]
    protected void ToggleDeselected()
    {
        ToggleSelect(false);
    }
}
