/*
 * Limits how long a master holds a grab. SuccessfulGrab arms a 3 second timer. Update counts it
 * down only while the master's base animator layer has at least 0.9 weight and is in its class's
 * MasterIdle state. When the timer runs out, or enough grab hits have landed, the master performs
 * its MasterBreak move.
 */
using UnityEngine;

public class PuppetHeldRelease
{
    Puppet _puppet;

    float _releaseTimer = 0;
    readonly float _timeToRelease = 3;

    public PuppetHeldRelease(Puppet puppet)
    {
        _puppet = puppet;
    }

    public void Update()
    {
        if (_puppet.IsMaster && _puppet.Master.Animator.GetLayerWeight(0) >= 0.9f)
        {
            if (_puppet.Master.Animator.GetCurrentAnimatorStateInfo(0).IsName(_puppet.Master.ClassName + "MasterIdle"))
            {
                _releaseTimer -= Time.fixedDeltaTime;

                if (_puppet.ShouldGrabHitRelease())
                {
                    _releaseTimer = 0;
                }

                if (_releaseTimer <= 0)
                {
                    ComboMove move = new ComboMove();
                    move.ToMove = _puppet.Master.GetMoveDescription(_puppet.Master.ClassName + "MasterBreak");
                    _puppet.Master.DoAttack(move);
                }
            }
        }
    }

    public void SuccessfulGrab()
    {
        _releaseTimer = _timeToRelease;
    }
}
