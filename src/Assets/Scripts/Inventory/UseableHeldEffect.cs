/// <summary>
/// Four held-item effects, numbered 0 to 3 in declared order.
/// </summary>
public enum UseableHeldEffect
{
    ConstructionNoBreak,
    HouseholdNoBreak,
    SportsNoBreak,
    ToyNoBreak
}
