/// <summary>
/// Four special item effects numbered 0 to 3; InfiniteSP20Seconds is default.
/// </summary>
public enum UseableSpecialEffect
{
    InfiniteSP20Seconds,
    MaxAG20Seconds,
    SlowBy10Levels30Seconds,
    ReplenishStaminaAndSpecial
}
