/// <summary>
/// Eleven hit reactions numbered 0 to 10; Normal is the default.
/// </summary>
public enum ReactionType
{
    Normal,
    Medium,
    Heavy,
    Knockdown,
    Blownback,
    AirBlownback,
    Blownback_WallBounceHigh,
    Slammed,
    Groundhit,
    Heldhit,
    Whiff
}
