using UnityEngine;

public class UI_StartOption : MonoBehaviour
{
    #region variables

    [SerializeField]
    private GameObject HoveredArrow;

    #endregion

    public void OnHover()
    {
        HoveredArrow.SetActive(true);
    }

    public void OnUnHover()
    {
        HoveredArrow.SetActive(false);
    }
}
