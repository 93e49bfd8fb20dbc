/*
 * Gives a trigger button a short pressed look: Click swaps in the clicked sprite and Update swaps
 * the unclicked one back once _clickedTime seconds of unscaled time have passed, so it still
 * reverts when the time scale is zero. Clicking again before it reverts restarts the full wait.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary> Placed on each trigger button display to change the graphic on click. </summary>
public class UI_ExtendedMap_TriggerButton : MonoBehaviour
{
    [SerializeField]
    private Image   _image;
    [SerializeField]
    private Sprite  _unclickedSprite;
    [SerializeField]
    private Sprite  _clickedSprite;

    [SerializeField]
    private float   _clickedTime;
    private float   _clickedTimer;
    private bool    _clicked;


    #region Update Functions

    public void Click()
    {
        _clicked = true;
        _clickedTimer = 0f;

        _image.sprite = _clickedSprite;
    }
    #endregion

    #region Unity Functions

    private void Update()
    {
        if (_clicked)
        {
            _clickedTimer += Time.unscaledDeltaTime;

            // Unclick
            if (_clickedTimer >= _clickedTime)
            {
                _clickedTimer = 0f;
                _clicked = false;
                _image.sprite = _unclickedSprite;
            }
        }
    }

    #endregion
}
