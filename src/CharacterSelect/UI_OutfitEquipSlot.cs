using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary> Script placed on item equip slots within the menu screen display. </summary>
public class UI_OutfitEquipSlot : MonoBehaviour
{
    public TextMeshProUGUI  ItemTitle;
    [SerializeField]
    private Image           _itemImage;


    #region Single Item Display

    public void UpdateSlotDisplay(Sprite _image, string _name)
    {
        _itemImage.gameObject.SetActive(true);
        _itemImage.sprite   = _image;
        ItemTitle.text      = _name;
    }

    public void ClearDisplay()
    {
        _itemImage.gameObject.SetActive(false);
        ItemTitle.text      = string.Empty;
    }
    #endregion
}
