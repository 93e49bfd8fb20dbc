/*
 * Drives one row of an in-game store list. It fills the name, price and description from a
 * Data_Item, links itself into vertical navigation below the previous row, and swaps colours,
 * background and image when hovered. Select steps a small dialog state machine: closed, then the
 * buy prompt, then a use-now prompt for move-type items, then closed. Coroutines time the LerpTool
 * animations and the visibility of the yes/no buttons. The _buyItOpen, _useNowOpen and _animating
 * flags are shared by every coroutine, and callers read them through DialogOpen and Animating.
 * Init has to run before OnRelocalize, ToggleHover or Select, because those read _item.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using NaughtyAttributes;
using DG.Tweening;

public class UI_StoreItemDisplayV2 : MonoBehaviour 
{
        #region Variables

        // Inspector        
        [SerializeField] Color _textColorSelected = default;
        [SerializeField] Color _textColorUnselected = default;

        /// <summary>
        /// The overlay is toggled by ToggleAlreadyPurchased except at start; the checkmark is
        /// handled separately there.
        /// </summary>
        [SerializeField] GameObject _alreadyPurchasedOverlay = default;
        [SerializeField] GameObject _alreadyPurchasedCheckmark = default;

        [SerializeField] Color _alreadyPurchasedItemColor = default;
        
        [SerializeField] GameObject _selectedBackground = default;
        [SerializeField] GameObject _dialogObject = default;
        
        /// <summary>
        /// ToggleHover moves the item image between these two anchored positions, but only for
        /// items that are not Data_MovesItem.
        /// </summary>
        [SerializeField] Vector3 _itemPositionOnHover = default;
        [SerializeField] Vector3 _itemPositionNoHover = default;

        [SerializeField] TextMeshProUGUI _itemName = default;
        [SerializeField] TextMeshProUGUI _itemDescription = default;
        [SerializeField] TextMeshProUGUI _itemPrice = default;
        
        [SerializeField] Image _itemImage = default;

        [SerializeField] RectTransform _chaChingSpawnPosition = default;

        /// <summary>
        /// Played by CoDoBuyAlreadyOwn when an owned item is chosen again.
        /// </summary>
        [SerializeField] LerpTool _alreadyOwnedNoBuyLerp = default;

        [BoxGroup("Dialog"), SerializeField] LerpTool _selectionDialogIntro = default;
        [BoxGroup("Dialog"), SerializeField] LerpTool _selectionDialogOutro = default;
        [BoxGroup("Dialog"), SerializeField] LerpTool _selectionDialogAButtonSelected = default;
        [BoxGroup("Dialog"), SerializeField] LerpTool _selectionDialogBButtonSelected = default;
        [BoxGroup("Dialog"), SerializeField] LerpTool _selectionDialogNotEnough = default;
        [BoxGroup("Dialog"), SerializeField] Image _selectDialogBackgroundNormal = default;
        [BoxGroup("Dialog"), SerializeField] Image _selectDialogBackgroundNotEnough = default;
        [BoxGroup("Dialog"), SerializeField] TextMeshProUGUI _dialogText = default;
        /// <summary>
        /// Index 1 is treated specially by ToggleButtons: it is hidden for sauna items while the
        /// use-now prompt is open.
        /// </summary>
        [BoxGroup("Dialog"), SerializeField] GameObject[] _yesAndNoButtons = default;

        [BoxGroup("Dialog"), SerializeField] ButtonPromptText _buttonPrompt = default;
        [BoxGroup("Dialog"), SerializeField] TextMeshProUGUI _yesButtonText = default;
        [BoxGroup("Dialog"), SerializeField] TextMeshProUGUI _noButtonText = default;
        [BoxGroup("Dialog"), SerializeField] string _buyItLocKey = default;
        [BoxGroup("Dialog"), SerializeField] string _useNowLocKey = default;
        [BoxGroup("Dialog"), SerializeField] string _yesLocKey = default;
        [BoxGroup("Dialog"), SerializeField] string _noLocKey = default;

        /// <summary>
        /// Used only for Data_MovesItem rows in OnRelocalize. The x of the background position is
        /// also copied onto the already-purchased overlay.
        /// </summary>
        [BoxGroup("Dojo Display"), SerializeField] Vector3 _dojoItemDescriptionPosition = default;
        
        [BoxGroup("Dojo Display"), SerializeField] Vector3 _dojoHolderBackgroundPosition = default;

        // Script References
        UI_InputSelectable _inputSelectable = default;
        public UI_InputSelectable InputSelectable => _inputSelectable;

        // Privates
        Data_Item _item = default;

        bool _animating = default;
        /// <summary>
        /// Counts the intro and outro LerpTools while they play, which DialogOpen does not. A
        /// caller can see Animating true while DialogOpen is false.
        /// </summary>
        public bool Animating => (_selectionDialogIntro.IsPlaying || _selectionDialogOutro.IsPlaying || _animating);
        
        bool _buyItOpen = default;
        public bool DialogOpen => (BuyItOpen || UseNowOpen || _animating);
        public bool BuyItOpen => _buyItOpen;

        bool _useNowOpen = default;
        public bool UseNowOpen => _useNowOpen;

        public Data_Item Item => _item;

        Canvas _canvas = default;

        public Vector3 ChaChingSpawnPosition => _chaChingSpawnPosition.anchoredPosition;
        #endregion

        #region Functions
            /// <summary>
            /// With _atStart true only the checkmark is touched. The checkmark can only be switched
            /// on here: once it is active the check skips it, so a later call with false leaves it
            /// visible.
            /// </summary>
            public void ToggleAlreadyPurchased(bool _on, bool _atStart = false) {
                if (!_atStart) {
                    _alreadyPurchasedOverlay.SetActive(_on);
                    _itemImage.color = _on ? _alreadyPurchasedItemColor : Color.white;
                }
                if (!_alreadyPurchasedCheckmark.activeSelf) {
                    _alreadyPurchasedCheckmark.SetActive(_on);
                }
            }

            /// <summary>
            /// On dojo rows, sorting is overridden only for order 1. For example, order 2 turns
            /// overrideSorting off. The layer is set by both name and ID.
            /// </summary>
            public void SetSortingOrder(int _order, bool _isDojo) {
                if (_isDojo) {
                    _canvas.overrideSorting = (_order == 1);
                }
                
                _canvas.sortingLayerName = "UI_Foreground";
                _canvas.sortingLayerID = SortingLayer.NameToID("UI_Foreground");
                _canvas.sortingOrder = _order;
            }

            /// <summary>
            /// A null item returns at once, so the row keeps any earlier item and navigation links.
            /// </summary>
            public void Init(Data_Item _item, UI_InputSelectable _prevSelectable, bool _isFirst = true) {
                
                if (_item == null) {
                    return;
                }

                this._item = _item;

                if (_inputSelectable == null) {
                    _inputSelectable = GetComponent<UI_InputSelectable>();
                }

                name = "StoreItem" + _item.ItemName;

                // Move items show no sprite at all. ToggleHover also leaves their image alone.
                if (_item is Data_MovesItem) {
                    _itemImage.enabled = false;
                } else {
                    _itemImage.sprite = _item.Sprite;
                }

                // The first row gets a null prevSelectable, so its Up link is cleared and no row
                // is linked to it.
                _inputSelectable.Navigation.Up = _prevSelectable;

                if (_prevSelectable != null) {
                    _prevSelectable.Navigation.Down = _inputSelectable;
                }

                // Move rows after the first start in the unhovered look. The first row keeps
                // whatever state the prefab has.
                if (_item is Data_MovesItem && !_isFirst) {

                    _selectedBackground.SetActive(false);
                    
                    _dialogObject.SetActive(false);

                    _itemName.color = _textColorUnselected;
                    _itemDescription.color = _textColorUnselected;
                    _itemPrice.color = _textColorUnselected;
                }
                
                OnRelocalize();

            }
            
            /// <summary>
            /// Rebuilds all visible text from _item in the current language. It can be called again
            /// after a language change.
            /// </summary>
            public void OnRelocalize() {
            
                _itemName.text = Localizer.instance.GetTranslatedKey(_item.ItemName, FontType.KOMTITA, ref _itemName);

                // The whole-number price gets a fixed suffix; a price of 25 becomes "$25.00".
                _itemPrice.text = "$" + _item.ItemPrice.ToString() + ".00";

                _buttonPrompt.Show(_yesButtonText, new ButtonPrompt[] {new ButtonPrompt(PromptType.Accept, Localizer.instance.GetTranslatedKey(_yesLocKey, FontType.KOMTITA_BlackOutline, ref _yesButtonText))});
                _buttonPrompt.Show(_noButtonText, new ButtonPrompt[] {new ButtonPrompt(PromptType.Cancel, Localizer.instance.GetTranslatedKey(_noLocKey, FontType.KOMTITA_BlackOutline, ref _noButtonText))});
                
                if (_item is Data_MovesItem) {
                    _itemDescription.rectTransform.anchoredPosition = _dojoItemDescriptionPosition;
                    // The text is the translated label plus a space and the level, for example the
                    // label followed by " 3".
                    _itemDescription.text = Localizer.instance.GetTranslatedKey("STORE_UNLOCKED_AT_LEVEL", FontType.KOMTXTB, ref _itemDescription) + " " + (_item as Data_MovesItem).AvailableInStoreLevel;
                    _selectedBackground.GetComponent<RectTransform>().anchoredPosition = _dojoHolderBackgroundPosition;
                    // anchoredPosition is a Vector2 that is widened to Vector3 and assigned back.
                    // Only x changes, so the overlay keeps its height.
                    var _vec = (Vector3)_alreadyPurchasedOverlay.GetComponent<RectTransform>().anchoredPosition;
                    _vec.x = _dojoHolderBackgroundPosition.x;
                    _alreadyPurchasedOverlay.GetComponent<RectTransform>().anchoredPosition = _vec;
                } else {
                    // Inventory items reveal their description once anyone has consumed them.
                    // Other items reveal it once the player has seen them. Until then the text is
                    // "???".
                    var _hasItemBeenConsumed = PlayerGlobalInventory.instance.HasAnyoneConsumedThis(_item);
                    if (_item is Data_InventoryItem) {
                        _itemDescription.text = (_hasItemBeenConsumed == true) ? Localizer.instance.GetTranslatedKey(_item.ItemDescription, FontType.KOMTITA, ref _itemDescription) : "???";   
                    } else {
                        _hasItemBeenConsumed = PlayerGlobalInventory.instance.HaveYouSeenThis(_item);
                        _itemDescription.text = (_hasItemBeenConsumed == true) ? Localizer.instance.GetTranslatedKey(_item.ItemDescription, FontType.KOMTITA, ref _itemDescription) : "???";  
                    }

                    // Any item whose English name contains "book" (case-insensitive) always shows
                    // its description, overriding the "???" above.
                    if (_item.ItemNameEnglish.ToLower().Contains("book")) {
                        _itemDescription.text = Localizer.instance.GetTranslatedKey(_item.ItemDescription, FontType.KOMTITA, ref _itemDescription);
                    }
                }
            }

        #endregion

        #region Logic

            /// <summary>
            /// Hover also shows _dialogObject, which is why Init hides it on non-first move rows.
            /// </summary>
            public void ToggleHover(bool _hovering) {
                
                _itemName.color = _hovering ? _textColorSelected : _textColorUnselected;
                _itemDescription.color = _hovering ? _textColorSelected : _textColorUnselected;
                _itemPrice.color = _hovering ? _textColorSelected : _textColorUnselected;

                _selectedBackground.SetActive(_hovering);
                _dialogObject.SetActive(_hovering);

                if (!(_item is Data_MovesItem)) {
                    _itemImage.enabled = _hovering;
                    _itemImage.rectTransform.anchoredPosition = _hovering ? _itemPositionOnHover : _itemPositionNoHover;
                    _itemImage.GetComponent<Shadow>().enabled = _hovering;
                }

                // Leaving a row hides the overlay and resets the image colour to white. A
                // checkmark that is already on stays on.
                if (_hovering == false) {
                    ToggleAlreadyPurchased(false, false);
                }
            }

            /// <summary>
            /// Each call advances the dialog by one step according to the open flags. Select does
            /// not check Animating, so callers have to gate repeated presses themselves.
            /// </summary>
            public void Select(bool _byA = true) {

                _buttonPrompt.Show(_yesButtonText, new ButtonPrompt[] {new ButtonPrompt(PromptType.Accept, Localizer.instance.GetTranslatedKey(_yesLocKey, FontType.KOMTITA_BlackOutline, ref _yesButtonText))});
                _buttonPrompt.Show(_noButtonText, new ButtonPrompt[] {new ButtonPrompt(PromptType.Cancel, Localizer.instance.GetTranslatedKey(_noLocKey, FontType.KOMTITA_BlackOutline, ref _noButtonText))});
                
                // Closed state: opens the buy prompt with the normal background and black text.
                if (!_buyItOpen && !_useNowOpen) {
                    
                    _dialogObject.SetActive(true);
                    _selectDialogBackgroundNormal.enabled = true;
                    _selectDialogBackgroundNotEnough.enabled = false;
                    _dialogText.color = Color.black;

                    _selectionDialogIntro.Begin();
                    _dialogText.text = Localizer.instance.GetTranslatedKey(_buyItLocKey, FontType.KOMTITA, ref _dialogText);
                    // Hides the yes/no buttons for 0.4 seconds while the intro plays.
                    StartCoroutine(CoWaitToShowButtons());
           
                    _buyItOpen = true;

                    // Reset left/right buttons

                    _selectionDialogAButtonSelected.End();
                    _selectionDialogBButtonSelected.End();

                } else if (_buyItOpen) {

                    _selectionDialogAButtonSelected.Begin();

                    // Move items go on to the use-now prompt. The flags flip at once while
                    // CoTransitionToUseNow swaps the text over about 0.82 seconds.
                    if (_item.ItemType == InventoryItemTypes.Move) {
                        StartCoroutine(CoTransitionToUseNow());
                        
                        _buyItOpen = false;
                        _useNowOpen = true;

                    } else {
                        CloseDialog();
                    }

                } else if (_useNowOpen) {
                    // The use-now prompt closes with the A or B animation, depending on _byA.
                    CloseDialog(_byA);
                }
            }

            /// <summary>
            /// The open flags stay set until CoWaitToMarkClosed finishes about 0.365 seconds later,
            /// so DialogOpen stays true through the outro.
            /// </summary>
            public void CloseDialog(bool _byA = true) {
                _selectionDialogOutro.Begin();
                StartCoroutine(CoWaitToMarkClosed(_byA));
            }

            public void DoCannotBuyAlreadyOwn() {
                StartCoroutine(CoDoBuyAlreadyOwn());
            }

            public void DoAlreadyOwn() {
                StartCoroutine(CoDoMinorFeedback("STORE_ALREADY_OWN", _buyItLocKey));                
            }

            public void DoNotEnough() {
                StartCoroutine(CoDoMinorFeedback("STORE_NOT_ENOUGH", _buyItLocKey));                
            }

            public void DoNoRoom() {
                StartCoroutine(CoDoMinorFeedback("STORE_NO_ROOM", _useNowLocKey));
            }

            /// <summary>
            /// Keeps Animating true for 0.35 real-time seconds while the already-owned lerp plays.
            /// </summary>
            IEnumerator CoDoBuyAlreadyOwn() {

                _animating = true;

                _alreadyOwnedNoBuyLerp.Begin();

                yield return new WaitForSecondsRealtime(0.35f);
                _animating = false;                
            }

            /// <summary>
            /// Shows the feedback key in white on the not-enough background with the buttons
            /// hidden. After 0.35 seconds it either closes the dialog or restores the _returnKey
            /// prompt.
            /// </summary>
            IEnumerator CoDoMinorFeedback(string _key, string _returnKey) {
                _animating = true;

                ToggleButtons(false);
                _selectionDialogNotEnough.Begin();

                _selectDialogBackgroundNormal.enabled = false;
                _selectDialogBackgroundNotEnough.enabled = true;
                _dialogText.text = Localizer.instance.GetTranslatedKey(_key, FontType.KOMTITA, ref _dialogText);
                _dialogText.color = Color.white;

                yield return new WaitForSecondsRealtime(0.35f);

                 // The no-room path exits without clearing _animating here; CoWaitToMarkClosed
                 // clears it at the end of its own delay.
                 if (_key.Equals("STORE_NO_ROOM")) {
                    CloseDialog();
                    yield break;
                } else {
                    ToggleButtons(true);

                    _selectDialogBackgroundNormal.enabled = true;
                    _selectDialogBackgroundNotEnough.enabled = false;
                    _dialogText.text = Localizer.instance.GetTranslatedKey(_returnKey, FontType.KOMTITA, ref _dialogText);
                    _dialogText.color = Color.black;
                }

                _animating = false;

            }

            /// <summary>
            /// For sauna items in use-now, the loop hides index 1 and stops, so index 0 follows
            /// _enabled and any later entries are left untouched. With two buttons and true, the
            /// result is yes shown and no hidden.
            /// </summary>
            void ToggleButtons(bool _enabled) {

                for (int i = 0; i < _yesAndNoButtons.Length; i ++) {

                    if (_item.name.ToLower().Contains("sauna") && _useNowOpen && i == 1) {
                        _yesAndNoButtons[i].SetActive(false);
                        break;
                    }
                    
                    _yesAndNoButtons[i].SetActive(_enabled);
                }
            }

            /// <summary>
            /// The steps add up to 0.05 + 0.075 + 0.245 + 0.45 = 0.82 seconds. The text changes
            /// only after the outro has had time to hide the old prompt.
            /// </summary>
            IEnumerator CoTransitionToUseNow() {

                _animating = true;

                // The WaitForSecondsRealtime waits ignore Time.timeScale, so the dialog still
                // animates while the game is paused.
                yield return new WaitForSecondsRealtime(0.05f);

                _selectionDialogOutro.Begin();

                yield return new WaitForSecondsRealtime(0.075f);

                ToggleButtons(false);
                
                yield return new WaitForSecondsRealtime(0.245f);

                _dialogText.text = Localizer.instance.GetTranslatedKey(_useNowLocKey, FontType.KOMTITA, ref _dialogText);

                _selectionDialogIntro.Begin();

                yield return new WaitForSecondsRealtime(0.45f);

                _animating = false;
                ToggleButtons(true);
            }

            /// <summary>
            /// The closed state is reached after 0.075 + 0.29 = 0.365 seconds. Buttons hide once
            /// the press animation has started.
            /// </summary>
            IEnumerator CoWaitToMarkClosed(bool _byA) {

                _animating = true;

                if (_byA) {
                    _selectionDialogAButtonSelected.Begin();
                } else {
                    _selectionDialogBButtonSelected.Begin();
                }

                yield return new WaitForSecondsRealtime(0.075f);

                ToggleButtons(false);

                yield return new WaitForSecondsRealtime(0.29f);

                _animating = false;
                _buyItOpen = false;
                _useNowOpen = false;
            }

            /// <summary>
            /// Sets Animating and hides the yes/no buttons until the intro has had 0.4 seconds to
            /// play, then shows them.
            /// </summary>
            IEnumerator CoWaitToShowButtons() {
                _animating = true;

                ToggleButtons(false);

                yield return new WaitForSecondsRealtime(0.4f);

                _animating = false;

                ToggleButtons(true);
            }
        #endregion
}
