namespace RalleLio
{
	using UnityEngine;
	using System;
	using NaughtyAttributes;

	[ExecuteInEditMode]
	[SelectionBase]
	[AddComponentMenu("RalleLio/SpriteComponent")]
	public class SpriteComponent : MonoBehaviour
	{
		[Header("SpriteComponent 2.5")]
		[Space(10)]
		public Sprite sprite;
		public Color color = Color.white;

		public Material material;

		public bool flipX, flipY;

		[Space(5)]
		public SpriteDrawMode drawMode;

		[Space(5)]
		public SpriteMaskInteraction maskInteraction;

		[Space( 5 )]
		[Tooltip("Specifies the sorting shape for this SortProxy to use in the sorting graph")]
		public GameObject sortShapeObj; // The object to define the sort shape
  
		[Tooltip( "When two or more renderables sort off of the same shape, specifies their order relative to each other" )]
		public int sameShapePriority;   // Priority to use on the same shape

		[Space( 5 )]
		[Tooltip("When the sorting graph encounters a spatially intractible sort forming a graph cycle, the cycle will be broken between the two nodes with the lowest cycle authority.")]
		public int cycleAuthority;      // Priority when several nodes intersect in a graph cycle

		[Space( 5 )]
		[Tooltip("Removes this SpriteComponent from the sorting graph, and instead sorts relative to the specified GameObject's SpriteComponent or SortProxy")]
		public GameObject sortWithObj;  // Specifies a second object (with a SpriteComponent or SortProxy) to sort against

		[Tooltip("When a sortWithObj is used, specifies sorting order relative to that object")]
		public int sortWithPriority;    // Priority to use when a sorting is forced against a specific object
		public bool forceSort;          // Specifies that the sortWithObject sorting should be used even if the objects seem to be intersecting
		public int forceSortPriority;   // When forceSort is used without a sortWithObject, specifies the sorting priority

		public bool fastZSort;
    
		public Vector2 renderOffset = Vector2.zero;

		public Vector3 forcedBoundsOffset = Vector3.zero;
		public Vector2 forcedBoundsSize = Vector2.zero;

		// Shape to use when sorting with the sorting graph
		private Shape m_sortShape;
		public Shape sortShape
		{
			get { return m_sortShape; }
			set { m_sortShape = value; }
		}

		const string kRendererName = "____renderer";
		private SpriteRenderer m_renderer;
		public Vector2 RendererPosition
		{
			get
			{
				return m_renderer.transform.position;
			}
		}

		private Vector3[] worldVerts;
		private int nMeshVerts = 0;
		private Sprite _oldSprite = null;
		private Vector2[] meshVerts;
		public Bounds _bound;
		public Bounds calcWorldBounds()
		{
			if(m_renderer.sprite)
			{
				// Sprite vertices are re-read only when the sprite changes; the local-space array
				// is cached between calls.
				if(m_renderer.sprite != _oldSprite)
				{
					meshVerts = m_renderer.sprite.vertices;
					_oldSprite = m_renderer.sprite;
				}

				// Ensure room for vertices
				if(worldVerts == null || worldVerts.Length < meshVerts.Length)
				{
					worldVerts = new Vector3[meshVerts.Length];
				}

				// Convert local->world space
				for(int i = meshVerts.Length-1; 0 <= i; --i)
				{
					worldVerts[i] = m_renderer.transform.TransformPoint(meshVerts[i]);
				}

				nMeshVerts = meshVerts.Length;
			}
			else
			{
				_oldSprite = null;
			}
			// With no vertices this stays an empty Bounds at the origin, and only the forced
			// offset or size can change it.
			_bound = new Bounds();
			if(worldVerts != null && worldVerts.Length > 0 && nMeshVerts > 0)
			{
				Vector2 localMin = new Vector2(float.MaxValue, float.MaxValue);
				Vector2 localMax = new Vector2(float.MinValue, float.MinValue);

				for(int i = nMeshVerts-1; 0 <= i; --i)
				{
					// iterating manually, faster than .x/.y 
					Vector2 vert = worldVerts[i];
					if(localMin.x > vert.x) localMin.x = vert.x;
					if(localMax.x < vert.x) localMax.x = vert.x;
					if(localMin.y > vert.y) localMin.y = vert.y;
					if(localMax.y < vert.y) localMax.y = vert.y;
				}
				_bound.center = localMin;
				_bound.size = Vector2.zero;
				_bound.SetMinMax(localMin, localMax);
			}
			// returns world bounds
			if(forcedBoundsOffset != Vector3.zero)
			{
				// get rotation offsetmultiplier
				var offset = _bound.center;
				// eulerAngles.y is reported in 0..360, so this is true only for yaws from 0 up to
				// but not including 90. A yaw of 180 subtracts forcedBoundsOffset.x, mirroring the
				// offset for a flipped object.
				if(myApproximation(transform.rotation.eulerAngles.y, 0, 90))
				{
					offset.x += forcedBoundsOffset.x;
				}
				else
				{
					offset.x -= forcedBoundsOffset.x;
				}
				offset.y += forcedBoundsOffset.y;
				offset.z += forcedBoundsOffset.z;

				_bound.center = offset;
			}
			// A zero size means the computed size is kept. A nonzero size replaces x and y and
			// sets z to 0.
			if(forcedBoundsSize != Vector2.zero)
			{
				_bound.size = forcedBoundsSize;
			}
			return _bound;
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

		public void sortable_setPriority(int priority) // used in OrderedRendering
		{
			sortPriority = priority;
		}
		#endregion

		public int sortPriority
		{
			set
			{
				// The sorting result is written straight into the child renderer's order in layer.
				m_renderer.sortingOrder = value;
			}
		}

		public SpriteRenderer spriteRenderer
		{
			get
			{
				return m_renderer;
			}
		}

		// ================================================================================================ //
		// Setting the parent MUST set the local position
		// Render
		private static Material s_defaultMaterial;
		// Order in Layer
		[NaughtyAttributes.ShowNonSerializedField]
		private int spriteSortingOrder;
		public Sortable m_sortable;

		[BoxGroup("NewFinalStuff"), SerializeField]
		public SpriteComponent _DoNotSortAboveThis;
		public Boolean _TriggerDoNotSortAboveThis;


		private void Awake()
		{
			// The default material is static, so it is taken once from a throwaway SpriteRenderer
			// and shared by every instance.
			if(!s_defaultMaterial)
			{
				SpriteRenderer renderer = new GameObject().AddComponent<SpriteRenderer>();
				s_defaultMaterial = renderer.sharedMaterial;

				// Destroy the example renderer
				if(Application.isPlaying)
				{
					Destroy(renderer.gameObject);
				}
				else
				{
					DestroyImmediate(renderer.gameObject);
				}
			}

			if(!material)
			{
				material = s_defaultMaterial;
			}

			// Create the sprite renderer component
			m_renderer = new GameObject( kRendererName ).AddComponent<SpriteRenderer>();
			m_renderer.transform.SetParent(transform);
			m_renderer.transform.localPosition = Vector3.zero;
			m_renderer.transform.localRotation = Quaternion.identity;
			m_renderer.transform.localScale = Vector3.one;
			m_renderer.gameObject.hideFlags = HideFlags.HideAndDontSave;

			// This runs before OnEnable subscribes to onPreCull, so the renderer gets its settings
			// right away.
			updateRenderer();

			if(sprite == null)
			{
				string name = string.Empty;
				Transform tempTransform = transform;
				// Builds the hierarchy path from this object up to the root, for the log message.
				while (tempTransform != null)
				{
					name += tempTransform.name;
					if (tempTransform.parent != null)
					{
						name += " <- ";
					}
					tempTransform = tempTransform.parent;
				}
				Debug.LogErrorFormat( "Missing SpriteComponent on : {0} in scene {1}.This can cause a hard editor crash!", name, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			}
		}

		/// <summary>
		/// Shape lookup order: sortShapeObj, then own Shape, own CollisionShape, parent Shape,
		/// parent CollisionShape. The first match wins.
		/// </summary>
		void Start()
		{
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
					// A CollisionShape is assigned where a Shape is expected, so it is a Shape
					// subtype.
					sortShape = obj.GetComponent<CollisionShape>();
				}
			}
		} // Start()

		void OnEnable()
		{
			// Subscribing here and unsubscribing in OnDisable keeps exactly one handler per
			// enabled instance.
			Camera.onPreCull += updateRenderer;

			// Add the sortable component to render it
			if(m_sortable == null)
			{
				// The Sortable is disposed on disable and rebuilt here, so each enable registers
				// once.
				m_sortable = new Sortable(gameObject, sortable_getSortParams, sortable_calcNodeProperties, sortable_setPriority, this);
			}
		}
		void OnDisable()
		{
			Camera.onPreCull -= updateRenderer;
			if(m_renderer)
			{
				m_renderer.sprite = null;
			}

			// Remove the sortable component to render it
			if(m_sortable != null)
			{
				m_sortable.Dispose();
				m_sortable = null;
			}
		}

		private void updateRenderer(Camera camera=null)
		{
			// Don't render if this object is inactive
			if(!enabled)
			{
				m_renderer.sprite = null;
				return;
			}

			// set everything up for rendering
			m_renderer.sprite = sprite;
			m_renderer.color = color;
			m_renderer.flipX = flipX;
			m_renderer.flipY = flipY;
			m_renderer.material = material;
			m_renderer.drawMode = drawMode;
			m_renderer.maskInteraction = maskInteraction;

			// Set the world position
			Vector3 wPos = Global.orthoProjection.MultiplyPoint(transform.position);
			wPos.z = 0;
			// The x offset is mirrored by yaw in the same way as forcedBoundsOffset in
			// calcWorldBounds.
			if(renderOffset.x != 0)
			{
				if(myApproximation(transform.rotation.eulerAngles.y, 0, 90))
				{
					wPos.x += renderOffset.x;
				}
				else
				{
					wPos.x -= renderOffset.x;
				}
			}
			wPos.y += renderOffset.y;
			m_renderer.transform.position = wPos;

			// Copies the order assigned through sortPriority so the inspector can show it.
			spriteSortingOrder = m_renderer.sortingOrder;
		}
		private bool myApproximation(float a, float b, float tolerance)
		{
			// The comparison is strict, so a difference equal to tolerance counts as not
			// approximate.
			return Mathf.Abs(a-b) < tolerance;
		}
	}
}
