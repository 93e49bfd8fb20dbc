// One button prompt: the button to press and the (already localized) text shown after its icon.
public struct ButtonPrompt
{
    public PromptType Type;
    public string Text;

    public ButtonPrompt(PromptType _type, string _text)
    {
        Type = _type;
        Text = _text;
    }
}
