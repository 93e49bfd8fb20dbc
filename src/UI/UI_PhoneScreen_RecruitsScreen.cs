/*
 * Phone menu screen listing recruitable enemy types, with a panel showing the portrait, name and
 * description of one variant of the selected type. Reset builds a list for each enemy type with
 * one entry per variant returned by RecruitAndAssistManager, holding the variant type when
 * PersistentData reports it unlocked and CharacterVariationTypes.Count as a locked placeholder,
 * and passes that list to the option. Vertical input first steps through the current option's
 * unlocked variants, and only when no further step exists does the base class move to another
 * option, which then becomes current with its first or last unlocked variant. The dictionary built
 * in Reset feeds both navigation and the info panel, so Reset must run before any selection is
 * made.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;
using VALLARIA;
using static VALLARIA.CombatEnitityMainManager;

public class UI_PhoneScreen_Recruits : UI_MenuScreen_Phone
{
    [BoxGroup("Selected Recruit"), SerializeField]
    private Image _lastCharacterPortrait = null;

    [BoxGroup("Selected Recruit"), SerializeField]
    private Image _characterPortrait = null;

    [BoxGroup("Selected Recruit"), SerializeField]
    private TextMeshProUGUI _characterNameText = null;

    [BoxGroup("Selected Recruit"), SerializeField]
    private TextMeshProUGUI _characterDescriptionText = null;

    [BoxGroup("Selected Recruit"), SerializeField]
    private GameObject _characterDescriptionBox = null;

    /// <summary>
    /// Filled only on the first Reset and kept afterwards, so it reflects the selectables as they
    /// were at that time.
    /// </summary>
    private List<UI_RecruitOption> _recruitOptions = null;

    private UI_RecruitOption _selectedRecruitOption = null;
    /// <summary>
    /// Index into the current option's variant list; -1 means no unlocked variant is selected and
    /// the panel shows the locked look.
    /// </summary>
    private int _selectedVariantIndex = -1;

    /// <summary>
    /// Each list lines up index for index with GetSummonVariants for that type, with
    /// CharacterVariationTypes.Count marking a locked variant.
    /// </summary>
    private Dictionary<EnemyClassType, List<CharacterVariationTypes>> _unlockableAltsByEnemyClassType = null;
    //--------------------------Main Functions-------------------------------
    public UI_PhoneScreen_Recruits() : base()
    {
        
    }
    public override void Reset()
    {
        base.Reset();

        // Recreated on every Reset so unlock state is read fresh from PersistentData each time the
        // screen is reset.
        _unlockableAltsByEnemyClassType = new Dictionary<EnemyClassType, List<CharacterVariationTypes>>();

        EnemyClassType lastEnemyClassType = EnemyClassType.Nothing;

        // Init options
        if (_recruitOptions == null) {
            // Selectables without a UI_RecruitOption component are skipped, so this list can be
            // shorter than _selectables.
            _recruitOptions = new List<UI_RecruitOption>(_selectables.Count);
            for (int i = 0; i < _selectables.Count; i++) {
                UI_RecruitOption recruitOption = _selectables[i].GetComponent<UI_RecruitOption>();
                if(recruitOption) {
                    _recruitOptions.Add(recruitOption);
                }
            }
        }

        // Clear recruit options
        for(int i = 0; i < _recruitOptions.Count; i++)
        {
            UI_RecruitOption recruitOption = _recruitOptions[i];
            lastEnemyClassType = recruitOption.EnemyType;

            // Not sure why we would enter this case but lets skip it
            if(lastEnemyClassType == EnemyClassType.Nothing) {
                // Options with no enemy type get a null list and no dictionary entry, so later
                // navigation on them returns early.
                recruitOption.Init(null);
                continue;
            }

            // Add null empty list at least
            if (!_unlockableAltsByEnemyClassType.ContainsKey(lastEnemyClassType)) {
                // The entry is added before the variant lookup so the type is present even when
                // GetSummonVariants returns null.
                _unlockableAltsByEnemyClassType.Add(lastEnemyClassType, new List<CharacterVariationTypes>());
            }

            List<CharacterVariationTypes> unlockableAlts = _unlockableAltsByEnemyClassType[lastEnemyClassType];

            RecruitAndAssistManager.VariantInfo[] variants = RecruitAndAssistManager.Instance.GetSummonVariants(lastEnemyClassType);

            if(variants == null) {
                recruitOption.Init(null);
                continue;
            }

            bool hasAUnlocked = false;

            for(int varIndex = 0; varIndex < variants.Length; varIndex++)
            {
                CharacterVariationTypes type = variants[varIndex].VariantType;
                bool unlocked = PersistentData.Instance.IsRecruitUnlocked(lastEnemyClassType, type);
                if (unlocked && !hasAUnlocked) {
                    hasAUnlocked = true;
                }
                // For variants A, B, C with only B unlocked, the list becomes [Count, B, Count].
                unlockableAlts.Add(unlocked ? type : CharacterVariationTypes.Count);
            }

            recruitOption.Init(unlockableAlts);
        }

        if(_startSelectable) {
            UI_RecruitOption startRecruit = _startSelectable.GetComponent<UI_RecruitOption>();
            if(startRecruit) {
                // Selects the start option's first unlocked variant so the panel is filled as soon
                // as the screen resets.
                SetSelectedRecruitOption(startRecruit);
            }
        }
    }

    protected override void OnPlayerMovedDoubleCheck(int _player, Vector2 _dir, ref UI_InputSelectable _selectable, ref bool _makeSound, ref bool _internalMove)
    {
		if(UI_TutorialSlideIn.Instance.Open)
		{
            // While the tutorial slide-in is open all movement is swallowed, with no sound and no
            // selection change.
            _makeSound = false;
            _internalMove = false;
            return;
		}

        // Check for right / left down vs up movement
        if (CheckSelectedRecruitOption(_dir)) {
            _makeSound = true;
            // The move was handled by changing variant inside the same option, so the base class
            // is not called.
            _internalMove = true;
            return;
        }

        // The base class may replace _selectable with a different option in the direction of the
        // move.
        base.OnPlayerMovedDoubleCheck(_player, _dir, ref _selectable, ref _makeSound, ref _internalMove);

        // Not sure if I should keep this here or not, this should mainly deal with escape last vs escape top...
        if (_selectable) {
            UI_RecruitOption option = _selectable.GetComponent<UI_RecruitOption>();
            if (option) {
                // Moving up into an option starts on its last unlocked variant and moving down on
                // its first, so vertical scrolling runs on continuously across options.
                SetSelectedRecruitOption(option, _dir.y > 0);

                _makeSound = true;
            }
        }
    }

    protected override void OnDisable()
    {
        if(_selectedRecruitOption) {
            // Cleared so that reopening the screen does not step from a stale option before Reset
            // selects one again.
            _selectedVariantIndex = -1; // first in list
            _selectedRecruitOption = null;
        }

        base.OnDisable();
    }

    //--------------------------Other Functions------------------------------

    private bool CheckSelectedRecruitOption(Vector2 _dir) {
        if(!_selectedRecruitOption) {
            return false;
        }

        // If not yet selected then, dont bother
        if(_selectedVariantIndex < 0) {
            return false;
        }

        // Any direction other than exactly up or down leaves the offset at 0, so the index never
        // changes and the method returns false, leaving horizontal moves to the base class.
        int indexOffset = 0;

        if(_dir == Vector2.up) { // GET LEWER ON LIST
            indexOffset = -1;
        }
        else if(_dir == Vector2.down) { // GET HIGHER ON LIST
            indexOffset = 1;
        }

        EnemyClassType type = _selectedRecruitOption.EnemyType;

        if(type == EnemyClassType.Nothing) {
            return false;
        }

        if(!_unlockableAltsByEnemyClassType.ContainsKey(type)) {
            return false;
        }

        List<CharacterVariationTypes> unlockableAlts = _unlockableAltsByEnemyClassType[type];

        int foundIndex = _selectedVariantIndex;

        // Skips locked entries. With [A, Count, C] at index 0, pressing down tries 1 (locked) then
        // 2 and stops there; at index 2, down tries 3, which is out of range, so it returns false
        // and the base class moves to the next option.
        for (int i = 0; i < unlockableAlts.Count; i++) {
            foundIndex += indexOffset;

            if(foundIndex < 0 || foundIndex >= unlockableAlts.Count) {
				return false;
			}

            if (unlockableAlts[foundIndex] != CharacterVariationTypes.Count) {
                break;
            }
        }

		if(foundIndex == _selectedVariantIndex) {
			return false;
		}
        
        _selectedVariantIndex = foundIndex;

        SetRecruitInfo(_selectedRecruitOption.EnemyType, _selectedVariantIndex);
        // The option is told the same index so its own display matches the panel.
        _selectedRecruitOption.SetAlternate(_selectedVariantIndex);

        return true;
    }

    private void SetSelectedRecruitOption(UI_RecruitOption _option, bool selectLast = false) {
        EnemyClassType type = _option.EnemyType;
        _selectedRecruitOption = _option;

        // First idex selected
        _selectedVariantIndex = -1;

        if (_unlockableAltsByEnemyClassType.ContainsKey(type)) {
            List<CharacterVariationTypes> unlockableAlts = _unlockableAltsByEnemyClassType[type];

            for(int i = 0; i < unlockableAlts.Count; i++) {
                // Scans from the end when selectLast is set; [A, B, Count] then gives index 1.
                int theIndex = selectLast ? unlockableAlts.Count - 1 - i : i;

                if (unlockableAlts[theIndex] != CharacterVariationTypes.Count) {
                    _selectedVariantIndex = theIndex;
                    break;
                }
            }
        }

        // If no unlocked variant was found the index stays -1 and the panel shows the locked look.
        SetRecruitInfo(type, _selectedVariantIndex);
        _option.SetAlternate(_selectedVariantIndex);
    }

    private void SetRecruitInfo(EnemyClassType _enemyType, int _variantIndex) {
        if (_enemyType == EnemyClassType.Nothing) {
            return;
        }

        bool isLocked = true;

        // Stays Count unless a valid index is given; the callers here only pass -1 or the index of
        // an unlocked entry.
        CharacterVariationTypes type = CharacterVariationTypes.Count;

        if (_unlockableAltsByEnemyClassType.ContainsKey(_enemyType)) {
            List<CharacterVariationTypes> unlockableAlts = _unlockableAltsByEnemyClassType[_enemyType];

            if (_variantIndex > -1 && unlockableAlts.Count > _variantIndex) {
                type = unlockableAlts[_variantIndex];
                isLocked = false;
            }
        }

		// With nothing unlocked chosen, the first summon variant is used so the silhouette still
		// shows a portrait.
		if (type == CharacterVariationTypes.Count) {
			RecruitAndAssistManager.VariantInfo[] variants = RecruitAndAssistManager.Instance.GetSummonVariants(_enemyType);
            if (variants == null) {
                return;
            }
            type = variants[0].VariantType;
        }

		RecruitAndAssistManager.VariantInfo variant = RecruitAndAssistManager.Instance.GetVariant(_enemyType, type);

        if(variant == null) {
            return;
        }

        SetRecruitInfo(variant, isLocked);
    }

    /// <summary>
    /// The sprite is always set; when locked it is tinted black, with "???" as the name and an
    /// empty description.
    /// </summary>
    private void SetRecruitInfo(RecruitAndAssistManager.VariantInfo _targetRecruit, bool _isLocked) {
		_characterPortrait.sprite = _targetRecruit.Character;

        if(_isLocked) {
			_characterPortrait.color = Color.black;
			_characterNameText.text = "???";
            _characterDescriptionText.text = String.Empty;
        }
        else {
			_characterPortrait.color = Color.white;
			_characterNameText.text = _targetRecruit.VariationName;
			// The text component is passed by ref along with the font type, so the localizer can
			// adjust it as well as return the string.
			_characterDescriptionText.text = Localizer.instance.GetTranslatedKey(_targetRecruit.DescriptionLocKey, FontType.OdinRounded, ref _characterDescriptionText);
        }
	}
}
