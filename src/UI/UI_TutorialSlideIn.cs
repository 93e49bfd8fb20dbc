using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Rewired;

// The tutorial card that slides onto the screen. While it is open the game waits (GameStates.Tutorial, time stopped)
// and menus ignore their input, until a player presses Jump to close it.
public class UI_TutorialSlideIn : MonoBehaviour
{
    private const float MinTimeOpen = 0.5f;

    public static UI_TutorialSlideIn Instance;

    [SerializeField]
    private RectTransform       _panel;
    [SerializeField]
    private TextMeshProUGUI     _titleText;
    [SerializeField]
    private TextMeshProUGUI     _descriptionText;
    [SerializeField]
    private Image               _image;
    [SerializeField]
    private Vector2             _closedPosition;
    [SerializeField]
    private Vector2             _openPosition;
    [SerializeField]
    private float               _slideTime = 0.25f;

    public bool Open { get; private set; }

    private float       _openTimer;
    private float       _slideTimer;
    private float       _previousTimeScale = 1f;
    private GameStates  _previousState;

    public void Show(string _titleKey, string _descriptionKey, Sprite _sprite)
    {
        if (Open)
        {
            return;
        }

        _titleText.text = Localizer.instance.GetTranslatedKey(_titleKey, FontType.KOMTITA, ref _titleText);
        _descriptionText.text = Localizer.instance.GetTranslatedKey(_descriptionKey, FontType.KOMTXTB, ref _descriptionText);
        _image.sprite = _sprite;

        _previousTimeScale = Time.timeScale;
        _previousState = GameState.CurrentState;
        Time.timeScale = 0f;
        GameState.CurrentState = GameStates.Tutorial;

        _openTimer = 0f;
        Open = true;
    }

    // Hides the card at once; the caller (leaving the game) sets the game state and time itself.
    public void ForceClose()
    {
        Open = false;
        _slideTimer = 0f;
        _panel.anchoredPosition = _closedPosition;
    }

    // Puts back the time and state it stopped, unless something else (a reward that ended) has set them since.
    private void Close()
    {
        Open = false;
        if (GameState.CurrentState == GameStates.Tutorial)
        {
            Time.timeScale = _previousTimeScale;
            GameState.CurrentState = _previousState;
        }
    }

    private bool AnyPlayerPressedClose()
    {
        for (int i = 0; i < 2; i++)
        {
            if (ReInput.players.GetPlayer(i).GetButtonDown("Jump"))
            {
                return true;
            }
        }
        return false;
    }

    private void Update()
    {
        float deltaTime = Time.unscaledDeltaTime;
        if (Open)
        {
            _openTimer += deltaTime;
            if (_openTimer >= MinTimeOpen && AnyPlayerPressedClose())
            {
                Close();
            }
        }

        _slideTimer = Mathf.Clamp(_slideTimer + (Open ? deltaTime : -deltaTime), 0f, _slideTime);
        float lerp = _slideTime > 0f ? _slideTimer / _slideTime : (Open ? 1f : 0f);
        _panel.anchoredPosition = Vector2.Lerp(_closedPosition, _openPosition, lerp);
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
