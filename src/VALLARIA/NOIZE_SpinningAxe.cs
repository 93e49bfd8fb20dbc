/*
 * Moves a spinning axe attack in one of two modes. Init builds a quadratic spline from the axe's
 * start through the given dash points and waits _moveWaitTime. It then moves the axe along the
 * spline over a time that grows with the number of points, and finally calls the controller's
 * NEXTSTATE and destroys the axe. Launch instead flies the axe toward an end point with a separate
 * curve per axis; on landing it removes its effects and Animator, shows the stuck-in-ground sprite
 * and stops dealing damage shortly after. Both modes update a shadow under it by raycasting every
 * frame.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace VALLARIA
{
	public class NOIZE_SpinningAxe : MonoBehaviour, IAttacking
	{
		[SerializeField]
		private DamageInfo _damageInfo;

		[SerializeField]
		private RalleLio.SpriteComponent _spriteComponent;

		[SerializeField]
		private Transform _rendererTransform;

		[BoxGroup("VFX")]
		[SerializeField]
		private GameObject _spinningVFX;
		
		[BoxGroup("VFX")]
		[SerializeField]
		private Vector3 _spinningVFXSpawnPosition;

		[BoxGroup("VFX")]
		[SerializeField]
		private GameObject _landVFX;

		[BoxGroup("VFX")]
		[SerializeField]
		private Vector3 _landVFXSpawnPosition;

		[BoxGroup("VFX")]
		[SerializeField]
		private GameObject _dustVFX;

		[BoxGroup("VFX")]
		[SerializeField]
		private Vector3 _dustVFXSpawnPosition;

		[BoxGroup("Dash Animation")]
		[SerializeField]
		private float _moveWaitTime;

		[BoxGroup("Dash Animation")]
		[SerializeField]
		private Vector3 _positionOffset;

		[BoxGroup("Dash Animation")]
		[SerializeField]
		private Vector3 _setControlPoint;
		
		[BoxGroup("Dash Animation")]
		[SerializeField]
		private float _startupExtension;

		[BoxGroup("Dash Animation")]
		[SerializeField]
		private float _dashPointExtension;


		[BoxGroup("Dash Animation")]
		[SerializeField]
		private float _baseAddedTime;

		[BoxGroup("Dash Animation")]
		[SerializeField]
		private float _dashPointAddedTime;


		[BoxGroup("Launch Animation")]
		[SerializeField]
		private float _launchAnimationTime;


		[BoxGroup("Launch Animation")]
		[SerializeField]
		private AnimationCurve _launchXCurve;

		[BoxGroup("Launch Animation")]
		[SerializeField]
		private AnimationCurve _launchYCurve;

		[BoxGroup("Launch Animation")]
		[SerializeField]
		private AnimationCurve _launchZCurve;

		[BoxGroup("Launch Animation")]
		[SerializeField]
		private Sprite _stuckInGroundSprite;


		[BoxGroup("Launch Animation")]
		[SerializeField]
		private float _timeToDamage;

		public Vector3 DEBUGLaunchToPosition;

		[SerializeField]
		private Collider Collider;

		[SerializeField]
		private GameObject ShadowObject;


		/// <summary>
		/// True for the spline path set up by Init; Launch sets it false, and Update then runs the
		/// launch branch instead.
		/// </summary>
		private bool _regularInit = true;
		private bool _landed = false;

		/// <summary>
		/// Total seconds for the spline path: _baseAddedTime plus _dashPointAddedTime per dash
		/// point, set in GetExtendedPoints.
		/// </summary>
		private float _addedTime;
		private float _addedTimeTimer;
		private NOIZE_DashPoint[] _positionsToGoTo;
		private NOIZE_Controller _controller;

		private float _moveWaitTimer;
		private float _launchAnimationTimer;
		private Vector3 _startPosition;
		private Vector3 _endLaunchPosition;

		private QuadraticSpline _spline;

		
		private int _hitID;
		private float _newHitIDTimer;

		private List<GameObject> _spawnedVFX = new List<GameObject>();


		public bool Unblockable { get => true; set => _ = value; }
		public int HitId { get => _hitID; set => _hitID = value; }
		public bool CheckZPosition { get => false; }

		public void DEBUGLaunch()
		{
			Launch(DEBUGLaunchToPosition);
			// Overrides the 0.01 that Launch sets, so the debug launch starts from the very
			// beginning of the curves.
			_launchAnimationTimer = 0f;
		}



		public void Init(NOIZE_DashPoint[] _positions, NOIZE_Controller _controller)
		{
			_regularInit = true;

			_spline = this.GetComponent<QuadraticSpline>();
			this._controller = _controller;
			// Must be set before GetExtendedPoints, which uses it as the first spline point.
			_startPosition = this.transform.position;
			_moveWaitTimer = 0f;
			_addedTimeTimer = 0f;

			_hitID = UniqueHitId.GetId();

			_positionsToGoTo = _positions;
			this.GetExtendedPoints();

			GameObject spawn = Instantiate(_spinningVFX, _spinningVFXSpawnPosition, Quaternion.identity, this.transform);
			spawn.transform.localPosition = _spinningVFXSpawnPosition;
			_spawnedVFX.Add(spawn);

			spawn = Instantiate(_dustVFX, _dustVFXSpawnPosition, Quaternion.identity, this.transform);
			spawn.transform.localPosition = _dustVFXSpawnPosition;
			_spawnedVFX.Add(spawn);
		}

		public void Launch(Vector3 _endPosition)
		{
			_endLaunchPosition = _endPosition;

			// Init Launch Stuff
			_regularInit = false;
			// Starts just above zero; no new hit id is taken here, so the one from Awake stays in
			// use.
			_launchAnimationTimer = 0.01f;
			_startPosition = this.transform.position;
			// The launch starts from ground height, whatever height the axe is at now.
			_startPosition.y = 0;

			GameObject spawn = Instantiate(_spinningVFX, _spinningVFXSpawnPosition, Quaternion.identity, this.transform);
			spawn.transform.localPosition = _spinningVFXSpawnPosition;
			_spawnedVFX.Add(spawn);
		}

		public DamageInfo GetDamageInfo(Transform _victim)
		{
			// Becomes null 0.1 s after landing, so from then on the axe deals no damage.
			if(_damageInfo == null)
				return null;

			_damageInfo.Attacker = this;
	
			if(_regularInit)
				return _damageInfo;
			else
			{
				// In launch mode damage is only given once _timeToDamage, counted down each launch
				// frame in Update, reaches zero.
				if(_timeToDamage <= 0)
					return _damageInfo;
				else
					return null;
			}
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

		public GameObject HitVfx() 
		{
			return null;
		}

		protected void GetExtendedPoints()
		{
			_addedTime = _baseAddedTime;

			List<Vector3> points = new List<Vector3>();

			// Clear the spline before doing animations
			_spline.Clear();

			List<QuadraticSplinePoint> generatedPoints = new List<QuadraticSplinePoint>();
			QuadraticSplinePoint point = new QuadraticSplinePoint();
			// First point: the axe's start at the path height. Its control point lies on the line
			// toward the first dash point at _startupExtension of the way (0.5 midway, above 1
			// beyond it), so at least one dash point is required.
			point._start = _startPosition;
			point._start.y = _positionOffset.y;
			
			point.controlPoint = Vector3.LerpUnclamped(point._start, _positionsToGoTo[0].Position, _startupExtension);
			generatedPoints.Add(point);
			_spline.AddSplinePoint(point);

			for (int i = 0; i < _positionsToGoTo.Length; i++)
			{
				points.Add(_positionsToGoTo[i].Position);

				point = new QuadraticSplinePoint();
				point._start = _positionsToGoTo[i].Position;
				
				// Overshoots past this dash point along the line from the previous start: previous
				// start (0,0,0), this point (4,0,0) and _dashPointExtension 0.5 give (6,0,0).
				point.controlPoint = Vector3.LerpUnclamped(generatedPoints[i]._start, _positionsToGoTo[i].Position, 1 + _dashPointExtension);
				generatedPoints.Add(point);

				// If this is the last time we'll run our loop, add an extension vector
				if(i >= _positionsToGoTo.Length - 1)
				{
					Vector3 _extensionVector = _controller.GetAxeGrabPosition();

					// Mathf.Sign returns 1 for zero too, so the grab offset is added unless the
					// last point's startPoint has a greater x than the one before it, in which
					// case it is subtracted.
					if(Mathf.Sign((generatedPoints[generatedPoints.Count - 2].startPoint - generatedPoints[generatedPoints.Count - 1].startPoint).x) > 0)
					{
						Debug.Log("END GUY WAS POSITIVE");
						point._start += _extensionVector;
					}
					else
					{
						Debug.Log("END GUY WAS NEGOTIVE");
						point._start -= _extensionVector;
					}
				}

				point._start.y = _positionOffset.y;
				point.controlPoint.y = _positionOffset.y;
				_spline.AddSplinePoint(point);

				// Example: _baseAddedTime 0.5, _dashPointAddedTime 0.3 and three dash points give
				// _addedTime 1.4 s.
				_addedTime += _dashPointAddedTime;
			}
		}

		protected void Update()
		{
			TempShadow();

			if(_regularInit)
			{
				// Regular Init
				_moveWaitTimer += Time.deltaTime;

				// Nothing moves until _moveWaitTime seconds have passed since Init.
				if(_moveWaitTimer >= _moveWaitTime)
				{		
					_newHitIDTimer += Time.deltaTime;
					// A new hit id every _dashPointAddedTime seconds of travel, so contacts in
					// later stretches carry a different HitId than earlier ones.
					if(_newHitIDTimer >= _dashPointAddedTime)
					{
						_newHitIDTimer = 0;
						_hitID = UniqueHitId.GetId();
					}

					for (int i = 0; i < _positionsToGoTo.Length; i++)
					{
						Vector3 start = (i == 0) ? _startPosition : _positionsToGoTo[i - 1].Position;
						Debug.DrawLine(start, _positionsToGoTo[i].Position);
					}

					_addedTimeTimer += Time.deltaTime;
					// 0 at the start of the path and 1 after _addedTime seconds; with _addedTime
					// 1.4, 0.7 s in gives 0.5.
					float xAnim = _addedTimeTimer / _addedTime;



					this.transform.position = _spline.Evaluate(xAnim);

					if(xAnim >= 1)
					{
						// Go to next state
						_controller.NEXTSTATE();

						Destroy(gameObject);
					}
				}
			}
			else
			{
				_timeToDamage -= Time.deltaTime;
				_launchAnimationTimer += Time.deltaTime;
				// Each axis uses its own curve with LerpUnclamped, so curve values outside 0 to 1
				// overshoot or fall short of the line; y aims 0.1 above the end point.
				float xAnim = _launchAnimationTimer / _launchAnimationTime;


				Vector3 targetPosition = Vector3.zero;
				targetPosition.x = Mathf.LerpUnclamped(_startPosition.x, _endLaunchPosition.x, _launchXCurve.Evaluate(xAnim));
				targetPosition.y = Mathf.LerpUnclamped(_startPosition.y, _endLaunchPosition.y + 0.1f, _launchYCurve.Evaluate(xAnim));
				targetPosition.z = Mathf.LerpUnclamped(_startPosition.z, _endLaunchPosition.z, _launchZCurve.Evaluate(xAnim));

				this.transform.position = targetPosition;

				// From halfway through the launch the renderer sits back at the axe's origin.
				if(xAnim >= 0.5f)
				{
					_rendererTransform.localPosition = Vector3.zero;
				}

				// _landed makes this block run once even though xAnim keeps rising past 1.
				if(xAnim >= 1 && !_landed)
				{
					for (int i = 0; i < _spawnedVFX.Count; i++)
					{
						Destroy(_spawnedVFX[i]);
					}
					_spawnedVFX.Clear();

					Vector3 currentPosition = this.transform.position;
					currentPosition.y = 0;
					this.transform.position = currentPosition;

					_landed = true;
					_spriteComponent.sprite = _stuckInGroundSprite;
					Destroy(this.GetComponent<Animator>());

					StartCoroutine(CoDisableHits());
				}
			}
		}

		private IEnumerator CoDisableHits()
		{
			// Hits remain possible for 0.1 s after landing; then clearing _damageInfo makes
			// GetDamageInfo return null.
			yield return new WaitForSeconds(0.1f);
			_damageInfo = null;
		}

		private void TempShadow()
		{
			float raycastLegth = 50;

			RaycastHit hit = new RaycastHit();
			// Same 50-unit downward ray against the Default layer as the orb, hiding the shadow
			// when nothing is below.
			Physics.Raycast(Collider.bounds.center, Vector3.down, out hit, raycastLegth, 1 << LayerMask.NameToLayer("Default"));

			if(hit.collider == null)
			{
				ShadowObject.SetActive(false);
				return;
			}
			ShadowObject.SetActive(true);

			ShadowObject.transform.position = this.transform.position;
			ShadowObject.transform.SetY(hit.point.y);
		}

		protected void Awake()
		{
			_spline = this.GetComponent<QuadraticSpline>();
			// Gives the axe a hit id even when only Launch is called, since Launch takes none.
			_hitID = UniqueHitId.GetId();
		}
	}

}
