/*
 * Settings selector that can also start a LerpTool animation when it is pressed.
 */
using NaughtyAttributes;

public class UI_MainSettingsButton : UI_MainSettingsSelector
{
    [BoxGroup("Pressed References"), UnityEngine.SerializeField]
    private LerpTool _pressedAnim = null;

    public void PlayPressedAnim()
    {
        _pressedAnim.Begin();
    }
}
