/// <summary>
/// Records whether the entity's current move hit and whom; clearing bEnable makes HitThisMove read
/// false without erasing the stored flag.
/// </summary>
public class HitTrack
{

        public bool bEnable =true;
	public bool HitThisMove
	{
		get {
			if(!bEnable)
				return false;
			return _HitThisMove;
		}
 	
		 set {
			 _HitThisMove = value;
		 }
	}
	public CombatEntity HitVictim { get; set; }
	
	private bool _HitThisMove;
	private CombatEntity _combatEntity;
	
	public HitTrack(CombatEntity combatEntity)
	{
		_combatEntity = combatEntity;
	}
}
