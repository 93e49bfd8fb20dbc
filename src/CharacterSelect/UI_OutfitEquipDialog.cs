using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary> Script placed on dialog window to ask if player wants to unequip an item. </summary>
public class UI_OutfitEquipDialog : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI     _unequipField;
    [SerializeField]
    private ButtonPromptOnStart _yesField;
    [SerializeField]
    private ButtonPromptOnStart _noField;

    [SerializeField]
    private string              _unequipThisKey;


    #region Single Item Display

    public void ToggleEquipDialogBox(bool _enabled)
    {
        gameObject.SetActive(_enabled);
        Localize();
    }

    public void Localize()
    {
        _unequipField.text  = Localizer.instance.GetTranslatedKey(_unequipThisKey, FontType.KOMTITA, ref _unequipField);
        _yesField.OnEnable();
        _noField.OnEnable();
    }
    #endregion
}
