/*
 * Abstract input source shared by player and AI control. Subclasses write the direction and button
 * flags each frame, and combat code reads them through the public getters. LockStandardButtonPress
 * does nothing by itself. Subclasses call StopAllStandardButtonInput after writing their flags, so
 * the lock wipes the standard buttons for that frame.
 */
using UnityEngine;

public abstract class CombatInput : MonoBehaviour
{
    //----------------------------------------------------------------------------------------
    public int HorizontalDir { get; protected set; }
    public int VerticalDir { get; protected set; }

    private bool _LockStandardButtonPress = false;
    public bool LockStandardButtonPress
    {
        get { return _LockStandardButtonPress; }
        set { _LockStandardButtonPress = value; }
    }

    public bool Jump { get; protected set; }
    /// <summary>
    /// PortraitJump and InteractQuick have public setters so readers can clear them after acting on
    /// them.
    /// </summary>
    public bool PortraitJump { get; set; }
    public bool JumpRelease { get; protected set; }

    public bool Quick { get; protected set; }
    public bool InteractQuick { get; set; }
    public bool Heavy { get; protected set; }
    public bool Special { get; protected set; }
    public bool Block { get; protected set; }

    public bool Recruit { get; protected set; }
    public bool Taunt { get; protected set; }
    public bool Run { get; protected set; }
    public bool Dodge { get; protected set; }

    public bool BackAttack { get; protected set; }

    public bool StartInput { get; protected set; }

    //--- temp variables for interactions ---
    public bool InInteractRange = false;
    public bool InPortrait = false;

    //----------------------------------------------------------------------------------------
    protected virtual void Awake()
    {
    }
    
    //----------------------------------------------------------------------------------------
    protected virtual void Start()
    {
    }

    //----------------------------------------------------------------------------------------
    public void SetInputsToZero()
    {
        // Only the directions are cleared. Button flags keep their values.
        HorizontalDir = 0;
        VerticalDir = 0;
    }

    //----------------------------------------------------------------------------------------
    public bool HasDirectionalInput
    {
        get { return HorizontalDir != 0 || VerticalDir != 0; }
    }

    //----------------------------------------------------------------------------------------
    public bool IsAttacking()
    {
        return Quick || Heavy || Special;
    }

    //----------------------------------------------------------------------------------------
    protected void StopAllStandardButtonInput()
    {
        // Run, Dodge, BackAttack, StartInput and the directions are not cleared, so movement keeps
        // working while standard buttons are locked.
        if(LockStandardButtonPress)
        {
            Jump = false;
            JumpRelease = false;
            Quick = false;
            InteractQuick = false;
            Heavy = false;
            Special = false;
            Block = false;
            Recruit = false;
            Taunt = false;
        }
    }

    //----------------------------------------------------------------------------------------
    public string GetDebugText()
    {
        return string.Empty;
    }
}
