/*
 * Runs an in-game shop screen: a fade into the store, a staged intro, per-player browsing and
 * buying, and a fade back to play. ShowStore starts a fade to black, and its completion callback
 * OnGotoStore builds the art and the item rows. The fade back to clear then triggers
 * OnFadeToStoreComplete and the CoDoIntro coroutine, which finally sets CurrentPlayerInput so that
 * Update enables the input system. Input callbacks act only for the player in CurrentPlayerInput;
 * backing out passes the turn on in two-player games, and LeaveStore fades out to OnLeaveStore,
 * which hides the screen and restores play. Each transitioner handler unsubscribes itself, and
 * _selectables and _spawnedItems are kept index-aligned for the lookup helpers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using VALLARIA;
using NaughtyAttributes;
using Rewired;
using TMPro;
using DG.Tweening;
using FMODUnity;
using FMOD.Studio;

public class UI_StoreScreen : UI_MenuScreen
{
	[Header("Store Values")]
	public Data_Store StoreDisplayData;

	[BoxGroup("Store Art"), SerializeField]
	private Image _storeBackgroundArt;
	[BoxGroup("Store Art"), SerializeField]
	private Image _storeCounterArt;
	[BoxGroup("Store Art"), SerializeField]
	private Image _npcArt;
	[BoxGroup("Store Art"), SerializeField]
	private Image _player0Art;
	[BoxGroup("Store Art"), SerializeField]
	private Image _player1Art;
	[BoxGroup("Store Art"), SerializeField]
	private Color _nonCurrentPlayerColor;
	
	[BoxGroup("Intro Values"), SerializeField]
	private bool _slideIn;

	[BoxGroup("Intro Values"), SerializeField, ShowIf("_slideIn")]
	private float _introTimeBetweenObjects;
	[BoxGroup("Intro Values"), SerializeField, ShowIf("_slideIn")]
	private float _introTimeToPosition;
	[BoxGroup("Intro Values"), SerializeField, ShowIf("_slideIn")]
	private AnimationCurve _introPositionCurve;
	[BoxGroup("Intro Values"), SerializeField, ShowIf("_slideIn")]
	private RectTransform[] _introObjectOrder;
	/// <summary>
	/// Start offset for the first object in _introObjectOrder; every later object starts from
	/// _introOffsetPositionPlayers, and ResetIntroObjects parks all of them there.
	/// </summary>
	[BoxGroup("Intro Values"), SerializeField, ShowIf("_slideIn")]
	private Vector3 _introOffsetPositionOwner;
	[BoxGroup("Intro Values"), SerializeField, ShowIf("_slideIn")]
	private Vector3 _introOffsetPositionPlayers;

	[BoxGroup("Intro Values"), SerializeField, HideIf("_slideIn")]
	private Image[] _introFadeImages;
	[BoxGroup("Intro Values"), SerializeField, HideIf("_slideIn")]
	private float _introFadeTime;
	[BoxGroup("Intro Values"), SerializeField, HideIf("_slideIn")]
	private Color _introFadeColor = Color.white;
	[BoxGroup("Intro Values"), SerializeField, HideIf("_slideIn")]
	private AnimationCurve _introFadeCurve;

	[BoxGroup("Texts"), SerializeField]
	private TextMeshProUGUI _storeNameText;
	[BoxGroup("Texts"), SerializeField]
	private TextMeshProUGUI _storeTypeText;

	[BoxGroup("Items"), SerializeField]
	private GameObject _storeItemPrefab;
	[BoxGroup("Items"), SerializeField]
	private Transform _contentParent;

	[BoxGroup("Scrollbar"), SerializeField]
	private Scrollbar _scrollbar;
	[BoxGroup("Scrollbar"), SerializeField]
	private float _scrollbarLerpTime;

	[SerializeField] private GameObject _chaChingPrefab;

	private UI_SceneTransitioner _transitioner;
	/// <summary>
	/// Every direct child of this object, cached in Start; whether the first child is active is how
	/// ShowStore tells that the store is already open.
	/// </summary>
	private GameObject[] _children;
	/// <summary>
	/// Rows built for the current list, kept index-aligned with the inherited _selectables so that
	/// a selectable's index finds its row.
	/// </summary>
	private List<UI_StoreItemDisplay> _spawnedItems;
	/// <summary>
	/// Copy of the store data's item array, made by InitStoreArt and read by both list builders.
	/// </summary>
	private Data_Store.StoreDataItem[] _storeItems;
	private UI_InputSystem _storeInputSystem;

	private float _scrollbarLerpEval;
	private float _scrollbarTargetValue;
	private float _scrollbarStartValue;

	/// <summary>
	/// Index of the player allowed to drive the store, or -1 while nobody is (during fades and the
	/// intro); Update disables the input system while it is -1.
	/// </summary>
	public int CurrentPlayerInput = -1;

	/// <summary>
	/// Player who opened the store; copied into CurrentPlayerInput once the intro finishes.
	/// </summary>
	private int _targetPlayerInput = -1;

	/// <summary>
	/// Number of turns the visit allows: 1 in single player, 2 otherwise. _playerShopCount counts
	/// the turns used, and LeaveStore zeroes it.
	/// </summary>
	private int _playerShopTarget;
	private int _playerShopCount;

	// SINGLETON
	private static UI_StoreScreen _instance;
	/// <summary>
	/// Start sets this only when it is empty, but OnEnable overwrites it every time, so the most
	/// recently enabled store is the one returned.
	/// </summary>
	public static UI_StoreScreen Instance { get { return _instance; } }


	// STORE SHIT
	public void ShowStore(int _playerWhoDidIt)
	{
		// if already showing, do not do this
		if (_children[0].activeSelf)
			return;

		// get reference to scene transitioner
		if (_transitioner == null)
		{
			_transitioner = _screenManager.Transitioner;
		}

		// do fade stuff here;
		_targetPlayerInput = _playerWhoDidIt;
		// Input stays locked until the intro coroutine hands control to _targetPlayerInput.
		CurrentPlayerInput = -1;
		_transitioner.FadeToColorForcedBlack();
		// OnGotoStore runs once the screen is fully black and then removes itself from the event.
		_transitioner.OnFadeOutComplete += OnGotoStore;

		_playerShopTarget = GlobalSettings.instance.SinglePlayer ? 1 : 2;
	}

	/// <summary>
	/// Starts the exit fade; the screen is hidden later in OnLeaveStore. Meanwhile input is locked,
	/// the turn counter is cleared for the next visit, every PlayerInput has its debug menu input
	/// reset, and the purchase voice line is stopped immediately and released before the exit line
	/// plays.
	/// </summary>
	public void LeaveStore()
	{
		_transitioner.FadeToColorForcedBlack();
		_transitioner.OnFadeOutComplete += OnLeaveStore;
		CurrentPlayerInput = -1;
		_playerShopCount = 0;
		PlayerInput[] _inputs = GameObject.FindObjectsOfType<PlayerInput>();
		for (int i = 0; i < _inputs.Length; i++)
		{
			_inputs[i].ResetDebugMenuInput();
		}
		_purchaseVO.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
		_purchaseVO.release();
        RCGAudio.instance.PlayOneShot(StoreDisplayData.VOOnExit, Vector3.zero);
	}
	/// <summary>
	/// Calls OnRelocalize on every spawned row; OnPlayerSelected calls this after each purchase.
	/// </summary>
	public void UpdateStoreDisplay()
	{
		for (int i = 0; i < _spawnedItems.Count; i++)
		{
			_spawnedItems[i].OnRelocalize();
		}
	}

	protected void OnLeaveStore()
	{
		for (int i = 0; i < _children.Length; i++)
		{
			_children[i].SetActive(false);
		}
		// Returns the intro objects to their start state so the next visit's intro begins from the
		// offsets or from clear.
		ResetIntroObjects();

		// set the game state back to playing
		GameState.CurrentState = GameStates.Playing;
		// Restores normal game speed. The intro and the scrollbar run on unscaled time, so they
		// keep moving whatever the time scale is while the store is open.
		Time.timeScale = 1;

		_transitioner.OnFadeOutComplete -= OnLeaveStore;
		_transitioner.FadeToColor(Color.clear, -1);
		Singleton<UI_TextMessageManager>.instance.EnableReceiveMessages();
	}

	/// <summary>
	/// Runs under the black screen. It shows the children, reloads the store data, rebuilds the art
	/// and the rows (a regular list, or a dojo list for the opening player), selects the start item
	/// and resets the intro objects, then fades back in. The order matters: InitStoreArt fills
	/// _storeItems, which the list builders read, and those builders assign _startSelectable.
	/// </summary>
	protected void OnGotoStore()
	{
		for (int i = 0; i < _children.Length; i++)
		{
			_children[i].SetActive(true);
		}
		_npcArt.sprite = StoreDisplayData.StoreNPCArt;
		StoreDisplayData.LoadItems();
		InitStoreArt();

		if (StoreDisplayData.StoreType == StoreTypes.Regular)
		{
			InitStoreItemsRegular();
		}
		else
		{
			InitStoreItemsDojo(_targetPlayerInput);
		}

		_screenManager.SetCurrentSelectable(_startSelectable);
		SwitchCurrentPlayerArt(_targetPlayerInput);
		ResetIntroObjects();
		_transitioner.OnFadeOutComplete -= OnGotoStore;
		_transitioner.FadeToColor(Color.clear, -1);
		_transitioner.OnFadeInComplete += OnFadeToStoreComplete;
	}

	/// <summary>
	/// Starts the intro at the first object in _introObjectOrder; the coroutine chains itself to
	/// the later objects.
	/// </summary>
	protected void OnFadeToStoreComplete()
	{
		_transitioner.OnFadeInComplete -= OnFadeToStoreComplete;
		StartCoroutine(CoDoIntro(_introObjectOrder[0], 0));
        RCGAudio.instance.PlayOneShot(StoreDisplayData.VOOnEnter, Vector3.zero);
	}

	/// <summary>
	/// In slide mode, each call moves one object from its offset to the local origin along
	/// _introPositionCurve over _introTimeToPosition seconds of unscaled time. Once
	/// _introTimeBetweenObjects has passed, it starts the next object's coroutine, so the objects
	/// overlap; an inactive next object ends the chain. The call that finds no next object gives
	/// input to the opening player and opens the first row. In fade mode, the images fade linearly
	/// from clear to _introFadeColor.
	/// </summary>
	protected IEnumerator CoDoIntro(RectTransform _rect, int _index)
	{
		float _timer = 0;

		if (_slideIn)
		{
			bool _nextStarted = false;
			while (_timer <= _introTimeToPosition)
			{
				// The first object (index 0) comes in from the owner offset; all the others come
				// in from the players offset.
				Vector3 _offsetPos = _index == 0 ? _introOffsetPositionOwner : _introOffsetPositionPlayers;
				Vector3 _pos = Vector3.Lerp(_offsetPos, Vector3.zero, _introPositionCurve.Evaluate(_timer / _introTimeToPosition));
				_timer += Time.unscaledDeltaTime;
				_rect.localPosition = _pos;
				yield return null;

				// Example: with 0.1 s between objects and 0.5 s to position, object 1 starts about
				// 0.1 s in and object 2 about 0.2 s in, and each finishes about 0.5 s after its
				// own start.
				if (_timer >= _introTimeBetweenObjects && !_nextStarted)
				{
					// next thing
					if (_index < _introObjectOrder.Length - 1)
					{
						_index++;
						_nextStarted = true;
						if (_introObjectOrder[_index].gameObject.activeSelf)
						{
							StartCoroutine(CoDoIntro(_introObjectOrder[_index], _index));
						}
						else
						{
							// Pushing _index past the end makes the check below treat this object
							// as the last one, so the chain stops at the first inactive object.
							_index = _introObjectOrder.Length;
							_nextStarted = false;
						}
					}
					// Reached by the last object in the list, or after an inactive successor;
					// setting _nextStarted keeps this block from running again on later frames.
					if (!_nextStarted && _index >= _introObjectOrder.Length - 1)
					{
						// this is the last elmeent in the list. we are done with intro

						CurrentPlayerInput = _targetPlayerInput;
						ToggleItemDialogs(true, _spawnedItems[0]);
						_nextStarted = true;
					}
				}
			}
		}
		else
		{
			while (_timer <= _introFadeTime)
			{
				Color _color = Color.Lerp(Color.clear, _introFadeColor, _timer / _introFadeTime);
				for(int i = 0; i < _introFadeImages.Length; i++)
				{
					_introFadeImages[i].color = _color;
				}

				yield return null;
				_timer += Time.unscaledDeltaTime;
			}

			// The loop only exits once the timer has passed _introFadeTime. If the list built no
			// rows, the store closes on its own.
			if (_timer >= _introFadeTime)
			{
				if (_spawnedItems.Count > 0)
				{
					CurrentPlayerInput = _targetPlayerInput;
					ToggleItemDialogs(true, _spawnedItems[0]);
				}
				else
				{
					LeaveStore();
				}
			}
		}
	}

	/// <summary>
	/// Puts every slide object at the players offset, including the first one, which CoDoIntro
	/// moves to the owner offset on its first frame. In fade mode it clears the images instead.
	/// </summary>
	protected void ResetIntroObjects()
	{
		if (_slideIn)
		{
			for (int i = 0; i < _introObjectOrder.Length; i++)
			{
				_introObjectOrder[i].localPosition = _introOffsetPositionPlayers;
			}
		}
		else
		{
			for(int i = 0; i < _introFadeImages.Length; i++)
			{
				_introFadeImages[i].color = Color.clear;
			}
		}
	}

	/// <summary>
	/// Uses up one turn and returns the next player, or -1 when all turns are used. Two-player
	/// example: the first back-out makes the count 1 of 2 and returns the other player (0 becomes
	/// 1, anything else becomes 0); the second makes it 2 and returns -1.
	/// </summary>
	protected int CheckNextPlayer()
	{
		_playerShopCount++;

		if (_playerShopCount >= _playerShopTarget)
		{
			return -1;
		}

		return CurrentPlayerInput == 0 ? 1 : 0;
	}

	/// <summary>
	/// Tints both portraits plain white, whichever player is passed.
	/// </summary>
	protected void SwitchCurrentPlayerArt(int _player)
	{
		_player0Art.color = Color.white;
		_player1Art.color = Color.white;
	}

	// momentum
	protected bool CheckItemInput(Vector2 _dir, UI_StoreItemDisplay _display)
	{
		return _display.ChangeOption(_dir);
	}



	// INPUTS STUFF
	protected override void OnPlayerSelected (int _player, UI_InputSelectable _selectable, ref bool _makeSound)
	{
		// do item stuff
		if (CurrentPlayerInput != _player)
			return;

		base.OnPlayerSelected (_player, _selectable, ref _makeSound);

		UI_StoreItemDisplay _display = GetItemDisplay(_selectable);
		int _displayIndex = GetDisplayIndex(_display);
		Data_Item _item = _display.Item;

		float _price = StoreDisplayData.name.Contains("Debug") ? 0 : _item.ItemPrice;

		if (_display != null && PlayerGlobalInventory.instance.PlayerInventories[_player].CanAfford(_price))
		{
			print("We can afford the thing");

			bool _purchased = false;
			bool _takenThroughAccept = false;
			
			// not opened
			// first click
			if (_display.CheckDialogSelection() == OnOff.Off)
			{
				if (_item.ItemType == InventoryItemTypes.Useable)
				{
					// Assignment inside the condition: _purchased takes the result of ReceiveItem.
					if (_purchased = PlayerGlobalInventory.instance.ReceiveItem(PlayerManager.Instance.Players[_player].ClassNameToPlayerCharacter, _item))
					{
						print("Do a purchase things");
						_takenThroughAccept = false;
					}
				}
			}
			else
			{
				// second click
				if (_item.ItemType == InventoryItemTypes.Useable)
				{
					// food or whatever
					_purchased = true;
					_takenThroughAccept = true;
					print("CONSUME THE ITEM! " + _item.name);
					int _inStaminaRegen = (_item as Data_InventoryItem).StaminaRegen;
					// The regen value is passed by ref so that the earring effect can change it
					// before it is added to stamina.
					PlayerEquipEffectManager.Instance.SafetyPinEarringsEffect(PlayerManager.Instance.Players[_player].ClassNameToPlayerCharacter, ref _inStaminaRegen);
					PlayerManager.Instance.Players[_player].Stamina += _inStaminaRegen;

					// Attributes are granted only the first time this character consumes the item;
					// later purchases only add stamina.
					if (!PlayerGlobalInventory.instance.HaveYouConsumedThis(_item, PlayerManager.Instance.Players[_player].ClassNameToPlayerCharacter))
					{
						PlayerAttributes.Instance.Players[_player].AddAttributes(_item as Data_InventoryItem);
						PlayerGlobalInventory.instance.AddToConsumedItems(_item, PlayerManager.Instance.Players[_player].ClassNameToPlayerCharacter);
					}

					if (!PlayerGlobalInventory.instance.HaveYouSeenThis(_item))
					{
						PlayerGlobalInventory.instance.AddToSeenItems(_item);
					}
				}
				else
				{
					// equipment, moves, etc.
					if (_purchased = PlayerGlobalInventory.instance.ReceiveItem(PlayerManager.Instance.Players[_player].ClassNameToPlayerCharacter, _item))
					{
						print("Do a purchase thing please");
						_takenThroughAccept = false;
					}
				}
			}

			


			if (_purchased)
			{
				// SAY DA WORD
				// CHECK IF THE VO IS OUT

				if (!string.IsNullOrEmpty(_stringPurchaseVO))
				{
					// A new purchase line starts only once the previous line's full length has
					// passed, timed by _timeSincePurchaseVO, which Update advances on unscaled
					// time; quicker purchases stay silent.
					if (_timeSincePurchaseVO >= RCGAudio.instance.GetAudioLength(_stringPurchaseVO))
					{
						_timeSincePurchaseVO = 0;
						_stringPurchaseVO = StoreDisplayData.VOOnPurchase;
						_purchaseVO = RCGAudio.instance.CreateEventInstance(_stringPurchaseVO);
						RCGAudio.instance.PlayOneShot(StoreDisplayData.VOOnPurchase, Vector3.zero);
					}
				}
				else
				{
					// No line has played yet, so the line plays at once.
					_stringPurchaseVO = StoreDisplayData.VOOnPurchase;
					_purchaseVO = RCGAudio.instance.CreateEventInstance(_stringPurchaseVO);
                	RCGAudio.instance.PlayOneShot(StoreDisplayData.VOOnPurchase, Vector3.zero);
				}


				// The full price is taken, then _finalPrice is paid back. Example: a price of 100
				// with GiftCardEffect returning 10 gives a net cost of 90, and the popup shows
				// -90.
				float _finalPrice = PlayerEquipEffectManager.Instance.GiftCardEffect(PlayerManager.Instance.Players[_player].ClassNameToPlayerCharacter,_price);
				
				PlayerGlobalInventory.instance.TakeMonies(PlayerManager.Instance.Players[_player].ClassNameToPlayerCharacter, _price);
				PlayerGlobalInventory.instance.ReceiveMonies(PlayerManager.Instance.Players[_player].ClassNameToPlayerCharacter, _finalPrice);


				// if the thing auto begins shit
				if (_storeItems[_displayIndex].EventOnPurchase != null)
				{

					// The event is cast to a quest event. It fires, after a quest update for the
					// item, only when the quest lookup returns a quest and the item was not
					// consumed on a second press.
					bool _questAlreadyActive = QuestManager.instance.GetQuestActual((_storeItems[_displayIndex].EventOnPurchase as RCG_Event_Quest).AssociatedQuest) != null;

					// if the quest hasn't been taken yet, and is not taken through item accept (uniquely found) call OnEvent
					if (_questAlreadyActive && !_takenThroughAccept)
					{
						QuestManager.instance.UpdateQuests(_storeItems[_displayIndex].Item);
						// autobegin
						EventManager.instance.CallEvent(_storeItems[_displayIndex].EventOnPurchase);
					}
				}

				UpdateStoreDisplay();

				// The popup is parented to this screen and placed at the row's spawn point.
				GameObject _chaChing = Instantiate(_chaChingPrefab, _spawnedItems[_displayIndex].ChaChingSpawnPosition, Quaternion.identity, transform) as GameObject;
				_chaChing.transform.position = _spawnedItems[_displayIndex].ChaChingSpawnPosition;
				_chaChing.GetComponent<UI_Store_ChaChing> ().Init (-(_price - _finalPrice));
			}
		}
		else
		{
			// Not affordable: a popup with no amount is spawned and the row shakes.
			print("We don't have any monies haha you suck");
			GameObject _chaChing = Instantiate(_chaChingPrefab, _spawnedItems[_displayIndex].ChaChingSpawnPosition, Quaternion.identity, transform) as GameObject;
			_chaChing.transform.position = _spawnedItems[_displayIndex].ChaChingSpawnPosition;
			_chaChing.GetComponent<UI_Store_ChaChing> ().Init ();
			_spawnedItems[_displayIndex].Shake();
		}
	}

	/// <summary>
	/// A back press from the active player ends their turn. Single player leaves at once. Otherwise
	/// CheckNextPlayer passes the turn: the dojo list is rebuilt for the new player's character and
	/// the first row opens, or the store closes when no turns remain.
	/// </summary>
	protected override void OnPlayerDeselected (int _player, UI_InputSelectable _selectable, ref bool _makeSound)
	{
		if (CurrentPlayerInput != _player)
			return;
		
		// first check if the store is now single player
		if (GlobalSettings.instance.SinglePlayer)
		{
			// if single player, just exit
			LeaveStore();
		}
		else
		{
			// not single player, check next player
			CurrentPlayerInput = CheckNextPlayer();

			// if the object is still visible, we are switching stores
			if (CurrentPlayerInput != -1)
			{
				SwitchCurrentPlayerArt(CurrentPlayerInput);
				if (StoreDisplayData.StoreType == StoreTypes.Dojo)
				{
					InitStoreItemsDojo(CurrentPlayerInput);
				}
				ToggleItemDialogs(true, _spawnedItems[0]);
				_makeSound = true;
			}
			else
			{
				// else, leave store
				LeaveStore();
			}
		}

		base.OnPlayerDeselected(_player, _selectable, ref _makeSound);
	}

	// momentum
	protected override void OnPlayerMovedDoubleCheck (int _player, Vector2 _dir, ref UI_InputSelectable _selectable, ref bool _makeSound, ref bool _internalMove)
	{
		// return if its not the current store player
		if (CurrentPlayerInput != _player)
			return;

		// check if the user is on one of the store items
		UI_StoreItemDisplay _display = GetItemDisplay(_selectable);

		// if its not up or down inputs, AND fit into the display.
		if (_dir != Vector2.up && _dir != Vector2.down && _display != null && _display.Opened)
		{
			// Left or right on an open row changes that row's option instead of moving the
			// selection, and the base move is skipped.
			_makeSound = CheckItemInput(_dir, _display);
			_internalMove = _makeSound;
			return;
		}
		
		// upDown input; do the normal thing
		base.OnPlayerMovedDoubleCheck (_player, _dir, ref _selectable, ref _makeSound, ref _internalMove);
	}

	/// <summary>
	/// After the base move, opens the newly selected row's dialog, closes the rest, and aims the
	/// scrollbar at (count - index) / count, with the last row forced to 0. Example with 4 rows:
	/// index 0 gives 1, index 1 gives 0.75, and index 3 gives 0.25, which equals 1/4 and becomes 0.
	/// Update then eases toward the target from the current value.
	/// </summary>
	protected override void OnPlayerMoved (int _player, Vector2 _dir, ref UI_InputSelectable _selectable, ref bool _makeSound, ref bool _internalMove)
	{
		// do item stuff
		if (CurrentPlayerInput != _player)
			return;

		base.OnPlayerMoved(_player, _dir, ref _selectable, ref _makeSound, ref _internalMove);
		ToggleItemDialogs(true, GetItemDisplay(_selectable));

		// Scrollbar shit
		_scrollbarTargetValue = ((float)(_selectables.Count - GetItemIndex(_selectable)) / (float)_selectables.Count);
		if (Mathf.Approximately(_scrollbarTargetValue, (1f / _selectables.Count)))
		{
			_scrollbarTargetValue = 0;
		}
		_scrollbarStartValue = _scrollbar.value;
		_scrollbarLerpEval = 0;
		_makeSound = true;
	}





	/// <summary>
	/// Sets _display's dialog to _open and every other row to the opposite; passing null sets all
	/// rows to !_open.
	/// </summary>
	protected void ToggleItemDialogs(bool _open, UI_StoreItemDisplay _display)
	{
		for (int i = 0; i < _spawnedItems.Count; i++)
		{
			_spawnedItems[i].ToggleItemDialog( _display == _spawnedItems[i] ? _open : !_open);
		}
	}

	/// <summary>
	/// Matches by ItemName and returns 0 when nothing matches, the same result as a match on the
	/// first entry.
	/// </summary>
	protected int GetStoreItemIndex(UI_StoreItemDisplay _display)
	{
		for (int i = 0; i < _storeItems.Length; i++)
		{
			if (_storeItems[i].Item.ItemName.Equals(_display.Item.ItemName))
			{
				return i;
			}
		}
		return 0;
	}

	/// <summary>
	/// Matches by item reference; 0 also means not found.
	/// </summary>
	protected int GetDisplayIndex(UI_StoreItemDisplay _display)
	{
		for (int i = 0; i < _spawnedItems.Count; i++)
		{
			if (_display.Item == _spawnedItems[i].Item)
			{
				return i;
			}
		}
		return 0;
	}

	/// <summary>
	/// 0 also means not found.
	/// </summary>
	protected int GetItemIndex(UI_InputSelectable _selectable)
	{
		for (int i = 0; i < _selectables.Count; i++)
		{
			if (_selectable == _selectables[i])
			{
				return i;
			}
		}
		return 0;
	}

	/// <summary>
	/// Relies on _spawnedItems sharing indexes with _selectables; returns null for a selectable
	/// that is not in the list.
	/// </summary>
	protected UI_StoreItemDisplay GetItemDisplay(UI_InputSelectable _selectable)
	{
		for (int i = 0; i < _selectables.Count; i++)
		{
			if (_selectables[i] == _selectable)
			{
				return _spawnedItems[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Rebuilds the list for one player. It destroys the old rows through their selectables, then
	/// adds a row for each move item that AvailableInStore accepts at that player's level and that
	/// belongs to that player's character. Each row is linked to the previous row's selectable, and
	/// SetDisplayMaterial gets true only for the first row.
	/// </summary>
	public void InitStoreItemsDojo(int _currentPlayer)
	{
		if (_selectables.Count > 0)
		{
			for (int i = 0; i < _selectables.Count; i++)
			{
				GameObject.Destroy(_selectables[i].gameObject);
			}
		}

		
		_selectables = new List<UI_InputSelectable>();
		_spawnedItems = new List<UI_StoreItemDisplay>();
		for (int i = 0; i < _storeItems.Length; i++)
		{
			Data_MovesItem _item =_storeItems[i].Item as Data_MovesItem;
			// check if the moveItem is available for the player
			if (_item.AvailableInStore(PlayerAttributes.Instance.Players[_currentPlayer].Level))
			{
				if (_item.BelongsTo == (_currentPlayer == 0 ? GlobalSettings.instance.Player0Character : GlobalSettings.instance.Player1Character))
				{
					// can select previous selectable, create and add to list
					UI_InputSelectable _aboveSelectable = _selectables.Count == 0 ? null : _selectables[_selectables.Count - 1];
					_spawnedItems.Add(Instantiate(_storeItemPrefab, _contentParent).GetComponent<UI_StoreItemDisplay>());
					int _index = _spawnedItems.Count - 1;
					_spawnedItems[_index].Init(_item, _aboveSelectable);
					_spawnedItems[_index].SetDisplayMaterial(_selectables.Count == 0);
					_selectables.Add(_spawnedItems[_index].InputSelectable);
				}
			}
		}

		if (_selectables.Count > 0)
		{
			_startSelectable = _selectables[0];
		}
	}


	/// <summary>
	/// Rebuilds the list with a row for every store entry. Quest-requirement items whose accept
	/// event has not been called are the exception: they are destroyed and dropped, unless the
	/// store data's name contains Debug. Dropped rows are removed before they reach _selectables,
	/// so both lists stay aligned.
	/// </summary>
	public void InitStoreItemsRegular()
	{
		if (_selectables.Count > 0)
		{
			for (int i = 0; i < _selectables.Count; i++)
			{
				if (_selectables[i] != null)
					GameObject.Destroy(_selectables[i].gameObject);
			}
		}

		_selectables = new List<UI_InputSelectable>();
		_spawnedItems = new List<UI_StoreItemDisplay>();
		for (int i = 0; i < _storeItems.Length; i++)
		{
			Data_Item _item =_storeItems[i].Item;
			// can select previous selectable
			UI_InputSelectable _aboveSelectable = _selectables.Count == 0 ? null : _selectables[_selectables.Count - 1];
			_spawnedItems.Add(Instantiate(_storeItemPrefab, _contentParent).GetComponent<UI_StoreItemDisplay>());
			int _index = _spawnedItems.Count - 1;
			if (_item is Data_QuestItemRequirement)
			{
				Data_QuestItemRequirement _questItemRequirement = _item as Data_QuestItemRequirement;
				// check if the event is still called, except on debug inventory
				if (!StoreDisplayData.name.Contains("Debug") && EventManager.instance.GetEventCalled("accept", _questItemRequirement) == null)
				{
					// the quest art is not queued. so do not initialize this item.
					// later when this quest starts, it will load this item.
					Destroy(_spawnedItems[_index].gameObject);
					_spawnedItems.RemoveAt(_index);
				}
				else
				{
					// we can initialize this item normally
					// if the quest is called, then its alreayd somebody elses
					if (EventManager.instance.GetEventCalled(_questItemRequirement.ItemNameEnglish, _questItemRequirement) != null)
					{
						// A quest-requirement item whose own event, looked up by its English name,
						// has already been called shows as sold out.
						_spawnedItems[_index].MarkSoldOut();
					}
					_spawnedItems[_index].Init(_item, _aboveSelectable);
					_spawnedItems[_index].SetDisplayMaterial(_selectables.Count == 0);
					_selectables.Add(_spawnedItems[_index].InputSelectable);
				}
			}
			else
			{
				_spawnedItems[_index].Init(_item, _aboveSelectable);
				_spawnedItems[_index].SetDisplayMaterial(_selectables.Count == 0);
				_selectables.Add(_spawnedItems[_index].InputSelectable);
			}
		}
		if (_selectables.Count > 0)
		{
			_startSelectable = _selectables[0];
		}
	}



	/// <summary>
	/// Copies the store data items into _storeItems, sets the background, counter, NPC and both
	/// player portraits, localizes the store name, and snaps the scrollbar to 1 with its lerp
	/// reset. It must run before either list builder, because both read _storeItems.
	/// </summary>
	public void InitStoreArt()
	{
		_storeItems = new Data_Store.StoreDataItem[StoreDisplayData.Items.Length];
		for (int i = 0; i < _storeItems.Length; i++)
		{
			_storeItems[i] = StoreDisplayData.Items[i];
		}

		_storeBackgroundArt.sprite = StoreDisplayData.StoreBackgroundArt;
		_storeCounterArt.sprite = StoreDisplayData.StoreCounterArt;
		_npcArt.sprite = StoreDisplayData.StoreNPCArt;
		_player0Art.sprite = StoreDisplayData.GetCharacterArt(GlobalSettings.instance.Player0Character);
		_player1Art.sprite = StoreDisplayData.GetCharacterArt(GlobalSettings.instance.Player1Character);

		_storeNameText.text = Localizer.instance.GetTranslatedKey(StoreDisplayData.StoreName, FontType.KOMTXTB, ref _storeNameText);

		_scrollbarTargetValue = 1;
		_scrollbar.value = 1;
		_scrollbarStartValue = _scrollbar.value;
		_scrollbarLerpEval = 0;
	}
	/// <summary>
	/// Purchase voice state: the path of the last line, its event instance (stopped in LeaveStore),
	/// and the seconds since that line began.
	/// </summary>
	string _stringPurchaseVO;
	FMOD.Studio.EventInstance _purchaseVO;
	float _timeSincePurchaseVO = 0;
	protected void Update()
	{
		// Eases the scrollbar over _scrollbarLerpTime seconds of unscaled time; the eval is
		// clamped, so t stops at 1.
		if (_scrollbar.value != _scrollbarTargetValue)
		{
			_scrollbarLerpEval = Mathf.Min(_scrollbarLerpEval + Time.unscaledDeltaTime, _scrollbarLerpTime);
			float _t = _scrollbarLerpEval / _scrollbarLerpTime;
			_scrollbar.value = Mathf.Lerp(_scrollbarStartValue, _scrollbarTargetValue, _t);
		}

		// The input system runs only while a player owns the store.
		_storeInputSystem.enabled = CurrentPlayerInput != -1;
		_timeSincePurchaseVO = _timeSincePurchaseVO + Time.unscaledDeltaTime;
	}


	// OVERRIDES

	protected override void Start ()
	{
		// Claims the singleton only if it is empty, caches the children, builds an initial regular
		// list, and copies _targetPlayerInput, which starts at -1, so input stays locked.
		if (_instance == null)
		{
			_instance = this;
		}
		base.Start ();
		_storeInputSystem = GetComponent<UI_InputSystem>();

		_children = new GameObject[transform.childCount];
		for (int i = 0; i < transform.childCount; i++)
		{
			_children[i] = transform.GetChild(i).gameObject;
		}
		InitStoreArt();
		InitStoreItemsRegular();

		CurrentPlayerInput = _targetPlayerInput;

		_transitioner = _screenManager.Transitioner;
	}


    
	protected override void OnEnable()
	{
		// Replaces any earlier instance and resets the scrollbar to 1 with a fresh lerp.
		_instance = this;
		base.OnEnable();
		_scrollbarTargetValue = 1;
		_scrollbar.value = 1;
		_scrollbarStartValue = _scrollbar.value;
		_scrollbarLerpEval = 0;
	}
}
