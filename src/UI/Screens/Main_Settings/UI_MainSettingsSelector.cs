/*
 * Base for settings rows. ToggleSelect shows or hides the configured highlight objects and records
 * the state that subclasses read through _isSelected. The two Button methods let it be toggled
 * from the inspector.
 */
using NaughtyAttributes;
using UnityEngine;

public class UI_MainSettingsSelector : MonoBehaviour
{
    [SerializeField]
    protected GameObject[] _selectedGameObjects = null;

    protected bool _isSelected = false;

    public bool IsSelected { get { return _isSelected; } }

    public virtual void ToggleSelect(bool _selected)
    {
        for (int i = 0; i < _selectedGameObjects.Length; ++i)
        {
            _selectedGameObjects[i].SetActive(_selected);
        }
        _isSelected = _selected;
    }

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
