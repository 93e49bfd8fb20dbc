/*
 * Applies sorting settings to every SortProxy component found under a VfxObject's Vfx, with an
 * optional priority override and an optional object to sort with.
 */
using UnityEngine;
using quaveLia;
using RalleLio;

namespace VALLARIA {
	public class VfxHelper : MonoBehaviour {

		/// <summary>
		/// int.MinValue means the priority is left as is, and a null gameObjectToSortWith leaves
		/// sortWithObj unchanged.
		/// </summary>
		public static void SetSortProxy (VfxObject vfxObject, int overrideSortPriorty =  int.MinValue, GameObject gameObjectToSortWith = null, int nSortWithNumber = 0)
		{
			if ( vfxObject == null )
			{
				return;
			}
					
			var sortProxyComps = vfxObject.Vfx.GetComponentsInChildren<SortProxy> ();
			
			for ( int i = 0; i < sortProxyComps.Length; i++ )
			{
				sortProxyComps[ i ].updateTarget ( null );
				
				if ( overrideSortPriorty != int.MinValue )
				{
					sortProxyComps[ i ].sortWithPriority = overrideSortPriorty;
				}
				
				// When both are given, nSortWithNumber wins because it is assigned after the
				// override priority.
				if ( gameObjectToSortWith != null )
				{
					sortProxyComps[ i ].sortWithObj = gameObjectToSortWith;
					sortProxyComps[ i ].sortWithPriority = nSortWithNumber;
				}
				
			}
		}


	}
}
