/*
 * Shows a requirement as a bracketed box that UpdateDisplay marks with an X once the collected
 * amount equals the target.
 */
using UnityEngine;
using NaughtyAttributes;
using TMPro;

public class UI_QuestLineItemSpotDisplay : UI_QuestLineItemDisplay
{
    [SerializeField]
    private string _fieldLeft = "[  ";

    [SerializeField]
    private string _fieldRight = "  ]";

    public override void UpdateDisplay(int _amount)
    {
        // Any other amount leaves the text unchanged, so a marked box is not cleared here.
        if (_amount == _questRequirement.AmountToCollect)
        {
            //Make X appear
            _countField.text = _fieldLeft + "X" + _fieldRight;
            // With the default brackets, "[  X  ]" loses index 4 and then index 1, becoming "[ X
            // ]"; removing the later index first keeps the earlier one from shifting. The combined
            // text needs at least five characters.
            _countField.text = _countField.text.Remove(4, 1);
            _countField.text = _countField.text.Remove(1, 1);
        }
    }

    public override void Init(QuestRequirement _requirement)
    {
        _questRequirement = _requirement;

        _countField.text = _fieldLeft + _fieldRight;
        _itemField.text = Localizer.instance.GetTranslatedKey((_requirement.WhatToCollect as Data_QuestItemRequirement).ItemName, _fontType, ref _itemField);
    }
}
