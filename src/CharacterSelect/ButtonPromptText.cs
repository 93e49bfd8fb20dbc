using System.Text;
using UnityEngine;
using TMPro;

// Writes button prompts into a text field as the platform's button icons (sprites of its sprite asset) and their texts.
public class ButtonPromptText : MonoBehaviour
{
    private const string PromptSeparator = "   ";

    [SerializeField]
    private TMP_SpriteAsset     _xboxSpriteAsset;
    [SerializeField]
    private TMP_SpriteAsset     _ps4SpriteAsset;
    [SerializeField]
    private TMP_SpriteAsset     _switchSpriteAsset;

    public void Show(TextMeshProUGUI _textField, params ButtonPrompt[] _prompts)
    {
        StringBuilder text = new StringBuilder();
        for (int i = 0; i < _prompts.Length; i++)
        {
            if (i > 0)
            {
                text.Append(PromptSeparator);
            }
            text.Append(GetPromptKey(_prompts[i].Type)).Append(' ').Append(_prompts[i].Text);
        }

        _textField.spriteAsset = GetPlatformSpriteAsset();
        _textField.text = text.ToString();
    }

    public TMP_SpriteAsset GetPlatformSpriteAsset()
    {
#if UNITY_PS4
        return _ps4SpriteAsset;
#elif UNITY_SWITCH
        return _switchSpriteAsset;
#else
        return _xboxSpriteAsset;
#endif
    }

    // The sprite tag of the button's icon: each platform's sprite asset names its icons after the PromptType values.
    public string GetPromptKey(PromptType _type)
    {
        return "<sprite name=\"" + _type + "\">";
    }
}
