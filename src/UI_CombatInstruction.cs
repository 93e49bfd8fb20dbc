/*
 * Shows a popup that announces either a newly learned move, with its localized name, input icons
 * and move type, or that new moves are available in the dojo. Each show coroutine plays the
 * background sprite frames forward, reveals the display objects, holds for _timeShowing unscaled
 * seconds, and then starts CoCloseMoveInstructions, which hides the content and plays the frames
 * backward. The hold ends early once the game is in the tutorial state. While _showing is set,
 * ShowCombatInstruction queues incoming moves, and the close step shows them one at a time. The
 * frame index, frame timer and pooled input icons are shared by every coroutine, and OnDisable
 * resets all of them.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_CombatInstruction : MonoBehaviour
{
    #region Inspector Fields

    [BoxGroup("Moves Item References")]
    [SerializeField] private Data_MovesInputIcons _moveIcons;

    [BoxGroup("Moves Item References")]
    [SerializeField] private UI_MovesItemInput _inputPrefab;

    [SerializeField] private Transform _inputSpawnParent;
    [SerializeField] private GameObject[] _displayObjects;
    [SerializeField] private TextMeshProUGUI _newMove;
    [SerializeField] private TextMeshProUGUI _newMovesAvailableText;
    [SerializeField] private TextMeshProUGUI _moveName;
    [SerializeField] private TextMeshProUGUI _moveType;
    [SerializeField] private Image _backgroundImage;
    [SerializeField] private Sprite[] _backgroundAnimationFrames;
    [SerializeField] private float _timeBetweenFrames;
    [SerializeField] private float _timeShowing;
    [SerializeField] private CombatInstructions[] _moveInstructions;

    #endregion

    /// <summary>
    /// The queue is emptied before closing, so the close step has nothing left to chain into a new
    /// popup.
    /// </summary>
    public void ClearAllCombatInstructions()
    {
        _instructionQueue.Clear();

        StartCoroutine(CoCloseMoveInstructions());
    }

    public void ShowAvailableInDojo()
    {
        // Unlike ShowCombatInstruction, this ignores _showing and never queues. The activeSelf
        // check avoids starting a coroutine on an inactive object, which Unity refuses.
        if (gameObject.activeSelf)
        {
            StartCoroutine(CoShowAvailableInDojo());
        }
    }

    public void ShowCombatInstruction(Data_MovesItem _move)
    {
        // A move that arrives while a popup is open is stored and shown later by
        // CoCloseMoveInstructions, in arrival order.
        if (_showing)
        {
            _instructionQueue.Add(_move);
            return;
        }

        // When the object is inactive and nothing is showing, the move is dropped rather than
        // queued.
        if (gameObject.activeSelf == true)
        {
            StartCoroutine(CoShowMoveInstructions(_move));
        }
    }

    private IEnumerator CoShowAvailableInDojo()
    {
        _currentFrame = 0;
        _showing = true;

        // The dojo message has no inputs, so icons left over from an earlier move are hidden.
        for (int i = 0; i < _inputItems.Count; i ++)
        {
            _inputItems[i].gameObject.SetActive(false);
        }

        _moveType.text = string.Empty;
        _backgroundImage.sprite = _backgroundAnimationFrames[_currentFrame];
        _backgroundImage.gameObject.SetActive(true);

        _newMovesAvailableText.text = Singleton<Localizer>.instance.GetTranslatedKey("LBL_NEW_MOVES_IN_DOJO", FontType.KOMTITA_BlackOutline, ref _newMovesAvailableText);

        _moveName.text = string.Empty;

        yield return new WaitForSeconds(0.5f);

        // Holds here for as long as the tutorial state lasts, before any frame advances.
        while (GameState.CurrentState == GameStates.Tutorial) { yield return new WaitForEndOfFrame(); }

        // Advances one frame each time the accumulated unscaled delta reaches _timeBetweenFrames,
        // and stops on the last index. For example, with 4 sprites the loop ends when
        // _currentFrame is 3.
        while (_currentFrame < _backgroundAnimationFrames.Length - 1)
        {
            _timeBetweenFramesTimer += Time.unscaledDeltaTime;

            if (_timeBetweenFramesTimer >= _timeBetweenFrames)
            {
                _timeBetweenFramesTimer = 0f;

                _currentFrame++;

                _backgroundImage.sprite = _backgroundAnimationFrames[_currentFrame];
            }

            yield return new WaitForSeconds(0.025f);
        }

        // Starts at 1, so _displayObjects[0] stays hidden for the dojo message, while the move
        // popup at 174 shows every element.
        for (int i = 1; i < _displayObjects.Length; i++)
        {
            _displayObjects[i].SetActive(true);
        }

        _newMovesAvailableText.gameObject.SetActive(true);

        _debugTimer = 0f;

        // _debugTimer counts real time up to _timeShowing. Entering the tutorial state sets it to
        // the limit, so the popup closes on the next check.
        while (_debugTimer < _timeShowing)
        {
            yield return new WaitForSecondsRealtime(0.025f);

            _debugTimer += Time.unscaledDeltaTime;

            if (GameState.CurrentState == GameStates.Tutorial)
            {
                _debugTimer = _timeShowing;
            }
        }

        StartCoroutine(CoCloseMoveInstructions());
    }

    private IEnumerator CoShowMoveInstructions(Data_MovesItem _move)
    {
        _currentFrame = 0;
        _showing = true;

        _backgroundImage.sprite = _backgroundAnimationFrames[_currentFrame];
        _backgroundImage.gameObject.SetActive(true);

        _newMove.text = Singleton<Localizer>.instance.GetTranslatedKey("LBL_NEW_MOVE", FontType.KOMTITA_BlackOutline, ref _newMove);
        _newMovesAvailableText.text = string.Empty;
        // The move's ItemName is used as the localization key for the displayed name.
        _moveName.text = Singleton<Localizer>.instance.GetTranslatedKey(_move.ItemName, FontType.KOMTXTB, ref _moveName);

        yield return new WaitForSeconds(0.5f);

        while (GameState.CurrentState == GameStates.Tutorial) { yield return new WaitForEndOfFrame(); }

        while (_currentFrame < _backgroundAnimationFrames.Length - 1)
        {
            _timeBetweenFramesTimer += Time.unscaledDeltaTime;

            if (_timeBetweenFramesTimer >= _timeBetweenFrames)
            {
                _timeBetweenFramesTimer = 0f;

                _currentFrame++;

                _backgroundImage.sprite = _backgroundAnimationFrames[_currentFrame];
            }

            yield return new WaitForSeconds(0.025f);
        }

        for (int i = 0; i < _displayObjects.Length; i++)
        {
            _displayObjects[i].SetActive(true);
        }
        
        GenerateInputDisplay(_move);

        // Only these four types get a label. The key is "MOVE_TYPE_" plus the upper-cased enum
        // name; for example, Behind_Grab gives "MOVE_TYPE_BEHIND_GRAB", shown as "(translation)".
        switch (_move.MoveType)
        {
            case MoveTypes.Grab:
            case MoveTypes.Aerial:
            case MoveTypes.Running:
            case MoveTypes.Behind_Grab:
                _moveType.text = string.Format("({0})", Singleton<Localizer>.instance.GetTranslatedKey("MOVE_TYPE_" + _move.MoveType.ToString().ToUpper(), FontType.KOMTXTB, ref _moveType));
                // Moving the label to the end of its parent's children makes it lay out and draw
                // after its siblings.
                _moveType.transform.SetAsLastSibling();
                _moveType.gameObject.SetActive(true);
                break;

            default:
                _moveType.gameObject.SetActive(false);
                break;
        }

        _debugTimer = 0f;

        while (_debugTimer < _timeShowing)
        {
            yield return new WaitForSecondsRealtime(0.025f);

            _debugTimer += Time.unscaledDeltaTime;

            if (GameState.CurrentState == GameStates.Tutorial)
            {
                _debugTimer = _timeShowing;
            }
        }

        StartCoroutine(CoCloseMoveInstructions());
    }

    /// <summary>
    /// Content is hidden at once, and then the background plays backward from whatever frame the
    /// show coroutine reached, down to frame 0.
    /// </summary>
    private IEnumerator CoCloseMoveInstructions()
    {
        _newMovesAvailableText.gameObject.SetActive(false);
        _inputSpawnParent.gameObject.SetActive(false);

        for (int i = 0; i < _displayObjects.Length; i++)
        {
            _displayObjects[i].SetActive(false);
        }

        while (_currentFrame > 0)
        {
            _timeBetweenFramesTimer += Time.unscaledDeltaTime;

            if (_timeBetweenFramesTimer >= _timeBetweenFrames)
            {
                _timeBetweenFramesTimer = 0f;

                _currentFrame--;

                _backgroundImage.sprite = _backgroundAnimationFrames[_currentFrame];
            }

            yield return new WaitForSecondsRealtime(0.025f);
        }

        if (_instructionQueue.Count > 0)
        {
            // _showing must be cleared before the call, otherwise ShowCombatInstruction would put
            // the item straight back in the queue instead of showing it.
            _showing = false;

            ShowCombatInstruction(_instructionQueue[0]);

            _instructionQueue.RemoveAt(0);

            yield break;
        }

        _showing = false;
    }

    /// <summary>
    /// Returns to the hidden state at frame 0 and drops queued moves, so the next show starts from
    /// the first frame with an empty queue.
    /// </summary>
    private void OnDisable()
    {
        _newMovesAvailableText.gameObject.SetActive(false);
        _inputSpawnParent.gameObject.SetActive(false);

        for (int i = 0; i < _displayObjects.Length; i++)
        {
            _displayObjects[i].SetActive(false);
        }

        _timeBetweenFramesTimer = 0f;
        _currentFrame = 0;

        _backgroundImage.sprite = _backgroundAnimationFrames[0];
        _backgroundImage.gameObject.SetActive(false);

        _instructionQueue.Clear();
        _showing = false;
    }

    private void Awake()
    {
        // Keeps this popup alive across scene loads.
        DontDestroyOnLoad(this.gameObject);
    }

    /// <summary>
    /// Reuses pooled icons and instantiates only when the move has more inputs than the pool holds;
    /// the pool never shrinks. For example, a pool of 5 and a move with 3 inputs shows icons 0–2
    /// and hides 3–4.
    /// </summary>
    private void GenerateInputDisplay(Data_MovesItem _move)
    {
        int i = 0;

        for (; i < _move.Inputs.Length; i++)
        {
            if (i >= _inputItems.Count)
            {
                _inputItems.Add(Instantiate(_inputPrefab, _inputSpawnParent));
            }

            _inputItems[i].ShowInput(_moveIcons, _move.Inputs[i]);
            _inputItems[i].gameObject.SetActive(true);
        }

        for (; i < _inputItems.Count; i++)
        {
            _inputItems[i].gameObject.SetActive(false);
        }

        _inputSpawnParent.gameObject.SetActive(true);
    }

    [System.Serializable]
    public class Instruction
    {
        public string StringMoveCondition;
        public string SpriteMoveInput;
        public bool UseImageForInput;
        public Sprite SpriteMoveInputImage;
    }

    [System.Serializable]
    public class CombatInstructions
    {
        public string MoveName;
        public string MoveNameKey;
        public Instruction[] Instructions;
    }

    /// <summary>
    /// This timer is shared by the forward and backward frame loops, so any leftover time carries
    /// from one loop into the next.
    /// </summary>
    private float _timeBetweenFramesTimer;

    private float _timeShowingTimer, _debugTimer;

    private int _currentFrame;

    /// <summary>
    /// True from the start of a show until its close finishes, and it gates queuing in
    /// ShowCombatInstruction.
    /// </summary>
    private bool _showing;

    private List<UI_MovesItemInput> _inputItems = new List<UI_MovesItemInput>();

    /// <summary>
    /// Works first-in first-out: the close step takes element 0 and then removes it.
    /// </summary>
    private List<Data_MovesItem> _instructionQueue = new List<Data_MovesItem>();
}
