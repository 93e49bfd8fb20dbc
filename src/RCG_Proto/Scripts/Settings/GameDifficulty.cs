/// <summary>
/// Global, mutable difficulty multipliers; any code can read or change them at runtime.
/// </summary>
public static class DifficultySettings
{
    public static float EnemyStaminaBoostPct = 1.2f;

    public static float PlayerDamageIncreasePct = 1.2f;

    public static float PlayerMoneyDecreasePct = 0.75f;
}
