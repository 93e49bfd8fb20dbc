/*
 * Runs a dropped pickup that gives a player money or an item, animates its arrival and can refuse
 * collection until that animation ends. OnEnable records the start state, picks a random
 * horizontal direction and sets the drop up; Update then steps DoSpawnAnimation and
 * DoPickupAnimation every frame. A successful Interact hands the value to PlayerGlobalInventory
 * and fires the interact events. It then either starts the rise-and-fade pickup animation or
 * disables the object at once; the pickup animation disables it when it finishes. _delayedPickup,
 * set through InitItem, blocks Interact until the spawn animation reaches its end.
 */
using UnityEngine;
using NaughtyAttributes;

namespace VALLARIA
{
	public class InteractEntity_LightDrop : InteractEntity
	{
        #region Protected ..................................................
        /// <summary>
        /// Visibility flags read by the ShowIf attributes; OnDrawGizmos recomputes them from
        /// _dropType.
        /// </summary>
        protected bool _isMoniesDrop = true;
        protected bool _isItemDrop = true;
        /// <summary>
        /// One entry of the money-to-sprite table: a drop whose amount approximately equals Value
        /// shows Sprite.
        /// </summary>
        [System.Serializable]
        protected struct MoniesDisplay
        {
            public float Value;
            public Sprite Sprite;
        }
        #endregion

        #region Public .....................................................
        public enum DropTypes
        {
            Monies,
            Item
        }
        #endregion

        #region Enums ......................................................
        #endregion

        #region Private IntVars ............................................
        #endregion

        #region Private Bools ...............................................
        private bool _canDoSpawnAnim = true;
        #endregion

        #region Private FloatVars ...........................................
        private float _spawnAnimTimer;
        private float _pickupAnimTimer;
        #endregion

        #region Private Vector3Vars .........................................
        private Vector3 _spawnAnimStartPos;
        private Vector3 _spawnAnimStartBouncePos;
        private Vector3 _spawnAnimStartShadowScale;
        /// <summary>
        /// Horizontal direction kept in x and y, where y drives world Z and z stays 0; wall
        /// collisions can rewrite it.
        /// </summary>
        private Vector3 _spawnAnimMoveDirection;
		private Vector3 _pickupAnimStartPosition;
        #endregion

        #region Public ClassVars ............................................
        #endregion

        #region Private ClassVars ...........................................
        #endregion

        #region Public Vars .................................................
        [SerializeField] private DropTypes _dropType;
        public DropTypes DropType
        {
            get
            {
                return _dropType;
            }
        }


        #region -=-=-=-=-=-=-=-=-=-=-=- MONIES -=-=-=-=-=-=-=-=-=-=-=-
        [ShowIf("_isMoniesDrop"), SerializeField] private float _moniesValue;
        [ShowIf("_isMoniesDrop"), SerializeField] private MoniesDisplay[] _moniesSprites;
        #endregion

        #region -=-=-=-=-=-=-=-=-=-=-=- ITEM -=-=-=-=-=-=-=-=-=-=-=-
        /// <summary>
        /// When set, OnEnable loads the database entry named _itemName into _item before InitItem
        /// copies it.
        /// </summary>
        [ShowIf("_isItemDrop")] public bool _forcePickPrefabItem;
        [ShowIf("_forcePickPrefabItem"), SerializeField] private Data_AllInventoryDatabases _allItems;
        [ShowIf("_forcePickPrefabItem"), SerializeField] private string _itemName;
        [ShowIf("_isItemDrop"), SerializeField] private Data_Item _item;
        #endregion

        #region -=-=-=-=-=-=-=-=-=-=-=- SPAWN ANIMATION -=-=-=-=-=-=-=-=-=-=-=-
        [BoxGroup("Spawn Anim"), SerializeField] private bool _hasSpawnAnim;
        [BoxGroup("Spawn Anim"), SerializeField] private Transform _spawnAnimShadowTransform;
        [BoxGroup("Spawn Anim"), SerializeField] private float _spawnAnimTime;
        [BoxGroup("Spawn Anim"), SerializeField] private Vector2 _spawnAnimMoveDirectionRange;
        [BoxGroup("Spawn Anim"), SerializeField] private AnimationCurve _spawnAnimXCurve;
        [BoxGroup("Spawn Anim"), SerializeField] private float _spawnAnimYFactor;
        [BoxGroup("Spawn Anim"), SerializeField] private AnimationCurve _spawnAnimYCurve;
        [BoxGroup("Spawn Anim"), SerializeField] private AnimationCurve _spawnAnimZCurve;
        [BoxGroup("Spawn Anim"), SerializeField] private float _spawnAnimShadowScaleFactor;
        [BoxGroup("Spawn Anim"), SerializeField] private float _spawnAnimShadowScaleMin;
        #endregion

        #region -=-=-=-=-=-=-=-=-=-=-=- PICKUP ANIMATION -=-=-=-=-=-=-=-=-=-=-=-
        [BoxGroup("Pickup Anim"), SerializeField] private bool _hasPickupAnim;
        [BoxGroup("Pickup Anim"), SerializeField] private float _pickupAnimTime;
        [BoxGroup("Pickup Anim"), SerializeField] private float _pickupAnimYFactor;
        [BoxGroup("Pickup Anim"), SerializeField] private AnimationCurve _pickupAnimYCurve;
        [BoxGroup("Pickup Anim"), SerializeField] private AnimationCurve _pickupAnimFadeCurve;
		#endregion

		#endregion

		#region Private and Protected Vars ...................................
		private bool _canDoPickupAnim;
        private bool _canPickup;
        /// <summary>
        /// Set by InitItem. While it is true, Interact refuses and _canPickup stays false. It is
        /// cleared only when the spawn animation reaches its end.
        /// </summary>
        private bool _delayedPickup;
        #endregion

        #region Public Methods ..............................................
        /// <summary>
        /// Returns false at once during a delayed pickup. Otherwise money is always accepted, and
        /// an item only if ReceiveItem returns true. _canPickup is a field, so a call made while
        /// _canInteract is false follows the result of an earlier call.
        /// </summary>
        public override void Interact(int _player, out bool _successfulInteract)
		{
            if (_delayedPickup)
            {
                _successfulInteract = false;
                return;
            }

            if (_canInteract)
			{
				if(_dropType == DropTypes.Monies)
                {
					PlayerGlobalInventory.instance.ReceiveMonies(PlayerManager.Instance.Players[_player].ClassNameToPlayerCharacter, _moniesValue);
					_canPickup = true;
				}
				else
                {
					_canPickup = PlayerGlobalInventory.instance.ReceiveItem(PlayerManager.Instance.Players[_player].ClassNameToPlayerCharacter, _item);
				}

				if (_canPickup)
				{
					_successfulInteract = true;
					RCGAudio.instance.PlayOneShot(_onInteractSound);

					EventManager.instance.CallEvents(_onInteractEvents);
					// Without a pickup animation the object is disabled at once; with one,
					// DoPickupAnimation disables it when t reaches 1.
					if (_hasPickupAnim)
					{
                        _pickupAnimStartPosition = _avatar.localPosition;
                        _canDoPickupAnim = true;
                    }
                    else
                    {
                        gameObject.SetActive(false);
                    }
				}
                else
                {
                    // A refused item keeps _canInteract true, so a later call reaches the
                    // inventory check again.
                    _canInteract = true;
                }
			}

            if (_canPickup)
            {
				base.Interact(_player, out _successfulInteract);
			}
            else
            {
				_successfulInteract = false;
			}
		}

		/// <summary>
		/// Stores a copy made with Instantiate and gives it the source name, since Instantiate adds
		/// a clone suffix. Later changes to the drop's item therefore leave the asset alone. Quest
		/// requirement items bring their own pickup sound. With _delayedCollect true, _canPickup is
		/// forced false until the spawn animation ends.
		/// </summary>
		public void InitItem(Data_Item _item, bool _delayedCollect)
        {
			Data_Item instancedData = Instantiate(_item);
			instancedData.name = _item.name;

			this._item = instancedData;
			_avatarSprite.sprite = _item.Sprite;
			// Taken again here so the spawn motion starts from where the drop is at this call.
			_spawnAnimStartPos = transform.position;
			_delayedPickup = _delayedCollect;

			if (_item is Data_QuestItemRequirement)
			{
                _onInteractSound = (_item as Data_QuestItemRequirement).OnPickupSound;
            }
			if (_delayedPickup)
			{
				_canPickup = false;
			}
        }

        protected void IsItemDrop()
        {
			_isItemDrop = _dropType == DropTypes.Item;
			if (!_isItemDrop)
				_forcePickPrefabItem = false;
		}

		public void InitMonies(float _amount)
        {
            _moniesValue = _amount;
			_avatarSprite.sprite = GetMoniesSprite();
		}

		/// <summary>
		/// Linear search for the first entry whose Value is approximately _moniesValue. With
		/// entries 1, 5 and 10, an amount of 5 yields the second sprite and 3 yields null.
		/// </summary>
		protected Sprite GetMoniesSprite()
        {
			Sprite p_moniesSprite = null;
            for (int i=0; i<_moniesSprites.Length; ++i)
            {
                if (Mathf.Approximately(_moniesSprites[i].Value, _moniesValue))
                {
                    p_moniesSprite = _moniesSprites[i].Sprite;
                    break;
                }
            }
			return p_moniesSprite;
        }

        protected void IsMoniesDrop()
        {
			_isMoniesDrop = _dropType == DropTypes.Monies;
		}

		/// <summary>
		/// Advances the spawn animation, with t = timer / _spawnAnimTime held at 1 by the Min. The
		/// root is placed both through transform.position and through Rigidbody.MovePosition, while
		/// the avatar child bounces on local Y. With direction (2, -1) and both ground curves at
		/// 0.5, the root sits 1 unit along X and 0.5 back along Z from its start.
		/// </summary>
		protected void DoSpawnAnimation()
        {
            if (_canDoSpawnAnim && _hasSpawnAnim)
            {
                _spawnAnimTimer = Mathf.Min(_spawnAnimTimer + Time.deltaTime, _spawnAnimTime);
                float p_timeT = _spawnAnimTimer / _spawnAnimTime;

                Vector3 p_newBouncePos = _avatar.localPosition;
                Vector3 p_newPosition = transform.position;
                p_newBouncePos.y = _spawnAnimStartBouncePos.y + _spawnAnimYFactor * _spawnAnimYCurve.Evaluate(p_timeT);
                p_newPosition.x = _spawnAnimStartPos.x + _spawnAnimMoveDirection.x * _spawnAnimXCurve.Evaluate(p_timeT);
                p_newPosition.z = _spawnAnimStartPos.z + _spawnAnimMoveDirection.y * _spawnAnimZCurve.Evaluate(p_timeT);
                transform.position = p_newPosition;

                // Remove any scalar values on the direction we do not want to move by
                p_newBouncePos.x = 0f;
                p_newBouncePos.z = 0f;
                // Stop animation if at end and reset bounce value if needs be
                if (p_timeT >= 1f)
                {
                    // At the end the avatar drops to local height 0, the animation stops and a
                    // delayed pickup becomes collectable.
                    p_newBouncePos.y = 0f;
                    _canDoSpawnAnim = false;
					if (_delayedPickup)
                    {
                        _canPickup = true;
                    }
                    _delayedPickup = false;
                }
                _avatar.localPosition = p_newBouncePos;

                Vector3 p_newShadowScale = _spawnAnimShadowTransform.localScale;
                // Example: factor 1, Y curve 0.4 and min 0.3 give 0.6 of the start scale; a higher
                // bounce shrinks the shadow down to the min.
                p_newShadowScale.x = _spawnAnimStartShadowScale.x * Mathf.Clamp(_spawnAnimShadowScaleFactor - _spawnAnimYCurve.Evaluate(p_timeT), _spawnAnimShadowScaleMin, 1f);
                p_newShadowScale.y = _spawnAnimStartShadowScale.y * Mathf.Clamp(_spawnAnimShadowScaleFactor - _spawnAnimYCurve.Evaluate(p_timeT), _spawnAnimShadowScaleMin, 1f);
                _spawnAnimShadowTransform.localScale = p_newShadowScale;

                GetComponent<Rigidbody>().MovePosition(p_newPosition);
            }
        }

		/// <summary>
		/// While active, lifts the avatar above its recorded offset by _pickupAnimYFactor times the
		/// Y curve. It also sets the alpha of the avatar and the shadow from the fade curve, so a
		/// fade value of 0.25 leaves both a quarter opaque. At t = 1 the object is disabled.
		/// </summary>
		protected void DoPickupAnimation()
        {
            if (_canDoPickupAnim)
            {
                _pickupAnimTimer = Mathf.Min(_pickupAnimTimer + Time.deltaTime, _pickupAnimTime);
                float p_timeT = _pickupAnimTimer / _pickupAnimTime;

                Vector3 p_newPosition = _avatar.localPosition;
                p_newPosition.y = _pickupAnimStartPosition.y + _pickupAnimYFactor * _pickupAnimYCurve.Evaluate(p_timeT);
                _avatar.localPosition = p_newPosition;

                Color p_newColor = _avatarSprite.color;
                p_newColor.a = _pickupAnimFadeCurve.Evaluate(p_timeT);
                _avatarSprite.color = p_newColor;

                // The shadow takes the avatar's whole colour, not only its alpha.
                _shadowSprite.color = p_newColor;

                if (p_timeT >= 1f)
                {
                    gameObject.SetActive(false);
                }
            }
        }

        #region -=-=-=-=-=-=-=-=-=-=-=- DEBUG -=-=-=-=-=-=-=-=-=-=-=-
        /// <summary>
        /// Rewinds only the timer, so the motion replays only while _canDoSpawnAnim is still true.
        /// </summary>
        [Button("Do Spawn Anim")]
        private void DEBUGDoSpawnAnim()
        {
            _spawnAnimTimer = 0f;
        }
        #endregion
		#endregion

		#region MonoBehaviour .................................................

		/// <summary>
		/// Spawn runs before pickup each frame, after the base update.
		/// </summary>
		protected override void Update()
        {
			base.Update();

			#region -=-=-=-=-=-=-=-=-=-=-=- ANIMATIONS -=-=-=-=-=-=-=-=-=-=-=-
			DoSpawnAnimation();
			DoPickupAnimation();
            #endregion
		}

		/// <summary>
		/// Normals with |y| above 0.95 (floors, ceilings) are ignored. For other contacts the
		/// direction becomes (x, 0, y), is reflected and folded back. Direction (2, 0) against wall
		/// normal (-1, 0, 0) becomes (-2, 0).
		/// </summary>
		private void OnCollisionEnter(Collision other)
        {
			Vector3 p_reboundDirection = other.contacts[0].normal;
			if (Mathf.Abs(p_reboundDirection.y) <= 0.95f)
			{
				Vector3 p_reboundDirectionHelper = _spawnAnimMoveDirection;
				p_reboundDirectionHelper.y = 0f;
				p_reboundDirectionHelper.z = _spawnAnimMoveDirection.y;

				Vector3 p_newReboundDirection = Vector3.Reflect(p_reboundDirectionHelper, p_reboundDirection);
				p_newReboundDirection.y = p_newReboundDirection.z;
				p_newReboundDirection.z = 0f;

				_spawnAnimMoveDirection = p_newReboundDirection;
			}
        }

        /// <summary>
        /// Resets the spawn state on every enable. InitItem gets false here, so a drop set up this
        /// way can be collected at once; only callers that pass true delay the pickup.
        /// </summary>
        private void OnEnable()
        {
			_canDoSpawnAnim = true;
			_spawnAnimTimer = 0f;
			_spawnAnimStartPos = transform.position;
			_spawnAnimStartBouncePos = _avatar.localPosition;
			_spawnAnimStartShadowScale = _spawnAnimShadowTransform.localScale;
            _spawnAnimMoveDirection = new Vector2(Random.Range(-_spawnAnimMoveDirectionRange.x, _spawnAnimMoveDirectionRange.x), Random.Range(-_spawnAnimMoveDirectionRange.y, _spawnAnimMoveDirectionRange.y));

			if (_forcePickPrefabItem)
			{
				_item = _allItems.GetItem(_itemName);
			}

			if (_dropType == DropTypes.Item)
			{
				InitItem(_item, false);
			}
			else
			{
				InitMonies(_moniesValue);
			}
		}

		/// <summary>
		/// Runs in the editor, so the ShowIf flags follow _dropType as the inspector changes.
		/// </summary>
		private void OnDrawGizmos()
		{
			IsItemDrop();
			IsMoniesDrop();
        }
        #endregion
    }
}
