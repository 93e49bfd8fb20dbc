/*
 * Shows one quest requirement as a localized item name and an "N of M" counter; Init fills both,
 * and UpdateDisplay rewrites only the counter.
 */
using UnityEngine;
using NaughtyAttributes;
using TMPro;
using VALLARIA;
public class UI_QuestLineItemDisplay : MonoBehaviour
{
    [BoxGroup("References")]
    [SerializeField]
    protected TextMeshProUGUI _countField;

    [BoxGroup("References")]
    [SerializeField]
    protected TextMeshProUGUI _itemField;

    [BoxGroup("Localization")]
    [SerializeField]
    protected FontType _fontType;

    protected QuestRequirement _questRequirement;

    public virtual void UpdateDisplay(int _amount)
    {
        // Example: amount 2 with AmountToCollect 5 gives "2 of 5".
        _countField.text = _amount.ToString() + " of " + _questRequirement.AmountToCollect;
    }

    public virtual void Init(QuestRequirement _requirement)
    {
        _questRequirement = _requirement;

        _countField.text = _requirement.AmountCollected.ToString() + " of " + _requirement.AmountToCollect;
        // WhatToCollect must be a Data_QuestItemRequirement; otherwise the as-cast yields null and
        // reading ItemName throws.
        _itemField.text = Localizer.instance.GetTranslatedKey((_requirement.WhatToCollect as Data_QuestItemRequirement).ItemName, _fontType, ref _itemField);
    }
}
