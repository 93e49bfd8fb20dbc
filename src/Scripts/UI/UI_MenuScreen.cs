/*
 * A base menu screen that hooks its virtual handlers to the shared input system's player events
 * while enabled and unhooks them when disabled, so subclasses only override the responses to
 * select, deselect, X press and directional moves. The input system is taken from the screen
 * manager on first need, in whichever of OnEnable, OnDisable or Start runs first. On enable it
 * also puts the players the input system reports onto the start selectable and, once required
 * assets are loaded, re-localizes its static texts. Moves go through each selectable's GetNextNav,
 * falling back to the start selectable's neighbour when a player has no current selectable.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

using TMPro;
using UnityEngine.UI;
using Rewired;
using NaughtyAttributes;

public class UI_MenuScreen : MonoBehaviour, ILocalizeable {
    [SerializeField, BoxGroup("Super References")]
    protected UI_ScreenManager _screenManager;

    [SerializeField, BoxGroup("Menu Screen References")]
    protected string _screenName;

    public string ScreenName { get { return _screenName; } }

    [SerializeField, BoxGroup("Menu Screen References")]
    protected GameObject _screenObject;

    public GameObject ScreenObject { get { return _screenObject; } }

    /// <summary>
    /// Only selectables in this list get hover toggled by HandleSelectableHover or found by
    /// GetSelectableIndex.
    /// </summary>
    [SerializeField, BoxGroup("Menu Screen References"), ReorderableList()] 
    protected List<UI_InputSelectable> _selectables = new List<UI_InputSelectable>();


    [SerializeField, BoxGroup("Menu Screen References")]
    protected UI_InputSelectable _startSelectable;
    public UI_InputSelectable StartSelectable { get { return _startSelectable; } }

    [SerializeField, BoxGroup("Menu Screen References")]
    protected string _nextScreen;

    public string NextScreen { get { return _nextScreen; } }

    [SerializeField, BoxGroup("Menu Screen References")]
    protected string _nextScreenKey;

    public string NextScreenKey { get { return _nextScreenKey; } }

    /// <summary>
    /// Exposed as PlayerCount; nothing in this class reads it.
    /// </summary>
    [SerializeField] protected int _totalPlayerInputs = 1;

    public int PlayerCount { get { return _totalPlayerInputs; } }

    [SerializeField] protected bool _allowMultipleInputs;
    public bool AllowMultipleInputs { get { return _allowMultipleInputs; } }

    [SerializeField, BoxGroup("Static Text")]
    protected LocalizationStaticLiveText[] _localizedTexts;

    /// <summary>
    /// Borrowed from _screenManager and shared with other users of the same input system; the
    /// handlers below attach to its events.
    /// </summary>
    protected UI_InputSystem _inputSystem;

    public virtual void Reset () {

    }

    /// <summary>
    /// Entries whose TextField is null are skipped; the field is passed by reference, so the
    /// translation call may replace the component the rest of this iteration uses.
    /// </summary>
    public virtual void LocalizeStaticTexts () {
        for (int i = 0; i < _localizedTexts.Length; i++) {
            if (_localizedTexts[i].TextField != null) {
                _localizedTexts[i].TextField.text = Localizer.instance.GetTranslatedKey(_localizedTexts[i].Key, _localizedTexts[i].Font, ref _localizedTexts[i].TextField);
                
                // The cast throws if the field is not a TMP_Text; the catch only logs, so the
                // layout rebuild below still runs.
                try {
                    ((TMP_Text)_localizedTexts[i].TextField).ForceMeshUpdate(true);
                } catch {
                    Debug.Log("Something broke here thanks game");
                }

                // Rebuilds the layout now so parents sized by this text pick up the new
                // translation in the same frame.
                LayoutRebuilder.ForceRebuildLayoutImmediate(_localizedTexts[i].TextField.rectTransform);
            }
        }
    }

    public GameObject GameObject { get { return this.gameObject; } }

    /// <summary>
    /// For one player, turns hover on for the matching entry and off for every other; passing null
    /// clears that player's hover on all entries.
    /// </summary>
    public virtual void HandleSelectableHover (int _player, UI_InputSelectable _selectable) {
        for (int i = 0; i < _selectables.Count; i++) {
            _selectables[i].ToggleHover(_player, _selectables[i] == _selectable);
        }
    }

    protected virtual void CheckStartSelection () {
        // Entries of -1 in the returned array are players to skip; every other entry is a player
        // id moved onto StartSelectable.
        int[] _players = _inputSystem.CheckStartSelection(StartSelectable);
        for (int i = 0; i < _players.Length; i++) {
            if (_players[i] == -1) continue;

            _inputSystem.SetPlayerSelectable(_players[i], StartSelectable, false);
        }
    }

    /// <summary>
    /// Linear search; an unknown selectable returns 0, the same as the first entry.
    /// </summary>
    protected int GetSelectableIndex (UI_InputSelectable _selectable) {
        for (int i = 0; i < _selectables.Count; i++) {
            if (_selectable == _selectables[i]) return i;
        }

        return 0;
    }

    protected virtual void OnPlayerSelected (int _player, UI_InputSelectable _selectable, ref bool _makeSound) {
        _selectable.Select(_player);
    }

    protected virtual void OnPlayerDeselected (int _player, UI_InputSelectable _selectable, ref bool _makeSound) {
        _selectable.Deselect(_player);
    }

	protected virtual void OnPlayerXPress (int _player, UI_InputSelectable _selectable, ref bool _makeSound)
	{
		
	}
    /// <summary>
    /// Handlers get the selectable by reference, so assigning it changes the selection the input
    /// system keeps; this variant never sets a sound.
    /// </summary>
    protected virtual void OnPlayerMovedDoubleCheck (int _player, Vector2 _dir, ref UI_InputSelectable _selectable, ref bool _makeSound, ref bool _internalMove)
    {
        if (_selectable != null)
        {
            _selectable = _selectable.GetNextNav(_dir);
        }
        else
        {
            _selectable = _startSelectable.GetNextNav(_dir);
        }
    }

    protected virtual void OnPlayerMoved (int _player, Vector2 _dir, ref UI_InputSelectable _selectable, ref bool _makeSound, ref bool _internalMove) {
        var startSelectable = _selectable;
        if (_selectable != null)
        {
            _selectable = _selectable.GetNextNav(_dir);
        }
        else
        {
            _selectable = _startSelectable.GetNextNav(_dir);
        }
        // Sound plays only when the selection changed, so if GetNextNav returns the same
        // selectable the move stays silent.
        _makeSound = startSelectable != _selectable;
    }

    protected virtual void OnEnable() {


        // OnEnable can run before Start, so the input system is fetched here too.
        if (_inputSystem == null) {
            _inputSystem = _screenManager.InputSystem;
        }

        // Paired with the removals in OnDisable, so enabling again does not attach the handlers
        // twice.
        _inputSystem.OnPlayerSelected += OnPlayerSelected;
		_inputSystem.OnPlayerXPress += OnPlayerXPress;
		_inputSystem.OnPlayerDeselect += OnPlayerDeselected;
		_inputSystem.OnPlayerMovedDoubleCheck += OnPlayerMovedDoubleCheck;
        _inputSystem.OnPlayerMoved += OnPlayerMoved;

        CheckStartSelection();
        
        // Localization waits until required assets are loaded; localizeables are gathered before
        // the static texts are filled.
        if (LoadRequiredAssets.HasLoaded()) {
            Localizer.instance.FindAllLocalizeables();
            LocalizeStaticTexts();
        }
    }

    protected virtual void OnDisable() {

        if (_inputSystem == null) {
            _inputSystem = _screenManager.InputSystem;
        }

        _inputSystem.OnPlayerSelected -= OnPlayerSelected;
		_inputSystem.OnPlayerXPress -= OnPlayerXPress;
		_inputSystem.OnPlayerDeselect -= OnPlayerDeselected;
		_inputSystem.OnPlayerMovedDoubleCheck -= OnPlayerMovedDoubleCheck;
        _inputSystem.OnPlayerMoved -= OnPlayerMoved;
    }

    protected virtual void OnDestroy()
    {
        // Removing a handler that is not attached leaves a C# event unchanged, so running this
        // after OnDisable is harmless.
        _inputSystem.OnPlayerSelected -= OnPlayerSelected;
        _inputSystem.OnPlayerDeselect -= OnPlayerDeselected;
        _inputSystem.OnPlayerMovedDoubleCheck -= OnPlayerMovedDoubleCheck;
        _inputSystem.OnPlayerMoved -= OnPlayerMoved;
    }

    protected virtual void Start()
    {
        if (_inputSystem == null)
        {
            _inputSystem = _screenManager.InputSystem;

        }
    }
}
