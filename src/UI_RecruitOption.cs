/*
 * Drives one recruitable enemy option. Init decides from the unlocked alternates which alternate
 * dots show and whether the option looks locked. SetLocked swaps in the locked material.
 * SetHovered plays the select or unselect lerp when hover changes, and SetAlternate moves the
 * selection marker onto a dot.
 */
using VALLARIA;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;

public class UI_RecruitOption : MonoBehaviour
{
    public CombatEnitityMainManager.EnemyClassType EnemyType;
    public UI_InputSelectable Selectable;

    [SerializeField]
    [BoxGroup("Dim When Locked")]
    private Image _characterImage;

    [SerializeField]
    [BoxGroup("Dim When Locked")]
    private Image _bgImage;

    [SerializeField]
    private Material _lockedMaterial;

    [SerializeField]
    [BoxGroup("Alternate Dots")]
    private Image[] _altDots;

    [SerializeField]
    [BoxGroup("Alternate Dots")]
    private RectTransform _altSelectedDot;

    [SerializeField]
    private LerpTool _selectAnim;

    [SerializeField]
    private LerpTool _unselectAnim;

    private bool _isSelected;

    public void Init(List<CharacterVariationTypes> _unlockedAlts)
    {
        // This value is passed to SetLocked as the lock flag. It stays true for a null or empty
        // list, and when every entry within the dot count is CharacterVariationTypes.Count.
        var _hasAlternates = true;
        if(_unlockedAlts != null)
        {
            var boolHolder = false;
            for(int i = 0; i < _altDots.Length; i++)
            {
                boolHolder = _unlockedAlts.Count > i;
                if(_hasAlternates && boolHolder && _unlockedAlts[i] != CharacterVariationTypes.Count)
                {
                    _hasAlternates = false;
                }
                // Dot i shows only when the list has an entry at i. Example: two entries and three
                // dots enable dots 0 and 1 and hide dot 2. A null list leaves the dots as they
                // were.
                _altDots[i].enabled = boolHolder;
            }
        }

        SetLocked(_hasAlternates);
    }

    #region INTERACTIONS
    public void SetLocked(bool _isLocked)
    {
        _characterImage.material = _isLocked ? _lockedMaterial : null;
        _bgImage.material = _isLocked ? _lockedMaterial : null;
        // The selection marker is hidden while locked; unlocking clears the materials but leaves
        // the image colours as they are.
        _altSelectedDot.gameObject.SetActive(_isLocked == false);
        if(_isLocked)
        {
            _characterImage.color = Color.white;
            _bgImage.color = Color.white;
        }
    }

    public void SetHovered(bool _isHovered)
    {
        // An animation starts only when the hover state changes, so repeated calls with the same
        // value do nothing; the opposite animation is ended first so the two never run together.
        if(_isSelected != _isHovered)
        {
            if(_isHovered)
            {
                if(_unselectAnim.IsPlaying)
                {
                    _unselectAnim.End();
                }
                _selectAnim.Begin();
            }
            else
            {
                if(_selectAnim.IsPlaying)
                {
                    _selectAnim.End();
                }
                _unselectAnim.Begin();
            }
        }
        _isSelected = _isHovered;
    }

    public void SetAlternate(int _index)
    {
        // Example: with three dots, index 5 clamps to 2 and -1 clamps to 0; there must be at least
        // one dot.
        _index = Mathf.Clamp(_index, 0, _altDots.Length - 1);
        _altSelectedDot.localPosition = _altDots[_index].transform.localPosition;
    }
    #endregion
}
