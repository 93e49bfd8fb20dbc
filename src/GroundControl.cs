/*
 * Turns directional input into a per-frame walking velocity for either a player or an enemy,
 * chosen by which constructor was used. Update does nothing unless Enabled is set. Players move
 * only when CanWalk allows and face along their input. Enemies face their target only in idle,
 * walk or carry-walk states. Vertical velocity is always 0, and depth speed is scaled by a
 * percentage.
 */
using VALLARIA;
public class GroundControl
{
    public bool Enabled { get; set; }
	private readonly Player _player;
    private readonly EnemyEnitity _enemy;
    
    public GroundControl(Player player)
    {
        _player = player;
    }

    public GroundControl(EnemyEnitity enemy)
    {
        _enemy = enemy;
    }

    public void Update()
    {
        if (!Enabled)
        {
            return;
        }

        if (_player != null)
        {
            if (!_player.CanWalk())
            {
                return;
            }

            _player.SetFacingFromInput();

            _player.SetFrameVelocity
            (
                _player.CombatInput.HorizontalDir * _player.WalkRunSpeed, 0,
                _player.CombatInput.VerticalDir * _player.WalkRunSpeed * _player.WalkRunZSpeedPercentage
            );
        }
        else if (_enemy != null)
        {
            if (_enemy.Fsm.IsCurrentState<EnemyIdle>()
            || _enemy.Fsm.IsCurrentState<EnemyWalk>()
            || _enemy.Fsm.IsCurrentState<EnemyObjectCarryWalk>())
            {
                _enemy.SetFacingFromTarget();
            }

            _enemy.SetFrameVelocity
            (
                _enemy.CombatInput.HorizontalDir * _enemy.WalkRunSpeed, 0,
                _enemy.CombatInput.VerticalDir * _enemy.WalkRunSpeed * _enemy.SpeedZPercent
            );
        }
    }
}
