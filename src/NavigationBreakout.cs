/// <summary>
/// Holds which single kind of breakout is allowed, as a bit flag set by AllowBreakout, which
/// replaces any earlier choice. GeBreakoutType reports Jump when jump is pressed, else Direction
/// when any direction is held, and None otherwise or after Reset.
/// </summary>
public class NavigationBreakout
{
    public enum BreakoutType
    {
        None,
        Jump,
        Direction
    }

	private CombatEntity _combatEntity;
    private int _breakoutAllowed;
	
    public NavigationBreakout(CombatEntity combatEntity)
    {
        _combatEntity = combatEntity;
    }

    public void Reset()
    {
        _breakoutAllowed = 0;
    }

    public void AllowBreakout(BreakoutType breakoutType)
    {
        _breakoutAllowed = 1 << (int)breakoutType;
    }

    public BreakoutType GeBreakoutType()
    {
        if ((_breakoutAllowed & (1 << (int)BreakoutType.Jump)) != 0
            && _combatEntity.CombatInput.Jump)
        {
            return BreakoutType.Jump;
        }

        if ((_breakoutAllowed & (1 << (int)BreakoutType.Direction)) != 0)
        {
            if (_combatEntity.CombatInput.HorizontalDir != 0
            || _combatEntity.CombatInput.VerticalDir != 0)
            {
                return BreakoutType.Direction;
            }
        }

        return BreakoutType.None;
    }
}
