/*
 * Shows a modal reward screen that pauses the game, reveals reward entries one at a time, and then
 * hands the rewards to players. The public ShowItemPickupMenu builds a list of ItemPickupDisplay
 * entries from a quest and optional extras. The private overload stores that list and starts
 * CoShowItems. That coroutine spawns one UI object per entry, slides the holder in, and waits for
 * an A or B press per entry. It then plays the close animation and only afterwards grants item,
 * money and XP rewards and saves. Time.timeScale is zero while the screen runs, so its timing uses
 * real-time waits.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VALLARIA;

public class UI_ItemPickup : MonoBehaviour
{
    public static UI_ItemPickup Instance;
    public static bool GiveToALLPlayers;

    [SerializeField] private GameObject _itemOptionXP;
    [SerializeField] private GameObject _itemOptionMoney;
    [SerializeField] private GameObject _itemOptionImage;
    [SerializeField] private RectTransform _itemHolder;

    [SerializeField] private TextMeshProUGUI _whatYouGotText;
    [SerializeField] private TextMeshProUGUI _youGotText;

    [BoxGroup("Okay Button")][SerializeField] private ButtonPromptText _buttonPrompt;
    [BoxGroup("Okay Button")][SerializeField] private TextMeshProUGUI _okayText;
    [BoxGroup("Okay Button")][SerializeField] private float _okayButtonPressedTime;

    [SerializeField] private Animator _mainAnimator;
    [SerializeField] private float _openAnimTime;
    [SerializeField] private float _closeAnimTime;

    [SerializeField] private Vector3 _hiddenItemHolderPosition;
    [SerializeField] private Vector3 _initialItemHolderPosition;
    [SerializeField] private float _itemHolderYOffset;
    [SerializeField] private float _itemHolderMoveTime;
    [SerializeField] private AnimationCurve _itemHolderMoveCurve;

    [BoxGroup("SFX")][SerializeField] [FMODUnity.EventRef] private string _introSFX;
    [BoxGroup("SFX")][SerializeField] [FMODUnity.EventRef] private string _confirmSFX;
    [BoxGroup("SFX")][SerializeField] [FMODUnity.EventRef] private string _outroSFX;

    [SerializeField] private CanvasGroup _backgroundDarken;

    /// <summary>
    /// Shared by CoShowFirstItem and CoShowItem; each resets it to zero when its move ends, so the
    /// next move starts from the beginning of the curve.
    /// </summary>
    private float _itemHolderMoveTimer;

    /// <summary>
    /// Captured when the menu is requested and restored once rewards are granted; forced to 1 if
    /// the menu had to wait for the phone or bus stop menu.
    /// </summary>
    private float _preTimeScale;

    [Space]

    [SerializeField] private List<ItemPickupDisplay> _currentDisplay = new List<ItemPickupDisplay>();
    /// <summary>
    /// Spawned entry objects in the same order as _currentDisplay, so object i can be faded out
    /// while entry i+1 moves in.
    /// </summary>
    [SerializeField] private List<GameObject> _spawnedObjects = new List<GameObject>();

    /// <summary>
    /// Quest whose rewards are granted at the end of CoShowItems; null when only extra entries are
    /// shown.
    /// </summary>
    private Data_QuestItem _sentQuest;
    /// <summary>
    /// Filled before each showing from the additions list and read only after the close animation.
    /// </summary>
    private List<Data_EquipItem> _additionalEquipRewards;
    private List<Data_QuestItemRequirement> _additionalQuestItemRewards;

    /// <summary>
    /// Editor preview with three entries: Money 1000, then XP 1000 twice.
    /// </summary>
    [Button()]
    public void ShowDebugItems()
    {
        List<ItemPickupDisplay> temp = new List<ItemPickupDisplay>();
        for (int i = 0; i < 3; i++)
        {
            temp.Add(new ItemPickupDisplay(null, 1000, i == 0 ? ItemPickupDisplayType.Money : ItemPickupDisplayType.XP));
        }
        ShowItemPickupMenu(temp);
    }

    /// <summary>
    /// Entry order is the reward image (only when the quest has a reward item), then XP, then
    /// money, then each addition in its given order; a quest without a reward item plus two
    /// additions gives four entries. Additions whose item is a Data_EquipItem or a
    /// Data_QuestItemRequirement are also recorded for granting, and other additions are only
    /// displayed.
    /// </summary>
    public void ShowItemPickupMenu(Data_QuestItem _questItem, List<ItemPickupDisplay> _additions = null)
    {
        List<ItemPickupDisplay> temp = new List<ItemPickupDisplay>();
        if (_questItem != null)
        {
            if (_questItem.RewardItem != null) { temp.Add(new ItemPickupDisplay(_questItem.RewardItem, 0, ItemPickupDisplayType.Image)); }
            temp.Add(new ItemPickupDisplay(null, _questItem.XPReward, ItemPickupDisplayType.XP));
            // MoneyReward is cast to int for display only; the granting step passes the uncast
            // value.
            temp.Add(new ItemPickupDisplay(null, (int)_questItem.MoneyReward, ItemPickupDisplayType.Money));
        }

        // Setup any additional equip rewards
        _additionalEquipRewards = new List<Data_EquipItem>();
        _additionalQuestItemRewards = new List<Data_QuestItemRequirement>();
        if (_additions != null)
        {
            foreach (ItemPickupDisplay pickup in _additions)
            {
                temp.Add(pickup);
                if (pickup.DisplayDataItem != null && pickup.DisplayDataItem is Data_EquipItem)
                {
                    _additionalEquipRewards.Add(pickup.DisplayDataItem as Data_EquipItem);
                }
                if (pickup.DisplayDataItem != null && pickup.DisplayDataItem is Data_QuestItemRequirement)
                {
                    _additionalQuestItemRewards.Add(pickup.DisplayDataItem as Data_QuestItemRequirement);
                }
            }
        }

        ShowItemPickupMenu(temp);
        // Assigned after the coroutine has started; the coroutine reads it only in its final
        // reward step.
        _sentQuest = _questItem;
    }

    /// <summary>
    /// Captures the current time scale before anything pauses the game, so it can be restored
    /// afterwards.
    /// </summary>
    private void ShowItemPickupMenu(List<ItemPickupDisplay> _itemDisplays)
    {
        _currentDisplay = _itemDisplays;

        _preTimeScale = Time.timeScale;

        _itemHolderMoveTimer = 0f;
        _youGotText.text = Singleton<Localizer>.instance.GetTranslatedKey("LBL_YOU_GOT", FontType.KOMTITA, ref _youGotText);

        StartCoroutine(CoShowItems());
    }

    private IEnumerator CoShowItems()
    {
        //Cleanup Old stuff
        if (_spawnedObjects.Count > 0)
        {
            // The i++, i-- pair keeps i at 0, so each pass destroys and removes the first object
            // until the list is empty.
            for (int i = 0; i < _spawnedObjects.Count; i++, i--)
            {
                Destroy(_spawnedObjects[i]);
                _spawnedObjects.RemoveAt(i);
            }
        }
        _spawnedObjects = new List<GameObject>();

        // Setup Board
        _itemHolder.anchoredPosition = _hiddenItemHolderPosition;

        // The label stays clear until SetWhatYouGotText colours it white for the current entry.
        _whatYouGotText.color = Color.clear;

        _buttonPrompt.Show(_okayText, new ButtonPrompt[]{
            new ButtonPrompt(PromptType.Accept, Singleton<Localizer>.instance.GetTranslatedKey("LBL_OKAY", FontType.KOMTITA_BlackShadowR, ref _okayText))
            });

        // Polls every half second while the phone or bus stop menu is open. _preTimeScale is
        // forced to 1 so the game resumes at normal speed afterwards. This wait uses scaled time
        // because the game is not paused yet.
        while (UI_PhoneManager.instance.Open || Singleton<UI_BusStopMenuManager>.instance.Open) { _preTimeScale = 1; yield return new WaitForSeconds(0.5f); }

        // From here timeScale is 0, so every wait below uses real time or input polling.
        Time.timeScale = 0;
        GameState.CurrentState = GameStates.Paused;

        RCGAudio.instance.PlayOneShot(_introSFX);
        _mainAnimator.SetTrigger("Open");

        // Fades the background to half opacity. The timer adds a fixed 0.01 per step, so with
        // _openAnimTime 0.5 it counts 50 steps whatever the frame rate.
        float timer = 0f;
        while (timer < _openAnimTime)
        {
            yield return new WaitForSecondsRealtime(0.01f);
            timer += 0.01f;
            _backgroundDarken.alpha = Mathf.Lerp(0, 0.5f, timer / _openAnimTime);
        }

        // Show Items
        SpawnItems();
        yield return CoShowFirstItem();
        SetWhatYouGotText(0);

        yield return CoWaitForInput();
        RCGAudio.instance.PlayOneShot(_confirmSFX);

        // Entry 0 was shown above and this loop shows the rest; with three entries it runs for i 0
        // and 1, so the player confirms three times in all.
        for (int i = 0; i < _currentDisplay.Count - 1; i++)
        {
            _whatYouGotText.color = Color.clear;

            //Show Other Items
            yield return CoShowItem(i + 1);

            // Set Text
            SetWhatYouGotText(i + 1);

            yield return CoWaitForInput();
            RCGAudio.instance.PlayOneShot(_confirmSFX);
        }

        //Play Close Anim
        _mainAnimator.SetTrigger("Close");
        bool outroPlayed = false;
        timer = 0f;
        while (timer < _closeAnimTime)
        {
            yield return new WaitForSecondsRealtime(0.01f);
            timer += 0.01f;
            // The outro sound plays once, on the first step past 30 percent of _closeAnimTime.
            if (timer / _closeAnimTime > 0.3f && outroPlayed == false)
            {
                RCGAudio.instance.PlayOneShot(_outroSFX);
                outroPlayed = true;
            }
            _backgroundDarken.alpha = Mathf.Lerp(0.5f, 0, timer / _closeAnimTime);
        }

        // At the end of the collection, actually do the pickup for the player
        bool giveToAll4Players = false;
        if (_sentQuest != null && _sentQuest.RewardItem != null
            && (_sentQuest.RewardItem.ItemNameEnglish.ToLower().Contains("mami") || _sentQuest.RewardItem.ItemNameEnglish.ToLower().Contains("cat pin")))
        {
            giveToAll4Players = true;
        }
        else if (_sentQuest != null && _sentQuest.RewardItem != null && EventManager.instance.GetHasBeatenGameTimes() == 1 && _sentQuest.RewardItem.ItemNameEnglish.ToLower().Contains("hasebe"))
        {
            giveToAll4Players = false;
        }
        else if (EventManager.instance.GetHasBeatenGameTimes() >= 1)
        {
            giveToAll4Players = true;
        }
        else if (EventManager.instance.GetHasBeatenGameTimes() == 0)
        {
            giveToAll4Players = false;
        }

        // Money and XP below do not use giveToAll4Players; they have their own beat-count rule.
        if (_sentQuest != null)
        {
            if(_sentQuest.RewardItem != null) //REWARD ITEM
            {
                if (giveToAll4Players)
                {
                    PlayerGlobalInventory.instance.ReceiveItemAll(_sentQuest.RewardItem);
                }
                else
                {
                    PlayerGlobalInventory.instance.ReceiveItemAllternate(_sentQuest.RewardItem, 2);
                }
            }

            //REWARD MONEY + XP
            if (EventManager.instance.GetHasBeatenGameTimes() >= 1)
            {
                // After at least one beat, a reward name containing "hasebe" sends money and XP
                // through the Allternate calls with 2 at any beat count, unlike the item rule,
                // which needs exactly one beat.
                if (_sentQuest != null && _sentQuest.RewardItem != null && _sentQuest.RewardItem.ItemNameEnglish.ToLower().Contains("hasebe"))
                {
                    PlayerGlobalInventory.instance.ReceiveMoniesAllternate(_sentQuest.QuestType, _sentQuest.MoneyReward, 2);
                    PlayerAttributes.Instance.GainXPAllternate(_sentQuest.XPReward, 2);
                }
                else
                {
                    PlayerGlobalInventory.instance.ReceiveMoniesAll(_sentQuest.QuestType, _sentQuest.MoneyReward);
                    PlayerAttributes.Instance.GainXPAll(_sentQuest.XPReward);
                }
            }
            else
            {
                // With zero beats, money and XP always use the Allternate calls with 2.
                PlayerGlobalInventory.instance.ReceiveMoniesAllternate(_sentQuest.QuestType, _sentQuest.MoneyReward, 2);
                PlayerAttributes.Instance.GainXPAllternate(_sentQuest.XPReward, 2);
            }
            
        }
        
        // Equip extras follow the same all-or-alternate choice as the quest reward item.
        if (_additionalEquipRewards.Count > 0)
        {
            foreach (Data_EquipItem reward in _additionalEquipRewards)
            {
                if (giveToAll4Players)
                {
                    PlayerGlobalInventory.instance.ReceiveItemAll(reward);
                }
                else
                {
                    PlayerGlobalInventory.instance.ReceiveItemAllternate(reward, 2);
                }
            }
        }

        // Quest item extras always go to Misako, whatever the choice above.
        if (_additionalQuestItemRewards.Count > 0)
        {
            foreach (Data_QuestItemRequirement questItem in _additionalQuestItemRewards)
            {
                PlayerGlobalInventory.instance.ReceiveItem(PlayerCharacters.Misako, questItem);
            }
        }


        // Restores the time scale captured in ShowItemPickupMenu and returns the state to Playing
        // before saving.
        Time.timeScale = _preTimeScale;
        GameState.CurrentState = GameStates.Playing;

        PlayerAttributes.Instance.SaveAllStats();
        PersistentData.Instance.SaveAll();
    }

    /// <summary>
    /// Each entry gets a fresh copy of its template under _itemHolder. Money text goes on child 0
    /// as "$" plus the amount, e.g. "$1000", and XP text goes on child 1. SetAsFirstSibling puts
    /// each new object before the earlier ones in the holder's child order, while _spawnedObjects
    /// keeps display order.
    /// </summary>
    private void SpawnItems()
    {
        GameObject temp = null;
        for (int i = 0; i < _currentDisplay.Count; i++)
        {
            switch (_currentDisplay[i].DisplayType)
            {
                case ItemPickupDisplayType.Image:
                {
                    temp = Instantiate(_itemOptionImage, _itemHolder);
                    temp.transform.localPosition = Vector3.zero;
                    // Image entries need a non-null DisplayDataItem, since its Sprite is read
                    // here.
                    temp.transform.GetComponent<Image>().sprite = _currentDisplay[i].DisplayDataItem.Sprite;
                    break;
                }
                case ItemPickupDisplayType.Money:
                {
                    temp = Instantiate(_itemOptionMoney, _itemHolder);
                    temp.transform.localPosition = Vector3.zero;
                    temp.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "$" + _currentDisplay[i].DisplayDataAmount;
                    break;
                }
                case ItemPickupDisplayType.XP:
                {
                    temp = Instantiate(_itemOptionXP, _itemHolder);
                    temp.transform.localPosition = Vector3.zero;
                    temp.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = _currentDisplay[i].DisplayDataAmount.ToString();
                    break;
                }
            }
            temp.SetActive(true);
            temp.transform.SetAsFirstSibling();
            _spawnedObjects.Add(temp);
        }
    }

    /// <summary>
    /// For image entries the item's ItemName is used as the localization key; money and XP use
    /// fixed label keys.
    /// </summary>
    private void SetWhatYouGotText(int _idx)
    {
        _whatYouGotText.color = Color.white;
        _youGotText.text = Singleton<Localizer>.instance.GetTranslatedKey("LBL_YOU_GOT", FontType.KOMTITA, ref _youGotText);

        switch (_currentDisplay[_idx].DisplayType)
        {
            case ItemPickupDisplayType.Image:
            {
                _whatYouGotText.text = Singleton<Localizer>.instance.GetTranslatedKey(_currentDisplay[_idx].DisplayDataItem.ItemName, FontType.KOMTITA_BlackShadowR, ref _whatYouGotText);
                break;
            }
            case ItemPickupDisplayType.Money:
            {
                _whatYouGotText.text = Singleton<Localizer>.instance.GetTranslatedKey("LBL_MONEY", FontType.KOMTITA_BlackShadowR, ref _whatYouGotText);
                break;
            }
            case ItemPickupDisplayType.XP:
            {
                _whatYouGotText.text = Singleton<Localizer>.instance.GetTranslatedKey("LBL_EXPERIENCE", FontType.KOMTITA_BlackShadowR, ref _whatYouGotText);
                break;
            }
        }
    }

    public enum ItemPickupDisplayType { XP, Money, Image }

    /// <summary>
    /// DisplayDataItem is read only for Image entries, and DisplayDataAmount only for XP and Money
    /// entries.
    /// </summary>
    [System.Serializable]
    public class ItemPickupDisplay
    {
        public Data_Item DisplayDataItem;
        public int DisplayDataAmount;
        public ItemPickupDisplayType DisplayType;

        public ItemPickupDisplay(Data_Item _displayDataItem, int _displayDataAmount, ItemPickupDisplayType _displayType)
        {
            DisplayDataItem = _displayDataItem;
            DisplayDataAmount = _displayDataAmount;
            DisplayType = _displayType;
        }
    }

    /// <summary>
    /// Holds the coroutine while the game state is Tutorial, and otherwise until A or B is pressed
    /// on any controller.
    /// </summary>
    public class WaitForInput : CustomYieldInstruction
    {
        public override bool keepWaiting
        {
            get
            {
                if (GameState.CurrentState == GameStates.Tutorial) { return true; } 
                return !Singleton<GlobalInput>.instance.ButtonDown(GlobalInput.Buttons.A, GlobalInput.ControllerId.Any) 
                    && !Singleton<GlobalInput>.instance.ButtonDown(GlobalInput.Buttons.B, GlobalInput.ControllerId.Any);
            }
        }
    }


    private IEnumerator CoWaitForInput()
    {
        yield return new WaitForInput();
        // Runs as a separate coroutine, so CoWaitForInput returns without waiting for
        // _okayButtonPressedTime.
        StartCoroutine(CoDisplayPressedIcon());
    }

    private IEnumerator CoDisplayPressedIcon()
    {
        yield return new WaitForSecondsRealtime(_okayButtonPressedTime);
    }

    /// <summary>
    /// Slides the holder from hidden to initial position in 0.025 s real-time steps. LerpUnclamped
    /// lets a curve value above 1 overshoot: a curve peak of 1.1 moves the holder 10 percent past
    /// the target.
    /// </summary>
    private IEnumerator CoShowFirstItem()
    {
        while (_itemHolderMoveTimer < _itemHolderMoveTime)
        {
            yield return new WaitForSecondsRealtime(0.025f);
            _itemHolderMoveTimer += 0.025f;
            _itemHolder.anchoredPosition = Vector3.LerpUnclamped(_hiddenItemHolderPosition,
                _initialItemHolderPosition, _itemHolderMoveCurve.Evaluate(_itemHolderMoveTimer / _itemHolderMoveTime));
        }

        _itemHolderMoveTimer = 0;
    }

    /// <summary>
    /// Moves the holder up by _itemHolderYOffset from wherever it stands, so moves stack and the
    /// nth extra entry leaves it n offsets above the initial position. The previous entry fades
    /// over the first quarter of the move; with _itemHolderMoveTime 0.4 its alpha reaches 0 after
    /// 0.1 s.
    /// </summary>
    private IEnumerator CoShowItem(int _idx)
    {
        Vector3 startPos = _itemHolder.anchoredPosition;

        while (_itemHolderMoveTimer < _itemHolderMoveTime)
        {
            yield return new WaitForSecondsRealtime(0.025f);
            _itemHolderMoveTimer += 0.025f;
            if (_idx > 0)
            {
                _spawnedObjects[_idx - 1].GetComponent<CanvasGroup>().alpha = 1-(_itemHolderMoveTimer / (_itemHolderMoveTime * .25f)); 
            }

            Vector3 tempPos = startPos;
            tempPos.y += _itemHolderYOffset;

            _itemHolder.anchoredPosition = Vector3.LerpUnclamped(startPos, tempPos,
                _itemHolderMoveCurve.Evaluate(_itemHolderMoveTimer / _itemHolderMoveTime));
        }

        _itemHolderMoveTimer = 0;
    }

    private void OnEnable()
    {
        Instance = this;
        // Replaces the serialized _backgroundDarken with the scene object of that name each time
        // the component is enabled.
        _backgroundDarken = GameObject.Find("BackgroundDarken_ItemPickup").GetComponent<CanvasGroup>();
    }
}
