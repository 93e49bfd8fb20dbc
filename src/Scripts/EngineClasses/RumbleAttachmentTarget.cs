/// <summary>
/// Two rumble targets: All is 0 and the default, Self is 1.
/// </summary>
public enum RumbleAttachmentTarget
{
    All,
    Self
}
