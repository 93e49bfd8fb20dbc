/*
 * An enemy entity used as an NPC that stands still, walks and turns, or moves between waypoints.
 * On start it enters the stand-still AI state, finds the scene's waypoint controller and freezes
 * its rigidbody after one second. FindDestinationAndGo claims a free waypoint and switches to the
 * move-to-points AI. Hits put it into a hit-reaction state.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using NaughtyAttributes;
using UnityEngine;
using VALLARIA;

namespace VALLARIA
{
	public class NPCEntity : EnemyEnitity
	{
		public enum NPC_Actions
		{
			StandStill = 0,
			WalkInOneDirection_TurnArround,
			SpecialWayPoint,
			
			NPC_ACTIONS_MAX,
		}
		
		
		[BoxGroup("NPC")]
		public NPC_Actions _WhatActionDoesNPCTake;
		[BoxGroup("NPC")]
		public int _NPC_DirectionToWalk;
		

		NPC_WayPointsMainController _NPCWayPointController;
		public NPC_WayPoint_SingleLocation _NPC_Destination {get;set;}
		
		[BoxGroup("NPC")]
		public bool FaceOnHit = true;
		
		protected override void Start()
		{
			base.Start();
			
			AI_ChangeState<NPC_AI_StandStill>();
			
			_NPCWayPointController = FindObjectOfType<NPC_WayPointsMainController>();
			
			StartCoroutine(waitthenFreezeRigitBody());
		}
		IEnumerator waitthenFreezeRigitBody()
		{
			yield return new WaitForSeconds(1);
			
			if(Rigidbody != null)
				Rigidbody.constraints =	RigidbodyConstraints.FreezeAll;
		}
		
		/// <summary>
		/// Empty overrides: the base enable and disable handling is not called.
		/// </summary>
		protected override void OnEnable()
		{
						
		}

		protected override void OnDisable()
		{
			
		}
		
		public bool _TurnAroundOnCollsion { get; set; }
		protected override void OnCollisionEnter(UnityEngine.Collision other)
		{
			base.OnCollisionEnter(other);
			
			if(_WhatActionDoesNPCTake == NPC_Actions.WalkInOneDirection_TurnArround)
			AI_ChangeState_NonStandard<NPC_AI_StandStill>();
		}
		
		public bool FindDestinationAndGo()
		{
			NPC_WayPoint_SingleLocation npc_tempDestination = _NPCWayPointController.GetDestination();
			if(npc_tempDestination != null)
			{
				// Releases the previous waypoint's claim before claiming the new one. When no
				// waypoint is free, it returns false and keeps the old destination.
				if(_NPC_Destination != null)
				_NPC_Destination._CurrentlyOwnedBy = null;
				
				_NPC_Destination = npc_tempDestination;
				_NPC_Destination._CurrentlyOwnedBy = this;
				
				AI_ChangeState_NonStandard<NPC_AI_MoveToPoints>();

				return true;
			}
			
			return false;
		}
		
		public override void DamageEvent(DamageInfo damageInfo)
        {		
			// Further hits during the reaction are ignored. Otherwise the NPC turns toward the
			// attacker by negating the facing sign from its own x to the attacker's x.
			if(Fsm.IsCurrentState<NPCHitReaction>())
				return;
			
            IAttacking attacker = damageInfo.Attacker;
            if(FaceOnHit)
			{
				Facing.SetFacingFromSign(-Facing.GetFacingSign(transform.position.x, attacker.GetGameObject().transform.position.x));
			}
            Fsm.ChangeState<NPCHitReaction>();
		
			if(name.ToLower().Contains("detention"))
			{
				AchievementTracker.Instance.SetAchievementPercentComplete(AchievementTracker.AchievementList.Yourlessonsareboring, 1);
			}
        }
	}
}
