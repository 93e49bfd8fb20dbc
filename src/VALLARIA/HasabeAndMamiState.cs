/*
 * Base for these states, exposing the owner as SubBossBaseEntity; the as-cast gives null for any
 * other owner type.
 */
using UnityEngine;
using DG.Tweening;

namespace VALLARIA
{ 
	public class HasabeAndMamiState : EnemyStates
	{
		protected SubBossBaseEntity Enemy
		{
			get { return( Owner as SubBossBaseEntity ); }
		}
	}
}
