/*
 * Runs climbing for a combat entity. Touch callbacks and a downward raycast set the current
 * climbable, and CanClimb and CanClimbDown decide from input and surface whether a climb may
 * begin. Start clears motion, Update drives the climb each frame, and End restores the animator
 * and facing. While climbing, Update turns off gravity, sets frame velocity from input times
 * ClimbSpeed and pauses or resumes the animator. Enemies must also pass a nav-path check, and the
 * timer fed by OnUpdate_TrackLastClimb must reach 2 after End resets it.
 */
using System;
using UnityEngine;

[Serializable]
public class Climb
{
    public Climable CurrentClimable
    {
        get;
        set;
    }

    public bool TouchingClimbSurface
    {
        get;
        set;
    }

    public bool ProbeDownTouching { get; set; }

    public bool IsClimbing
    {
        get;
        set;
    }

    public bool FallNoClimb
    {
        get;
        set;
    }

    public Climb(CombatEntity combatEntity)
    {
        this._combatEntity = combatEntity;
    }

    public void SetCombatEntity(CombatEntity combatEntity)
    {
        this._combatEntity = combatEntity;
    }

    public bool CanClimb()
    {
        bool canClimb = true;
        bool holdTimeSatisfied = true;
        // Enemies are also gated: DoPathChangeYPosition(0.2f) on their nav agent must return true,
        // and the time since the last climb ended must reach 2.
        if (_combatEntity is VALLARIA.EnemyEnitity)
        {
            var enemyEnitity = _combatEntity as VALLARIA.EnemyEnitity;
            if (!enemyEnitity.mNavMeshAgent.DoPathChangeYPosition(0.2f))
                return false;
            
            if(_lastClimbCount < 2)
                holdTimeSatisfied = false;
        }

        // Needs up input (VerticalDir 1) and position y plus 0.5 below the climbable's top.
        // Example: at y 3.2 with top 4, 3.7 < 4 passes; at y 3.6, 4.1 fails.
        return TouchingClimbSurface &&
               this._combatEntity.CombatInput.VerticalDir == 1 &&
               !FallNoClimb &&
               this._combatEntity.transform.position.y + 0.5f < CurrentClimable.Bounds().max.y
                && canClimb == true && holdTimeSatisfied == true;
    }

    public bool CanClimbDown()
    {
        bool holdTimeSatisfied = true;
        if (_combatEntity is VALLARIA.EnemyEnitity)
        {
            var enemyEnitity = _combatEntity as VALLARIA.EnemyEnitity;
            if (!enemyEnitity.mNavMeshAgent.DoPathChangeYPosition(0.2f))
                return false;

            if (_lastClimbCount < 2)
                holdTimeSatisfied = false;
        }
        // Climbing down uses the ground probe result instead of surface contact and needs down
        // input (VerticalDir -1).
        return ProbeDownTouching &&
               this._combatEntity.CombatInput.VerticalDir == -1 &&
               !FallNoClimb &&
               CurrentClimable != null
            && holdTimeSatisfied == true;
    }

    
    public void Update()
    {
        // While grounded, FallNoClimb is cleared and the down probe runs every frame; in the air
        // the probe flag is dropped, so CanClimbDown fails.
        if (this._combatEntity.IsGrounded)
        {
            FallNoClimb = false;
            ClimbDownProbe();
        }
        else
        {
            ProbeDownTouching = false;
        }
        if (!this.IsClimbing || this.CurrentClimable == null)
        {
            return;
        }
        // Gravity is off and vertical velocity is zeroed, so the climb moves by the frame velocity
        // set below.
        this._combatEntity.EntityPhysics.ApplyGravity = false;
        this._combatEntity.EntityPhysics.SetVelocityY(0f);
        this._combatEntity.ResetFrameVelocity();
        float num = 0f;
        // With LockPlayerX the entity snaps to the climbable's center x and gets no horizontal
        // speed; otherwise horizontal input moves it at ClimbSpeed.
        if (this.CurrentClimable.LockPlayerX)
        {
            float num2 = this.CurrentClimable.Bounds().center.x - this._combatEntity.transform.position.x;
            this._combatEntity.transform.position = new Vector3(this.CurrentClimable.Bounds().center.x, this._combatEntity.transform.position.y, this._combatEntity.transform.position.z);
            this._combatEntity.EntityPhysics.SetVelocityX(0f);
        }
        else
        {
            num = (float)this._combatEntity.CombatInput.HorizontalDir * this.ClimbSpeed;
        }
        // Example: VerticalDir 1 with ClimbSpeed 1.5 gives 1.5 upward; HorizontalDir -1 on an
        // unlocked surface adds -1.5 in x.
        this._combatEntity.SetFrameVelocity(num, (float)this._combatEntity.CombatInput.VerticalDir * this.ClimbSpeed, 0f);
        // Keeps the last nonzero horizontal direction so End can restore facing from it.
        if (this._combatEntity.CombatInput.HorizontalDir != 0)
        {
            this._facing = this._combatEntity.CombatInput.HorizontalDir;
        }
        this.AnimPlayback();
    }

    private void AnimPlayback()
    {
        bool flag = false;
        if (!this._combatEntity.CombatInput.HasDirectionalInput && !this._pausedAnim)
        {
            flag = false;
        }
        else
        {
            // A resume needs the animation to be paused and frame velocity above 0.3; for example,
            // a 1.5 climb speed passes.
            if (this._combatEntity.GetFrameVelocity().magnitude > 0.3f && this._pausedAnim)
            {
                flag = true;
            }
        }
        if (this.CurrentClimable.LockPlayerX && this._combatEntity.CombatInput.VerticalDir == 0 && !this._pausedAnim)
        {
            flag = false;
        }
        // Animator speed 0 holds the current climb pose, and _pausedAnim records that for the next
        // call.
        if (!flag)
        {
            this._combatEntity.Animator.speed = 0f;
            this._pausedAnim = true;
        }
        else
        {
            this._combatEntity.Animator.speed = 1f;
            this._pausedAnim = false;
        }
    }

    public void Start()
    {
        // Velocity, acceleration, frame velocity and inputs are all cleared, so the climb starts
        // from rest without carried momentum.
        this._pausedAnim = false;
        this._combatEntity.EntityPhysics.Velocity = Vector3.zero;
        this._combatEntity.EntityPhysics.Acceleration = Vector3.zero;
        this._combatEntity.ResetFrameVelocity();
        this._combatEntity.CombatInput.SetInputsToZero();
        // The Rigidbody is optional, so its velocity is cleared only when one is attached.
        if (this._combatEntity.Rigidbody)
        {
            this._combatEntity.Rigidbody.velocity = Vector3.zero;
        }
        // Keeps the entry facing so End restores it when there was no horizontal input during the
        // climb.
        this._facing = this._combatEntity.Facing.FacingSign;
        this.IsClimbing = true;
    }

    public void End()
    {
        // Restores normal animator speed in case the climb ended while paused, and restarts the
        // timer that gates enemy climbing.
        this._combatEntity.Animator.speed = 1f;
        this._combatEntity.Facing.SetFacingFromSign(this._facing);
        this.IsClimbing = false;

        ResetClimbCount();
    }

    public void TouchClimableSurface(Climable climable)
    {
        this.TouchingClimbSurface = true;
        this.CurrentClimable = climable;
    }

    public void UntouchClimableSurface()
    {
        this.TouchingClimbSurface = false;
        // A null climbable also makes Update skip climb movement and makes CanClimbDown fail.
        this.CurrentClimable = null;
    }

    public float ClimableHeight()
    {
        if (this.CurrentClimable == null)
        {
            return 0f;
        }
        return this.CurrentClimable.Height;
    }

    /// <summary>
    /// Gives the climbable's bounds center with z moved to its minimum face, or null when no
    /// surface is set.
    /// </summary>
    public Vector3? ClimablePos()
    {
        if (this.CurrentClimable == null)
        {
            return null;
        }
        Vector3 result = this.CurrentClimable.Bounds().center;
        result.z = this.CurrentClimable.Bounds().min.z;
        return new Vector3?(result);
    }

    public float ClimbTopOffset = 1.6f;

    public float ClimbSpeed = 1.5f;

    private CombatEntity _combatEntity;

    private bool _pausedAnim;

    private int _facing;

    /// <summary>
    /// Reused hit buffer for RaycastNonAlloc; hits past 32 are dropped.
    /// </summary>
    private RaycastHit[] _OptimizeRaycastHit = new RaycastHit[32];

    public bool ClimbDownProbe()
    {
        if (_OptimizeRaycastHit == null)
            _OptimizeRaycastHit = new RaycastHit[32];

        float length = 2.5f;

        Vector3 pos = this._combatEntity.transform.position;
        // The ray starts 0.5 above the entity's position and runs 2.5 down, so it reaches
        // colliders up to 2 below that position, on the Default layer only.
        pos.y += 0.5f;
        int hitCount = Physics.RaycastNonAlloc(pos, Vector3.down, _OptimizeRaycastHit, length, 1 << LayerMask.NameToLayer("Default"));



        Debug.DrawLine(_combatEntity.transform.position, _combatEntity.transform.position + Vector3.down * length, Color.red);
        for (int i = 0; i < hitCount; i++)
        {
            RaycastHit r = _OptimizeRaycastHit[i];
            // Skips hits with zero distance at the origin point, which is how the raycast reports
            // colliders that already overlap the ray's start.
            if (r.distance == 0 && r.point == Vector3.zero)
                continue;

            // The entity's own collider is ignored, and the first other hit with a Climable wins
            // in buffer order, which is not sorted by distance.
            if (r.collider != this._combatEntity.Collider)
            {
                Climable c = Climable.GetClimableFromCollider(r.collider);
                if (c != null)
                {
                    ProbeDownTouching = true;
                    CurrentClimable = c;
                    return true;
                }
            }
        }
        ProbeDownTouching = false;
        return false;
    }

    /// <summary>
    /// Time gathered by OnUpdate_TrackLastClimb and zeroed by ResetClimbCount; enemies can't climb
    /// until it reaches 2.
    /// </summary>
    private float _lastClimbCount;
    public void OnUpdate_TrackLastClimb()
    {
        _lastClimbCount += Time.deltaTime;
    }

    public void ResetClimbCount()
    {
        _lastClimbCount = 0;
    }
}
