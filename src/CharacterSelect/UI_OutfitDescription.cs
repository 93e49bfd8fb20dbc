/*
 * Fills the description panel with a name, description and image; a null image is hidden by making
 * the image color clear, and any other image has its tint reset to white.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary> Script placed on item description within the menu screen display. </summary>
public class UI_OutfitDescription : MonoBehaviour
{
    public TextMeshProUGUI  ItemName;
    public TextMeshProUGUI  ItemDescription;
    [SerializeField]
    private Image           _itemImage;


    #region Single Item Display

    public void UpdateDisplay(string _name, string _description, Sprite _image)
    {
        ItemName.text           = _name;
        ItemDescription.text    = _description;
        _itemImage.sprite       = _image;
        _itemImage.color        = Color.white;

        if (_image == null)
            _itemImage.color = Color.clear;
    }
    #endregion
}
