/*
 * Shows one quest as a collapsed row. Init stores the quest, links navigation up to the previous
 * row and localizes the quest name and location. OnHover swaps the background sprite, while
 * ToggleUnlockGraphic and MarkComplete switch the unlock icon and checkmark.
 */
using UnityEngine;
using NaughtyAttributes;
using TMPro;
using UnityEngine.UI;

public class UI_QuestItemDisplayV2 : MonoBehaviour
{
    public UI_InputSelectable InputSelectable;

    [BoxGroup("Collapsed View")]
    [SerializeField]
    protected Image _collapsedBackgroundImage;

    [BoxGroup("Collapsed View")]
    [SerializeField]
    protected TextMeshProUGUI _collapsedQuestNameText;

    [BoxGroup("Collapsed View")]
    [SerializeField]
    protected TextMeshProUGUI _collapsedQuestLocationText;

    [BoxGroup("Collapsed View")]
    [SerializeField]
    protected GameObject _collapsedUnlockIcon;

    [BoxGroup("Collapsed View")]
    [SerializeField]
    protected GameObject _collapsedQuestCheckmark;

    [BoxGroup("Collapsed View")]
    [SerializeField]
    private Sprite _backgroundSelected;

    [BoxGroup("Collapsed View")]
    [SerializeField]
    private Sprite _backgroundNonselected;

    private bool _selected;
    private Data_QuestItem _quest;

    #region PROPERTIES

    public bool Selected { get { return _selected; } }
    public Data_QuestItem Quest { get { return _quest; } }
    #endregion

    #region INITIALIZATION

    /// <summary>
    /// Only sets this row's Up link; the previous row's Down link is left to the caller.
    /// </summary>
    public void Init(Data_QuestItem _item, UI_InputSelectable _previous)
    {
        _quest = _item;
        InputSelectable.Navigation.Up = _previous;

        _collapsedQuestNameText.text = Localizer.instance.GetTranslatedKey(_item.ItemName, FontType.OdinRounded, ref _collapsedQuestNameText);
        _collapsedQuestLocationText.text = Localizer.instance.GetTranslatedKey(_item.Locattion, FontType.OdinRounded, ref _collapsedQuestLocationText);
    }
    #endregion

    public void OnHover(bool _hovering)
    {
        //Toggle Background
        _collapsedBackgroundImage.sprite = _hovering ? _backgroundSelected : _backgroundNonselected;
        // Resizes the image to the new sprite's native size, so the selected and non-selected
        // sprites may differ in size.
        _collapsedBackgroundImage.SetNativeSize();
    }
    public void ToggleUnlockGraphic(bool _unlocked)
    {
        _collapsedUnlockIcon.SetActive(_unlocked);
    }
    public void MarkComplete()
    {
        // Nothing here turns the checkmark off again, so a reused row keeps it.
        _collapsedQuestCheckmark.SetActive(true);
    }
}
