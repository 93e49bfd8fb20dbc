/*
 * Ground projectile that takes a fresh hit id on Awake, and again each time _WhenToChangeID
 * seconds have built up in Update.
 */
using UnityEngine;
using NaughtyAttributes;

namespace VALLARIA
{
	public class Kunio_Tornado_Projectile : AboboGroundProjectile
	{
		public float _currentTime;

		/*
		 * how often the hit id should change.
		 */
		[BoxGroup("Kunio_Tornado_Projectile")]
		public float _WhenToChangeID = .1f;



		private void Awake()
		{
			base.Awake();
			HitId = UniqueHitId.GetId();
		}

		private void Update ()
		{
			base.Update();
			_currentTime += Time.deltaTime;
			if (_currentTime >= _WhenToChangeID)
			{
				HitId = UniqueHitId.GetId();
				// Subtracting keeps the overshoot: with an interval of 0.1, a total of 0.12
				// changes the id and carries 0.02 over.
				_currentTime -= _WhenToChangeID;
			}
		}
		
	}
}
