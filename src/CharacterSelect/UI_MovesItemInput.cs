/*
 * Turns one move input into either a prompt string, a fixed symbol, a localized word or an icon.
 * Button and direction inputs use prompt keys from ButtonPromptText with its platform sprite
 * asset, and only the image branch leaves the text empty.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary> Each individual input display piece within the moves item display. </summary>
public class UI_MovesItemInput : MonoBehaviour
{
    [SerializeField]
    private ButtonPromptText    _buttonPrompt;
    [SerializeField]
    private Image               _inputImage;
    [SerializeField]
    private TextMeshProUGUI     _inputText;

    public void ShowInput(Data_MovesInputIcons _inputIcons, MoveInputs _inputMove)
    {
        _inputText.spriteAsset = _buttonPrompt.GetPlatformSpriteAsset();
        string inputText = string.Empty;
        switch (_inputMove)
        {
            case MoveInputs.A:
                inputText = _buttonPrompt.GetPromptKey(PromptType.A);
                
                break;
            case MoveInputs.B:
                inputText = _buttonPrompt.GetPromptKey(PromptType.B);
                break;
            case MoveInputs.Block:
                inputText = _buttonPrompt.GetPromptKey(PromptType.RTrigger);
                break;

            // TEXT STRINGS
            case MoveInputs.Charge:
                inputText = Localizer.instance.GetTranslatedKey("LBL_BUTTON_CHARGE", FontType.OdinRounded, ref _inputText);
                break;
            case MoveInputs.Comma:
                inputText = ",";
                break;

            // ICONS
            case MoveInputs.Dash:
                _inputImage.sprite = _inputIcons.GetIcon(MoveInputs.Dash);
                break;
            
            // DIRECTIONS
            case MoveInputs.Down:
                inputText = _buttonPrompt.GetPromptKey(PromptType.MoveDown);
                break;
            case MoveInputs.Left:
                inputText = _buttonPrompt.GetPromptKey(PromptType.MoveLeft);
                break;
           
           // TEXT STRINGS
            case MoveInputs.Plus:
                inputText = "+";
                break;
            case MoveInputs.Rapidly:
                inputText = Localizer.instance.GetTranslatedKey("LBL_BUTTON_RAPIDLY", FontType.OdinRounded, ref _inputText);
                break;
            
            // DIRECTIONS
            case MoveInputs.Right:
                inputText = _buttonPrompt.GetPromptKey(PromptType.MoveRight);
                break;
            case MoveInputs.Up:
                inputText = _buttonPrompt.GetPromptKey(PromptType.MoveUp);
                break;
            
            case MoveInputs.X:
                inputText = _buttonPrompt.GetPromptKey(PromptType.X);
                break;
            case MoveInputs.Y:
                inputText = _buttonPrompt.GetPromptKey(PromptType.Y);
                break;
        }

        // The image is shown exactly when the text is empty, which for the listed cases means
        // Dash; any input without a case also ends here and shows the image with whatever sprite
        // it already holds.
        _inputImage.enabled = string.IsNullOrEmpty(inputText);
        _inputText.text = inputText;
    }
}
