/*
 * Debug panel that toggles a message area and fills each text with a death-dialog key from an
 * example female or male ticker, followed by that key's translation in red.
 */
using UnityEngine;
using TMPro;

public class UI_Debug_EnemyDeathMessages : MonoBehaviour, IAssetable
{
    #region Inspector Fields

    [SerializeField]
    private Data_CharacterTickers _exampleFemaleTicker, _exampleMaleTicker;

    [SerializeField]
    private GameObject _messageRect;

    [SerializeField]
    private TextMeshProUGUI[] _deathTexts;

    #endregion

    public void ShowFemaleDeathTexts()
    {
        // Each call flips visibility, but the texts are refilled either way.
        _messageRect.SetActive(!_messageRect.activeSelf);

        // The same index reads _deathTexts and Dies, so Dies needs at least as many entries as
        // there are texts.
        for (int i = 0; i < _deathTexts.Length; i++)
        {
            // The result reads "KEY: <color=red>translation</color>", so the raw key and its
            // localized text can be compared side by side.
            _deathTexts[i].text = _exampleFemaleTicker.Dialogs.Dies[i] + ": <color=red>" + Singleton<Localizer>
                                      .instance.GetTranslatedKey(_exampleFemaleTicker.Dialogs.Dies[i], FontType.KOMTITA, ref _deathTexts[i]) + "</color>";
        }
    }

    public void ShowMaleDeathTexts()
    {
        _messageRect.SetActive(!_messageRect.activeSelf);

        for (int i = 0; i < _deathTexts.Length; i++)
        {
            _deathTexts[i].text = _exampleMaleTicker.Dialogs.Dies[i] + ": <color=red>" + Singleton<Localizer>
                                      .instance.GetTranslatedKey(_exampleMaleTicker.Dialogs.Dies[i], FontType.KOMTITA, ref _deathTexts[i]) + "</color>";
        }
    }
}
