/*
 * Steers a player or an enemy while airborne, depending on which constructor built it. After
 * EnableLockedVelocity or EnableUnlockedVelocity, each Update call pushes a frame velocity. It
 * switches itself off when the owner is grounded and not rising, or when the player climbs. For
 * the player, locked mode reuses the stored velocity, and unlocked mode rebuilds it from input and
 * delays facing control; the enemy steers from input unless its current jump move has
 * ApplyGravityScale off.
 */
using UnityEngine;


public class AirControl
{
    /// <summary>
    /// This is the number of seconds of an unlocked jump before facing follows input; landing
    /// resets it.
    /// </summary>
    private const float _kJumpTimeToAllowFacing = 0.4f;

    private readonly VALLARIA.Player _player;
    private readonly VALLARIA.EnemyEnitity _enemy;

    private bool _wasGrounded;
    private Vector3 _velocity;
    private float _facingTimer;

    #region Public Members
    public bool Enabled { get; set; }

    public bool AllowFacingControl { get; set; }

    public bool LockedVelocity { get; set; }

    /// <summary>
    /// This is ignored while air control is active unless force is set, so a mid-air velocity is
    /// only replaced on purpose.
    /// </summary>
    public void SetLockedVelocity(Vector3 velocity, bool force = false)
    {
        if (Enabled && !force)
        {
            return;
        }

        _velocity = velocity;
    }

    public Vector3 GetVelocity()
    {
        return _velocity;
    }

    public void EnableLockedVelocity()
    {
        Enabled = true;
        AllowFacingControl = true;
        LockedVelocity = true;
    }

    /// <summary>
    /// The facing countdown only restarts when coming from the disabled state, so switching modes
    /// mid-air keeps the running timer.
    /// </summary>
    public void EnableUnlockedVelocity()
    {
        if (!Enabled)
        {
            _facingTimer = _kJumpTimeToAllowFacing;
        }

        Enabled = true;
        AllowFacingControl = false;
        LockedVelocity = false;
    }

    public void Update()
    {
        if (!Enabled)
        {
            return;
        }

        if (_player != null)
        {
            // Grounded only ends air control when vertical velocity is not upward, so a jump that
            // still touches the ground on its first frame keeps going.
            if (_player.Climb.IsClimbing || (_player.IsGrounded && _player.EntityPhysics.Velocity.y <= 0))
            {
                Enabled = false;
                _facingTimer = _kJumpTimeToAllowFacing;
                return;
            }

            if (AllowFacingControl)
            {
                _player.SetFacingFromInput();
            }
            
            if(!LockedVelocity)
            {
                UpdateUnlockedVelocity();
            }

            // Only x and z of the stored velocity are used; y is passed as 0.
            _player.SetFrameVelocity(_velocity.x, 0, _velocity.z);
        }
        else if(_enemy != null)
        {
            if (_enemy.IsGrounded)
            {
                if (_enemy.EntityPhysics.Velocity.y <= 0)
                {
                    Enabled = false;
                    _facingTimer = _kJumpTimeToAllowFacing;
                    return;
                }
            }

            if (!LockedVelocity)
            {
                UpdateUnlockedVelocity();
            }

            // Can't get movement input if the jump is custom
            bool bHasCustomJumpMove = false;

            MoveDescription currentMove = _enemy.CurrentMove;
            if (currentMove != null)
            {
                if (currentMove is JumpMoveDescription && !((JumpMoveDescription)currentMove).ApplyGravityScale)
                {
                    bHasCustomJumpMove = true;
                }
            }

            if (!bHasCustomJumpMove)
            {
                _enemy.SetFrameVelocity(_enemy.CombatInput.HorizontalDir * _enemy.WalkRunSpeed, 0, 
                    _enemy.CombatInput.VerticalDir * _enemy.WalkRunSpeed * _enemy.SpeedZPercent);
            }
            else
            {
                _enemy.SetFrameVelocity(_velocity.x, _velocity.y, _velocity.z);
            }
        }
    }
    #endregion

    public AirControl(VALLARIA.Player player)
    {
        _player = player;
    }

    public AirControl(VALLARIA.EnemyEnitity enemy)
    {
        _enemy = enemy;
    }

    #region Private Methods
    private void UpdateLockedVelocity()
    {
       
    }

    /// <summary>
    /// Recomputes x and z only for the player; for example, HorizontalDir 1 with WalkRunSpeed 5
    /// gives x = 5, and z is also scaled by WalkRunZSpeedPercentage. For either owner, it counts
    /// the facing timer down by the fixed step and enables facing control at zero or below.
    /// </summary>
    private void UpdateUnlockedVelocity()
    {
        if (_player != null)
        {
            _velocity.x = _player.CombatInput.HorizontalDir * _player.WalkRunSpeed;
            _velocity.z = _player.CombatInput.VerticalDir * _player.WalkRunSpeed * _player.WalkRunZSpeedPercentage;
        }

        _facingTimer -= Time.fixedDeltaTime;

        if (_facingTimer <= 0)
        {
            AllowFacingControl = true;
        }
    }
    #endregion
}
