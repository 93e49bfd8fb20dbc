/*
 * Drives one player's HUD panel, which holds the portrait and chat face, stamina and special
 * meters, a padded money counter, and a recruit panel with hearts and a cooldown animation. It
 * also switches between the panel modes listed in HUDType. Localized texts are built in Init and
 * rebuilt in OnSettingsChanged, which runs when GlobalSettings raises its event or when Relocalize
 * is called. ToggleHUDType caches the current mode so that relocalizing refills the correct wait
 * text. SetRecruit is fed repeatedly and compares the recruit's state with the last one it saw, so
 * the cooldown animation starts only on a change of state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using NaughtyAttributes;
using FMODUnity;
using quaveLia;

public class UI_HUD_Player : MonoBehaviour
{
    [SerializeField, BoxGroup("Portrait Objects")] private Image _portrait;
    [SerializeField, BoxGroup("Portrait Objects")] private Image _chatBubble;
    [SerializeField, BoxGroup("Portrait Objects")] private Image _chattyPortrait;
    [SerializeField, BoxGroup("Portrait Objects")] private LerpTool _chattyIntroAnim;
    [SerializeField, BoxGroup("Portrait Objects")] private LerpTool _chattyOutroAnim;

    [SerializeField, BoxGroup("Meters")] private UI_Meter_Stamina _staminaMeter;
    [SerializeField, BoxGroup("Meters")] private UI_Meter _specialMeter;

    [SerializeField, BoxGroup("Monies")] private Image _moneyIcon;
    [SerializeField, BoxGroup("Monies")] private TextMeshProUGUI _moneyText;
    [SerializeField, EventRef, BoxGroup("Monies")] private string _moneyDefeatSFX;
    [SerializeField, BoxGroup("Monies")] private GameObject _moneyDefeatVFX;
    [SerializeField, BoxGroup("Monies")] private RectTransform _moneyDefeatVFXPosition;
    

    [SerializeField, BoxGroup("HUD Types")] private TextMeshProUGUI _levelText;
    [SerializeField, BoxGroup("HUD Types")] private GameObject _activatedHUD;
    [SerializeField, BoxGroup("HUD Types")] private GameObject _PressXToJoinHUD;
    [SerializeField, BoxGroup("HUD Types")] private TextMeshProUGUI _pleaseWaitText;
    [SerializeField, BoxGroup("HUD Types")] private GameObject _characterSelectHUD;
    [SerializeField, BoxGroup("HUD Types")] private TextMeshProUGUI _pressXToPickText;
    [SerializeField, BoxGroup("HUD Types")] private TextMeshProUGUI _pressXToJoinText;
    [SerializeField]
    private ButtonPromptText _buttonPrompt;

    [SerializeField, BoxGroup("Recruit References")]
    private GameObject _recruitHUD;
    [SerializeField, BoxGroup("Recruit References")]
    private Image _recruitPortrait;
    [SerializeField, BoxGroup("Recruit References")]
    private Image[] _recruitHealthIcons;
    [SerializeField, BoxGroup("Recruit References")]
    private Sprite _heartEmptySprite;
    [SerializeField, BoxGroup("Recruit References")]
    private Sprite _heartFullSprite;
    [SerializeField, BoxGroup("Recruit References")]
    private LerpTool RecruitCooldownAnim;
    /// <summary>
    /// The recruit state seen on the previous SetRecruit call, used to detect when the state
    /// changes.
    /// </summary>
    private VALLARIA.PlayerRecruit.RecruitState _lastRecruitState;

    public UI_Meter_Stamina StaminaMeter => _staminaMeter;
    public UI_Meter SpecialMeter => _specialMeter;

    public enum HUDType
    {
        Active = 0,
        PressXToJoin,
        PleaseWait,
        WaitForNextRoom,
        CharacterSelect,
        _MAX
    }
    /// <summary>
    /// The last mode passed to ToggleHUDType. OnSettingsChanged reads it to decide which wait text
    /// to retranslate.
    /// </summary>
    HUDType _HUDTypeCache = HUDType.Active;

    bool _isChatty = false;

    public void Relocalize()
    {
        OnSettingsChanged();
    }

    public VALLARIA.PlayerRecruit.RecruitState GetRecruitState()
    {
        return _lastRecruitState;
    }

    public void SetCharacterFace(Sprite _face)
    {
        _portrait.sprite = _face;
    }

    public void SetChattyFace(Sprite _face)
    {
        _chattyPortrait.sprite = _face;
    }

    public void ToggleChatBubble(bool _show)
    {
        _chatBubble.gameObject.SetActive(_show);
    }

    /// <summary>
    /// Acts only when the state changes, and ends any playing intro or outro first so that two
    /// animations never overlap. Without animation it jumps straight to the end pose with
    /// SetAnimLerp(1f). Because _isChatty starts false, a first call with false does nothing, and
    /// Init sets the outro's end pose to match that.
    /// </summary>
    public void SetChatty(bool _isChatting, bool _playAnimation = false)
    {
        if (_isChatty != _isChatting)
        {
            if (_chattyIntroAnim.IsPlaying)
            {
                _chattyIntroAnim.End();
            }
            if (_chattyOutroAnim.IsPlaying)
            {
                _chattyOutroAnim.End();
            }

            if (_playAnimation)
            {
                if (_isChatting)
                {
                    _chattyIntroAnim.Begin();
                }
                else
                {
                    _chattyOutroAnim.Begin();
                }
            }
            else
            {
                if (_isChatting)
                {
                    _chattyIntroAnim.SetAnimLerp(1f);
                }
                else
                {
                    _chattyOutroAnim.SetAnimLerp(1f);
                }
            }
            _isChatty = _isChatting;
        }
    }

    public void Init(Data_CharacterHUDDisplay _displayData)
    {
        _buttonPrompt.Show(_pressXToPickText, new ButtonPrompt(PromptType.X, Localizer.instance.GetTranslatedKey("LBL_CONFIRM_CHARACTER", FontType.KOMTXTB, ref _pressXToPickText)));
        _pressXToJoinText.spriteAsset = _buttonPrompt.GetPlatformSpriteAsset();
        // The translated join label is used as a format string, with the platform's X-button
        // prompt key inserted into it. The sprite asset is set first so the prompt can render as
        // an icon.
        _pressXToJoinText.text = string.Format(Localizer.instance.GetTranslatedKey("LBL_PRESS_TO_JOIN", FontType.KOMTXTB, ref _pressXToJoinText), _buttonPrompt.GetPromptKey(PromptType.X));
        _portrait.sprite = _displayData.Portrait;
        // Resizes the portrait to the sprite's own pixel size.
        _portrait.SetNativeSize();
        _chattyOutroAnim.SetAnimLerp(1f);
        
    }

    public void InitValues(int _maxStamina, int _startingStamina, int _maxSpecial, int _startingSpecial)
    {
        // Each meter receives a 0 to 1 fraction computed in float. For example, 30 of 40 stamina
        // gives 0.75. A maximum of 0 gives an infinite or NaN fraction instead of throwing.
        _staminaMeter.InitValues((float)_startingStamina / _maxStamina);
        _specialMeter.InitValues((float)_startingSpecial / _maxSpecial);
    }

    public void ToggleHUDType(HUDType inHUDType)
    {
        _HUDTypeCache = inHUDType;
        _activatedHUD.SetActive(inHUDType == HUDType.Active);
        _PressXToJoinHUD.SetActive(inHUDType == HUDType.PressXToJoin);
        _characterSelectHUD.SetActive(inHUDType == HUDType.CharacterSelect);
		// The portrait is visible only in the Active and CharacterSelect modes.
		_portrait.gameObject.SetActive(inHUDType == HUDType.Active || inHUDType == HUDType.CharacterSelect);

        if (inHUDType == UI_HUD_Player.HUDType.WaitForNextRoom)
        {
            _pleaseWaitText.text = Localizer.instance.GetTranslatedKey("LBL_WAIT_FOR_NEXT_SCREEN", FontType.KOMTITA, ref _pleaseWaitText);
        }
        else if (inHUDType == UI_HUD_Player.HUDType.PleaseWait)
        {
            _pleaseWaitText.text = Localizer.instance.GetTranslatedKey("LBL_PLEASE_WAIT", FontType.KOMTITA, ref _pleaseWaitText);
        }
        // The wait text is refreshed only for its two modes, and it is shown only in those modes
        // outside single-player. In other modes it keeps its old text but stays hidden.
        _pleaseWaitText.gameObject.SetActive(((inHUDType == UI_HUD_Player.HUDType.PleaseWait || inHUDType == UI_HUD_Player.HUDType.WaitForNextRoom) && !GlobalSettings.instance.SinglePlayer));
    }

    public void SetStaminaMeter(float _percent)
    {
        _staminaMeter.SetValue(_percent);
    }

    public void SetSpecialMeter(float _percent, int _player)
    {
        // The special meter reads 0 until the character of the player at index _player in
        // PlayerManager has acquired its special move.
        float percent = PlayerGlobalInventory.instance.HasSpecialMoveAcquired(PlayerManager.Instance.Players[_player].ClassNameToPlayerCharacter) ? _percent : 0f;
        _specialMeter.SetValue(percent);
    }

    public void PlayMoneyDefeatVFX()
    {

        if (!string.IsNullOrEmpty(_moneyDefeatSFX))
        {
            RCGAudio.instance.PlayOneShot(_moneyDefeatSFX);
        }

        // These bool casts use Unity's object check, so a destroyed VFX prefab or anchor counts as
        // missing.
        if ((bool)_moneyDefeatVFX && (bool)_moneyDefeatVFXPosition)
        {
            VfxManager.Get.PlayInWorld(_moneyDefeatVFX, VfxManager.Flags.None, _moneyDefeatVFXPosition.position);
        }
    }

    /// <summary>
    /// Pads the integer part to four digits with grey leading zeros, then shows fewer decimals as
    /// the value grows. For example, 42.5 gives "42", then grey "00", then "42.50". A value of
    /// 1234.56 gets no padding and "1234.6", 12345.4 gives "12345", and anything at or above 99999
    /// becomes plain "99999". The F formats use the current culture's decimal separator.
    /// </summary>
    public void SetMoneyText(float _value)
    {
        string text = string.Empty;
        string numberAsString = ((int)_value).ToString();
        int zeroesToAdd = 0;
        if (numberAsString.Length < 4)
        {
            zeroesToAdd = 4 - numberAsString.Length;
            text += "<color=#636163>";
            for (int i = 0; i < zeroesToAdd; i++)
            {
                text += "0";
            }
            text += "</color>";
        }
        if (_value < 1000)
        {
            text += _value.ToString("F2");
        }
        else if (_value < 10000)
        {
            text += _value.ToString("F1");
        }
        else
        {
            text += _value.ToString("F0");
        }

        if (_value >= 99999f)
        {
            text = "99999";
        }
        

        _moneyText.text = text;
    }

    public void SetRecruit(VALLARIA.PlayerRecruit _recruit, int playerID = -1)
    {
        VALLARIA.CombatEnitityMainManager.EnemyClassType enemyClassType = _recruit.GetEnemyClassType();
        int health = _recruit.mAssistHealth;

		// The recruit panel is hidden when the recruit has no health left or has no enemy class.
		if (health <= 0 || enemyClassType == VALLARIA.CombatEnitityMainManager.EnemyClassType.Nothing)
		{
			_recruitHUD.SetActive(false);
			return;
		}
        _recruitHUD.SetActive(true);

        VALLARIA.RecruitAndAssistManager.SummonInfo summonInfo = VALLARIA.RecruitAndAssistManager.Instance.GetSummonInfo(enemyClassType);
        // A missing summon entry logs an error and returns before the portrait, hearts or
        // _lastRecruitState are updated.
        if (summonInfo == null)
        {
            Debug.LogError("Cannot set this enemy: " + enemyClassType);
            return;
        }
        _recruitPortrait.sprite = summonInfo.mPortrait;

        // Hearts up to the recruit's max health are shown, and the first `health` of them are
        // full. For example, with health 2, max 3 and five icons, the result is full, full, empty,
        // hidden, hidden.
        int drawableHp = VALLARIA.PlayerRecruit.GetMaxHealth(_recruit.Data._DifficaltyType, playerID);
        for (int i = 0; i < _recruitHealthIcons.Length; ++i) {
            _recruitHealthIcons[i].sprite = i < health ? _heartFullSprite : _heartEmptySprite;
            _recruitHealthIcons[i].gameObject.SetActive(i < drawableHp);
        }

        // The cooldown animation starts only on the call where the state first becomes OnCooldown.
        // Its length is (1 - counter) times the cooldown duration, so a counter of 0.25 with an 8s
        // cooldown runs for 6s.
        if (_lastRecruitState != _recruit.State)
        {
            if (_recruit.State == VALLARIA.PlayerRecruit.RecruitState.OnCooldown)
            {
                StartRecruitCooldownAnim((1f - _recruit.mTimeToCoolDownCounter) * summonInfo.mCoolDownDuration);
            }
        }
        _lastRecruitState = _recruit.State;
    }

    private void StartRecruitCooldownAnim(float _duration)
    {
        RecruitCooldownAnim.AnimDuration = _duration;
        RecruitCooldownAnim.Begin();
    }

    private void OnSettingsChanged()
    {
        // Unlike Init, this also refreshes the level label and the wait text for the cached mode.
        _levelText.text = Localizer.instance.GetTranslatedKey("LBL_LEVEL", FontType.KOMTITA, ref _levelText);
        _buttonPrompt.Show(_pressXToPickText, new ButtonPrompt(PromptType.X, Localizer.instance.GetTranslatedKey("LBL_CONFIRM_CHARACTER", FontType.KOMTXTB, ref _pressXToPickText)));
        _pressXToJoinText.spriteAsset = _buttonPrompt.GetPlatformSpriteAsset();
        _pressXToJoinText.text = string.Format(Localizer.instance.GetTranslatedKey("LBL_PRESS_TO_JOIN", FontType.KOMTXTB, ref _pressXToJoinText), _buttonPrompt.GetPromptKey(PromptType.X));
        if (_HUDTypeCache == UI_HUD_Player.HUDType.WaitForNextRoom)
        {
            _pleaseWaitText.text = Localizer.instance.GetTranslatedKey("LBL_WAIT_FOR_NEXT_SCREEN", FontType.KOMTITA, ref _pleaseWaitText);
        }
        else if (_HUDTypeCache == UI_HUD_Player.HUDType.PleaseWait)
        {
            _pleaseWaitText.text = Localizer.instance.GetTranslatedKey("LBL_PLEASE_WAIT", FontType.KOMTITA, ref _pleaseWaitText);
        }
    }

    private void Start()
    {
        // Subscribed in Start and removed in OnDestroy, so the HUD relocalizes whenever global
        // settings change while it exists.
        GlobalSettings.instance.OnSettingsChanged += OnSettingsChanged;
    }

    private void OnDestroy()
    {
        GlobalSettings.instance.OnSettingsChanged -= OnSettingsChanged;
    }
}
