/*
 * Two states that move an enemy along a quadratic spline borrowed from RecruitAndAssistManager.
 * EnemyRecruitJumpOffScreen jumps a recruited enemy away to a point beside the camera and deletes
 * it. Enemy_Assist_Jumpin jumps an assist enemy in next to its recruiting player. Both set up the
 * start point, peak height and spline in OnEnter. Each frame they advance a progress value by
 * deltaTime / _JumpIn_Duration, recompute the landing point, rebuild the spline and place the
 * enemy on it. The spline goes back to the manager at arrival for the jump-off and in OnExit for
 * the jump-in.
 */
namespace VALLARIA
{

	public class EnemyRecruitJumpOffScreen : EnemyStates
	{
		#region Variables
		private int				_direction		= 1;
		private UnityEngine.Vector3 _vec3StartPos;
		private UnityEngine.Vector3 _vec3LandingOffset;
		private PlayerRecruit	_playerRecruit;
		private float			_Speed;
		private float			_Percentage;
		private float			_jumpHightMax;
		private QuadraticSpline	mSpline;
		
		private RecruitAndAssistManager.SummonInfo _summonInfo;

		private UnityEngine.Transform mTransform_Camera;
		#endregion Variables

		protected override string EnterAnim
		{
			get
			{
				return Enemy.ClassName + "Jump";
			}
		}

		public override void OnEnter()
		{
			base.OnEnter();

			Enemy.IsGrounded = false;
			Enemy.SetColliderToTrigger(true);
			_vec3StartPos = Enemy.transform.position;
			
			_playerRecruit = Enemy.mPlayerRecruit;

			_Percentage 	= 0;
			
			_summonInfo = RecruitAndAssistManager.Instance.GetSummonInfo(Enemy.ClassType);
			_Speed = 1.0f / RecruitAndAssistManager.Instance._JumpIn_Duration;

			mTransform_Camera	= Singleton<GameplayCamera>.instance.GetCameraTransform(false);

			float	fXCameraOffset	= Enemy.transform.position.x - mTransform_Camera.position.x;

			if (fXCameraOffset < 0)
			{
				_direction		= -1;

			}
			else
			{
				_direction		= 1;
			}

			UnityEngine.Vector3 vec3LandingPoint = GetLandingLocation();
			// The peak is measured from the landing height: it sits _JumpIn_HeightMax above the
			// landing y, not above the start.
			_jumpHightMax = vec3LandingPoint.y + RecruitAndAssistManager.Instance._JumpIn_HeightMax;
			Enemy.EntityPhysics.ApplyGravity = false;

			mSpline = RecruitAndAssistManager.Instance.GetSpline();
			SetSpline(_vec3StartPos, vec3LandingPoint, _jumpHightMax);

			Input.LockStandardButtonPress = true;
		}

		public override void OnUpdate()
		{
			// Stops all work once progress reaches 1, since by then the spline has been handed
			// back and mSpline is null.
			if(_Percentage >= 1.0f)
			{
				return;
			}

			// Example: with _JumpIn_Duration 0.5, _Speed is 2, so at 60 frames per second progress
			// grows by about 0.033 a frame and reaches 1 in about 30 frames.
			_Percentage += UnityEngine.Time.deltaTime * _Speed;

			UnityEngine.Vector3 vec3CurrentPos = Enemy.transform.position;
			// Recomputed every frame from the current camera x, so a moving camera drags the
			// landing point and the curve with it.
			UnityEngine.Vector3 vec3LandingPoint = GetLandingLocation();
			SetSpline(_vec3StartPos, vec3LandingPoint, _jumpHightMax);
			UnityEngine.Vector3 vec3LinePos = mSpline.Evaluate(_Percentage);
			vec3CurrentPos = vec3LinePos;

			// In the second half of the jump the clip is chosen by height: Fall while above the
			// landing y, Jump once at or below it. PlayAnimation is called again on every such
			// frame.
			if(_Percentage >= 0.5f)
			{
				if(vec3CurrentPos.y > vec3LandingPoint.y)
				{
					string strFallAnimation = Enemy.ClassName + "Fall";
					Enemy.PlayAnimation(strFallAnimation, 0.0f);
				}
				else
				{
					string strJumpAnimation = Enemy.ClassName + "Jump";
					Enemy.PlayAnimation(strJumpAnimation, 0.0f);
				}
			}

			Enemy.transform.position = vec3CurrentPos;

			if (_Percentage >= 1.0f)
			{
				RecruitAndAssistManager.Instance.ReturnSpline(mSpline);
				mSpline = null;

				if (Enemy.mPlayerRecruit != null)
				{
					Enemy.mPlayerRecruit._EnemySummon = null;
				}
				UI_HUDManager.Instance.UpdatePlayerHUD();
				Enemy.DeleteThisPlayer(false);
			}
		}

		public override void OnExit()
		{
			base.OnExit();
		}

		/// <summary>
		/// The start position with x moved to the camera x and then 9 further in _direction, so y
		/// and z stay those of the start.
		/// </summary>
		public UnityEngine.Vector3 GetLandingLocation()
		{
			UnityEngine.Vector3 vec3Landing = UnityEngine.Vector3.zero;
			vec3Landing = _vec3StartPos;
			vec3Landing.x = mTransform_Camera.position.x;
			
			if (_direction == 1)
				vec3Landing.x += 9;
				
			else
				vec3Landing.x -= 9;

			return vec3Landing;
		}

		/// <summary>
		/// Builds a two-point curve: start and end as the point starts, plus one control point
		/// halfway between them, raised to fCenterHeight. It then reconstructs the spline from that
		/// array, so mSpline must be set first.
		/// </summary>
		private void SetSpline(UnityEngine.Vector3 startPos, UnityEngine.Vector3 endPos, float fCenterHeight)
		{
			mSpline.splinePoints[0]._start						= startPos;
			mSpline.splinePoints[1]._start						= endPos;
			mSpline.splinePoints[0].controlPoint				= UnityEngine.Vector3.Lerp(startPos, endPos, 0.5f);
			mSpline.splinePoints[0].controlPoint.y				= fCenterHeight;
			mSpline.spline.Construct(mSpline.splinePoints.ToArray());
		}
	}

	public class Enemy_Assist_Jumpin : EnemyStates
	{
		#region Variables
		private UnityEngine.Vector3 _vec3StartPos;
		private UnityEngine.Vector3 _vec3LandingOffset;
		private PlayerRecruit	_playerRecruit;
		private float			_Speed;
		private float			_Percentage;
		private float			_jumpHightMax;
		private QuadraticSpline	mSpline;
		private RecruitAndAssistManager.SummonInfo _summonInfo;
		#endregion Variables

		protected override string EnterAnim
		{
			get
			{
				return Enemy.ClassName + "Jump";
			}
		}

		public override void OnEnter()
		{
			base.OnEnter();

			Enemy.SetColliderToTrigger(true);
			_vec3StartPos = Enemy.transform.position;
			_playerRecruit = Enemy.mPlayerRecruit;

			_Percentage = 0;
			
			_summonInfo = RecruitAndAssistManager.Instance.GetSummonInfo(Enemy.ClassType);
			_Speed = 1.0f / RecruitAndAssistManager.Instance._JumpIn_Duration;

			if (_summonInfo != null)
			{
				_vec3LandingOffset	= _summonInfo.mWhereToSummonRelativeToPlayer;

				// Mirrors the summon offset in x when the recruiting player faces left, so an
				// offset of (-2, 1, 0) becomes (2, 1, 0) for FacingSign -1.
				if(_playerRecruit._Player.Facing.FacingSign <= -1)
				{
					_vec3LandingOffset.x *= -1;
				}
			}
			else
			{
				UnityEngine.Debug.LogError("No Summon Info");
			}

			UnityEngine.Vector3 vec3LandingPoint = GetLandingLocation();
			_jumpHightMax = vec3LandingPoint.y + RecruitAndAssistManager.Instance._JumpIn_HeightMax;
			Enemy.EntityPhysics.ApplyGravity = false;

			mSpline = RecruitAndAssistManager.Instance.GetSpline();
			SetSpline(_vec3StartPos, vec3LandingPoint, _jumpHightMax);
			
			Input.LockStandardButtonPress = true;
		}

		public override void OnUpdate()
		{
			if(_Percentage >= 1.0f)
			{
				return;
			}

			_Percentage += UnityEngine.Time.deltaTime * _Speed;

			UnityEngine.Vector3 vec3CurrentPos = Enemy.transform.position;
			UnityEngine.Vector3 vec3LandingPoint = GetLandingLocation();
			SetSpline(_vec3StartPos, vec3LandingPoint, _jumpHightMax);
			UnityEngine.Vector3 vec3LinePos = mSpline.Evaluate(_Percentage);
			vec3CurrentPos = vec3LinePos;

			if(_Percentage >= 0.5f)
			{
				if(vec3CurrentPos.y > vec3LandingPoint.y)
				{
					string strFallAnimation = Enemy.ClassName + "Fall";
					Enemy.PlayAnimation(strFallAnimation, 0.0f);
				}
				else
				{
					string strJumpAnimation = Enemy.ClassName + "Jump";
					Enemy.PlayAnimation(strJumpAnimation, 0.0f);
				}
			}

			Enemy.transform.position = vec3CurrentPos;

			// Arrival does not leave this state. It sets IsRecruitJumpInFinish, and also
			// CanAirAttack when the summon offset puts the landing 0.1 or more above the ground
			// point.
			if (_Percentage >= 1.0f)
			{				
				if(_summonInfo.mWhereToSummonRelativeToPlayer.y >= 0.1f)
				{
					Enemy.CanAirAttack = true;
				}

				Enemy.IsRecruitJumpInFinish = true;
			}
		}

		public override void OnExit()
		{
			base.OnExit();

			Enemy.SetColliderToTrigger(false);
			RecruitAndAssistManager.Instance.ReturnSpline(mSpline);
			mSpline = null;
		}

		public UnityEngine.Vector3 GetLandingLocation()
		{
			bool bIsGrounded = _playerRecruit._Player.IsGrounded;
			UnityEngine.Vector3 vec3RayEnd = UnityEngine.Vector3.zero;
			UnityEngine.Vector3 vec3RayStart = UnityEngine.Vector3.zero;
			UnityEngine.Vector3 vec3Landing = _playerRecruit._Player.transform.position;
			// For an airborne player, the point is lifted 0.5 and a ray cast straight down, up to
			// 1000 on the Default layer, finds the ground below. If the ray misses, the lifted
			// point is used.
			if (bIsGrounded == false)
			{
				vec3Landing.y += 0.5f;
			}

			vec3RayEnd = vec3RayStart = vec3Landing;

			if(bIsGrounded == false)
			{
				UnityEngine.RaycastHit	hitInfo;
				if(UnityEngine.Physics.Raycast(vec3RayStart, UnityEngine.Vector3.down, out hitInfo, 1000.0f, (1 << UnityEngine.LayerMask.NameToLayer("Default"))))
				{
					vec3RayEnd = vec3RayStart = hitInfo.point;
				}
			}

			UnityEngine.Vector3 vec3LandingPos = vec3RayStart;
			vec3LandingPos.x += _vec3LandingOffset.x;
			vec3LandingPos.z += _vec3LandingOffset.z;

			UnityEngine.AI.NavMeshHit navMeshHitInfo;
			// NavMesh.Raycast returns true when the navmesh path from the ground point to the
			// offset point is blocked. In that case the point is pulled back to 90% of the way.
			if (UnityEngine.AI.NavMesh.Raycast(vec3RayStart, vec3LandingPos, out navMeshHitInfo, -1))
			{
				vec3RayStart = UnityEngine.Vector3.Lerp(vec3RayStart, vec3LandingPos, 0.9f);
			}
			else
			{
				vec3RayStart = vec3LandingPos;
			}

			int nLayerMaskWall					= (1 << UnityEngine.LayerMask.NameToLayer("Default"));
			nLayerMaskWall						|= (1 << UnityEngine.LayerMask.NameToLayer("OneWayCollision"));

			UnityEngine.RaycastHit	hitInfo_Wall;

			UnityEngine.Vector3 vec3RayEnd_Higher = vec3RayEnd;
			UnityEngine.Vector3 vec3RayStart_Higher = vec3LandingPos;

			vec3RayEnd_Higher.y					+= 0.5f;
			vec3RayStart_Higher.y				+= 0.5f;

			// Looks for walls on Default or OneWayCollision between the ground point and the
			// candidate, with both points raised 0.5.
			if (UnityEngine.Physics.Linecast(vec3RayEnd_Higher, vec3RayStart_Higher, out hitInfo_Wall, nLayerMaskWall))
			{
				// 벽이 있다면 스폰 되지 않고 그 자리는 점프를 뛴 자리..
				vec3RayStart = vec3RayEnd;
			}

			// Example: a grounded player at (10, 0, 0) with offset (2, 1, 0), clear navmesh and no
			// wall, lands the enemy at (12, 1, 0).
			vec3RayStart.y += _vec3LandingOffset.y;

			return vec3RayStart;
		}

		private void SetSpline(UnityEngine.Vector3 startPos, UnityEngine.Vector3 endPos, float fCenterHeight)
		{
			mSpline.splinePoints[0]._start						= startPos;
			mSpline.splinePoints[1]._start						= endPos;
			mSpline.splinePoints[0].controlPoint				= UnityEngine.Vector3.Lerp(startPos, endPos, 0.5f);
			mSpline.splinePoints[0].controlPoint.y				= fCenterHeight;
			mSpline.spline.Construct(mSpline.splinePoints.ToArray());
		}
	}
}
