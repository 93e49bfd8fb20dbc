/*
 * Tracks which option of a yes/no confirmation is hovered, moves the hover by direction, and
 * reports whether a select landed on the yes option.
 */
using UnityEngine;
using Rewired;

public class UI_Confirm : MonoBehaviour
{
    #region Inspector Fields

    public UI_ConfirmOption StartOption;

    [SerializeField]
    protected UI_ConfirmOption _yesOption, _noOption;

    #endregion

    #region Methods

    /// <summary>
    /// Returns true only when a hovered option exists and has a neighbour in that direction. With
    /// nothing hovered it returns false, so SetHoveredOption must run first.
    /// </summary>
    public bool CheckConfirmMove(int _player, Vector2 _dir)
    {
        if (_lastOption != null)
        {
            UI_InputSelectable _newNav = _lastOption.Selectable.GetNextNav(_dir);

            if (_newNav)
            {
                SetHoveredOption(_player, _newNav.GetComponent<UI_ConfirmOption>());

                return true;
            }
        }

        return false;
    }

    public bool CheckConfirmSelect(int _player)
    {
        if (_lastOption)
        {
            _lastOption.SelectAnimBegin();

            // The select animation plays for either option, but only the yes option yields true.
            return _lastOption == _yesOption;
        }

        return false;
    }

    public void SetHoveredOption(int _player, UI_ConfirmOption _option)
    {
        _lastOption = _option;

        // Both options are updated on every call; an option that is neither of them leaves both
        // unhovered.
        _yesOption.Selectable.ToggleHover(_player, _yesOption == _lastOption);
        _noOption.Selectable.ToggleHover(_player, _noOption == _lastOption);
    }

    #endregion

    protected UI_ConfirmOption _lastOption;
}
