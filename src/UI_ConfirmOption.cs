/*
 * Gives one confirmation choice its look: hover images are tinted white when hovered and gray
 * otherwise, and a select animation plays.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UI_ConfirmOption : MonoBehaviour
{
    #region Inspector Fields 

    public UI_InputSelectable Selectable;

    [SerializeField]
    private Image[] HoverImages;

    [SerializeField]
    private LerpTool SelectAnim;

    [SerializeField]
    private UnityEvent OnSelectEnded;

    #endregion

    public virtual void SetHovered(bool _isHovered)
    {
        for (int i = 0; i < HoverImages.Length; i++)
        {
            HoverImages[i].color = _isHovered ? Color.white : Color.gray;
        }
    }

    public void SelectAnimBegin()
    {
        // When an end event is set, it is handed to the animation's Begin overload; otherwise the
        // plain Begin is used.
        if (OnSelectEnded != null)
            SelectAnim.Begin(OnSelectEnded);
        else 
            SelectAnim.Begin();
    }
}
