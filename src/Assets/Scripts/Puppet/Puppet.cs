/*
 * Links two combat entities in a grab. SuccessfulGrab marks one entity as master and the other as
 * slave, stores both on each entity's Puppet, stops the slave's gravity and velocity, and moves
 * the slave to the Passive layer. On Update and FixedUpdate, the slave's Puppet sweeps it to a
 * point beside the master and sets its facing. The same Update advances a PuppetHeldRelease timer.
 * Break clears the link and restores the slave's gravity and collision layer. Hits counted by
 * AddGrabHit let the hold end early once they reach GrabHits.
 */
using UnityEngine;

public class Puppet
{
    public float MasterOffsetX = 0.8f;
    const int GrabHits = 5;
    [SerializeField] float _slaveMoveSpeed = 4;
    PuppetHeldRelease _puppetHeldRelease;
    int _grabHitCount = 0;
    

    public Puppet()
    {
        _puppetHeldRelease = new PuppetHeldRelease(this);
    }

    public bool IsMaster { get; set; }
    public bool IsSlave { get; set; }
    public float SlaveOffsetX { get; set; }
    public bool GrabBehind { get; set; }

    public bool InPuppet {
        get {
            return (IsMaster || IsSlave);
        }
    }
    public CombatEntity Master { get; set; }
    public CombatEntity Slave { get; set; }
    public static void SuccessfulGrab(CombatEntity master, CombatEntity slave, bool bGrabBehind = false)
    {
        master.Puppet.IsMaster = true;
        master.Puppet.IsSlave = false;
        master.Puppet.Master = master;
        master.Puppet.Slave = slave;
        master.Puppet._puppetHeldRelease.SuccessfulGrab();
        master.Puppet._grabHitCount = 0;

        master.Puppet.GrabBehind = bGrabBehind;

        slave.Puppet.IsMaster = false;
        slave.Puppet.IsSlave = true;
        slave.Puppet.Master = master;
        slave.Puppet.Slave = slave;

        slave.Puppet.SlaveOffsetX = master.Puppet.MasterOffsetX;
        slave.EntityPhysics.ApplyGravity = false;
        slave.EntityPhysics.Velocity = Vector3.zero;

        slave.Puppet.GrabBehind = bGrabBehind;
        slave.Puppet.LockToOffset();

        slave.gameObject.layer = LayerMask.NameToLayer("Passive");
    }

    public void Update()
    {
        if (IsSlave)
        {
            LockToOffset();
        }

        _puppetHeldRelease.Update();
    }

    public void FixedUpdate()
    {
        if (IsSlave)
        {
            LockToOffset();
        }  
    }

    public void LockToOffset()
    {
        if (IsSlave)
        {
            Vector3 targetPosition = Master.transform.position;
            // Example: a master at x=2 with FacingSign -1 and SlaveOffsetX 0.8 puts the slave at
            // x=1.2; the z term shifts the slave slightly in depth.
            targetPosition.x = Master.transform.position.x + Master.Facing.FacingSign * SlaveOffsetX;
            targetPosition.z += 0.01f;

            Slave.Sweep(targetPosition - Slave.transform.position);

            // A front grab turns the slave to face the master; a grab from behind makes both face
            // the same way.
            if (!GrabBehind)
            {
                Slave.Facing.SetFacingFromSign(-Master.Facing.FacingSign);
            }
            else
            {
                Slave.Facing.SetFacingFromSign(Master.Facing.FacingSign);
            }
        }
    }

    public void Master_MoveAwayFromWall(float nOffsetX, float fNormalX = 0.0f)
    {
        if(Master != null)
        {
            bool bSwap = false;
            // Front grabs always reposition. Grabs from behind reposition only when the wall
            // normal opposes the slave's facing, such as normal x -1 with the slave facing +1.
            if(GrabBehind == false)
            {
                bSwap = true;
            }
            else
            {
                if(fNormalX != 0)
                {
                    if(fNormalX < 0 && Slave.Facing.FacingSign > 0)
                    {
                        bSwap = true;
                    }
                    else if(fNormalX > 0 && Slave.Facing.FacingSign < 0)
                    {
                        bSwap = true;
                    }
                }
            }

            if(bSwap == true)
            {
                Vector3 tragetPosition = Slave.transform.position;
                // Example: slave at x=5, FacingSign +1, nOffsetX 0.5 and SlaveOffsetX 0.8 put the
                // master at x=3.7, on the side opposite its facing.
                tragetPosition.x = Slave.transform.position.x - Master.Facing.FacingSign * (nOffsetX + SlaveOffsetX);

                Master.Sweep(tragetPosition - Master.transform.position);
            }
        }
    }

    /// <summary>
    /// Clears the flags on this Puppet and on both linked entities' Puppets, but only this
    /// instance's Master and Slave references are nulled.
    /// </summary>
    public void Break(bool bSlavePlayBreak = false)
    {
        IsMaster = false;
        IsSlave = false;

        if (Master != null)
        {
            Master.Puppet.IsMaster = false;
            Master.Puppet.IsSlave = false;
        }

        if (Slave != null)
        {
            Slave.Puppet.IsMaster = false;
            Slave.Puppet.IsSlave = false;
            Slave.EntityPhysics.ApplyGravity = true;

            Slave.gameObject.layer = LayerMask.NameToLayer("EntityCollision");

            if(bSlavePlayBreak == true)
            {
                if (Slave is VALLARIA.Player)
                {
                    Slave.ChangeState<VALLARIA.PlayerIdle>(10);
                }
                else if (Slave is VALLARIA.EnemyEnitity)
                {
                    Slave.ChangeState<VALLARIA.EnemyIdle>(10);
                }
            }
        }

        Master = null;
        Slave = null;
    }

    public void AddGrabHit()
    {
        _grabHitCount++;
    }

    /// <summary>
    /// True once AddGrabHit has been called GrabHits (5) times since the master's last
    /// SuccessfulGrab reset the count.
    /// </summary>
    public bool ShouldGrabHitRelease()
    {
        return _grabHitCount >= GrabHits;
    }
}
