/*
 * Drives the phone's map screen, which has three parts: a row of overworld world buttons, an
 * extended map opened from those buttons, and a scrolling quest list with an expanded detail
 * panel. Reset rebuilds the critical and optional quest lists from the quest inventory, respawns
 * the list items and links them into the navigation graph, and centres the minimap on the current
 * scene. Every input override first checks for an open tutorial and for the animation flags. It
 * then either pages the extended map or passes the input to the base menu. Coroutines run the
 * cross-fades and the timed flags. The flags _mapOpen, _mapAnimating and canHitSelect are static,
 * so every instance of this screen shares them.
 */
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.SceneManagement;

public class UI_PhoneScreen_MapV2 : UI_MenuScreen_Phone
{
    // TOOL VARIABLES
    [BoxGroup("Overworld"), SerializeField] private UI_OverworldMapInputSelectable[] _overworldMapSelectables;
    /// <summary>
    /// Passed to UI_PhoneManager.OpenExtendedMap when a world button is selected.
    /// </summary>
    [BoxGroup("Overworld"), SerializeField] private bool _isLeft;
    /// <summary>
    /// Shown when moving up from the quest list onto the world row, and hidden on any downward
    /// move.
    /// </summary>
    [BoxGroup("Overworld"), SerializeField] private GameObject _expandWorldPrompt;
    [BoxGroup("Overworld"), SerializeField] private ButtonPromptText _buttonPrompt;
    [BoxGroup("Overworld"), SerializeField] private TextMeshProUGUI _expandMapText;

    [Space]
    [BoxGroup("Minimap"), SerializeField] private Minimap[] _minimaps;
    [BoxGroup("Minimap"), SerializeField] private UI_PhoneScreen_ExtendedMap _extendedMap;
    [BoxGroup("Minimap"), SerializeField] private TextMeshProUGUI _minimapLocation;

    [Space]
    [BoxGroup("Quests/Missions References"), SerializeField] private PlayerInventory _questInventory;
    /// <summary>
    /// Spawned quest items are parented here; the scrollbar handles scrolling this content.
    /// </summary>
    [BoxGroup("Quests/Missions References"), SerializeField] private RectTransform _contentParent;
    [BoxGroup("Quests/Missions References"), SerializeField] private GameObject _questItemPrefab;
    [BoxGroup("Quests/Missions References"), SerializeField] private Scrollbar _scrollbar;
    /// <summary>
    /// A scrollbar value of 1 shows the top of the quest list; see the reversed-index arithmetic in
    /// OnPlayerMoved.
    /// </summary>
    [BoxGroup("Quests/Missions References"), SerializeField] private float _scrollbarLerpTime;
    /// <summary>
    /// Cross-faded against _expandedCanvasGroup by CoOpenQuest and CoCloseQuest, so the two alphas
    /// always add up to 1 during a fade.
    /// </summary>
    [BoxGroup("Quests/Missions References"), SerializeField] private CanvasGroup _listCanvasGroup;
    [BoxGroup("Quests/Missions References"), SerializeField] private CanvasGroup _expandedCanvasGroup;
    [BoxGroup("Quests/Missions References"), SerializeField] private Image _expandedCheckMark;
    [BoxGroup("Quests/Missions References"), SerializeField] private TextMeshProUGUI _expandedQuestTitleText;
    [BoxGroup("Quests/Missions References"), SerializeField] private TextMeshProUGUI _expandedQuestLocationText;
    [BoxGroup("Quests/Missions References"), SerializeField] private TextMeshProUGUI _expandedQuestDescriptionText;
    [BoxGroup("Quests/Missions References"), SerializeField] private TextMeshProUGUI _expandedQuestRequirementsText;

    /// <summary>
    /// Length in seconds of each quest cross-fade, measured in unscaled time.
    /// </summary>
    [BoxGroup("Quest Transition Animation"), SerializeField] private float _expandTransitionTime;

    // ACCESSORS
    public static bool _mapOpen { get; private set; }
    /// <summary>
    /// True during the delay between selecting a world button and _mapOpen becoming true; most
    /// input is ignored while it is set.
    /// </summary>
    public static bool _mapAnimating { get; private set; }

    // PRIVATE VARIABLES
    private float _scrollbarLerpEval;
    private float _scrollbarTargetValue;
    private float _scrollbarStartValue;
    /// <summary>
    /// Set for the whole of a quest cross-fade. It blocks input so that a second open or close
    /// cannot start partway through a fade.
    /// </summary>
    private bool _questTransitioning;
    private bool _questOpen;
    /// <summary>
    /// Index of the world the extended map is showing. The trigger handlers move it, and selecting
    /// a world button sets it.
    /// </summary>
    private int _currentExtendedMap;
    /// <summary>
    /// The world button the map was opened from; focus returns to it when the map closes.
    /// </summary>
    private int _openedMapIndex;
    /// <summary>
    /// Compared case-insensitively against each minimap's WorldPrefix and location SceneNames in
    /// Reset.
    /// </summary>
    private string _currentSceneName;
    /// <summary>
    /// Static, so it gates Select on every instance for 0.75 s after a map is opened.
    /// </summary>
    private static bool canHitSelect = true;

    // Quest Data
    private List<UI_QuestItemDisplayV2> _spawnedQuests = new List<UI_QuestItemDisplayV2>();
    private List<Data_QuestItem> _quests = new List<Data_QuestItem>();
    private List<Data_QuestItem> _criticalQuests = new List<Data_QuestItem>();
    private List<Data_QuestItem> _optionalQuests = new List<Data_QuestItem>();
    /// <summary>
    /// While true, SpawnQuests marks every quest as new; it becomes false after the first spawn.
    /// </summary>
    private bool _firstSpawn = true;
    private UI_InputSelectable _currentSelectable;
    /// <summary>
    /// The world button that moving up from the top of the quest list redirects to, set by
    /// CoDelayedAssignStartSelectable.
    /// </summary>
    private UI_InputSelectable _startWorldSelectable;

    // DEBUG
    [Button("DEBUG GRAB CHILD NAMES")]
    public void DEBUG_GrabChildSceneNames()
    {
        // Inspector button that fills empty location lists from the world rect's children whose
        // names contain the world prefix; minimaps that already have locations are left untouched.
        for(int i = 0; i < _minimaps.Length; ++i)
        {
            if (_minimaps[i].Locations == null || _minimaps[i].Locations.Count == 0)
            {
                _minimaps[i].Locations = new List<MinimapLocation>();
                for (int j = 0; j < _minimaps[i].WorldRect.childCount; ++j)
                {
                    if (_minimaps[i].WorldRect.GetChild(j).name.Contains(_minimaps[i].WorldPrefix))
                    {
                        _minimaps[i].Locations.Add(new MinimapLocation());
                        _minimaps[i].Locations[j - 2].SceneName = _minimaps[i].WorldRect.GetChild(j).name;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Inspector helper that cycles which minimap the save-position button writes to, wrapping to 0
    /// after the last one.
    /// </summary>
    [Button("DEBUG NEXT WORLD")]
    public void DEBUG_NextWorld()
    {
        _debug_currentworld += 1;
        if (_debug_currentworld >= _minimaps.Length)
            _debug_currentworld = 0;
    }

    [Button("DEBUG RESET SLOT")]
    public void DEBUG_ResetButtonSlot()
    {
        _debug_currentworldslot = 0;        
    }

    [Button("DEBUG NEXT SLOT")]
    public void DEBUG_NextSlot()
    {
        _debug_currentworldslot += 1;
    }

    /// <summary>
    /// Records the world rect's current anchoredPosition into the selected location slot and moves
    /// to the next slot. Dragging the map and pressing this repeatedly therefore fills in
    /// successive locations; CenterOn later reads these positions back.
    /// </summary>
    [Button("DEBUG SAVE POSITION")]
    public void DEBUG_SaveWorldPosition()
    {
        _minimaps[_debug_currentworld].Locations[_debug_currentworldslot].Position = _minimaps[_debug_currentworld].WorldRect.anchoredPosition;
        _debug_currentworldslot += 1;
    }

    public int _debug_currentworld;
    public int _debug_currentworldslot;

    //PUBLIC FUNCTIONS
    public void HideStaticMapIndicators()
    {
        _extendedMap.HideStaticMapIndicators();
    }

    public void ShowMapIndicators()
    {
        _extendedMap.ShowMapIndicators(this);
    }

    public void CloseMapIndicators()
    {
        _phoneDisplayManager.CloseMapShowIndicators();
    }

    // Called by the Phone's ResetPhoneWindows() which is called on Player Awake. Use this for general reseting of stuff
    public override void Reset()
    {
        base.Reset();

        // The inventory is re-fetched from QuestManager on every reset rather than relying on the
        // serialized reference.
        _questInventory = QuestManager.instance.QuestInventory;

        _buttonPrompt.Show(_expandMapText, new ButtonPrompt[1] {
            new ButtonPrompt(PromptType.Accept, Localizer.instance.GetTranslatedKey("LBL_PRESS_TO_EXPAND_MAP", FontType.OdinRounded, ref _expandMapText))
        });

        // The active scene's upper-cased name is used as the localization key for the location
        // label.
        _minimapLocation.text = Localizer.instance.GetTranslatedKey(SceneManager.GetActiveScene().name.ToUpper(), FontType.KOMTXTB, ref _minimapLocation);

        UpdateOverworldDisplay();

        // Delay this on the intial phone startup so that the Quest Manager has time to initialize because of Script Execution Orders > Fragile rules
        if (!_firstEnable)
        {
            // Update Quests
            CreateNeededQuestInstances();
            // CreateNeededQuestInstances must run first, because SpawnQuests reads the critical
            // and optional lists it fills.
            UpdateQuestDisplay();

            // Refresh the Extended Map, this was causing the problem in the first place
            _extendedMap.ToggleWorlds(_currentSceneName);
            _extendedMap.UpdateMap();

            // Falls back to the active scene when no scene-loaded event or SceneLoader value has
            // supplied a name.
            if (string.IsNullOrEmpty(_currentSceneName))
            {
                _currentSceneName = SceneManager.GetActiveScene().name;
            }

            for (int i = 0; i < _minimaps.Length; ++i)
            {
                // A world matches when the scene name contains its prefix, compared
                // case-insensitively. Each matching world starts its own focus coroutine, and the
                // minimap centres on each location whose scene name matches exactly.
                if (_currentSceneName.ToLower().Contains(_minimaps[i].WorldPrefix.ToLower()))
                {
                    // StartCoroutine cannot run on an inactive GameObject, so the screen is
                    // activated before the coroutine starts.
                    if (!gameObject.activeSelf)
                    {
                        gameObject.SetActive(true);
                    }

                    StartCoroutine(CoDelayedAssignStartSelectable(i));

                    for (int j = 0; j < _minimaps[i].Locations.Count; ++j)
                    {
                        if (_currentSceneName.ToLower().Equals(_minimaps[i].Locations[j].SceneName.ToLower()))
                        {
                            CenterOn(_minimaps[i].WorldRect, _minimaps[i].Locations[j].Position);
                        }
                    }
                }
            }

            // Puts the quest list at its top.
            _scrollbar.value = 1f;
        }
    }

    /// <summary>
    /// Moves the world map so that the saved anchoredPosition for the location is used directly.
    /// </summary>
    protected void CenterOn(RectTransform _rect, Vector3 _position)
    {
        _rect.anchoredPosition = _position;
    }

    /// <summary>
    /// Refreshes hover on the current selectable first, then waits a short realtime delay. After
    /// that it makes the given world button both the current and the start selectable, tells the
    /// input system to use it, and refreshes hover again so only that button stays highlighted. The
    /// delay uses realtime, so it still elapses when the time scale is zero.
    /// </summary>
    protected IEnumerator CoDelayedAssignStartSelectable(int _idx)
    {
        for (int i = 0; i < _selectables.Count; ++i)
        {
            _selectables[i].ToggleHover(_phoneDisplayManager.PlayerNumber, _selectables[i] == _currentSelectable);
        }

        yield return new WaitForSecondsRealtime(0.025f);

        _currentSelectable = _overworldMapSelectables[_idx].Selectable;
        _startWorldSelectable = _overworldMapSelectables[_idx].Selectable;
        _inputSystem.ReassignStartSelectable(_currentSelectable);

        for (int i = 0; i < _selectables.Count; ++i)
        {
            _selectables[i].ToggleHover(_phoneDisplayManager.PlayerNumber, _selectables[i] == _currentSelectable);
        }
    }

    protected void UpdateQuestDisplay()
    {
        // Spawn Quests
        SpawnQuests();

        // Reset position of scrollbar, since it is reversed, it will get to the proper starting position on its own
        _scrollbarTargetValue = 1;
        // Starts just below the top. Together with target 1 and a lerp evaluation of 0, this
        // describes a move back up to the top of the list.
        _scrollbar.value = 0.9f;
        _scrollbarStartValue = _scrollbar.value;
        _scrollbarLerpEval = 0;

        ReassignStartSelectable();
    }

    /// <summary>
    /// Rebuilds the list from scratch. It destroys the old items, resets the selectable list to
    /// only the world buttons, and spawns the critical quests followed by the optional quests. The
    /// result is one vertical navigation chain: world buttons → first quest → … → last quest. For
    /// example, with 2 critical and 1 optional quest, item 0's Up is the start selectable, and the
    /// Down links run start→0→1→2.
    /// </summary>
    protected void SpawnQuests()
    {
        //Clean Up
        for (int i = 0; i < _spawnedQuests.Count; ++i)
        {
            GameObject.Destroy(_spawnedQuests[i].gameObject);
        }
        _selectables.Clear();
        _spawnedQuests.Clear();

        //Add back phone selectables
        for (int i = 0; i < _overworldMapSelectables.Length; ++i)
        {
            _selectables.Add(_overworldMapSelectables[i].Selectable);
        }

        // Spawn Quests
        int _spawnedQuestIdx = 0;
        UI_InputSelectable _firstOptionalQuest = null;
        for (int i = 0; i < _criticalQuests.Count; ++i)
        {
            _spawnedQuests.Add(Instantiate(_questItemPrefab, _contentParent).GetComponent<UI_QuestItemDisplayV2>());

            //Update our first world button here
            if(i == 0)
            {
                for(int j = 0; j < _selectables.Count; ++j)
                {
                    // Every world button's Down points to the first quest, so moving down from any
                    // world lands on the top of the list.
                    _selectables[j].Navigation.Down = _spawnedQuests[i].InputSelectable;
                }
            }

            // Init UI
            Data_QuestItem _quest = _criticalQuests[i];
            // For the first item, this also sets its Up to the start selectable and uses the start
            // selectable as its "above" entry, so the start selectable's Down is then linked to
            // it. Later items link to the item spawned just before them.
            UI_InputSelectable _above = i == 0 ? _spawnedQuests[i].InputSelectable.Navigation.Up = _startSelectable : _spawnedQuests[_spawnedQuestIdx - 1].InputSelectable;
            _above.Navigation.Down = _spawnedQuests[_spawnedQuestIdx].InputSelectable;
            _spawnedQuests[_spawnedQuestIdx].Init(_quest, _above);

            // New Mark Logic
            bool _isNew = _firstSpawn ? true : _criticalQuests[i].JustNew;
            _spawnedQuests[_spawnedQuestIdx].ToggleUnlockGraphic(_isNew);
            if (_isNew) _quest.SetFullNew();

            // Setup Selectables
            _selectables.Add(_spawnedQuests[_spawnedQuestIdx].InputSelectable);

            // A quest counts as complete if either the quest manager or the quest's own event
            // check says so.
            if (QuestManager.instance.CheckQuestCompleted(_quest) || _quest.IsQuestCompleteViaEvent())
            {
                _spawnedQuests[_spawnedQuestIdx].MarkComplete();
            }

            // Remembers the last critical item, so the first optional quest chains beneath it
            // instead of starting a new chain.
            if(i == _criticalQuests.Count - 1)
            {
                _firstOptionalQuest = _spawnedQuests[_spawnedQuestIdx].InputSelectable;
            }

            _spawnedQuestIdx += 1;
        }

        for (int i = 0; i < _optionalQuests.Count; ++i)
        {
            _spawnedQuests.Add(Instantiate(_questItemPrefab, _contentParent).GetComponent<UI_QuestItemDisplayV2>());

            // Init UI
            Data_QuestItem _quest = _optionalQuests[i];
          
            // Reached only when there are no critical quests, in which case i equals
            // _spawnedQuestIdx. The first optional quest then becomes the head of the chain under
            // the start selectable and the world buttons.
            if (_firstOptionalQuest == null)
            {
                _firstOptionalQuest = _spawnedQuests[i].InputSelectable.Navigation.Up = _startSelectable;
                for (int j = 0; j < _selectables.Count; ++j)
                {
                    _selectables[j].Navigation.Down = _spawnedQuests[i].InputSelectable;
                }
            }

            UI_InputSelectable _above = i == 0 ? _firstOptionalQuest : _spawnedQuests[_spawnedQuestIdx - 1].InputSelectable;
            _above.Navigation.Down = _spawnedQuests[_spawnedQuestIdx].InputSelectable;
            _spawnedQuests[_spawnedQuestIdx].Init(_quest, _above);

            bool _isNew = _firstSpawn ? true : _optionalQuests[i].JustNew;
            _spawnedQuests[_spawnedQuestIdx].ToggleUnlockGraphic(_isNew);
            if (_isNew) _quest.SetFullNew();

            if (QuestManager.instance.CheckQuestCompleted(_quest) || _quest.IsQuestCompleteViaEvent())
            {
                _spawnedQuests[_spawnedQuestIdx].MarkComplete();
            }

            // Setup Selectables
            _selectables.Add(_spawnedQuests[_spawnedQuestIdx].InputSelectable);

            _spawnedQuestIdx += 1;
        }

        // Highlights the start selectable for player 0 whenever at least one quest was spawned.
        if (_spawnedQuests.Count > 0)
            _startSelectable.ToggleHover(0, true);

        _firstSpawn = false;
    }

    // Overridden Input functions from UI_MenuScreen_Generic, some need to turn off due to transition animations
    public override void OnPlayerHitTriggerLeft(int _player, ref bool _makeSound)
    {
        //Tutorials dont allow movement
        if (UI_TutorialSlideIn.Instance.Open)
        {
            _makeSound = false;
            return;
        }

        // While an animation or fade runs, or the quest detail is open, the triggers do nothing
        // and play no sound.
        if (_mapAnimating || _questTransitioning || _questOpen)
        {
            _makeSound = false;
            return;
        }

        if (_mapOpen)
        {
            // With the map open, Left pages back one world and stops at index 0; unlike Right, it
            // does not check CanExplore.
            if (_currentExtendedMap > 0)
            {
                _currentExtendedMap -= 1;
                _extendedMap.OnTriggerToggleMap(_currentExtendedMap);
                StartCoroutine(CoDelayedAssignStartSelectable(_currentExtendedMap));
            }
        }
        else
        {
            base.OnPlayerHitTriggerLeft(_player, ref _makeSound);
        }
    }

    public override void OnPlayerHitTriggerRight(int _player, ref bool _makeSound)
    {
        //Tutorials dont allow movement
        if (UI_TutorialSlideIn.Instance.Open)
        {
            _makeSound = false;
            return;
        }

        if (_mapAnimating || _questTransitioning || _questOpen)
        {
            _makeSound = false;
            return;
        }

        if (_mapOpen)
        {
            print("TRYING TO GO FROM " + _currentExtendedMap + " TO " + (_currentExtendedMap + 1));
            // Pages forward only when a next world exists and CanExplore allows it. For example,
            // with 3 worlds and index 2 shown, Right does nothing.
            if (_currentExtendedMap + 1 < _overworldMapSelectables.Length)
            {
                if (_overworldMapSelectables[_currentExtendedMap + 1].CanExplore())
                {
                    _currentExtendedMap += 1;
                    _extendedMap.OnTriggerToggleMap(_currentExtendedMap);
                    StartCoroutine(CoDelayedAssignStartSelectable(_currentExtendedMap));
                }
            }
        }
        else
        {
            base.OnPlayerHitTriggerRight(_player, ref _makeSound);
        }
    }

    protected override void OnPlayerSelected(int _player, UI_InputSelectable _selectable, ref bool _makeSound)
    {
        //Tutorials dont allow movement
        if (UI_TutorialSlideIn.Instance.Open)
        {
            _makeSound = false;
            return;
        }

        if(!canHitSelect)
        {
            _makeSound = false;
            return;
        }

        if (_mapAnimating || _questTransitioning)
        {
            _makeSound = false;
            return;
        }

        // While the extended map is open, Select is consumed and _makeSound is left as the caller
        // passed it.
        if (_mapOpen)
        {
            return;
        }

        // With the quest detail open, Select closes it instead of acting on the selection.
        if (_questOpen)
        {
            _makeSound = true;
            StartCoroutine(CoCloseQuest());
            return;
        }

        base.OnPlayerSelected(_player, _selectable, ref _makeSound);

        // Check for Map
        for (int i = 0; i < _overworldMapSelectables.Length; ++i)
        {
            if (_selectable == _overworldMapSelectables[i].Selectable)
            {
                print("Open World Map " + i);

                // The tabs are refreshed before the map opens, so locked worlds show as
                // unexplored. Select is then blocked for 0.75 s, and _mapOpen becomes true only
                // after 1.25 s. During that window most input is rejected through canHitSelect and
                // _mapAnimating.
                UpdateExtendedTabs();
                UI_PhoneManager.instance.OpenExtendedMap(_isLeft);

                StartCoroutine(CoDelayCanHitSelect());
                StartCoroutine(CoDelayedMarkMapOpen());
                // The extended map chooses which world to show from the GameObject name of the
                // world button.
                _extendedMap.ToggleWorlds(_overworldMapSelectables[i].name);
                _extendedMap.GetComponent<TutorialTrigger>().ShowTutorial(0.75f);
                UI_PhoneManager.instance.ToggleSkipNextTutorial(false);
                _currentExtendedMap = i;
                _openedMapIndex = i;
            }
        }

        // Check for Quest
        for (int i = 0; i < _spawnedQuests.Count; ++i)
        {
            if (_selectable == _spawnedQuests[i].InputSelectable)
            {
                StartCoroutine(CoOpenQuest(_spawnedQuests[i].Quest));
                break;
            }
        }
    }

    protected override void OnPlayerDeselected(int _player, UI_InputSelectable _selectable, ref bool _makeSound)
    {
        //Tutorials dont allow movement
        if (UI_TutorialSlideIn.Instance.Open)
        {
            _makeSound = false;
            return;
        }

        if (_mapAnimating || _questTransitioning)
        {
            _makeSound = false;
            return;
        }

        // Deselect (back) closes the open extended map immediately, returns focus to the world it
        // was opened from, and refreshes the explored state of the world buttons.
        if (_mapOpen)
        {
            UI_PhoneManager.instance.CloseExtendedMap();
            _mapOpen = false;
            StartCoroutine(CoDelayedAssignStartSelectable(_openedMapIndex));
            UpdateOverworldDisplay();
            _makeSound = true;
            return;
        }

        if (_questOpen)
        {
            _makeSound = true;
            StartCoroutine(CoCloseQuest());
            return;
        }

        base.OnPlayerDeselected(_player, _selectable, ref _makeSound);
    }

    protected override void OnPlayerHitStart(int _player, ref bool _makeSound)
    {
        //Tutorials dont allow movement
        if (UI_TutorialSlideIn.Instance.Open)
        {
            _makeSound = false;
            return;
        }

        // The start button is ignored while anything is animating, the quest detail is open, or
        // the map is open.
        if (_mapAnimating || _questTransitioning || _questOpen)
        {
            _makeSound = false;
            return;
        }

        if (_mapOpen)
        {
            return;
        }

        base.OnPlayerHitStart(_player, ref _makeSound);
    }

    protected override void OnPlayerMoved(int _player, Vector2 _dir, ref UI_InputSelectable _selectable, ref bool _makeSound, ref bool _internalMove)
    {
        //Tutorials dont allow movement
        if (UI_TutorialSlideIn.Instance.Open)
        {
            _makeSound = false;
            _internalMove = false;
            return;
        }

        // Movement is blocked while the map or quest detail is open. Unlike the tutorial case,
        // _internalMove is left as it is here.
        if (_mapOpen || _questTransitioning || _questOpen)
        {
            _makeSound = false;
            return;
        }

        UI_InputSelectable _previousSelectable = _selectable;

        if(_dir == Vector2.down)
        {
            _expandWorldPrompt.SetActive(false);
        }

        //Make sure we are moving to non-deactivated phone buttons, above for overworldmapselectables, below for spawned quests
        bool _skipInput = true;
        for (int i = 0; i < _overworldMapSelectables.Length; ++i)
        {
            if (_selectable == _overworldMapSelectables[i].Selectable)
            {
                if (_dir == Vector2.right)
                {
                    _skipInput = i + 1 < _overworldMapSelectables.Length;
                    if (_skipInput)
                    {
                        _skipInput = _overworldMapSelectables[i + 1].CanExplore();
                    }
                }
                else if (_dir == Vector2.left)
                {
                    _skipInput = i - 1 >= 0;
                    if (_skipInput)
                    {
                        _skipInput = _overworldMapSelectables[i - 1].CanExplore();
                    }
                }

                if (_skipInput)
                {
                    break;
                }
                else
                {
                    _makeSound = false;
                    _internalMove = false;
                    return;
                }
            }
        }        

        base.OnPlayerMoved(_player, _dir, ref _selectable, ref _makeSound, ref _internalMove);

        // Moving up from the top quest lands on the start selectable. That is redirected to the
        // world button chosen by CoDelayedAssignStartSelectable, and the scrollbar is left
        // unchanged.
        if (_dir == Vector2.up && _selectable == _startSelectable)
        {
            _expandWorldPrompt.SetActive(true);
            _selectable = _startWorldSelectable;
            return;
        }

        // Since quests are rendered in reverse order, make sure we're adjusting the scroll bar appropriately
        float _questIndex = 0;
        for (int i = 0; i < _spawnedQuests.Count; ++i)
        {
            if (_selectable == _spawnedQuests[i].InputSelectable)
            {
                // _scrollbar is reversed, so 1 = 0 and 0 = 1. So just reverse the index division and it comes out just right :)
                _questIndex = _spawnedQuests.Count - i;
                break;
            }
        }

        // Target = (Count − i) / Count. For example, with 4 quests, selecting item 0 gives 1 (the
        // top) and item 1 gives 0.75. Item 3 gives 0.25, which equals 1/Count and is snapped to 0
        // (the bottom). A selection that is not a quest keeps index 0 and also gives 0.
        _scrollbarTargetValue = _questIndex / (float)_spawnedQuests.Count;
        if (Mathf.Approximately(_scrollbarTargetValue, 1f / (float)_spawnedQuests.Count))
        {
            _scrollbarTargetValue = 0;
        }

        // A single quest always stays at the top, matching what Update enforces every frame.
        if (_spawnedQuests.Count == 1)
        {
            _scrollbarTargetValue = 1;
        }

        _scrollbar.value = _scrollbarTargetValue;
        _scrollbarStartValue = _scrollbar.value;
        _scrollbarLerpEval = 0;

        // A sound plays only when the move actually changed the selection.
        _makeSound = _previousSelectable != _selectable;

        _currentSelectable = _selectable;
    }

    // Gets all quests from the inventory, does not duplicate if it already exists
    protected void CreateNeededQuestInstances()
    {
        // Holds the index of the last quest from the previous rebuild. Inventory items at a higher
        // index are treated as newly added and flagged with SetNew. For example, if there were 3
        // quests before, items at index 3 and above are flagged. The comparison uses the inventory
        // index, which counts null slots.
        int _currentQuestCount = _quests.Count - 1;
        _quests = new List<Data_QuestItem>();
        _criticalQuests.Clear();
        _optionalQuests.Clear();

        for (int i = 0; i < _questInventory.Items.Count; ++i)
        {
            if (_questInventory.Items[i] != null)
            {
                _quests.Add(_questInventory.Items[i] as Data_QuestItem);
                // Anything not typed Critical goes into the optional list.
                if (_quests[_quests.Count - 1].QuestType == QuestSuperTypes.Critical)
                {
                    _criticalQuests.Add(_quests[_quests.Count - 1]);
                }
                else
                {
                    _optionalQuests.Add(_quests[_quests.Count - 1]);
                }

                // This is so new quests are known for when they unlock 
                if (i > _currentQuestCount)
                {
                    _quests[_quests.Count - 1].SetNew(true);
                }
            }
        }
    }

    protected void UpdateExtendedTabs()
    {
        for (int i = 0; i < _overworldMapSelectables.Length; ++i)
        {
            _extendedMap.ToggleTabExplored(i, _overworldMapSelectables[i].CanExplore());
        }
    }

    /// <summary>
    /// The currently selected world button is skipped, so its graphic is not overwritten. Every
    /// world's tab in the extended map is still updated from CanExplore.
    /// </summary>
    protected void UpdateOverworldDisplay()
    {
        for (int i = 0; i < _overworldMapSelectables.Length; ++i)
        {
            if (_overworldMapSelectables[i].Selectable != _currentSelectable)
            {
                if (_overworldMapSelectables[i].CanExplore())
                {
                    _overworldMapSelectables[i].ToggleExplored(true);
                }
                else
                {
                    _overworldMapSelectables[i].ToggleExplored(false);
                }
            }

            _extendedMap.ToggleTabExplored(i, _overworldMapSelectables[i].CanExplore());
        }
    }

    // Quest related couroutines
    private IEnumerator CoOpenQuest(Data_QuestItem _quest)
    {
        // _questOpen stays false for the whole fade, so Select and Deselect become active only
        // once the panel is fully shown.
        _questTransitioning = true;
        _questOpen = false;

        // Set Completion Checkmark Graphic
        bool questIsComplete = QuestManager.instance.CheckQuestCompleted(_quest) || _quest.IsQuestCompleteViaEvent();
        _expandedCheckMark.gameObject.SetActive(questIsComplete);

        // Setup Quest Detail Text Fields
        _expandedQuestTitleText.text = Localizer.instance.GetTranslatedKey(_quest.ItemName, FontType.KOMTITA, ref _expandedQuestTitleText);
        _expandedQuestLocationText.text = Localizer.instance.GetTranslatedKey(_quest.Locattion, FontType.KOMTITA, ref _expandedQuestLocationText);
        _expandedQuestDescriptionText.text = Localizer.instance.GetTranslatedKey(_quest.ItemDescription, FontType.KOMTXTB, ref _expandedQuestDescriptionText);

        _expandedQuestRequirementsText.text = string.Empty;
        for (int i = 0; i < _quest.QuestRequirements.Length; ++i)
        {
            QuestRequirement _req = _quest.QuestRequirements[i];
                        
            // Counted requirements show "2 of 5 <item>", while single items show a checkbox: "[X]
            // <item>" once collected, "[ ] <item>" otherwise. The localized item names are
            // appended to the existing text one line per requirement.
            if (_req.AmountToCollect > 1)
            {
                _expandedQuestRequirementsText.text += _req.AmountCollected + " of " + _req.AmountToCollect + " " + Localizer.instance.GetTranslatedKey((_req.WhatToCollect as Data_Item).ItemName, FontType.KOMTXTB, ref _expandedQuestRequirementsText);
            }
            else
            {
                string _markText = _req.AmountCollected >= _req.AmountToCollect ? "X" : " ";
                _expandedQuestRequirementsText.text += "[" + _markText + "] " + Localizer.instance.GetTranslatedKey((_req.WhatToCollect as Data_Item).ItemName, FontType.KOMTXTB, ref _expandedQuestRequirementsText);
            }
            _expandedQuestRequirementsText.text += "\n";
        }

        // Cross Fade CanvasGroups
        float _timer = 0;
        // The alphas are driven by unscaled time, so the fade runs even when the game is paused.
        // If _expandTransitionTime is 0, the loop never runs and the alphas stay where they were.
        while (_timer < _expandTransitionTime)
        {
            _timer += Time.unscaledDeltaTime;
            _expandedCanvasGroup.alpha = _timer / _expandTransitionTime;
            _listCanvasGroup.alpha = 1f - _timer / _expandTransitionTime;
            yield return new WaitForSecondsRealtime(0.025f);
        }

        // Wait a bit before allowing back input, or it's too snappy when swiching between quests
        yield return new WaitForSecondsRealtime(0.05f);

        // Transitions done running now, Quest window is completely open and can now proceed with input
        _questTransitioning = false;
        _questOpen = true;
    }

    private IEnumerator CoCloseQuest()
    {
        _questTransitioning = true;

        // Cross Fade CanvasGroups
        float _timer = 0;
        // Mirror of the open fade: the detail panel fades out while the list fades back in.
        while (_timer < _expandTransitionTime)
        {
            _timer += Time.unscaledDeltaTime;
            _expandedCanvasGroup.alpha = 1f - _timer / _expandTransitionTime;
            _listCanvasGroup.alpha = _timer / _expandTransitionTime;
            yield return new WaitForSecondsRealtime(0.025f);
        }

        // Transitions done running now, Quest window is completely closed and can now proceed with input
        _questTransitioning = false;
        _questOpen = false;
    }

    /// <summary>
    /// Keeps _mapAnimating true while the extended map opens, then hands over to _mapOpen. The
    /// handlers depend on this ordering: during the 1.25 s window, Deselect cannot close a map that
    /// is still opening.
    /// </summary>
    private IEnumerator CoDelayedMarkMapOpen()
    {
        _mapAnimating = true;
        yield return new WaitForSecondsRealtime(1.25f);
        _mapAnimating = false;
        _mapOpen = true;
    }

    private IEnumerator CoDelayCanHitSelect()
    {
        canHitSelect = false;
        yield return new WaitForSecondsRealtime(0.75f);
        canHitSelect = true;
    }

    /// <summary>
    /// Stores the loaded scene's name for the next Reset. It is registered with
    /// SceneManager.sceneLoaded in Start and in OnEnable.
    /// </summary>
    protected void OnSceneLoaded(Scene _scene, LoadSceneMode _mode)
    {
        _currentSceneName = _scene.name;
    }

    protected void Update()
    {
        // With zero or one quest there is nothing to scroll, so the bar is pinned to the top every
        // frame.
        if (_spawnedQuests.Count <= 1)
        {
            _scrollbarTargetValue = 1;
            _scrollbar.value = _scrollbarTargetValue;
        }
    }

    protected override void Start()
    {
        base.Start();
        _currentSelectable = _startSelectable;
        _scrollbarTargetValue = 1f;
        // Seeds the scene name from SceneLoader, so the first Reset can match a world before any
        // scene-loaded event has fired.
        _currentSceneName = SceneLoader.instance.ActiveScene.SceneName;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    // Enable/Disable map stuff with scene loading and phone activation/deactivation
    protected override void OnEnable()
    {
        base.OnEnable();
        SceneManager.sceneLoaded += OnSceneLoaded;
        // Clearing this lets later Resets run the quest and minimap refresh that is skipped during
        // the initial startup.
        _firstEnable = false;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        //if the level is being disabled then cache all the quests as old so they dont stay new over runs
        for(int i = 0; i < _quests.Count; ++i)
        {
            _quests[i].SetFullNew();
        }
    }

    [System.Serializable]
    private class Minimap
    {
        public RectTransform WorldRect;
        public string WorldPrefix;
        public List<MinimapLocation> Locations;
    }

    [System.Serializable]
    private class MinimapLocation
    {
        public string SceneName;
        public Vector3 Position;
    }
}
