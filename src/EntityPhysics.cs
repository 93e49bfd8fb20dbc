/*
 * Integrates velocity and acceleration for one combat entity each step. Callers add forces through
 * AddAcceleration or set velocity directly, then call UpdatePhysics, which also returns a new
 * position, or UpdatePhysics2, which updates velocity only; both consume and reset the accumulated
 * acceleration. Terminal fall speed, per-axis X/Z speed caps and per-axis drag are applied around
 * the integration, and SetCombatEntity links the owner so UpdatePhysics2 can skip gravity while it
 * is grounded.
 */
using System;
using UnityEngine;

[Serializable]
public class EntityPhysics
{
    private CombatEntity _combatEntity;

    /// <summary>
    ///     Current body velocity.
    /// </summary>
    [SerializeField]
    private Vector3 _vel;

    /// <summary>
    ///     Current body acceleration.
    /// </summary>
    [SerializeField]
    private Vector3 _acc;

    /// <summary>
    ///     Constant "downward" acceleration  on this body in units/second. For example, use {0,-1,0} for typical Y-up gravity.
    /// </summary>
    [SerializeField]
    private Vector3 _gravity = 9.8f * Vector3.down;

    /// <summary>
    ///     Terminal: The maximum b2Velocity value (magnitude only, use negative on your own!)
    /// </summary>
    [SerializeField]
    private float _terminalVel;

    /// <summary>
    /// A negative cap disables clamping on that axis, while zero holds the axis still.
    /// </summary>
    [SerializeField]
    private float _maxSpeedX;
    [SerializeField]
    private float _maxSpeedZ;

    /// <summary>
    ///     Drag on the velocity, so the body will eventually stop in free space.
    /// </summary>
    [SerializeField]
    private Vector3 _drag;

    /// <summary>
    ///     The amount of gravity that will be applied to this body.
    /// </summary>
    [SerializeField]
    private float _gravityScale = 1f;

    /// <summary>
    ///     Step height: The maximum valid height that a body can step up onto in world units.
    /// </summary>
    [SerializeField]
    private float _stepHeight = 0.2f;

    private bool _applyGravity;

    public void SetCombatEntity(CombatEntity inCombatEntity)
    {
        _combatEntity = inCombatEntity;
    }

    public Vector3 Velocity
    {
        get { return _vel; }
        set { _vel = value; }
    }

    public Vector3 Acceleration
    {
        get { return _acc; }
        set { _acc = value; }
    }

    public Vector3 Gravity
    {
        get { return _gravity; }
        set { _gravity = value; }
    }

    public float GravityScale
    {
        get { return _gravityScale; }
        // Negative values become 0, so this setter can switch gravity off but never reverse it.
        set { _gravityScale = Mathf.Max(0, value); }
    }

    public float TerminalVelocity
    {
        get { return _terminalVel; }
        set { _terminalVel = value; }
    }

    public float MaxSpeedX
    {
        get { return _maxSpeedX; }
        set { _maxSpeedX = value; }
    }
    public float MaxSpeedZ
    {
        get { return _maxSpeedZ; }
        set { _maxSpeedZ = value; }
    }

    public Vector3 Drag
    {
        get { return _drag; }
        set { _drag = value; }
    }

    public float HorizontalDrag
    {
        get { return _drag.x; }
        set { _drag = new Vector3(value, _drag.y, _drag.z); }
    }

    public float StepHeight
    {
        get { return Mathf.Max(_stepHeight, 0); }
        set { _stepHeight = Mathf.Max(value, 0); }
    }

    /// <summary>
    /// Accumulates until the next UpdatePhysics or UpdatePhysics2 call clears it, so a force must
    /// be added every step to persist.
    /// </summary>
    public void AddAcceleration(Vector3 acc)
    {
        _acc += acc;
    }

    public Vector3 PredragVelocity { get; set; }

    public bool ApplyDrag { get; set; }

    public bool ApplyGravity
    {
        get { return _applyGravity; }
        set { _applyGravity = value; }
    }

    public Vector3 UpdatePhysics(Vector3 currentPos, float timeDt)
    {
        Vector3 tmpPos = currentPos;

        if (ApplyGravity)
        {
            _acc += _gravity * _gravityScale;
        }

        // Only downward speed is limited; a terminal velocity of 0 or less means no limit.
        if (_terminalVel > 0 && _vel.y < -_terminalVel)
        {
            _vel.y = -_terminalVel;
        }

        if (_maxSpeedX >= 0)
        {
            _vel.x = Mathf.Clamp(_vel.x, -_maxSpeedX, _maxSpeedX);
        }

        if(_maxSpeedZ >= 0)
        {
            _vel.z = Mathf.Clamp(_vel.z, -_maxSpeedZ, _maxSpeedZ);
        }

        PredragVelocity = _vel;
        // Constant-acceleration displacement. Example: vel.y 0, gravity -9.8, scale 1, dt 0.1
        // gives posDelta.y = 0.5 * -9.8 * 0.01 = -0.049, and vel.y afterwards is -0.98.
        Vector3 posDelta = _vel * timeDt + 0.5f * _acc * timeDt * timeDt;
        float dbgMaxSpeedX = _maxSpeedX * timeDt;
        // Displacement is also capped to one step of max speed, e.g. MaxSpeedX 5 at dt 0.02 limits
        // x movement to 0.1 per step.
        if (_maxSpeedX >= 0) posDelta.x = Mathf.Clamp(posDelta.x, -dbgMaxSpeedX, dbgMaxSpeedX);
        float dbgMaxSpeedZ = _maxSpeedZ * timeDt;
        if (_maxSpeedZ >= 0) posDelta.z = Mathf.Clamp(posDelta.z, -dbgMaxSpeedZ, dbgMaxSpeedZ);
        tmpPos += posDelta;
        _vel += _acc * timeDt;

        // Caps are reapplied after integration so the stored velocity stays within them going into
        // the next step.
        if (_terminalVel > 0 && _vel.y < -_terminalVel)
        {
            _vel.y = -_terminalVel;
        }

        if (_maxSpeedX >= 0)
        {
            _vel.x = Mathf.Clamp(_vel.x, -_maxSpeedX, _maxSpeedX);
        }

        if (_maxSpeedZ >= 0)
        {
            _vel.z = Mathf.Clamp(_vel.z, -_maxSpeedZ, _maxSpeedZ);
        }
        if (ApplyDrag)
        {
            // Drag scales velocity by 1 - drag*dt clamped to 0..1: drag 5 at dt 0.02 keeps 90%,
            // while drag 60 gives -0.2, clamped to 0, which stops that axis.
            _vel.x *= Mathf.Clamp01(1f - _drag.x * timeDt);
            _vel.y *= Mathf.Clamp01(1f - _drag.y * timeDt);
            _vel.z *= Mathf.Clamp01(1f - _drag.z * timeDt);
        }

        _acc = Vector3.zero;
        return tmpPos;
    }

    public Vector3 UpdatePhysics2(float timeDt)
    {
        bool isGrounded = false;

        if (_combatEntity != null && _combatEntity.IsGrounded)
        {
            isGrounded = true;
        }

        // Unlike UpdatePhysics, gravity is skipped while the linked entity is grounded; with no
        // entity linked it always applies.
        if (ApplyGravity && !isGrounded)
        {
            _acc += _gravity * _gravityScale;
        }

        if (_terminalVel > 0 && _vel.y < -_terminalVel)
        {
            _vel.y = -_terminalVel;
        }

        if (_maxSpeedX >= 0)
        {
            _vel.x = Mathf.Clamp(_vel.x, -_maxSpeedX, _maxSpeedX);
        }

        if (_maxSpeedZ >= 0)
        {
            _vel.z = Mathf.Clamp(_vel.z, -_maxSpeedZ, _maxSpeedZ);
        }

        PredragVelocity = _vel;
        _vel += _acc * timeDt;

        if (_terminalVel > 0 && _vel.y < -_terminalVel)
        {
            _vel.y = -_terminalVel;
        }

        if (_maxSpeedX >= 0)
        {
            _vel.x = Mathf.Clamp(_vel.x, -_maxSpeedX, _maxSpeedX);
        }

        if (_maxSpeedZ >= 0)
        {
            _vel.z = Mathf.Clamp(_vel.z, -_maxSpeedZ, _maxSpeedZ);
        }
        if (ApplyDrag)
        {
            _vel.x *= Mathf.Clamp01(1f - _drag.x * timeDt);
            _vel.y *= Mathf.Clamp01(1f - _drag.y * timeDt);
            _vel.z *= Mathf.Clamp01(1f - _drag.z * timeDt);
        }

        _acc = Vector3.zero;
        // Returns the clamped velocity from before this step's acceleration and drag, not the
        // updated velocity.
        return PredragVelocity;
    }

    /// <summary>
    ///     Sets the horizontal velocity of the body.
    /// </summary>
    public void SetVelocityX(float velocity)
    {
        _vel.x = velocity;
    }

    /// <summary>
    ///     Sets the vertical velocity of the body.
    /// </summary>
    public void SetVelocityY(float velocity)
    {
        _vel.y = velocity;
    }

    /// <summary>
    ///     Sets the depth velocity of the body.
    /// </summary>
    public void SetVelocityZ(float velocity)
    {
        _vel.z = velocity;
    }
}
