/*
 * Swaps this object's Image sprite, fetching and caching the Image on first use.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Image_SpriteSetter : MonoBehaviour 
{
	private Image _image;

    public void SetSprite(Sprite _sprite)
    {
        if (_image == null) _image = GetComponent<Image>();

        _image.sprite = _sprite;
    }
}
