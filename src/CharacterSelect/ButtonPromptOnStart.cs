using UnityEngine;
using TMPro;

// Shows one fixed button prompt (e.g. "(A) Yes") in its text field whenever it is enabled or relocalized.
public class ButtonPromptOnStart : MonoBehaviour
{
    [SerializeField]
    private ButtonPromptText    _buttonPrompt;
    [SerializeField]
    private TextMeshProUGUI     _promptText;
    [SerializeField]
    private PromptType          _promptType;
    [SerializeField]
    private string              _promptKey;
    [SerializeField]
    private FontType            _font = FontType.KOMTITA;

    public void OnEnable()
    {
        Relocalize();
    }

    public void Relocalize()
    {
        if (!LoadRequiredAssets.HasLoaded())
        {
            return;
        }

        _buttonPrompt.Show(_promptText, new ButtonPrompt(_promptType, Localizer.instance.GetTranslatedKey(_promptKey, _font, ref _promptText)));
    }
}
