/*
 * Drives one store entry: it shows an item's sprite, localized name, description and price,
 * highlights itself when hovered, and runs a yes/no purchase prompt whose choice is read back
 * through CheckDialogSelection. Init must run first, since it stores the item that OnRelocalize
 * and ChangeOption read, and it links this entry below the previous one for keyboard or pad
 * navigation. Each frame Update eases the entry's height between its Awake-time size and that size
 * plus a set amount, following the opened flag, and plays the horizontal shake that Shake starts.
 */
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_StoreItemDisplay : MonoBehaviour
{
  [BoxGroup("Store Item References")]
  [SerializeField]
  private Image _itemImage;
  [BoxGroup("Store Item References")]
  [SerializeField]
  private TextMeshProUGUI _itemName;
  [BoxGroup("Store Item References")]
  [SerializeField]
  private TextMeshProUGUI _itemPrice;
  [BoxGroup("Store Item References")]
  [SerializeField]
  private TextMeshProUGUI _itemDescription;
  [BoxGroup("Store Item References")]
  [SerializeField]
  private GameObject _soldOutObject;
  [BoxGroup("Store Item References")]
  [SerializeField]
  private GameObject _purchaseDialog;
  [BoxGroup("Purchase Dialog Options")]
  [SerializeField]
  private Image _yesBackground;
  [BoxGroup("Purchase Dialog Options")]
  [SerializeField]
  private Image _noBackground;
  [BoxGroup("Purchase Dialog Options")]
  [SerializeField]
  private TextMeshProUGUI _yesText;
  [BoxGroup("Purchase Dialog Options")]
  [SerializeField]
  private TextMeshProUGUI _noText;
  [BoxGroup("Purchase Dialog Options")]
  [SerializeField]
  private TextMeshProUGUI _purchaseText;
  [BoxGroup("Purchase Dialog Options")]
  [SerializeField]
  private float _nonUseableYesX;
  [BoxGroup("Purchase Dialog Options")]
  [SerializeField]
  private Color _dialogUnselectedTextColor;
  [BoxGroup("Dropdown Transition")]
  [SerializeField]
  private float _transitionHeightAdd;
  [BoxGroup("Dropdown Transition")]
  [SerializeField]
  private float _transitionTime;
  [BoxGroup("Dropdown Transition")]
  [SerializeField]
  private AnimationCurve _transitionCurve;
  [BoxGroup("Display Misc.")]
  [SerializeField]
  private Material _selectedMaterial;
  [BoxGroup("Display Misc.")]
  [SerializeField]
  private Material _unselectedMaterial;
  [BoxGroup("Display Misc.")]
  [SerializeField]
  private RectTransform _chaChingSpawnPosition;
  [BoxGroup("No Money Animation")]
  [SerializeField]
  private RectTransform _noMoneyAnimationHolder;
  [BoxGroup("No Money Animation")]
  [SerializeField]
  private float _noMoneyAnimationTime;
  [BoxGroup("No Money Animation")]
  [SerializeField]
  private float _noMoneyAnimationFactor;
  [BoxGroup("No Money Animation")]
  [SerializeField]
  private AnimationCurve _noMoneyAnimationCurve;
  [Header("Keys")]
  [SerializeField]
  private string _purchaseKey;
  [SerializeField]
  private string _consumeKey;
  [SerializeField]
  private string _yesKey;
  [SerializeField]
  private string _noKey;
  [SerializeField]
  private string _nowKey;
  [SerializeField]
  private string _laterKey;
  protected UI_InputSelectable _inputSelectable;
  protected RectTransform _rectTransform;
  private bool _opened;
  /// <summary>
  /// On means the Yes/Now option is highlighted and Off the No/Later one; only ChangeOption changes
  /// it, and only for Useable items.
  /// </summary>
  protected OnOff _selectionState;
  protected float _startTransitionSize;
  /// <summary>
  /// Seconds into the open transition, kept between 0 and _transitionTime by Update.
  /// </summary>
  protected float _transitionEval;
  protected float _noMoneyAnimationTimer;
  protected bool _canDoNoMoneyAnimation;
  protected Vector3 _noMoneyAnimationStartPosition;
  protected Data_Item _item;

  public UI_InputSelectable InputSelectable => this._inputSelectable;

  public bool Opened => this._opened;

  public Vector3 ChaChingSpawnPosition => this._chaChingSpawnPosition.position;

  public Data_Item Item => this._item;

  public void Shake()
  {
    this._canDoNoMoneyAnimation = true;
    this._noMoneyAnimationTimer = 0.0f;
    // The rest position is captured only while the stored value is still zero, so later shakes
    // restart from the first recorded spot rather than from wherever a running shake left the
    // holder.
    if (this._noMoneyAnimationStartPosition == Vector3.zero)
      this._noMoneyAnimationStartPosition = (Vector3) this._noMoneyAnimationHolder.anchoredPosition;
    this._noMoneyAnimationHolder.anchoredPosition = (Vector2) this._noMoneyAnimationStartPosition;
  }

  public void UpdateDisplay()
  {
  }

  public void ToggleItemDialog(bool _open)
  {
    this._opened = _open;
    // Closing only clears the flag; Update then shrinks the entry back over the same transition.
    if (!_open)
      return;
    print("HEY OPEN THE ITEM PURCHASE DIALOG STUPID");
  }

  public OnOff CheckDialogSelection() => this._selectionState;

  public void MarkSoldOut()
  {
    this._soldOutObject.SetActive(true);
    this._purchaseDialog.SetActive(false);
  }

  public void Init(Data_Item _item, UI_InputSelectable _prevSelectable)
  {
    // A null item leaves the entry untouched, and OnRelocalize reads _item without a check, so it
    // needs an earlier successful Init.
    if (_item == null)
      return;
    this._item = _item;
    if (this._inputSelectable == null)
      this._inputSelectable = this.GetComponent<UI_InputSelectable>();
    this.name = "StoreItem: " + _item.ItemName;
    this._itemImage.sprite = _item.Sprite;
    // Builds a linked vertical chain: this entry's Up points at the previous one and, when there
    // is one, the previous entry's Down points back here, so the first entry has no Up.
    this._inputSelectable.Navigation.Up = _prevSelectable;
    if ((Object) _prevSelectable != (Object) null)
      _prevSelectable.Navigation.Down = this._inputSelectable;
    this.OnRelocalize();
  }

  public void OnRelocalize()
  {
    string aText = "null";
    // A description key containing "null" marks an item with no description and ends as a single
    // space; items the player has not seen yet show "???" instead of their text.
    if (!this._item.ItemDescription.Contains("null"))
      aText = PlayerGlobalInventory.instance.HaveYouSeenThis(this._item) ? Singleton<Localizer>.instance.GetTranslatedKey(this._item.ItemDescription, FontType.KOMTXTB, ref this._itemDescription) : "???";
    if (aText.Equals("null"))
      aText = " ";
    this._itemDescription.text = aText;
    this._itemName.text = Singleton<Localizer>.instance.GetTranslatedKey(this._item.ItemName, FontType.KOMTXTB, ref this._itemName);
    this._itemPrice.text = "$" + this._item.ItemPrice;
    // Non-Useable items get a single confirm button: No is hidden and Yes slides to
    // _nonUseableYesX keeping its y, labelled with the yes/no/purchase keys; Useable items keep
    // both buttons, labelled with the now/later/consume keys.
    if (this._item.ItemType != InventoryItemTypes.Useable)
    {
      this._noBackground.gameObject.SetActive(false);
      ((Component) this._yesBackground).GetComponent<RectTransform>().localPosition = new Vector3(this._nonUseableYesX, ((Component) this._yesBackground).GetComponent<RectTransform>().localPosition.y, 0.0f);
      this._yesText.text = Singleton<Localizer>.instance.GetTranslatedKey(this._yesKey, FontType.KOMTXTB, ref this._yesText);
      this._noText.text = Singleton<Localizer>.instance.GetTranslatedKey(this._noKey, FontType.KOMTXTB, ref this._noText);
      this._purchaseText.text = Singleton<Localizer>.instance.GetTranslatedKey(this._purchaseKey, FontType.KOMTXTB, ref this._purchaseText) + "?";
    }
    else
    {
      this._yesText.text = Singleton<Localizer>.instance.GetTranslatedKey(this._nowKey, FontType.KOMTXTB, ref this._yesText);
      this._noText.text = Singleton<Localizer>.instance.GetTranslatedKey(this._laterKey, FontType.KOMTXTB, ref this._noText);
      this._purchaseText.text = Singleton<Localizer>.instance.GetTranslatedKey(this._consumeKey, FontType.KOMTXTB, ref this._purchaseText) + "?";
    }
  }

  /// <summary>
  /// Text colours come from the colour of the matching material, so both materials' colours decide
  /// how the name and price read in each state.
  /// </summary>
  public void SetDisplayMaterial(bool _hovered)
  {
    ((Graphic) this._itemImage).material = _hovered ? this._selectedMaterial : this._unselectedMaterial;
    ((Graphic) this._itemName).color = _hovered ? this._selectedMaterial.color : this._unselectedMaterial.color;
    ((Graphic) this._itemPrice).color = _hovered ? this._selectedMaterial.color : this._unselectedMaterial.color;
  }

  public bool ChangeOption(Vector2 _dir)
  {
    bool flag = false;
    // Only Useable items have two options to move between; for any other item the call changes
    // nothing and returns false.
    if (this._item.ItemType == InventoryItemTypes.Useable)
    {
      int num = 0;
      // Direction is compared exactly, so diagonal or scaled vectors count as no move. For
      // example, Vector2.left while Off selects On and highlights Yes.
      if (_dir == Vector2.left)
        num = -1;
      else if (_dir == Vector2.right)
        num = 1;
      if (num == -1 && this._selectionState == OnOff.Off)
      {
        this._selectionState = OnOff.On;
        ((Behaviour) this._yesBackground).enabled = true;
        ((Graphic) this._yesText).color = Color.white;
        ((Behaviour) this._noBackground).enabled = false;
        ((Graphic) this._noText).color = this._dialogUnselectedTextColor;
      }
      else if (num == 1 && this._selectionState == OnOff.On)
      {
        this._selectionState = OnOff.Off;
        ((Behaviour) this._yesBackground).enabled = false;
        ((Graphic) this._yesText).color = this._dialogUnselectedTextColor;
        ((Behaviour) this._noBackground).enabled = true;
        ((Graphic) this._noText).color = Color.white;
      }
      // Returns true for any left or right press, even when the option was already at that end:
      // left while On changes nothing but still returns true.
      if (num != 0)
        flag = true;
    }
    this.UpdateDisplay();
    return flag;
  }

  public void Update()
  {
    // Unscaled time keeps the transition moving while Time.timeScale is zero. Example: with
    // _transitionTime 0.25, _transitionHeightAdd 100 and a linear curve, 0.125 s after opening the
    // height is the start size plus 50; closing runs the same path backwards.
    this._transitionEval += this._opened ? Time.unscaledDeltaTime : -Time.unscaledDeltaTime;
    this._transitionEval = Mathf.Clamp(this._transitionEval, 0.0f, this._transitionTime);
    float num = this._transitionHeightAdd * this._transitionCurve.Evaluate(this._transitionEval / this._transitionTime) + this._startTransitionSize;
    this._rectTransform.sizeDelta = new Vector2(this._rectTransform.sizeDelta.x, num);
    if (!this._canDoNoMoneyAnimation)
      return;
    this._noMoneyAnimationTimer += Time.unscaledDeltaTime;
    float time = this._noMoneyAnimationTimer / this._noMoneyAnimationTime;
    // Each frame adds the curve value times _noMoneyAnimationFactor to the current x, so the
    // offset accumulates rather than being set from the start position; y is forced to 0.
    this._noMoneyAnimationHolder.anchoredPosition = new Vector2(this._noMoneyAnimationHolder.anchoredPosition.x + this._noMoneyAnimationCurve.Evaluate(time) * this._noMoneyAnimationFactor, 0.0f);
    // Once the timer reaches _noMoneyAnimationTime the shake stops and the holder snaps back to
    // its rest position.
    if ((double) time < 1.0)
      return;
    this._canDoNoMoneyAnimation = false;
    this._noMoneyAnimationHolder.anchoredPosition = (Vector2) this._noMoneyAnimationStartPosition;
  }

  protected void Awake()
  {
    this._inputSelectable = this.GetComponent<UI_InputSelectable>();
    this._rectTransform = this.GetComponent<RectTransform>();
    // Caches the closed height before Update first resizes the entry; Update adds the transition
    // amount on top of it.
    this._startTransitionSize = this._rectTransform.sizeDelta.y;
  }
}
