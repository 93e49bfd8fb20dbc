/// <summary>
/// Counts hits toward getting up: each Hit lowers the count from HitsTillGetup, 3 by default, and
/// IsReadyToGetup is true at zero until ResetCount restores it.
/// </summary>
public class GroundReactionTracker
{
	public int HitsTillGetup { get; set; }
	
	private readonly CombatEntity _combatEntity;
	private int _hitsTillGetupCount;
    
	public GroundReactionTracker(CombatEntity combatEntity)
    {
        _combatEntity = combatEntity;
        HitsTillGetup = 3;

        _hitsTillGetupCount = HitsTillGetup;
    }

    public void Hit()
    {
        _hitsTillGetupCount--;
    }

    public void ResetCount()
    {
        _hitsTillGetupCount = HitsTillGetup;
    }

    public bool IsReadyToGetup()
    {
        return _hitsTillGetupCount <= 0;
    }
}
