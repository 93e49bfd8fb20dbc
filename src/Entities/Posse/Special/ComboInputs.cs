/// <summary>
/// Four combo input kinds; Quick, value 0, is the unset default.
/// </summary>
public enum ComboInputs
{
    Quick,
    Heavy,
    Special,
    BackAttack
}
