/*
 * A projectile that removes itself when it hits a wall, outlives its lifetime, or travels past a
 * distance limit. Each removal path destroys the object, plays the optional wall-hit effect at its
 * position, and raises OnDisappear. Update handles the timer and distance checks, OnTriggerEnter
 * handles wall contact, and LateUpdate keeps an optional shadow on the ground below.
 */
using System;
using NaughtyAttributes;
using RalleLio;
using UnityEngine;
using UnityEngine.SceneManagement;
using quaveLia;
using VALLARIA;

public class BulletProjectile_OtherCollisionAndTimer : BulletProjectiles {

	[SerializeField]
	protected float raycastDistance = 25f;

	[SerializeField]
	protected float raycastStartHeight = 0.5f;
	[SerializeField]
	protected Transform mShadow;
	[BoxGroup("BulletProjectile_OtherCollisionAndTimer: Ignore front back wall")]	[SerializeField]
	protected	bool _IgnoreFrontBackWall;
	public	float fLifeTime = 1f;
	float fLifeTimeCounter = 0;

	[BoxGroup("BulletProjectile_OtherCollisionAndTimer: Distance")]	[SerializeField]	bool _DestroyByDistance;
	[BoxGroup("BulletProjectile_OtherCollisionAndTimer: Distance")]	[SerializeField]	public float _DistanceTravelToDestroy;
	[BoxGroup("BulletProjectile_OtherCollisionAndTimer: Distance")]	[SerializeField]	float _DistanceTravelToDestroy_Extended;
	[BoxGroup("BulletProjectile_OtherCollisionAndTimer: Ignore front back wall")]	[SerializeField]	protected float _IgnoreFrontBackWall_DistanceAhead = 1f;

	public System.Action<BulletProjectiles> OnDisappear;

	RaycastHit _raycastHit_Shadow = new RaycastHit();
	bool			_LastRaycastShadowHit;
	[BoxGroup("For Shadow")]	public Collider Collider;

	void OnTriggerEnter(Collider other) {
		if (other.gameObject.layer == SortingLayer.GetLayerValueFromName("Default")) {
			ScreenLockDefaultStarter	screenlock = other.gameObject.GetComponentInParent<ScreenLockDefaultStarter>();
			// Contacts with objects under a ScreenLockDefaultStarter are ignored, so the bullet
			// passes through them.
			if(screenlock != null)
			{
				return;
			}
			// if destroy near wall, check if this bullet can see wall at distance ahead
			if (_IgnoreFrontBackWall)
			{
				// The bullet is destroyed only if a segment along its velocity, from this distance
				// behind to this distance ahead, crosses world geometry. For example, a distance
				// of 1 tests a 2-unit segment centred on the bullet.
				Vector3 pointBehind = this.transform.position ;
				Vector3 pointAhead = this.transform.position ;
				pointBehind -= myRigidbody.velocity.normalized * _IgnoreFrontBackWall_DistanceAhead;
				pointAhead += myRigidbody.velocity.normalized * _IgnoreFrontBackWall_DistanceAhead;

				int mask1 = 1 << LayerMask.NameToLayer("Default");
				int mask2 = 1 << LayerMask.NameToLayer("WorldStatic");
				int mask3 = 1 << LayerMask.NameToLayer("WorldPlatform");

				RaycastHit hit;

				if (!Physics.Linecast (pointBehind, pointAhead, out hit, mask1 | mask2 | mask3))
					return;
			}
			// Destroy takes effect at the end of the frame, so transform.position is still usable
			// for the effect and the event below.
			Destroy(this.gameObject);

			if (mPrefab_VFXWhenHitWall_Disburst != null) {
				VfxObject _VFX = VfxManager.Get.PlayInWorld (mPrefab_VFXWhenHitWall_Disburst, VfxManager.Flags.None, transform.position, true, mCollisionShape, 0);
				_VFX.SetSortProxy (int.MinValue);
			}

			Fire_OnDisappear();
		}
	}

	/// <summary>
	/// Overridden with an empty body, so the base class's FixedUpdate work is not run for this
	/// bullet.
	/// </summary>
	protected override void FixedUpdate() {
		
	}

	private void Update() {
		base.Update();

		fLifeTimeCounter += Time.deltaTime;

		// The lifetime is checked before distance, so a bullet that meets both limits is removed
		// only once per frame.
		if (fLifeTimeCounter >= fLifeTime) {
			UpdateDestroy();
			return;
		}

		if (_DestroyByDistance) {
			float _dist = GetDistanceTravelX();
			// The limit is the sum of both fields. For example, 10 plus 2 removes the bullet once
			// GetDistanceTravelX reaches 12.
			if (_dist >= _DistanceTravelToDestroy + _DistanceTravelToDestroy_Extended) {
				UpdateDestroy();
				return;
			}
		}
	}


	void UpdateDestroy() {
		Destroy(this.gameObject);


		if (mPrefab_VFXWhenHitWall_Disburst != null) {
			VfxObject _VFX = VfxManager.Get.PlayInWorld (mPrefab_VFXWhenHitWall_Disburst, VfxManager.Flags.None, transform.position, true, mCollisionShape, 0);
			_VFX.SetSortProxy (int.MinValue);
		}

		Fire_OnDisappear();
	}

	/// <summary>
	/// Subscribers receive this bullet, which is still valid because Destroy is deferred.
	/// </summary>
	void Fire_OnDisappear() {
		if (OnDisappear != null) {
			OnDisappear(this);
		}

	}

	protected override void LateUpdate() {
		base.LateUpdate();
		if (mShadow) {
			TempShadow();
		}
	}

	/// <summary>
	/// Casts a box the size of the collider straight down against the Default layer, up to 20
	/// units, and places the shadow at the hit height.
	/// </summary>
	void TempShadow() {
		int maxShadowDistance = 20;
		RaycastHit hit = new RaycastHit();

		if (Collider == null) {
			Collider = this.GetComponent<Collider> ();
		}

		if (Collider == null)
			return;

		Vector3 point = Collider.bounds.center;
		Vector3 halfExtent = Collider.bounds.extents;
		// Shrinking the box slightly keeps a surface that sits flush with the collider from
		// counting as a start overlap.
		halfExtent.x -= 0.01f;
		halfExtent.y -= 0.01f;
		halfExtent.z -= 0.01f;
		
		_LastRaycastShadowHit = Physics.BoxCast (point, halfExtent, Vector3.down, out _raycastHit_Shadow, transform.rotation, maxShadowDistance, 1 << LayerMask.NameToLayer ("Default"), QueryTriggerInteraction.Ignore);

		// The shadow is hidden when nothing is below. Otherwise it follows the bullet's position,
		// with its y set to the ground point.
		if (_raycastHit_Shadow.collider == null) {
			mShadow.gameObject.SetActive (false);
		} else {
			mShadow.gameObject.SetActive (true);

			mShadow.position = this.transform.position;
			mShadow.SetY (_raycastHit_Shadow.point.y);
		}
	}
}
