/*
 * Manages a pool of waypoint markers found under a controller object. Each marker records the NPC
 * currently claiming it, and GetDestination hands out a random unclaimed one.
 */
using UnityEngine;
using System.Collections.Generic;

using VALLARIA;

namespace VALLARIA
{
	public class NPC_WayPoint_SingleLocation : MonoBehaviour
	{
		public NPCEntity _CurrentlyOwnedBy = null;
		
		void Start () 
		{
			
		}
		
		void Update () 
		{
		
		}
	}
	
	public class NPC_WayPointsMainController : MonoBehaviour 
	{
		NPC_WayPoint_SingleLocation[] _AllDestinations;
		
		List<NPC_WayPoint_SingleLocation> lst_TempFindingDestination = new List<NPC_WayPoint_SingleLocation>();
		
		void Awake()
		{
			_AllDestinations = GetComponentsInChildren<NPC_WayPoint_SingleLocation>();
		}

		/// <summary>
		/// Reuses one list to gather unclaimed waypoints, then picks one at random; the integer
		/// Random.Range excludes its upper bound. Returns null when every waypoint is claimed or
		/// none exist.
		/// </summary>
		public NPC_WayPoint_SingleLocation GetDestination()
		{
			lst_TempFindingDestination.Clear();
			
			for(int t=0; t<_AllDestinations.Length; ++t)
			{
				if(_AllDestinations[t]._CurrentlyOwnedBy == null)
				{
					lst_TempFindingDestination.Add(_AllDestinations[t]);
				}
			}
			
			if(lst_TempFindingDestination.Count > 0)
			{
				int randomNumber = Random.Range(0, lst_TempFindingDestination.Count);
				return lst_TempFindingDestination[randomNumber];
			}
			
			return null;
		}

		void Start () 
		{
			
		}
		
		void Update () 
		{
		
		}
	}
	
	
}
