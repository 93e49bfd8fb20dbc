using UnityEngine;

[System.Serializable]
public class ZAttackTrack
{
    public CombatEntity CombatEntity
    {
        get
        {
            return _combatEntity;
        }
        set
        {
            _combatEntity = value;
        }
    }

    [SerializeField] private float _toleranceX = 1.5f;
    [SerializeField] private float _toleranceZ = 0.5f;
    [SerializeField] private float _moveSpeed = 2.0f;

    private CombatEntity _combatEntity;

    public void Init(CombatEntity combatEntity)
    {
        _combatEntity = combatEntity;
    }

    public float GetVelocity()
    {
        //Don't invoke track when breaking out!
        if (_combatEntity.AnimBreakoutEnabled)
        {
            return 0;
        }

        //only z track if the XAttack target is there
        CombatEntity target = _combatEntity.HitTrack.HitVictim != null ? _combatEntity.HitTrack.HitVictim : _combatEntity.GetEnemyTarget();

        if (target == null)
        {
            return 0;
        }

        float goalZ = target.transform.position.z;
        float deltaZ = Mathf.Abs(target.transform.position.z - _combatEntity.transform.position.z);

        // Once the current move has hit, the tolerance, move and facing checks are skipped and
        // tracking continues.
        if (!_combatEntity.HasHitDuringCurrentMove())
        {
            if ((Mathf.Abs(target.transform.position.x - _combatEntity.transform.position.x) > _toleranceX) ||       // always check tolerance
                (deltaZ > _toleranceZ) ||                                                                            // always check tolerance
                _combatEntity.CurrentMove == null ||                                                                 // ***Dcheck for current move
                !_combatEntity.CurrentMove.TrackToEnemyZ ||                                                          // ***Don't track if we have a move that doens't want to track (only 2 characters effected here)
                (System.Math.Abs(_combatEntity.Facing.FacingSign - Mathf.Sign(target.transform.position.x - _combatEntity.transform.position.x)) > float.Epsilon)) // ***Only Track towards ships facing
            {
                return 0;
            }

        }


        float zVelocity = _moveSpeed;

        //Overlapping Zero means we can't break down
        if (Mathf.Abs(goalZ - _combatEntity.transform.position.z) < 0.02f)
        {
            zVelocity = 0;
        }

        // Stops when one fixed step would overshoot. For example, a speed of 2 and a step of 0.02
        // move 0.04, so a deltaZ of 0.03 gives 0.
        if ((zVelocity * Time.fixedDeltaTime) > deltaZ)
        {
            zVelocity = 0;
        }

        // Signed toward the goal's depth.
        return zVelocity * Mathf.Sign(goalZ - _combatEntity.transform.position.z);
    }
}
