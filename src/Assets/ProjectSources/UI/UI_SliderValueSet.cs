/*
 * Copies the scrollbar's value into the slider every frame, so the slider follows the scrollbar.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_SliderValueSet : MonoBehaviour
{
    [SerializeField]
    private Scrollbar _scrollbar;
    [SerializeField]
    private Slider _slider;

    protected void Update()
    {
        _slider.value = _scrollbar.value;
    }
}
