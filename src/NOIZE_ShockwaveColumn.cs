/*
 * Column attack that, every time its object is enabled, fires an Animator trigger named after
 * _size and takes a new hit id; DisableGameObject turns it off so the next enable replays the
 * growth.
 */
using UnityEngine;

public class NOIZE_ShockwaveColumn : MonoBehaviour, IAttacking
{
    [SerializeField]
    private DamageInfo _damageInfo;

    [SerializeField]
    private int _size;

    [SerializeField]
    private Animator _animator;

    public bool Unblockable { get => true; set => _ = value; }
    public int HitId { get; set; }

    public bool CheckZPosition { get => true; }

    public void DisableGameObject()
    {
        this.gameObject.SetActive(false);
    }

    public void Init()
    {
        // For example, _size 3 sets the trigger "GrowTo:3", so the Animator needs a trigger with
        // that exact name.
        _animator.SetTrigger("GrowTo:" + _size.ToString());

        HitId = UniqueHitId.GetId();
    }

    public DamageInfo GetDamageInfo(Transform _victim)
    {
        _damageInfo.Attacker = this;
        return _damageInfo;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public void HitBlockingVictim(IDamageable victim, DamageInfo damageInfo)
    {

    }

    public void HitSomething(IDamageable victim, DamageInfo damageInfo)
    {

    }

    public void KilledSomething(IDamageable victim, DamageInfo damageInfo)
    {

    }

    private void OnEnable() 
    {
        Init();   
    }
	
	public GameObject HitVfx() 
    {
        return null;
	}
}
