/*
 * Enemy states for recruitment: begging after being beaten down, the end of begging, being
 * recruited, and jumping away off screen. EnemyBegging marks the enemy groggy, stunned and
 * recruitable, and shows an icon until the stun ends. It then hands over to EnemyBeggingEnd, which
 * plays out its animation and returns to EnemyIdle. EnemyRecruit stops AI state changes, plays a
 * sound and, after its animation, moves to EnemyRecruitJumpOffScreen.
 * EnemyRecruitJumpOffScreen_Legacy moves the enemy sideways along a timed arc while fading its
 * sprites, then deletes it.
 */
namespace VALLARIA
{
	/// <summary>
	/// EnemyBegging:
	/// 
	/// A state when a enemy was hit too many times, they will fall down to groggy state.
	/// If the player want to recruit this enemy, keep hit this enemy until the icon goes away.
	/// 
	/// </summary>
	public class EnemyBegging : EnemyStates
	{
		#region Properties

		protected override string EnterAnim
		{
			get
			{
				return	Enemy.ClassName + "Begging";
			}
		}

		#endregion Properties

        #region Methods

		public override void OnEnter()
		{
			base.OnEnter();

			Enemy.IsGroggy = true;
			Enemy.EnterBegging();
			// OnExit does not clear this flag, so it stays set afterwards. EnemySlaveIdle reads it
			// to decide whether to show the recruit icon.
			Enemy._CanBeRecruted = true;
			Enemy.Stun.SetStunned();
			Input.LockStandardButtonPress = true;

			Enemy.ShowBeggingIcon();
			Enemy.antiInfinite.Reset();
		}

		public override void OnUpdate()
		{			
			base.OnUpdate();

			// The stun set on entry is the only timer in this state. OnExit then resets the stun
			// and removes the icon.
			if (Enemy.Stun.Stunned == false)
			{
				ChangeState<EnemyBeggingEnd>();
			}
		}

		public override void OnExit()
		{
			base.OnExit();
			
			Enemy.IsGroggy = false;
			Enemy.Stun.Reset();

			Enemy.DestroyBeggingIcon();
		}

        #endregion Methods
	}

	/// <summary>
	/// EnemyBeggingEnd:
	/// 
	/// A state when the recruit player successfully recruited this enemy from EnemyBegging state.
	/// 
	/// </summary>
	public class EnemyBeggingEnd : EnemyStates
	{
        #region Properties

		protected override string EnterAnim
		{
			get { return Enemy.ClassName + "BeggingEnd"; }
		}

		#endregion Properties
		
		public override void OnEnter()
		{
			base.OnEnter();

			Enemy.IsGroggy = true;
			Input.LockStandardButtonPress = true;
		}

		public override void OnFixedUpdate()
		{
			base.OnFixedUpdate();

			if (Enemy.IsAnimFinished() == false)
			{
				return;
			}

			ChangeState<EnemyIdle>();
		}

		public override void OnExit()
		{
			base.OnExit();

			Enemy.IsGroggy = false;
		}
	}

	/// <summary>
	/// EnemyRecruit:
	/// 
	/// A state when a enemy was successfully recruited from EnemyBegging state.
	/// 
	/// </summary>
	public class EnemyRecruit : EnemyStates
	{
        #region Properties
		protected override string EnterAnim
		{
			get
			{
				return Enemy.ClassName + "Recruit";
			}
		}

		#endregion Properties

		public override void OnEnter()
		{
			base.OnEnter();
			
			Enemy.SetAIChangeState(false);

			// Only when no recruiting player is set is the whole hierarchy moved to the Passive
			// layer.
			if (Enemy.mPlayerRecruit == null)
			{
				SetLayerRecursively(Enemy.gameObject, UnityEngine.LayerMask.NameToLayer("Passive"));
			}

			Enemy.PlaySFXOnRecruit();
			Input.LockStandardButtonPress = true;
		}

		public override void OnFixedUpdate()
		{
			base.OnFixedUpdate();

			if (Enemy.IsAnimFinished() == false)
			{
				return;
			}

			ChangeState<EnemyRecruitJumpOffScreen>();
		}

		public override void OnExit()
		{
			base.OnExit();
		}


		/// <summary>
		/// Walks the transform hierarchy depth-first: it sets the layer of obj, then recurses into
		/// each direct child, so every descendant gets newLayer. A null obj ends that branch.
		/// </summary>
		private void SetLayerRecursively(UnityEngine.GameObject obj, int newLayer)
		{
			if (null == obj)
			{
				return;
			}
			obj.layer = newLayer;
 
			foreach (UnityEngine.Transform child in obj.transform)
			{  	
				if (null == child)
				{  
					continue;
				}
				SetLayerRecursively(child.gameObject, newLayer);  	
			}
		}
	}

	public class EnemyRecruitJumpOffScreen_Legacy : EnemyStates
	{
		protected override string EnterAnim
		{
			get
			{
				return Enemy.ClassName + "Jump";
			}
		}

		#region Variables

		private UnityEngine.Transform mTransform_Camera;

		private float	fMaxHeight							= 3.0f;
		private float	fTimeToReachMaxHeight				= 0.5f;
		private float	fTimeToMoveOutOfFrame				= 0.5f;
		private float	fAmountToMoveX						= 7.0f;

		float	fXCameraOffset;
		float	fXStart;
		int		nDirection;
		
		UnityEngine.AnimationCurve animationCurveY;
		float	fSpeedY;
		float	fSpeedX;
		float	fCurrentTime;

		RalleLio.SpriteComponent[]	allSpriteComponents;

		#endregion Variables
		public override void OnEnter()
		{
			base.OnEnter();

			Enemy.SetAIChangeState(false);

			// Collider...
			Enemy.SetColliders(false);


			mTransform_Camera	= Singleton<GameplayCamera>.instance.GetCameraTransform(false);

			fXCameraOffset		= Enemy.transform.position.x - mTransform_Camera.position.x;
			fXStart				= Enemy.transform.position.x;

			// The camera x at entry decides the side. An enemy left of the camera (negative
			// offset) leaves to the left; one at or right of the camera leaves to the right.
			if (fXCameraOffset < 0)
			{
				nDirection		= -1;

			}
			else
			{
				nDirection		= 1;
			}

			animationCurveY		= Enemy.AnimationCurveJumpToTheSideY;

			fCurrentTime		= 0.0f;

			// Both times are 0.5 s, so both progress values run from 0 to 1 at 2 per second.
			fSpeedY				= 1.0f / fTimeToReachMaxHeight;
			fSpeedX				= 1.0f / fTimeToMoveOutOfFrame;

			Enemy.DisableAirControl();
			Enemy.DisableGroundControl();
			Enemy.EntityPhysics.ApplyGravity = false;

			allSpriteComponents = Enemy.GetComponentsInChildren<RalleLio.SpriteComponent>();

			Input.LockStandardButtonPress = true;
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			fCurrentTime += UnityEngine.Time.deltaTime;

			SetPositionBaseOnTime();

			if (fCurrentTime >= fTimeToMoveOutOfFrame)
			{
				Enemy.DeleteThisPlayer(false);
			}
		}

		private void SetPositionBaseOnTime()
		{
			// Worked example with the default fields: at 0.25 s both progress values are 0.5, x is
			// 3.5 from the start in the chosen direction, y is the curve at 0.5 times 3, and
			// sprite alpha is 0.5. At 0.5 s, x reaches 7 and alpha reaches 0.
			float	status_Y	= fCurrentTime * fSpeedY;
			float	status_X	= fCurrentTime * fSpeedX;

			float	ValueY		= animationCurveY.Evaluate(status_Y) * fMaxHeight;
			float	ValueX		= fAmountToMoveX * status_X;

			float	NewX		= fXStart;

			if (nDirection == -1)
			{
				NewX -= ValueX;

			}
			else
			{
				NewX += ValueX;
			}

			UnityEngine.Vector3 vec3NewPosition	= this.Enemy.transform.position;
			vec3NewPosition.x	= NewX;
			// Y is set to the scaled curve value itself, not added to the starting height.
			vec3NewPosition.y	= ValueY;

			Enemy.transform.position = vec3NewPosition;

			float	fAlpha	= 1.0f - status_X;

			for(int i = 0; i < allSpriteComponents.Length; i++)
			{
				UnityEngine.Color	clr	= allSpriteComponents[i].color;

				clr.a					= fAlpha;

				allSpriteComponents[i].color = clr;
			}
		}

		public override void OnExit()
		{
			base.OnExit();
		}
	}

}
