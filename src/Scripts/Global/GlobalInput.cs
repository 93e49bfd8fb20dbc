/*
 * Wraps Rewired input for two players behind a singleton. Each frame it folds both players'
 * movement axes into one horizontal and one vertical direction of -1, 0 or 1, and it answers
 * button queries by mapping a Buttons value to a Rewired action name. The Rewired player
 * references are fetched again whenever a scene loads or PlayerManager reports spawned players, so
 * button queries made before that return false. Buttons can be checked for one controller or for
 * both with ControllerId.Any, and every controller can be switched on or off together.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using System.Collections.Generic;
using Rewired;
using VALLARIA;

public class GlobalInput : Singleton<GlobalInput>
{
    //-------------------------------------------------------------------------
    public enum Buttons
    {
        A,
        B,
        X,
        Y,
        Back,
        Start,
        ShoulderLeft,
        ShoulderRight,
        FaceAccept,
        FaceBack,
    }

    //-------------------------------------------------------------------------
    public enum ControllerId
    {
        /// <summary>
        /// One and Two are cast to 0 and 1 to index _players, while Any is handled separately by
        /// the button queries and must not reach UpdateInputs, where it would index past the two
        /// slots.
        /// </summary>
        One,
        Two,
        Any
    }

    //-------------------------------------------------------------------------
    private Rewired.Player[] _players = new Rewired.Player[2];

    //-------------------------------------------------------------------------
    public int HorizontalDir { get; set; }
    /// <summary>
    /// Both directions are reset in Update and then written by UpdateInputs, so they only hold -1,
    /// 0 or 1.
    /// </summary>
    public int VerticalDir { get; set; }

    //-------------------------------------------------------------------------
    private readonly Dictionary<Buttons, string> _buttonTranslation = new Dictionary<Buttons, string>();

    //-------------------------------------------------------------------------
    private void Awake()
    {
        // Filled in Awake so the map is ready before other scripts query buttons from their Start
        // or Update.
        SetupButtonTranslations();
    }

    //-------------------------------------------------------------------------
    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
        PlayerManager.Instance.OnPlayersSpawned -= OnPlayerSpawned;
    }

    //-------------------------------------------------------------------------
    void Start()
    {
        // OnDestroy removes both handlers again.
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
        PlayerManager.Instance.OnPlayersSpawned += OnPlayerSpawned;
    }

    //-------------------------------------------------------------------------
    private void SceneManager_sceneLoaded(Scene arg0, LoadSceneMode arg1)
    {
        // A scene load passes no spawned players; the handler only needs the trigger.
        OnPlayerSpawned();
    }

    //-------------------------------------------------------------------------
    private void OnPlayerSpawned(VALLARIA.Player[] _spawnedPlayers = null)
    {
        // While Rewired is not initialised, the slots keep their earlier references, or null at
        // first.
        if (ReInput.players != null)
        {
            for (int i = 0; i < _players.Length; ++i)
            {
                // Rewired player ids 0 and 1 fill slots One and Two.
                _players[i] = ReInput.players.GetPlayer(i);
            }
        }
    }

    //-------------------------------------------------------------------------
    private void Update()
    {
        // Controller Two is read after One, so if both push a stick, Two's direction wins. If only
        // one pushes, its value stays, because a zero result never overwrites.
        HorizontalDir = 0;
        VerticalDir = 0;
        UpdateInputs(ControllerId.One);
        UpdateInputs(ControllerId.Two);
    }

    //-------------------------------------------------------------------------
    private void SetupButtonTranslations()
    {
        // A Buttons value missing from this map makes the queries throw KeyNotFoundException.
        _buttonTranslation[Buttons.A] = "Jump";
        _buttonTranslation[Buttons.B] = "SpecialAttack";
        _buttonTranslation[Buttons.X] = "QuickAttack";
        _buttonTranslation[Buttons.Y] = "HeavyAttack";
        _buttonTranslation[Buttons.Back] = "Back";
        _buttonTranslation[Buttons.Start] = "Start";
        _buttonTranslation[Buttons.ShoulderLeft] = "Recruit";
        _buttonTranslation[Buttons.ShoulderRight] = "Block";

        _buttonTranslation[Buttons.FaceAccept] = "FaceAccept";
        _buttonTranslation[Buttons.FaceBack] = "FaceBack";
    }

    //-------------------------------------------------------------------------
    private void UpdateInputs(ControllerId id)
    {
        Rewired.Player player = _players[(int)id];
        if (player != null)
        {
            // Dead zone of 0.3: an axis of -0.5 gives Sign -1, so -1; 0.2 or exactly 0.3 gives 0.
            int horizontal = Mathf.Abs(player.GetAxis("MoveHorizontal")) > 0.3f ? (int)Mathf.Sign(player.GetAxis("MoveHorizontal")) : 0;
            int vertical = Mathf.Abs(player.GetAxis("MoveVertical")) > 0.3f ? (int)Mathf.Sign(player.GetAxis("MoveVertical")) : 0;
            if (horizontal != 0) HorizontalDir = horizontal;
            if (vertical != 0) VerticalDir = vertical;
        }
    }

    //-------------------------------------------------------------------------
    public bool ButtonDown(Buttons button, ControllerId controllerId = ControllerId.One)
    {
        if (controllerId == ControllerId.Any)
        {
            // Returns true at the first player reporting the action, skipping empty slots.
            for (int i = 0; i < _players.Length; ++i)
            {
                if (_players[i] != null && _players[i].GetButtonDown(_buttonTranslation[button]))
                {
                    return true;
                }
            }
        }
        else
        {
            // An empty slot answers false instead of throwing.
            if (_players[(int)controllerId] == null)
            {
                return false;
            }

            return _players[(int)controllerId].GetButtonDown(_buttonTranslation[button]);
        }
        return false;
    }

    //-------------------------------------------------------------------------
    public bool ButtonUp(Buttons button, ControllerId controllerId = ControllerId.One)
    {
        if (controllerId == ControllerId.Any)
        {
            for (int i = 0; i < _players.Length; ++i)
            {
                if (_players[i] != null && _players[i].GetButtonUp(_buttonTranslation[button]))
                {
                    return true;
                }
            }
        }
        else
        {
            // Same null guard as ButtonDown, written as one expression.
            return _players[(int)controllerId] != null && _players[(int)controllerId].GetButtonUp(_buttonTranslation[button]);
        }
        return false;
    }

    //-------------------------------------------------------------------------
    public bool ButtonHeld(Buttons button, ControllerId controllerId = ControllerId.One)
    {
        if (controllerId == ControllerId.Any)
        {
            for (int i = 0; i < _players.Length; ++i)
            {
                // GetButton is true on every frame the button is held, unlike Down and Up, which
                // fire only on the frame of the change.
                if (_players[i] != null && _players[i].GetButton(_buttonTranslation[button]))
                {
                    return true;
                }
            }
        }
        else
        {
            return _players[(int)controllerId] != null && _players[(int)controllerId].GetButton(_buttonTranslation[button]);
        }
        return false;
    }

    //-------------------------------------------------------------------------
    public Rewired.Joystick GetJoystick(int id, int index = 0)
    {
        // id is a raw slot index, 0 or 1, with no null check; index picks among that player's
        // joysticks.
        return _players[id].controllers.Joysticks[index];
    }

    //-------------------------------------------------------------------------
    public void Toggle(bool toggle)
    {
        // Affects every controller Rewired knows, not just the two tracked players.
        foreach(var controller in ReInput.controllers.Controllers)
        {
            controller.enabled = toggle;
        }
    }

    //-------------------------------------------------------------------------
    [NaughtyAttributes.Button()]
    public void ToggleOn()
    {
        // NaughtyAttributes shows these as inspector buttons for switching all controllers on or
        // off.
        Toggle(true);
    }

    //-------------------------------------------------------------------------
    [NaughtyAttributes.Button()]
    public void ToggleOff()
    {
        Toggle(false);
    }
}
