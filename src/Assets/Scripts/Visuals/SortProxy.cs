namespace RalleLio
{
	using UnityEngine;
	using System;

	[ExecuteInEditMode]
	[SelectionBase]
	[AddComponentMenu("RalleLio/SortProxy")]
	public class SortProxy : MonoBehaviour
	{
		[Header("SortProxy 2.5")]
		[Space(10)]
		public Transform target;        // The transform to target or null for normal sprite.

		[Space(5)]
		[Tooltip("Specifies the sorting shape for this SortProxy to use in the sorting graph")]
		public GameObject sortShapeObj; // The object to define the sort shape

		[Tooltip("When two or more renderables sort off of the same shape, specifies their order relative to each other")]
		public int sameShapePriority;   // Priority to use on the same shape
  
		[Space(5)]
		[Tooltip("When the sorting graph encounters a spatially intractible sort forming a graph cycle, the cycle will be broken between the two nodes with the lowest cycle authority.")]
		public int cycleAuthority;      // Priority when several nodes intersect in a graph cycle

		[Space(5)]
		[Tooltip("Removes this SortProxy from the sorting graph, and instead sorts relative to the specified GameObject's SpriteComponent or SortProxy")]
		public GameObject sortWithObj;  // Specifies a second object (with a SpriteComponent or SortProxy) to sort against

		[Tooltip("When a sortWithObj is used, specifies sorting order relative to that object")]
		public int sortWithPriority;    // Priority to use when a sorting is forced against a specific object

		public bool forceSort;          // Specifies that the sortWithObject sorting should be used even if the objects seem to be intersecting
		public int forceSortPriority;   // When forceSort is used without a sortWithObject, specifies the sorting priority

		public bool fastZSort;

		// Shape to use when sorting with the sorting graph
		private Shape m_sortShape;
		public Shape sortShape
		{
			get { return m_sortShape; }
			set { m_sortShape = value; }
		}

		private SpriteRenderer m_targetSpriteRenderer;
		private ParticleSystemRenderer[] m_targetEmitters;
		private BoxCollider2D m_targetBounds;
		private bool bSetTarget;
		private Sortable m_sortable;

		private void setTargets()
		{
			if(!bSetTarget)
			{
				bSetTarget = true;
				if(target)
				{
					m_targetSpriteRenderer = target.GetComponent<SpriteRenderer>();
					m_targetEmitters = target.GetComponentsInChildren<ParticleSystemRenderer>( true );
					if(m_targetEmitters.Length == 0)
					{
						m_targetEmitters = null;
					}
					m_targetBounds = target.GetComponent<BoxCollider2D>();
				}
				else
				{
					m_targetSpriteRenderer = null;
					m_targetEmitters = null;
					m_targetBounds = null;
				}
			}
		}

		public int sortPriority
		{
			get
			{
				if(m_targetSpriteRenderer)
				{
					return m_targetSpriteRenderer.sortingOrder;
				}
				else if(m_targetEmitters != null && m_targetEmitters.Length > 0 && m_targetEmitters[0])
				{
					return m_targetEmitters[0].sortingOrder;
				}
				else
				{
					return 0;
				}
			}
			set
			{
				if(m_targetSpriteRenderer)
				{
					m_targetSpriteRenderer.sortingOrder = value;
				}
				else if(m_targetEmitters != null)
				{
					for(int i = 0; i < m_targetEmitters.Length; ++i)
					{
						if(m_targetEmitters[i])
						{
							m_targetEmitters[i].sortingOrder = value + i;
						}
					}
				}
			}
		}

		public Bounds calcWorldBounds()
		{
			if(m_targetSpriteRenderer)
			{
				Vector3[] worldVerts = null;
				if(m_targetSpriteRenderer.sprite)
				{
					Vector2[] meshVerts = m_targetSpriteRenderer.sprite.vertices;

					// Convert local->world space
					worldVerts = new Vector3[meshVerts.Length];
					for(int i = 0; i < meshVerts.Length; ++i)
					{
						worldVerts[i] = m_targetSpriteRenderer.transform.TransformPoint(meshVerts[i]);
					}
				}

				Bounds bounds = new Bounds();
				if(worldVerts != null && worldVerts.Length > 0)
				{
					bounds.center = (Vector2)worldVerts[0];
					bounds.size = Vector2.zero;
					for(int i = 1; i < worldVerts.Length; ++i)
					{
						bounds.Encapsulate((Vector2)worldVerts[i]);
					}
				}
				return bounds;
			}
			else if(m_targetBounds)
			{
				Vector2[] worldVerts = Utils.GetBoundaryMesh(m_targetBounds);
      
				Bounds bounds = new Bounds();
				var wMin = m_targetBounds.transform.TransformPoint(worldVerts[0]);
				bounds.max = wMin;
				bounds.min = wMin;
				for(int i = 1; i < worldVerts.Length; ++i)
				{
					bounds.Encapsulate(m_targetBounds.transform.TransformPoint( worldVerts[i] ));
				}
				return bounds;
			}
			else if(target)
			{
				return new Bounds(target.position, Vector3.zero);
			}
			else
			{
				return new Bounds(transform.position, Vector3.zero);
			}
		}

		#region Sortable Delegates
		private void sortable_getSortParams(out Sortable.SortParams result)
		{
			result.sortWithObj = sortWithObj;
			result.sortWithPriority = sortWithPriority;
			result.forceSort = forceSort;
			result.forceSortPriority = forceSortPriority;
		}

		private void sortable_calcNodeProperties(out Sortable.NodeProperties result)
		{
			result.worldPos = transform.position;
			result.worldBounds = calcWorldBounds();
			result.sortShape = sortShape;
			result.sameShapePriority = sameShapePriority;
			result.cycleAuthority = cycleAuthority;
			result.fastZSort = fastZSort;
		}

		private void sortable_setPriority(int priority)
		{
			sortPriority = priority;
		}
		#endregion

		void Start()
		{
			setTargets();

			// Determine the game object to get the shape from
			GameObject obj = sortShapeObj;
			if(!obj)
			{
				// Otherwise see if we have one
				Shape s;
				if((s = GetComponent<Shape>()) != null)
				{
					obj = s.gameObject;
				}
				else
				{
					CollisionShape c = GetComponent<CollisionShape>();
					s = c;
					if(c != null)
					{
						obj = s.gameObject;
					}
					else
					{
						// Otherwise use the parents' shape
						if(transform.parent)
						{
							if((s = transform.parent.GetComponent<Shape>()) != null)
							{
								obj = s.gameObject;
							}
							else
							{
								var pc = transform.parent.GetComponent<CollisionShape>();
								s = pc;
								if(pc != null)
								{
									obj = s.gameObject;
								}
							}
						}
					}
				}
			}

			// Retrieve the shape from the suggested object
			if(obj)
			{
				sortShape = obj.GetComponent<Shape>();
				if(!sortShape)
				{
					sortShape = obj.GetComponent<CollisionShape>();
				}
			}
		} // Start()

		void OnEnable()
		{
			Camera.onPreCull += updateTarget;

			// Add the sortable component to render it
			if(m_sortable == null)
			{
				m_sortable = new Sortable(gameObject, sortable_getSortParams, sortable_calcNodeProperties, sortable_setPriority, null);
			}
		}
		void OnDisable()
		{
			Camera.onPreCull -= updateTarget;

			// Remove the sortable component to render it
			if(m_sortable != null)
			{
				m_sortable.Dispose();
				m_sortable = null;
			}
		}

		public void updateTarget(Camera camera=null)
		{
			Vector3 wPos = Global.orthoProjection.MultiplyPoint(transform.position);
			wPos.z = 0;
			if(target)
			{
				target.position = wPos;
			}
		}

		// for resetting in editor
		[NaughtyAttributes.Button]
		private void ResetTargets() { bSetTarget = false; }
	}
} // namespace RalleLio
