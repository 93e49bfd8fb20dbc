/*
 * Lets a character's trigger collider react to overlapping attack colliders. The collider's tag
 * picks the reaction: "Throw" asks the attacker to grab this entity, "KnockDown" asks for a domino
 * knockdown, and any other tag hands the hit to the parent IDamageable for validation. The
 * attacker of the last successful grab or hit is remembered so it cannot also trigger a domino
 * knockdown.
 */
using UnityEngine;

public class DefenseCollider : MonoBehaviour {

    [SerializeField] private bool _CanBeGrab = true;
    [SerializeField] private bool CanBeKnockDownDomino = true;

    /// <summary>
    /// Found in the parent hierarchy during Awake; the grab and knockdown paths cast it to
    /// CombatEntity.
    /// </summary>
    private IDamageable _myDamagable;
    private Collider _myCollider;
    /// <summary>
    /// Set only when a grab or a hit succeeds; knockdown results never update it.
    /// </summary>
    private IAttacking mLastAttackingNonKnockDown;


	private void OnTriggerEnter(Collider other)
	{
		IAttacking otherAttacking = other.GetComponentInParent<IAttacking>();
		if (otherAttacking == null)
			return;

		bool bGetHit = false;
		switch (other.tag)
		{
		case "Throw":
                bGetHit = Attempt_Grab(other, otherAttacking);
                break;

		case "KnockDown":
                Attempt_KnockDownDomino(other, otherAttacking);
                break;

		default:
                bGetHit = Attemp_Hit(other, otherAttacking);
                break;
		}

        if (bGetHit)
        {
            mLastAttackingNonKnockDown = otherAttacking;
        }

	}


    private void OnTriggerStay(Collider other)
    {
        // Repeats the same checks on every physics step while the colliders overlap, not just on
        // first contact.
        OnTriggerEnter(other);
    }

    private bool Attempt_Grab(Collider other, IAttacking inOtherAttacker)
    {

        if (_CanBeGrab)
        {
            CombatEntity otherAttacker = inOtherAttacker as CombatEntity;
            bool bShow = true;
            if (otherAttacker == null)
            { bShow = false; }

            else if (otherAttacker.CanGrab == false) { bShow = false; }
            if (bShow)
            {
                otherAttacker.AttemptGrab(_myDamagable as CombatEntity);
                return true;
            }
        }
        return false;
    }

    private bool Attempt_KnockDownDomino(Collider other, IAttacking inOtherAttacker)
    {
        if (CanBeKnockDownDomino == false) return false;

        CombatEntity otherAttacker = inOtherAttacker as CombatEntity;
        CombatEntity hitEntity = _myDamagable as CombatEntity;
        // An attacker that already grabbed or hit this entity cannot knock it down domino-style;
        // non-CombatEntity attackers are ignored.
        if (otherAttacker != null && otherAttacker != mLastAttackingNonKnockDown)
        {
            return otherAttacker.AttemptKnockDownDomino(hitEntity);        
        }   
        return false;
    }


    private bool Attemp_Hit(Collider other, IAttacking inOtherIAttacker)
    {
        IDamageable receiver = _myDamagable;
        IAttacking attacker = inOtherIAttacker;

        // Both the receiver and the damageable argument are this entity's own IDamageable.
        bool b = receiver.ValidateHit(other, _myCollider, attacker, _myDamagable);
        return b;
    }

    private void Awake()
    {
        _myCollider = GetComponent<Collider>();
        _myDamagable = GetComponentInParent<IDamageable>();
    }

}
