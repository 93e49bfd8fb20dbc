/*
 * Builds and animates one quest entry in a list. Init fills the title, description, colours and
 * sprites from a Data_QuestItem, links up/down navigation to the previous entry, spawns one line
 * display per quest requirement and works out the height of the fully open expanded panel.
 * Hovering sets a flag that Update reads every frame to grow or shrink the expanded panel along
 * the open or close curves. Update then resizes the entry itself to fit its first two children.
 * Hovering also refreshes each requirement line with its current collected amount.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_QuestItemDisplay : UI_BaseDisplayItem, ILocalizeable
{
    #region REFERENCES

    [BoxGroup("References")]
    [SerializeField]
    private TextMeshProUGUI _titleMain;

    [BoxGroup("References")]
    [SerializeField]
    private RectTransform _expandedViewRect;

    [BoxGroup("References")]
    [SerializeField]
    private TextMeshProUGUI _questDescription;

    [BoxGroup("References")]
    [SerializeField]
    private RectTransform _contentRect;

    [BoxGroup("References")]
    [SerializeField]
    private TextMeshProUGUI _completeText;

    [BoxGroup("Localization")]
    [SerializeField]
    private string _completeLabelKey;

    [BoxGroup("Localization")]
    [SerializeField]
    private FontType _completeTextFontType;

    [SerializeField]
    private GameObject _questLineItem;

    [SerializeField]
    private GameObject _questLineSpot;

    #endregion

    #region ANIMATION

    /// <summary>
    /// Init sums _baseHeightOffset, _descriptionHeightOffset and _counterHeightOffsetEach into the
    /// fully open height of the expanded panel; _targetWidth is its fully open width.
    /// </summary>
    [BoxGroup("Description Animation")]
    [SerializeField]
    private float _baseHeightOffset = 20f;

    [BoxGroup("Description Animation")]
    [SerializeField]
    private float _descriptionHeightOffset = 55f;

    [BoxGroup("Description Animation")]
    [SerializeField]
    private float _counterHeightOffsetEach = 30f;

    [BoxGroup("Description Animation")]
    [SerializeField]
    private float _targetWidth = 375f;

    [BoxGroup("Description Animation")]
    [SerializeField]
    private float _openAnimationTime;

    [BoxGroup("Description Animation")]
    [SerializeField]
    private float _closeAnimationTime;

    /// <summary>
    /// The curves map normalized animation time (0 to 1) to a fraction of the open size; Update
    /// passes their output to Mathf.Lerp, which clamps it to 0..1.
    /// </summary>
    [BoxGroup("Description Animation")]
    [SerializeField]
    private AnimationCurve _openAnimationWidthCurve;

    [BoxGroup("Description Animation")]
    [SerializeField]
    private AnimationCurve _openAnimationHeightCurve;

    [BoxGroup("Description Animation")]
    [SerializeField]
    private AnimationCurve _closeAnimationWidthCurve;

    [BoxGroup("Description Animation")]
    [SerializeField]
    private AnimationCurve _closeAnimationHeightCurve;

    private Sprite _selectedSprite;
    private Sprite _unselectedSprite;

    private Color _textColorSelected;
    private Color _textColorUnselected;

    // Animation controls
    private float _openAnimationTimer;
    /// <summary>
    /// Each timer counts up to its own duration; Update keeps the idle timer at the same fraction
    /// as the active one, so a reversed animation resumes from the matching point.
    /// </summary>
    private float _closeAnimationTimer;
    /// <summary>
    /// Fully open height of the expanded panel, set in Init.
    /// </summary>
    private float _calculatedHeight;
    private bool _openQuestDisplay;
    #endregion
    private Data_QuestItem _quest;
    private RectTransform _rect;
    private Image _expandedViewRectImage;

    /// <summary>
    /// Holds one display per entry in QuestRequirements, in the same order, so index i here matches
    /// requirement i in OnHover.
    /// </summary>
    private List<UI_QuestLineItemDisplay> _spawnedQuestLineItems = new List<UI_QuestLineItemDisplay>();

    public GameObject GameObject { get { return gameObject; } }
    public void LocalizeStaticTexts()
    {
        _completeText.text = Localizer.instance.GetTranslatedKey(_completeLabelKey, _completeTextFontType, ref _completeText);
    }

    /// <summary>
    /// Each call adds another set of requirement lines to _contentRect and to
    /// _spawnedQuestLineItems, so it should run once per entry; _previousSelectable may be null for
    /// the first entry.
    /// </summary>
    public void Init(Data_QuestItem _item, UI_InputSelectable _previousSelectable)
    {
        _expandedViewRectImage = _expandedViewRect.GetComponent<Image>();

        _quest = _item;
        name = "QuestItem: " + _item.ItemName;

        // Grab all of the UI stuff and assign it
        _titleMain.text = Localizer.instance.GetTranslatedKey(_item.ItemName, FontType.KOMTXTB, ref _titleMain);

        _titleMain.color = _item.TextColorUnselected;
        _backgroundImage.sprite = _item.BackgroundSpriteUnselected;

        _selectedSprite = _item.BackgroundSpriteSelected;
        _unselectedSprite = _item.BackgroundSpriteUnselected;

        _textColorSelected = _item.TextColorSelected;
        _textColorUnselected = _item.TextColorUnselected;
        _expandedViewRectImage.color = _item.BackgroundInsideColor;

        // Links this entry below the previous one in both directions, so entries initialised in
        // order form a vertical navigation chain.
        GetComponent<UI_InputSelectable>().Navigation.Up = _previousSelectable;

        if (_previousSelectable != null)
        {
            _previousSelectable.Navigation.Down = GetComponent<UI_InputSelectable>();
        }

        _questDescription.text = Localizer.instance.GetTranslatedKey(_item.Description, FontType.KOMTXTB, ref _questDescription);

        // Both prefabs are read through UI_QuestLineItemDisplay below, so either one must carry
        // that component or a subclass of it.
        GameObject questLineToMake = _quest.QuestSubType == QuestSubTypes.Timed ? _questLineSpot : _questLineItem;

        for (int i = 0; i < _item.QuestRequirements.Length; i++)
        {
            questLineToMake = Instantiate(questLineToMake, _contentRect);
            _spawnedQuestLineItems.Add(questLineToMake.GetComponent<UI_QuestLineItemDisplay>());

            _spawnedQuestLineItems[i].Init(_item.QuestRequirements[i]);
        }

        // Example: 20 + 55 + 30 * 3 requirements = 165 units of fully open height.
        _calculatedHeight = _baseHeightOffset + _descriptionHeightOffset + _counterHeightOffsetEach * _item.QuestRequirements.Length;

        // Nothing here hides the complete label again once it is shown.
        if (_item.QuestState == QuestStates.FullComplete)
        {
            _completeText.gameObject.SetActive(true);
        }
    }
    #region INTERACTION_METHODS

    /// <summary>
    /// Starts the open animation through _openQuestDisplay and pulls fresh AmountCollected values
    /// into each line, so counts are current whenever the entry is hovered.
    /// </summary>
    public override void OnHover()
    {
        _backgroundImage.sprite = _selectedSprite;
        _titleMain.color = _textColorSelected;
        ToggleUnlockGraphic(false);

        _openQuestDisplay = true;

        for (int i = 0; i < _spawnedQuestLineItems.Count; i++)
        {
            _spawnedQuestLineItems[i].UpdateDisplay(_quest.QuestRequirements[i].AmountCollected);
        }
    }

    /// <summary>
    /// Only clears the flag; Update then plays the close curves from the matching point.
    /// </summary>
    public override void OnUnhover()
    {
        _backgroundImage.sprite = _unselectedSprite;
        _titleMain.color = _textColorUnselected;

        _openQuestDisplay = false;
    }
    #endregion

    #region UPDATE_METHODS
    /// <summary>
    /// Runs on unscaled time, so the panel animates even when Time.timeScale is zero.
    /// </summary>
    protected void Update()
    {
        float _time = 0f;

        float _width = _openAnimationWidthCurve.Evaluate(_time);
        float _height = _openAnimationHeightCurve.Evaluate(_time);

        if (_openQuestDisplay)
        {
            _openAnimationTimer = Mathf.Min(_openAnimationTimer + Time.unscaledDeltaTime, _openAnimationTime);
            _time = _openAnimationTimer / _openAnimationTime;

            // Example: open time 0.5 and timer 0.2 give _time 0.4; with close time 0.25 the close
            // timer becomes 0.1. Once fully open it resets to 0, so closing starts at the
            // beginning of the close curves.
            _closeAnimationTimer = _time == 1 ? 0 : _closeAnimationTime * _time;

            _width = _openAnimationWidthCurve.Evaluate(_time);
            _height = _openAnimationHeightCurve.Evaluate(_time);
        }
        else
        {
            _closeAnimationTimer = Mathf.Min(_closeAnimationTimer + Time.unscaledDeltaTime, _closeAnimationTime);
            _time = _closeAnimationTimer / _closeAnimationTime;

            // Mirrors the open branch: the open timer tracks the close fraction and resets to 0
            // once fully closed, so the next hover opens from the start.
            _openAnimationTimer = _time == 1 ? 0 : _openAnimationTime * _time;

            _width = _closeAnimationWidthCurve.Evaluate(_time);
            _height = _closeAnimationHeightCurve.Evaluate(_time);
        }

        // Example: a width curve value of 0.5 with _targetWidth 375 gives 187.5.
        float _finalWidth = Mathf.Lerp(0, _targetWidth, _width);
        float _finalHeight = Mathf.Lerp(0, _calculatedHeight, _height);

        Vector2 _finalSize = new Vector2(_finalWidth, _finalHeight);

        _expandedViewRect.sizeDelta = _finalSize;

        // Sizes this entry to the summed heights of its first two children, so the entry grows
        // with the expanded panel; the hierarchy needs at least two children with RectTransforms.
        _finalHeight = _rect.GetChild(0).GetComponent<RectTransform>().sizeDelta.y + _rect.GetChild(1).GetComponent<RectTransform>().sizeDelta.y;
        _rect.sizeDelta = new Vector2(_rect.sizeDelta.x, _finalHeight);
    }
    #endregion

    /// <summary>
    /// Caches _rect, which Update needs on every frame, and localizes the complete label the same
    /// way LocalizeStaticTexts does.
    /// </summary>
    protected void Awake()
    {
        _rect = GetComponent<RectTransform>();

        _completeText.text = Localizer.instance.GetTranslatedKey(_completeLabelKey, _completeTextFontType, ref _completeText);

        _expandedViewRectImage = _expandedViewRect.GetComponent<Image>();
    }

    #region EDITOR_ONLY

    /// <summary>
    /// Inspector button that replays the open animation from its start.
    /// </summary>
    [Button("Do Animation")]
    public void DoAnimation()
    {
        _openAnimationTimer = 0f;
        _openQuestDisplay = true;
    }
    #endregion
}
