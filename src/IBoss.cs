/// <summary>
/// What other code can read from a boss: only its stamina percentage.
/// </summary>
public interface IBoss
{
    float BossStaminaPercentage { get; }
}
