/*
 * A yes/no confirmation popup reached through a static Instance set in Start. ShowPopup shows the
 * holder, lays out one or two buttons, highlights yes, moves the calling player onto the popup's
 * own selectable and subscribes to the given input system; ClosePopup hides it and unsubscribes
 * from that same system, so a show must come before each close. Only the player who opened it can
 * act: select reports the highlighted choice, deselect reports false, and left or right swaps the
 * highlight when two buttons are shown.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Rewired;

using DG.Tweening;

public class UI_PopupAYS : MonoBehaviour {

    /// <summary>
    /// The most recently started popup; null until Start has run.
    /// </summary>
    private static UI_PopupAYS _instance;
    public static UI_PopupAYS Instance { get { return _instance; } }

    /// <summary>
    /// True from ShowPopup until ClosePopup.
    /// </summary>
    public bool Open;

    [SerializeField] private GameObject _holder;

    [SerializeField] private TextMeshProUGUI _titleText;

    [SerializeField] private Image _yesButton;
    [SerializeField] private Image _noButton;
    [SerializeField]
    Color _selectedTextColor = Color.black;
    [SerializeField]
    Color _selectedBackgroundColor = Color.black;
    [SerializeField]
    Color _unselectedBackgroundColor = Color.black;
    [SerializeField]
    Color _unselectedTextColor = Color.black;

    /// <summary>
    /// Anchored positions for the two-button layout and for the yes button when it is alone.
    /// </summary>
    [SerializeField] private Vector2 _yesPositionTwoButtons;
    [SerializeField] private Vector2 _noPositionTwoButtons;
    [SerializeField] private Vector2 _yesPositionOneButton;

    [SerializeField] private Sprite _selectedSprite;
    [SerializeField] private Sprite _unselectedSprite;

    /// <summary>
    /// Gets true only when the player confirms with yes highlighted; a no choice or a deselect
    /// gives false.
    /// </summary>
    private System.Action<bool> _callback;

    private UI_InputSelectable _inputSelectable;
    private UI_InputSystem _inputSystem;

    private int _startPlayer;
    private int _buttonCount;

    private bool _yesSelected;

    protected void Start () {


        _instance = this;
        _inputSelectable = GetComponent<UI_InputSelectable>();

    }

    public void ShowPopup (string _title, int _buttonAmount, System.Action<bool> _callback, int _player, UI_InputSystem _currentSystem)
    {
        _holder.SetActive (true);
        _titleText.text = _title;
        _startPlayer = _player;

        // Set before ToggleOption so every show starts with yes highlighted regardless of the
        // previous choice.
        _yesSelected = true;
        _buttonCount = _buttonAmount;
        ToggleOption ();

        this._callback = _callback;

        // Only exactly 1 hides the no button; any other amount, including 0, shows both.
        if (_buttonAmount == 1) {
            _noButton.gameObject.SetActive (false);
            _yesButton.rectTransform.anchoredPosition = _yesPositionOneButton;
        } else {
            _noButton.gameObject.SetActive (true);
            _noButton.rectTransform.anchoredPosition = _noPositionTwoButtons;
            _yesButton.rectTransform.anchoredPosition = _yesPositionTwoButtons;
        }

        _yesSelected = true;
        Open = true;
        
        _inputSystem = _currentSystem;
        // Moves the opening player's focus onto the popup so its select and deselect events reach
        // the handlers below.
        _inputSystem.SetPlayerSelectable(_startPlayer, _inputSelectable, false); 

        // Each ShowPopup adds one subscription per event, so every show needs its own ClosePopup
        // before the next.
        _inputSystem.OnPlayerSelected += OnPlayerSelected;
        _inputSystem.OnPlayerDeselect += OnPlayerDeselected;
        _inputSystem.OnPlayerMovedDoubleCheck += OnPlayerMovedDoubleCheck;
        _inputSystem.OnPlayerMoved += OnPlayerMoved;
    }

    public void ClosePopup ()
    {
        _holder.SetActive (false);
        _inputSystem.OnPlayerSelected -= OnPlayerSelected;
        _inputSystem.OnPlayerDeselect -= OnPlayerDeselected;
        _inputSystem.OnPlayerMovedDoubleCheck -= OnPlayerMovedDoubleCheck;
        _inputSystem.OnPlayerMoved -= OnPlayerMoved;

        Open = false;
    }

    protected void OnPlayerSelected (int _player, UI_InputSelectable _selectable, ref bool _makeSound)
    {
        if (_startPlayer == _player) {
            // The callback runs before ClosePopup, while Open is still true and the handlers are
            // still attached.
            _callback.Invoke (_yesSelected);
            ClosePopup ();
            _makeSound = true;
        }
    }

    protected void OnPlayerDeselected (int _player, UI_InputSelectable _selectable, ref bool _makeSound)
    {
        if (_startPlayer == _player) {
            _callback.Invoke (false);
            ClosePopup ();
            _makeSound = true;
        }
    }

    protected void OnPlayerMovedDoubleCheck (int _player, Vector2 _dir, ref UI_InputSelectable _selectable, ref bool _makeSound, ref bool _internalMove)
    {
        // With a single button every move is ignored; only exact left or right vectors toggle,
        // vertical or diagonal input does nothing.
        if (_player == _startPlayer && _buttonCount > 1) {
            if (_dir == Vector2.right || _dir == Vector2.left) {
                _yesSelected = !_yesSelected;
                ToggleOption ();
                _makeSound = true;
                // Marks the move as handled inside the popup.
                _internalMove = true;
            }
        }
    }

    /// <summary>
    /// Empty so ordinary moves leave the popup's selection alone.
    /// </summary>
    protected void OnPlayerMoved (int _player, Vector2 _dir, ref UI_InputSelectable _selectable, ref bool _makeSound, ref bool _internalMove)
    {

    }

    /// <summary>
    /// Brings the highlighted button to the last sibling so it draws on top, then swaps sprites and
    /// colours; each button's first child must carry a Graphic for its label.
    /// </summary>
    protected void ToggleOption ()
    {
        if (_yesSelected) {
            _yesButton.transform.SetAsLastSibling ();
            _yesButton.color = _selectedBackgroundColor;
            _yesButton.sprite = _selectedSprite;
            _yesButton.transform.GetChild (0).GetComponent<Graphic> ().color = _selectedTextColor;

            _noButton.sprite = _unselectedSprite;
            _noButton.color = _unselectedBackgroundColor;
            _noButton.transform.GetChild (0).GetComponent<Graphic> ().color = _unselectedTextColor;

        } else {

            _noButton.transform.SetAsLastSibling ();
            _noButton.sprite = _selectedSprite;
            _noButton.color = _selectedBackgroundColor;
            _noButton.transform.GetChild (0).GetComponent<Graphic> ().color = _selectedTextColor;

            _yesButton.sprite = _unselectedSprite;
            _yesButton.color = _unselectedBackgroundColor;
            _yesButton.transform.GetChild (0).GetComponent<Graphic> ().color = _unselectedTextColor;
        }
    }

}
