using UnityEngine;
using TMPro;

public class UI_XboxOneProfile : MonoBehaviour
{
    #region Variables

    private TextMeshProUGUI _textMeshPro;

    #endregion

    private void OnEnable()
    {
        gameObject.SetActive(false);
    }
}
