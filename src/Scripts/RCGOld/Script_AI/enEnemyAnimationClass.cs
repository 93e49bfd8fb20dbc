/// <summary>
/// Enemy animation class choice; Idle is the only member, with value 0.
/// </summary>
public enum enEnemyAnimationClass
{
    Idle
}
