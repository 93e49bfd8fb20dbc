/*
 * A room-exit door that moves the players to another room, using DoorData or an alternative. After
 * a start-up cooldown, a player's interaction runs CheckForSwitch. With one player alive, the room
 * changes at once. Otherwise the door records who has entered and claims the static active door,
 * then changes room when both are in, or starts a shared countdown that ends in a room change.
 * Locking is a counter moved by ToggleCanEnter, and a running ScreenLock blocks interaction.
 * PlayerDoorStatusExit undoes an entry and notifies listeners.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;
using UnityEngine.UI;
using TMPro;

public class Door : VALLARIA.InteractEntity
{
    public DoorData DoorData;
    public RCG_Event VALLARIAEvent_ToUseAnotherDoorData;
    /// <summary>
    /// When non-empty, the alternative data is used only if every listed effect is active on at
    /// least one player, whatever the event says.
    /// </summary>
    public EquipEffect[] EquipEffects_ToUseAnotherDoor;
    public DoorData DoorData_Alternative;
    [SerializeField] private float _initialCooldownDuration = 2f;
    [SerializeField] private TextMeshPro _countdownText;
    [SerializeField] private Sprite _unlockedSprite;
    [SerializeField] private Sprite _lockedSprite;
    
    /// <summary>
    /// Static, so the countdown value is shared by all doors; both getter and setter floor it at 0.
    /// </summary>
    private static float _timer;
    public static float timer { get { return Mathf.Max(_timer, 0f); } private set { _timer = Mathf.Max(value, 0f); }}
    /// <summary>
    /// Static: while it holds another door, Interact on this door returns without doing anything.
    /// </summary>
    private static Door _activeDoor;
    public static Door activeDoor { get { return _activeDoor; } private set { _activeDoor = value; }}

    /// <summary>
    /// Indexed by player ID, so IDs are expected to be 0 or 1.
    /// </summary>
    private bool[] _playerEnteredDoor = new bool[2];
    public bool[] playerEnteredDoor { get { return _playerEnteredDoor; } }
    private bool _initialCooldownComplete;
    
    private bool _entering;

    /// <summary>
    /// Lock count: each ToggleCanEnter(false) adds one and each ToggleCanEnter(true) removes one;
    /// the door is enterable at zero or below.
    /// </summary>
    private int _canEnterCounter;    
    public bool CanEnter { get { return _canEnterCounter <= 0; } }
    public override bool CanInteract 
    { 
        get { return _canInteract && CanEnter; } 
        set { _canInteract = value; } 
    }

    private IEnumerator _countdownRoutine;
    private static int _activePlayer = -1;
    public System.Action<int> _Action_PlayerLeaveDoor;

    protected override void Awake()
    {
        base.Awake();

        RefreshInteractSprite();
        StartCoroutine(CooldownCountdown());
    }

    protected override void Update()
    {
        if (_initialCooldownComplete)
        {
            // Interaction is switched off for as long as a ScreenLock runs, then restored once it
            // stops.
            if (ScreenLock.Instance != null && ScreenLock.Instance.GetState == ScreenLock.State.Running)
            {
                _showInteractSymbol = false;
                _canInteract = false;
            }
            else
            {
                _canInteract = true;
            }

            base.Update();

            if (!CanEnter)
            {
                // Each frame a locked door sets its prompt text fully transparent.
                SetPromptTextColor(new Color(1.0f, 1.0f, 1.0f, 0.0f));
            }
        }
    }

    private void RefreshInteractSprite()
    {
        if (_interactSymbol != null)
        {
            _interactSymbol.sprite = CanEnter ? _unlockedSprite : _lockedSprite;
        }

        if (_promptText)
        {
            _promptText.spriteAsset = _buttonPrompt.GetPlatformSpriteAsset();
            // Locked doors show no button prompt; unlocked ones show the platform's X-button key.
            _promptText.text = CanEnter ? _buttonPrompt.GetPromptKey(PromptType.X) : string.Empty;
        }
    }

    private void CheckForSwitch(VALLARIA.Player _player)
    {
        // With one survivor there is no partner to wait for, so the room changes immediately.
        if (PlayerDeathManager.instance.Only1PlayerAlive())
        {
            SinglePlayerCheckForSwitch(_player);
        }
        else
        {
            MultiPlayerCheckForSwitch(_player);
        }
    }

    private void SinglePlayerCheckForSwitch(VALLARIA.Player _player)
    {
        // Guards against re-entry: once the switch has started, later calls do nothing.
        if(_entering) { return; }
        _entering = true;

        _player.EnterDoor(this);
        ChangeRoom();
    }

    private void MultiPlayerCheckForSwitch(VALLARIA.Player _player)
    {
        // A player already inside cannot re-trigger entry or restart the countdown.
        if (_playerEnteredDoor[_player.PlayerID]) { return; }

        _playerEnteredDoor[_player.PlayerID] = true;
        
        _player.EnterDoor(this);
        _activeDoor = this;

        // 1 - PlayerID picks the partner: for player 0 it checks player 1, and vice versa.
        if(_playerEnteredDoor[1 - _player.PlayerID])
        {
            ChangeRoom();
        }
        else
        {
            // Stops any earlier countdown so only one runs per door.
            if(_countdownRoutine != null)
            {
                StopCoroutine(_countdownRoutine);
            }

            _countdownRoutine = ExitCountdown(_player.PlayerID);

            StartCoroutine(_countdownRoutine);
        }
    }

    private IEnumerator CooldownCountdown()
    {
        _initialCooldownComplete = false;

        SetInteractSymbolColor(Color.clear);
        // Adds a lock for the cooldown's duration, so CanEnter stays false until it is released.
        ToggleCanEnter(false);

        // Counts down using scaled frame time, so a paused game also pauses the cooldown.
        float seconds = _initialCooldownDuration;
        while (seconds > 0f)
        {
            yield return null;
            seconds -= Time.deltaTime;
        }

        // Releases the lock only when the counter is not already 0, such as after a quick unlock
        // has released it.
        if (_canEnterCounter != 0)
        {
            ToggleCanEnter(true);
        }
        SetInteractSymbolColor(new Color(1f,1f,1f,0f));

        _initialCooldownComplete = true;
    }

    public void DoorTrigger_Normal_QuickUnlock()
    {
        // Skips the start-up cooldown wait and releases one lock, so a trigger can push the player
        // through immediately.
        _initialCooldownComplete = true;
        ToggleCanEnter(true);
    }

    private IEnumerator ExitCountdown(int _exitPlayerID)
    {
        // Starts at 9.9 so the shown whole-second value begins at 9 and counts down to 0 over 9.9
        // seconds.
        timer = 9.9f;

        if (_countdownText)
        {
            _countdownText.gameObject.SetActive(true);
        }

        VALLARIA.Player playerOther = PlayerManager.Instance.GetOtherPlayer(_exitPlayerID);

        if (playerOther != null)
        {
            // If the partner is already dying, the wait is skipped.
            if (!playerOther.PlayerDeath.IsDying())
            {
                // The wait ends early if the partner is destroyed, disabled or out of stamina.
                while (timer > 0f && playerOther != null && playerOther.isActiveAndEnabled && playerOther.Stamina > 0f)
                {
                    if (_countdownText)
                    {
                        _countdownText.text = Mathf.FloorToInt(timer).ToString();
                    }
                    timer -= Time.deltaTime;
                    yield return null;
                }

            }
            // A partner whose stamina reached 0 goes through death handling before the room
            // changes.
            if(playerOther.Stamina <= 0)
            { 
                PlayerDeathManager.instance.Die(playerOther);
            }
        }
        // Reached when the timer expires, when the partner drops out, or when no partner exists.
        ChangeRoom();
    }

    void ChangeRoom(float _overrideFateTime = -1f, bool _irisInTransistion = false)
    {
        // Starts from whether the event has fired at least once; the equip-effect check below can
        // overrule it either way.
        bool overrideDoor = EventManager.instance.GetEventTimesFired(VALLARIAEvent_ToUseAnotherDoorData) >= 1;
        bool bCheckEquipEffect = false;

        if (EquipEffects_ToUseAnotherDoor != null && EquipEffects_ToUseAnotherDoor.Length > 0)
        {
            bCheckEquipEffect = true;

            // Example: with effects [A, B], player 0 holding A and player 1 holding B selects the
            // alternative data; if no player holds B, the loop stops and DoorData is used.
            for (int ii = 0; ii < EquipEffects_ToUseAnotherDoor.Length; ++ii)
            {
                bool bInEffect = false;

                for (int jj = 0; jj < PlayerManager.Instance.Players.Length; ++jj)
                {
                    VALLARIA.Player player = PlayerManager.Instance.Players[jj];
                    if (player && VALLARIA.PlayerEquipEffectManager.Instance.IsInEffect(player.ClassNameToPlayerCharacter, EquipEffects_ToUseAnotherDoor[ii]))
                    {
                        bInEffect = true;
                    }
                }

                if (!bInEffect)
                {
                    overrideDoor = false;
                    bCheckEquipEffect = false;
                    break;
                }
            }
        }   

        // Missing player objects are recorded as dead before the room switch.
        if(PlayerManager.Instance.PlayerOne == null)
        {
            PlayerDeathManager.instance.SetPlayerDeadValue(0);
        }
        if(PlayerManager.Instance.PlayerTwo == null)
        {
            PlayerDeathManager.instance.SetPlayerDeadValue(1);
        }
        
        if (bCheckEquipEffect)
        {
            overrideDoor = true;
        }

        // ScreenLock is released and the phones are closed before the switch begins.
        if (ScreenLock.Instance)
        {
            ScreenLock.Instance.ReleaseAsSingleton();
        }
        UI_PhoneManager.instance.ClosePhones();

        RoomSwitch.instance.ChangeRoom(overrideDoor ? DoorData_Alternative : DoorData, _overrideFateTime, _irisInTransistion);
    }

    public void SetSpawnPoint1(Transform transform) {
        DoorData.SpawnPoint1 = transform;
    }

    public void SetSpawnPoint2(Transform transform)
    {
        DoorData.SpawnPoint2 = transform;
    }

    /// <summary>
    /// Runs the base interaction, then routes player-controlled entities through the player-ID
    /// overload, which holds the door logic.
    /// </summary>
    public override void Interact(CombatEntity combatEntity, out bool _successfulInteract)
    {
        if (ScreenLock.Instance != null && ScreenLock.Instance.GetState == ScreenLock.State.Running)
        {
            _canInteract = false;
            _successfulInteract = false;
        }
        else
        {
            base.Interact(combatEntity, out _successfulInteract);
            PlayerInput playerInput = combatEntity.CombatInput as PlayerInput;

            if (playerInput != null)
            {
                Interact(playerInput.PlayerID, out _successfulInteract);
                // Re-enabled afterward because DoorInteract clears _canInteract when it succeeds.
                CanInteract = true;
            }
        }
    }

    public override void Interact(int _playerID, out bool _successfulInteract)
    {
        if (ScreenLock.Instance != null && ScreenLock.Instance.GetState == ScreenLock.State.Running)
        {
            _canInteract = false;
            _successfulInteract = false;
        }
        else
        {
            _successfulInteract = false;

            // Nothing happens until the start-up cooldown has finished and the door is unlocked
            // and interactable.
            if (_initialCooldownComplete && CanInteract)
            {
                VALLARIA.Player player = PlayerManager.Instance.Players[_playerID];

                //check whether door is in use
                if (_activeDoor && _activeDoor != this)
                {
                    return;
                }

                // The room switch or countdown starts here, before the interact events below fire.
                CheckForSwitch(player);

                _successfulInteract = true;

                // The success flag the caller sees is the one DoorInteract sets.
                DoorInteract(_playerID, out _successfulInteract);

                CanInteract = true;
            }
        }
    }

    void DoorInteract(int nPlayer, out bool _successfulInteract)
    {

        if (ScreenLock.Instance != null && ScreenLock.Instance.GetState == ScreenLock.State.Running)
        {
            _canInteract = false;
            _successfulInteract = false;
        }
        else
        {
            if (_noInteract)
            {
                _successfulInteract = false; ;
            }
            else if (_canInteract)
            {
                _canInteract = false;

                _successfulInteract = true;

                // Fires the door's configured interact events once per successful interaction.
                EventManager.instance.CallEvents(_onInteractEvents);

                // A single-use door disables its own component and hides its symbol and prompt.
                if (_singleInteract)
                {
                    enabled = false;
                    if (_interactSymbol)
                    {
                        _interactSymbol.enabled = false;
                    }
                    if (_promptText)
                    {
                        _promptText.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                _successfulInteract = false;
            }
        }
    }

    public void ToggleCanEnter(bool _enabled)
    {
        // Calls must pair: a false followed by a true returns the counter to its earlier value.
        // Example: two locks give 2, and one unlock leaves 1, so the door stays locked.
        _canEnterCounter += (_enabled ? -1 : 1);

        RefreshInteractSprite();

        CanInteract = _enabled;
    }

    public virtual void ForcePlayerLeave(float _overrideFateTime = -1f, bool _irisInTransistion = false)
    {
        // Bypasses the player-entry bookkeeping and countdown and changes room directly.
        ChangeRoom(_overrideFateTime, _irisInTransistion);
    }

    public void ForcePlayerLeave_callback()
    {
        // Parameterless form that uses a 1 second fate time and no iris transition.
        ForcePlayerLeave(1.0f, false);
    }

    public void PlayerDoorStatusExit(int index)
    {
        _playerEnteredDoor[index] = false;

        bool bEntered = false;
        for(int i = 0; i< _playerEnteredDoor.Length; ++i)
        {
            if(_playerEnteredDoor[i])
            {
                bEntered = true;
            }
        }

        if (!bEntered)
        {
            // The static active door is cleared only once no player remains inside, which frees
            // other doors.
            activeDoor = null;
        }

        if(_countdownRoutine != null)
        {
            StopCoroutine(_countdownRoutine);
        }

        if (_countdownText)
        {
            _countdownText.gameObject.SetActive(false);
        }

        if(_Action_PlayerLeaveDoor != null)
        {
            // Listeners receive the leaving player's index; DoorTrigger_Normal uses it to
            // reposition that player.
            _Action_PlayerLeaveDoor(index);
        }
    }

    [Button("Toggle Locked")]
    void DebugUnlockDoor()
    {
        // Inspector button: any positive count becomes 0 (unlocked), otherwise 1 (locked).
        _canEnterCounter = _canEnterCounter > 0 ? 0 : 1;
    }

    bool[] playersAtDoor = new bool[2];
    public override void ToggleInteractSymbol(int _player, bool _enabled)
    {
        if (_player < 0 || _player > playersAtDoor.Length)
        {
            return;
        }

        // The symbol stays visible while any player is at the door, so one player leaving does not
        // hide it for the other.
        playersAtDoor[_player] = _enabled;

        bool showing = false;
        for (int i = 0; i < playersAtDoor.Length; ++i)
        {
            if (playersAtDoor[i])
            {
                showing = true;
            }
        }

        base.ToggleInteractSymbol(_player, showing);
    }
}
