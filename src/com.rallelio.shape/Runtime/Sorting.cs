/*
 * Keeps every live instance in a static list and the first instance per GameObject in a static
 * lookup, and stores callbacks that supply sort parameters and node properties and that receive
 * priority changes. Each instance must be disposed to leave both collections, and the finalizer
 * only logs an error when that was skipped. A sort pass calls detail_beginSort, which refreshes
 * the sort parameters through updateSortParams and resets the per-pass fields, and detail_endSort
 * clears those fields again.
 */
using System.Collections.Generic;
using UnityEngine;
namespace RalleLio {
	public class Sortable : System.IDisposable {
	    public SpriteComponent  _SpriteComponent;
	
		public delegate void GetSortParamsFn(out SortParams result);
		static List<Sortable>	s_allInstances = new List<Sortable>();
		static Dictionary<GameObject, Sortable>	s_gameObjectToSortableDict = new Dictionary<GameObject, Sortable>();
		
		GameObject m_gameObject;

		GetSortParamsFn m_getSortParamsFn;
		Sortable		m_sortWith;
		int				m_sortWithPriority;
		bool			m_forceSort;
		int				m_forceSortPriority;

		public delegate void CalcNodePropertiesFn(out NodeProperties result);
		CalcNodePropertiesFn m_calcNodePropertiesFn;

		public delegate void SetPriorityFn(int priority);
		SetPriorityFn m_setPriorityFn;
		int m_priority;

	    public Sortable(
			GameObject gameObject,
			GetSortParamsFn getSortParamsFn,
			CalcNodePropertiesFn calcNodePropertiesFn,
			SetPriorityFn setPriorityFn,
            SpriteComponent spriteComponent = null
			)
		{
			m_gameObject = gameObject;
			m_calcNodePropertiesFn = calcNodePropertiesFn;
			m_setPriorityFn = setPriorityFn;
			m_getSortParamsFn = getSortParamsFn;

			// Only the first Sortable made for a GameObject enters the lookup, so
			// GetSortableFromGameObject returns that first one. Later instances for the same
			// object are still listed, but their m_bInGameObjectDict stays false.
			if (! s_gameObjectToSortableDict.ContainsKey(gameObject))
			{
				s_gameObjectToSortableDict[gameObject] = this;
				m_bInGameObjectDict = true;
			}
			s_allInstances.Add(this);
			m_bOnList = true;

			_SpriteComponent = spriteComponent; 
		}

		/// <summary>
		/// This runs only for an instance that was never disposed, because Dispose clears both
		/// flags.
		/// </summary>
		~Sortable()
		{
			if (m_bOnList || m_bInGameObjectDict)
			{
				Debug.LogError("Failed to dispose Sortable");
			}
		}

		public GameObject gameObject => m_gameObject;

		public void updateSortParams(){
			var sp = new SortParams();

			m_getSortParamsFn(out sp);

			// forceSortPriority is updated only while forceSort is true, so turning the force sort
			// off keeps the last priority value.
			m_forceSort = sp.forceSort;
			if (m_forceSort) {
				m_forceSort = sp.forceSort;
				m_forceSortPriority = sp.forceSortPriority;
			}

			// TryGetValue writes m_sortWith during the lookup. A null or unregistered target
			// leaves sortWith null.
			if (sp.sortWithObj == null 
				|| ! s_gameObjectToSortableDict.TryGetValue(sp.sortWithObj, out m_sortWith))
			{
				m_sortWith = null;
			}
			m_sortWithPriority = sp.sortWithPriority;
		}

		public Sortable sortWith => m_sortWith;
		public int sortWithPriority => m_sortWithPriority;
		public bool forceSort => m_forceSort;
		public int forceSortPriority => m_forceSortPriority;
		

		public struct NodeProperties {
			public Vector3 worldPos;
			public Bounds worldBounds;
			public Shape sortShape;
			public int sameShapePriority; // For sorting qsps on the same shape (should all be equal for non-qsps)
			public int cycleAuthority;
			public bool fastZSort; // Just use z axis sorting instead of more complex intersection test
		}
		
		public NodeProperties calcNodeProperties(){
			var np = new NodeProperties();
			
			m_calcNodePropertiesFn(out np);

			return np;
		}
		public int priority{
			get {
				return m_priority;
			}
			set {
				// The callback runs before the cached value changes, so if it throws, priority
				// still returns the old value.
				m_setPriorityFn(value);
				m_priority = value;
			}
		}
		
		public static List<Sortable> allInstances => s_allInstances;

		public struct SortParams {
			public GameObject sortWithObj;
			public int sortWithPriority;
			public bool forceSort;
			public int forceSortPriority;
		}

		public static Sortable GetSortableFromGameObject(GameObject obj) {
			if (! s_gameObjectToSortableDict.TryGetValue(obj, out var sortable)) {
				return null;
			}
			return sortable;
		}
		

		// IDispose implementation

		public void Dispose()
		{
			if (m_bOnList)
			{
				s_allInstances.Remove(this);
				m_bOnList = false;
			}

			// The flag guard stops a later Sortable on the same GameObject from removing the first
			// instance's entry.
			if (m_bInGameObjectDict)
			{
				s_gameObjectToSortableDict.Remove(m_gameObject);
				m_bInGameObjectDict = false;
			}
		}

		bool m_bOnList, m_bInGameObjectDict;



		// Debug

		public string debug_name => gameObject.name;

		/// <summary>
		/// Starts each pass at sortWithPriority, and detail_endSort resets it to 0.
		/// </summary>
		public int detail_ordering;
	    public List<Sortable> detail_dependents;


		public void detail_beginSort() {
			this.updateSortParams();


			this.detail_dependents = null;
			// The default ordering for each node is by sortWith, as that is
			// all that will matter if there is no dependency cycle.
			this.detail_ordering = this.sortWithPriority;
		}
		public void detail_endSort() {
			this.detail_dependents = null;
			this.detail_ordering = 0;
		}
	}

}
