/*
 * Reads one Rewired player every frame. In the Game state it writes the combat flags; in any other
 * state except Tutorial it writes the UI_ and portrait flags. The Start button is tracked across
 * frames so a held press is read once. A press held through OnEnable is kept from reaching
 * UI_StartInput. The component subscribes to the scene transitioner: it clears its flags and
 * disables itself when a fade starts, and re-enables when a fade finishes. LockInput clears all
 * combat flags each frame. LockBlockUntilRelease suppresses Block until the button is let go.
 */
using VALLARIA;
using Rewired;
using System.Collections;
using UnityEngine;

public class PlayerInput : CombatInput
{
    public enum PlayerInputs { P1, P2 }

    //----------------------------------------------------------------------------------------
    [SerializeField]
    private int _playerId;
    public int PlayerID { get { return _playerId; } }

    //----------------------------------------------------------------------------------------
    private Rewired.Player _rewiredPlayer;

    public bool PortraitStart { get; protected set; }

    public bool SpecialHold { get; protected set; }

    public int UI_HorizontalDir { get; protected set; }
    public int UI_VerticalDir { get; protected set; }

    public bool UI_Jump { get; protected set; }

    public bool UI_Quick { get; protected set; }
    public bool UI_Heavy { get; protected set; }
    public bool UI_Special { get; protected set; }
    public bool UI_Block { get; protected set; }

    public bool UI_Swap { get; protected set; }
    public bool UI_Run { get; protected set; }
    public bool UI_Dodge { get; protected set; }

    public bool UI_BackAttack { get; protected set; }

    public bool UI_StartInput { get; protected set; }

    public bool UI_HorizontalRelease { get; set; }
    public bool UI_VerticalRelease { get; set; }

    /// <summary>
    /// True when Start was held at the end of the previous frame. Start flags are re-read only
    /// while it is false, so a press latches until release.
    /// </summary>
    private bool _holdingStart = false;

    private UI_SceneTransitioner _sceneTransitioner;

    public bool m_LockInput = false;
    public bool LockInput
    {
        get { return m_LockInput; }
        set { m_LockInput = value; }
    }

    /// <summary>
    /// Set by OnEnable and cleared the first frame Start is not held. While it and _holdingStart
    /// are both true, UI_StartInput is forced false.
    /// </summary>
    private bool _justEnabled = false;

    /// <summary>
    /// Set by LockBlockUntilRelease and cleared in Update once the Block button reads as not held.
    /// </summary>
    private bool _LockBlockUntilRelease = false;
    public Rewired.Player RewiredPlayer
    {
        get { return _rewiredPlayer; }
    }

    //----------------------------------------------------------------------------------------
    public void ResetDebugMenuInput()
    {
        // Clears a chosen subset of UI and combat flags. Directions, attacks and SpecialHold are
        // left as they are.
        UI_Jump = false;
        UI_Special = false;
        UI_Swap = false;
        UI_Block = false;
        UI_StartInput = false;

        Block = false;
        Recruit = false;
        Taunt = false;
        Run = false;

        Jump = false;
    }

    //----------------------------------------------------------------------------------------
    protected override void Start()
    {
        base.Start();

        // Update reads _rewiredPlayer unconditionally, so this lookup must happen before the first
        // Update.
        _rewiredPlayer = ReInput.players.GetPlayer(_playerId);        

        _sceneTransitioner = LoadRequiredAssets.GetLoadedComponent<UI_SceneTransitioner>();
        if (_sceneTransitioner != null)
        {
            _sceneTransitioner.OnFadeStart += OnFadeStart;
            _sceneTransitioner.OnFadeOutComplete += OnFadeComplete;
            _sceneTransitioner.OnFadeInComplete += OnFadeComplete;

            // If a fade is already running, the component starts disabled. Update then stays off
            // until a fade-complete event re-enables it.
            if (_sceneTransitioner.Fading)
            {
                enabled = false;
            }
            else
            {
                enabled = true;
            }
        }
    }

    //----------------------------------------------------------------------------------------
    private void OnDestroy()
    {
        // Removes the same three handlers Start added, so the transitioner keeps no reference to a
        // destroyed component.
        if (_sceneTransitioner != null)
        {
            _sceneTransitioner.OnFadeStart -= OnFadeStart;
            _sceneTransitioner.OnFadeOutComplete -= OnFadeComplete;
            _sceneTransitioner.OnFadeInComplete -= OnFadeComplete;
        }
    }

    //----------------------------------------------------------------------------------------
    private void Update()
    {
        // Only the Game state writes combat flags. Tutorial writes neither set, but the Start
        // tracking after both branches runs in every state.
        if (GameState.CurrentState == GameStates.Game)
        {
            PortraitStart = false;

            // Returning here also skips the Start tracking below, so _holdingStart keeps its last
            // value while input is locked.
            if(LockInput)
            {
                StopAllInput();
                return;
            }

            // Dead zone of 0.3: an axis value of -0.8 gives -1, and 0.2 gives 0.
            HorizontalDir = Mathf.Abs(_rewiredPlayer.GetAxis("MoveHorizontal")) > 0.3f ? (int)Mathf.Sign(_rewiredPlayer.GetAxis("MoveHorizontal")) : 0;
            VerticalDir = Mathf.Abs(_rewiredPlayer.GetAxis("MoveVertical")) > 0.3f ? (int)Mathf.Sign(_rewiredPlayer.GetAxis("MoveVertical")) : 0;


            // Jump is true only on the press frame, and JumpRelease only on the release frame.
            Jump = _rewiredPlayer.GetButtonDown("Jump");
            JumpRelease = _rewiredPlayer.GetButtonUp("Jump");

            if(!InInteractRange)
            {
                Quick = _rewiredPlayer.GetButtonDown("QuickAttack");
                InteractQuick = false;
            }
            else
            {
                Quick = false;
                InteractQuick = _rewiredPlayer.GetButtonDown("QuickAttack");
            }
            
            Heavy = _rewiredPlayer.GetButtonDown("HeavyAttack");

            Special = _rewiredPlayer.GetButtonDown("SpecialAttack");
            // SpecialHold is not one of the flags the lock clears, so it is forced false here.
            if (LockStandardButtonPress)
            {
                SpecialHold = false;
            }
            else
            {
                SpecialHold = _rewiredPlayer.GetButton("SpecialAttack");
            }
            

            // While locked, Block stays false even with the button held. The lock lifts on the
            // first frame the button is up, and Block follows the button again from the next
            // frame.
            if(_LockBlockUntilRelease)
            {
                Block = false;

                bool isblockbuttonheld = _rewiredPlayer.GetButton("Block");
                if(isblockbuttonheld == false)
                {
                    _LockBlockUntilRelease = false;
                }
            }
            else
            {
                Block = _rewiredPlayer.GetButton("Block");
            }
            

            Recruit = _rewiredPlayer.GetButtonDown("Recruit");
            Taunt = _rewiredPlayer.GetButtonDown("Taunt");

            // Run needs a double press and hold on the horizontal axis in either direction. It is
            // cancelled whenever the stick is inside the dead zone.
            Run = _rewiredPlayer.GetButtonDoublePressHold("MoveHorizontal") || _rewiredPlayer.GetNegativeButtonDoublePressHold("MoveHorizontal");
            if(HorizontalDir == 0)
            {
                Run = false;
            }
            Dodge = _rewiredPlayer.GetButtonDoublePressDown("MoveVertical") || _rewiredPlayer.GetNegativeButtonDoublePressDown("MoveVertical");

            // True only when both attacks are pressed in the same frame. Inside interact range
            // Quick is false, so this is false there.
            BackAttack = Quick && Heavy;

            if (_holdingStart == false)
            {
                StartInput = _rewiredPlayer.GetButton("Start");
            }
            
            // Runs after every flag is read, so a locked frame ends with the standard buttons
            // cleared.
            StopAllStandardButtonInput();
        }
        else if (GameState.CurrentState != GameStates.Tutorial)
        {
            UI_HorizontalDir = Mathf.Abs(_rewiredPlayer.GetAxis("MoveHorizontal")) > 0.3f ? (int)Mathf.Sign(_rewiredPlayer.GetAxis("MoveHorizontal")) : 0;
            UI_VerticalDir = Mathf.Abs(_rewiredPlayer.GetAxis("MoveVertical")) > 0.3f ? (int)Mathf.Sign(_rewiredPlayer.GetAxis("MoveVertical")) : 0;

            if (!InPortrait)
            {
                UI_Jump = _rewiredPlayer.GetButtonDown("Jump");
                PortraitStart = false;
            }
            else
            {
                PortraitJump = _rewiredPlayer.GetButtonDown("Jump");
                PortraitStart = _rewiredPlayer.GetButtonDown("Start");
            }

            UI_Special = _rewiredPlayer.GetButtonDown("SpecialAttack");
            // A special press in a UI state clears any StartInput latched during combat.
            if(UI_Special)
            {
                StartInput = false;
            }
            UI_Quick = _rewiredPlayer.GetButtonDown("QuickAttack");
            UI_Heavy = _rewiredPlayer.GetButtonDown("HeavyAttack");
            UI_Block = _rewiredPlayer.GetButtonDown("Block");
            UI_Swap = _rewiredPlayer.GetButtonDown("Recruit");

            UI_Run = _rewiredPlayer.GetButtonDoublePressHold("MoveHorizontal") || _rewiredPlayer.GetNegativeButtonDoublePressHold("MoveHorizontal");
            UI_Dodge = _rewiredPlayer.GetButtonDoublePressDown("MoveVertical") || _rewiredPlayer.GetNegativeButtonDoublePressDown("MoveVertical");
            UI_BackAttack = Quick && Heavy;

            // True on the frame the axis button is released in either direction.
            UI_HorizontalRelease = _rewiredPlayer.GetButtonUp("MoveHorizontal") || _rewiredPlayer.GetNegativeButtonUp("MoveHorizontal");
            UI_VerticalRelease = _rewiredPlayer.GetButtonUp("MoveVertical") || _rewiredPlayer.GetNegativeButtonUp("MoveVertical");

            if (_holdingStart == false)
            {
                UI_StartInput = _rewiredPlayer.GetButton("Start");
                // If StartInput is still latched from combat, it is set to the Start button's
                // current state two frames later.
                if(StartInput == true)
                {
                    StartCoroutine(CoResetStart());
                }
            }
        }

        // Releasing Start clears both Start flags at once, in any state.
        if (_rewiredPlayer.GetButton("Start") == true)
        {
            _holdingStart = true;
        }
        else
        {
            _holdingStart = false;
            UI_StartInput = false;
            StartInput = false;
        }

        // A Start press carried over from before OnEnable stays suppressed until the button is
        // released.
        if (_justEnabled == true && _holdingStart == true)
        {
            UI_StartInput = false;
        }
        else if (_holdingStart == false && _justEnabled == true)
        {
            _justEnabled = false;
        }
    }

    public void SetRewiredPlayerId(int id)
    {
        _playerId = id;
        // The Rewired player is swapped immediately, so the next Update reads the new device
        // mapping.
        _rewiredPlayer = ReInput.players.GetPlayer(_playerId);
    }

    protected IEnumerator CoResetStart()
    {
        yield return 0;
        yield return 0;
        FullResetForInput();
    }

    protected void OnEnable()
    {
        _justEnabled = true;
    }

    private void FullResetForInput()
    {
        StartInput = _rewiredPlayer.GetButton("Start");
    }

    protected void StopAllInput()
    {
        HorizontalDir = 0;
        VerticalDir = 0;

        Jump = false;
        JumpRelease = false;

        Quick = false;
        InteractQuick = false;
        Heavy = false;
        Special = false;
        Block = false;

        Recruit = false;
        Taunt = false;
        Run = false;
        Dodge = false;

        BackAttack = false;

        StartInput = false;
    }

    protected void OnFadeStart()
    {
        // Flags are cleared before disabling because Update will not run to reset them during the
        // fade.
        StopAllInput();
        enabled = false;
    }

    /// <summary>
    /// Both fade-out and fade-in completion call this. Re-enabling triggers OnEnable, which sets
    /// _justEnabled.
    /// </summary>
    protected void OnFadeComplete()
    {
        enabled = true;
    }

    public void LockBlockUntilRelease()
    {
        _LockBlockUntilRelease = true;
    }
}
