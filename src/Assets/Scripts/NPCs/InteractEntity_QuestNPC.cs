/*
 * A quest-giving NPC that moves one quest through three stages: offering it, answering while it is
 * in progress, and finishing it. Both Interact overloads stop while the screen is locked, then
 * pick a dialog script by Player0Character or fall back to a ticker message. When the portraits
 * end, OnPortraitsEnded either adds the quest or fully completes it, fires the matching events and
 * unsubscribes itself. ReferenceGrab must run before any of this; Start runs it when the
 * singletons exist, and Interact runs it lazily otherwise. Update restores interactability from
 * _forcedCannotInteract each frame and can turn the avatar toward the players.
 */
using UnityEngine;
using NaughtyAttributes;

namespace VALLARIA
{
    public class InteractEntity_QuestNPC : InteractEntity
    {
        #region Private Variables
        [Header("NPC Entity Values")]
        [SerializeField]
        private string _npcName;

        private UI_PortraitDialogSystem _portraitSystem;

        private bool _questAccepted;

        /// <summary>
        /// Starts true, and Update copies it into _canInteract every frame, so true means the NPC
        /// can be interacted with.
        /// </summary>
        private bool _forcedCannotInteract = true;

        [SerializeField]
        private bool _usePortraitsOnComplete = true;

        //Private instance of quest to use in this NPC.
        private Data_QuestItem _quest;


        [SerializeField]
        [ReorderableList]
        private string[] _scriptStartQuestKey; //Instance of Script thats associated w/ quest and/or conversation
        /// <summary>
        /// Filled by ReferenceGrab with four entries and indexed by (int)Player0Character, so
        /// _scriptStartQuestKey needs at least four keys.
        /// </summary>
        private Data_DialogScript[] _scriptStartQuest;

        [SerializeField] private bool _usesPortraitIncomplete;
        [SerializeField] [ShowIf("_usesPortraitIncomplete")]
        [ReorderableList]
        string[] _scriptInProgressQuestKey; //Instance of Script thats associated w/ quest and/or conversation
        /// <summary>
        /// Ticker text shown instead of the in-progress portraits when _usesPortraitIncomplete is
        /// off.
        /// </summary>
        [SerializeField] [HideIf("_usesPortraitIncomplete")] private string _tickerInProgressQuest;
        /// <summary>
        /// In-progress keys may be fewer than four; the missing slots stay null.
        /// </summary>
        private Data_DialogScript[] _scriptInProgressQuest;

        [SerializeField]
        [ReorderableList]
        private string[] _scriptCompleteQuesKey; //Instance of Script thats associated w/ quest and/or conversation
        /// <summary>
        /// Like the start keys, the complete keys are read for indices 0 to 3 without a length
        /// check.
        /// </summary>
        private Data_DialogScript[] _scriptCompleteQuest;

        [SerializeField] //Private instance of quest to use in this NPC.
        private string _questName;


        [SerializeField] private bool _facePlayer;

        [SerializeField]
        private bool _rewardQuestImmediately = true;

        /// <summary>
        /// Message ids chosen at random after the quest is completed; with 3 entries,
        /// Random.Range(0, 3) returns 0, 1 or 2 because the int overload excludes the maximum.
        /// </summary>
        [SerializeField]
        private int[] _miscMessages;
        #endregion

        #region Events
        /// <summary>
        /// Start events fire when the quest is added, middle events on every in-progress
        /// interaction, and end events on completion.
        /// </summary>
        [BoxGroup("Events"), SerializeField]
        private RCG_Event[] _startQuestEvents;
        [BoxGroup("Events"), SerializeField]
        private RCG_Event[] _middleQuestEvents;
        [BoxGroup("Events"), SerializeField]
        private RCG_Event[] _endQuestEvents;
        #endregion

        #region Public Functions

        /// <summary>
        /// Both fields are set because Update overwrites _canInteract from _forcedCannotInteract;
        /// setting _canInteract alone would be undone on the next frame.
        /// </summary>
        public void ToggleInteract(bool _interactable)
        {
            _canInteract = _interactable;
            _forcedCannotInteract = _interactable;
        }

        /// <summary>
        /// Lets outside code mark the quest as offered, so the int overload skips the start script
        /// and OnPortraitsEnded completes the quest instead of adding it.
        /// </summary>
        public void ToggleQuestAccepted(bool _enabled)
        {
            _questAccepted = _enabled;
        }


        public override void Interact(CombatEntity combatEntity, out bool _successfulInteract)
        {
            // Covers the case where Start ran before UI_DialogSystem or QuestManager existed.
            if(_portraitSystem == null) {
                ReferenceGrab();
            }

            Player _player = combatEntity as Player;
            // Any lock state other than None blocks the interaction.
            if(ScreenLock.Instance && ScreenLock.Instance.GetState != ScreenLock.State.None) {
                // Screen is locked, don't allow interact.
                _successfulInteract = false;
                return;
            }

            if (_player != null)
            {
                int _playerID = _player.GetComponent<PlayerInput>().PlayerID;

                // Holding a Weapon hands off to the int overload, the only path that can play the
                // start script when the quest is not yet accepted.
                if(combatEntity.PickupObject is Weapon) {
                    Interact(_playerID, out _successfulInteract);
                    return;
                }

                base.Interact(_playerID, out _successfulInteract);

                RCGAudio.instance.PlayOneShot(_onInteractSound, Vector3.zero);

                // A completed quest only shows a misc message and returns before RemovePickup,
                // leaving _successfulInteract as the base call set it.
                if (QuestManager.instance.CheckQuestCompleted(_quest)) //If Quest completed
                {
                    if (_miscMessages.Length > 0) {
                        int random = Random.Range(0, _miscMessages.Length);
                        UI_DialogSystem.instance.AddDialogMessage(_npcName, DialogTypes.Misc, _miscMessages[random]);
                    }
                    return;
                }
                else if (QuestManager.instance.CheckQuestDone(_quest)) //If quest done
                {
                    _successfulInteract = true;
                    //Run complete script
                    if (_usePortraitsOnComplete) {
                        // The script comes from Player0Character whichever player interacted.
                        _portraitSystem.CurrentScript = _scriptCompleteQuest[(int)GlobalSettings.instance.Player0Character];
                        _portraitSystem.PlayPortraits(true);

                        // OnPortraitsEnded removes itself from this event, so it runs once per
                        // playback.
                        _portraitSystem.OnPortraitsEnded += OnPortraitsEnded;
                    }
                    else {
                        // Without portraits the quest completes at once, before the item removal
                        // loop below runs.
                        OnPortraitsEnded();
                    }


                    //If quest items are required, remove it from inventory
                    for (int i = 0; i < _quest.QuestRequirements.Length; i++)
                    {
                        // For each requirement with an associated useable, one copy is taken from
                        // the interacting player if their inventory holds it, else from the other
                        // player; if neither holds it, nothing is removed.
                        if ((_quest.QuestRequirements[i].WhatToCollect as Data_QuestItemRequirement).AssociatedUseable != null)
                        {
                            // With two players, ID 1 maps to 0 and ID 0 maps to 1.
                            int _otherPlayer = _player.PlayerID == 0 ? 1 : 0;

                            // The lookup is keyed by the player's ClassName, while removal is
                            // keyed by player ID.
                            if(PlayerGlobalInventory.instance.InventoryContains(PlayerManager.Instance.Players[_player.PlayerID].ClassName, (_quest.QuestRequirements[i].WhatToCollect as Data_QuestItemRequirement).AssociatedUseable))
                            {
                                PlayerGlobalInventory.instance.RemoveQuestItem(_player.PlayerID, (_quest.QuestRequirements[i].WhatToCollect as Data_QuestItemRequirement).AssociatedUseable);
                            }
                            else //remove from otherwise
                            {
                                if (PlayerGlobalInventory.instance.InventoryContains(PlayerManager.Instance.Players[_otherPlayer].ClassName, (_quest.QuestRequirements[i].WhatToCollect as Data_QuestItemRequirement).AssociatedUseable))
                                {
                                    PlayerGlobalInventory.instance.RemoveQuestItem(_otherPlayer, (_quest.QuestRequirements[i].WhatToCollect as Data_QuestItemRequirement).AssociatedUseable);
                                }
                            }
                        }
                    }
                }
                else //If quest not done nor complete
                {
                    if (_usesPortraitIncomplete) {
                        _portraitSystem.CurrentScript = _scriptInProgressQuest[(int)GlobalSettings.instance.Player0Character];
                        _portraitSystem.PlayPortraits(true);
                    }
                    else {
                        UI_DialogSystem.instance.AddDialogMessage(_tickerInProgressQuest, _npcName, DialogCharacterTypes.Quest);
                    }
                    _successfulInteract = true;
                    // Middle events fire again on every in-progress interaction, not just the
                    // first.
                    EventManager.instance.CallEvents(_middleQuestEvents);
                }
                // The held pickup is used up after the done or in-progress branches.
                combatEntity.RemovePickup();
            }
            else
            {
                // Entities that are not a Player cannot interact.
                _successfulInteract = false;
            }
        }

        public override void Interact(int _player, out bool _successfulInteract)
        {
            if (_portraitSystem == null) {
                ReferenceGrab();
            }

            if (ScreenLock.Instance && ScreenLock.Instance.GetState != ScreenLock.State.None) {
                // Screen is locked, don't allow interact.
                _successfulInteract = false;
                return;
            }

            base.Interact(_player, out _successfulInteract);
            RCGAudio.instance.PlayOneShot(_onInteractSound, Vector3.zero);

            // The start script always plays as portraits; acceptance happens only when they end,
            // in OnPortraitsEnded.
            if (!_questAccepted)
            {
                _portraitSystem.CurrentScript = _scriptStartQuest[(int)GlobalSettings.instance.Player0Character];
                _portraitSystem.PlayPortraits(true);

                _portraitSystem.OnPortraitsEnded += OnPortraitsEnded;
            }
            else if (QuestManager.instance.CheckQuestCompleted(_quest)) //If Quest completed
            {
                // A completed quest returns silently, with success left as the base call set it.
                return;
            }
            else if (QuestManager.instance.CheckQuestDone(_quest)) //If Not Completed but get done
            {
                _successfulInteract = true;
                //Run complete script
                if (_usePortraitsOnComplete) {
                    _portraitSystem.CurrentScript = _scriptCompleteQuest[(int)GlobalSettings.instance.Player0Character];
                    _portraitSystem.PlayPortraits(true);

                    _portraitSystem.OnPortraitsEnded += OnPortraitsEnded;
                }
                else {
                    OnPortraitsEnded();
                }


                //If quest items are required, remove it from inventory
                for (int i = 0; i < _quest.QuestRequirements.Length; i++)
                {
                    if ((_quest.QuestRequirements[i].WhatToCollect as Data_QuestItemRequirement).AssociatedUseable != null)
                    {
                        // Same mapping as the other overload: with two players, 0 maps to 1 and 1
                        // maps to 0.
                        int _otherPlayer = _player == 0 ? 1 : 0;

                        if (PlayerGlobalInventory.instance.InventoryContains(PlayerManager.Instance.Players[_player].ClassName, (_quest.QuestRequirements[i].WhatToCollect as Data_QuestItemRequirement).AssociatedUseable))
                        {
                            PlayerGlobalInventory.instance.RemoveQuestItem(_player, (_quest.QuestRequirements[i].WhatToCollect as Data_QuestItemRequirement).AssociatedUseable);
                        }
                        else //remove from otherwise
                        {
                            if (PlayerGlobalInventory.instance.InventoryContains(PlayerManager.Instance.Players[_otherPlayer].ClassName, (_quest.QuestRequirements[i].WhatToCollect as Data_QuestItemRequirement).AssociatedUseable))
                            {
                                PlayerGlobalInventory.instance.RemoveQuestItem(_otherPlayer, (_quest.QuestRequirements[i].WhatToCollect as Data_QuestItemRequirement).AssociatedUseable);
                            }
                        }
                    }
                }
            }
            else //If quest not done nor complete
            {
                if (_usesPortraitIncomplete) {
                    _portraitSystem.CurrentScript = _scriptInProgressQuest[(int)GlobalSettings.instance.Player0Character];
                    _portraitSystem.PlayPortraits(true);
                }
                else {
                    UI_DialogSystem.instance.AddDialogMessage(_tickerInProgressQuest, _npcName, DialogCharacterTypes.Quest);
                }
                _successfulInteract = true;

                EventManager.instance.CallEvents(_middleQuestEvents);
            }
        }
        #endregion

        /// <summary>
        /// The _questAccepted check comes first: a quest already accepted is completed, otherwise
        /// it is added and marked accepted, so one playback moves the quest forward by exactly one
        /// stage.
        /// </summary>
        protected void OnPortraitsEnded()
        {
            if (_questAccepted) {
                QuestManager.instance.FullCompleteQuest(_quest);
                EventManager.instance.CallEvents(_endQuestEvents);
                // Update later copies _forcedCannotInteract back into _canInteract, and
                // ToggleInteract also changes that field.
                _canInteract = false;
            }
            else if (_quest != null)
            {
                QuestManager.instance.AddQuestToInventory(_quest);
                EventManager.instance.CallEvents(_startQuestEvents);
                _questAccepted = true;
            }
            else
            {
                Debug.LogError("YOU HAVE NO QUEST TO ADD TO INVENTORY!!!");
            }

            // Covers a quest whose requirements are already met, whether just accepted or just
            // completed; when _rewardQuestImmediately is set, the reward menu opens right away.
            if(_quest != null) {
                if (QuestManager.instance.CheckQuestDone(_quest) && _rewardQuestImmediately) {
                    UI_ItemPickup.Instance.ShowItemPickupMenu(_quest, null);
                }
            }
            

            // Runs on every path; removing a handler that was never added has no effect on a C#
            // event.
            _portraitSystem.OnPortraitsEnded -= OnPortraitsEnded;
        }

        protected override void Update()
        {
            // When interaction is turned off, this forces the interact symbol to false.
            if (!_forcedCannotInteract) {
                _showInteractSymbol = _forcedCannotInteract;
            }

            // Cleared before base.Update so the base logic sees the NPC as unavailable while the
            // lock is Running; resetting the timer restarts the symbol delay.
            if(ScreenLock.Instance != null && ScreenLock.Instance.GetState == ScreenLock.State.Running) {
                _canInteract = false;
                _showInteractSymbol = false;
                _showInteractSymbolTimer = 0f;
            }

            base.Update();

            // Restores the flag after base.Update, so the screen-lock override lasts only for the
            // base call in that frame.
            _canInteract = _forcedCannotInteract;

            if (_facePlayer) {
                Player p1 = PlayerManager.Instance.PlayerOne;
                Player p2 = PlayerManager.Instance.PlayerTwo;

                // A negative dot with Vector3.right means the player is left of the avatar; avatar
                // x 5 and player x 2 gives -3, so the yaw is 0, and a player to the right gives
                // 180.
                bool p1In45 = p1 && Vector3.Dot(p1.transform.position - _avatar.transform.position, Vector3.right) < 0;
                bool p2In45 = p2 && Vector3.Dot(p2.transform.position - _avatar.transform.position, Vector3.right) < 0;

                if (p1 && !p2) {
                    _avatar.localRotation = Quaternion.Euler(0, p1In45 ? 0 : 180, 0);
                }
                else if (p2 && !p1) {
                    _avatar.localRotation = Quaternion.Euler(0, p2In45 ? 0 : 180,0);
                }
                else if (p1 && p2) {
                    // When the two players are on opposite sides, neither branch matches and the
                    // avatar keeps its current rotation.
                    if (p1In45 && p2In45) {
                        _avatar.localRotation = Quaternion.Euler(0, 0, 0);
                    }
                    else if (!p1In45 && !p2In45) {
                        _avatar.localRotation = Quaternion.Euler(0, 180, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Skips the lookup when either singleton is missing, leaving it to Interact.
        /// </summary>
        protected void Start()
        {
            //Getting the UI_DialogSystem
            if (UI_DialogSystem.instance != null && QuestManager.instance != null)
            {
                ReferenceGrab();
                
            }
        }

        private void ReferenceGrab() {
            // The portrait system is taken from the same GameObject as UI_DialogSystem.instance.
            _portraitSystem = UI_DialogSystem.instance.GetComponent<UI_PortraitDialogSystem>();
            // An empty name leaves _quest null, and OnPortraitsEnded then logs an error instead of
            // adding a quest.
            if (!string.IsNullOrEmpty(_questName))
            {
                _quest = QuestManager.instance.GetQuestItemByName(_questName);
            }
            else
            {
                Debug.Log("_questName was null during ReferenceGrab().. Are you sure you put a quest there?");
                Debug.Log("EXCEPTION: Hiroshi's food court NPC should NOT have a quest.");
            }

            // Four slots match the range of Player0Character values the Interact methods index
            // with.
            _scriptStartQuest = new Data_DialogScript[4];
            _scriptInProgressQuest = new Data_DialogScript[4];
            _scriptCompleteQuest = new Data_DialogScript[4];
            for (int i = 0; i < _scriptStartQuest.Length; i++)
            {
                _scriptStartQuest[i] = UI_DialogSystem.instance.GetScript(_scriptStartQuestKey[i]);
                // Only the in-progress keys are length-checked, since that list may be shorter.
                if (i < _scriptInProgressQuestKey.Length) {
                    _scriptInProgressQuest[i] = UI_DialogSystem.instance.GetScript(_scriptInProgressQuestKey[i]);
                }
                _scriptCompleteQuest[i] = UI_DialogSystem.instance.GetScript(_scriptCompleteQuesKey[i]);
            }
        }

        /// <summary>
        /// Unsubscribes so the portrait system does not call a handler on a destroyed NPC.
        /// </summary>
        private void OnDestroy() {
            if (_portraitSystem != null) {
                _portraitSystem.OnPortraitsEnded -= OnPortraitsEnded;
            }
        }
    }
}
