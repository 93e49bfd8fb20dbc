/*
 * Implements a pickup dropped into the world as either money or an item, which pops upward and
 * bounces before settling, then is collected on interaction. OnEnable resets state, resolves the
 * item or money display and seeds a random horizontal drift plus a launch speed. FixedUpdate
 * applies gravity to _vec3DirectionAndVelocity and writes it onto the Rigidbody, while
 * OnCollisionStay bounces it off floors, mirrors it off walls and finally snaps it to the ground
 * and freezes it. Interact credits the player, plays sound, events and VFX, then deactivates the
 * object, and OnDisable hands money drops back to MoneyObjectPool.
 */
using FMODUnity;
using NaughtyAttributes;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using quaveLia;

namespace VALLARIA
{
    public class InteractEntity_DropV2 : InteractEntity
    {
        // Temp Audio
        [EventRef, SerializeField] protected string _onInteractSound_Bills;

        public enum DropTypes
        {
            Monies,
            Item
        }

        /// <summary>
        /// Selects the Interact branch (money credit or item receive) and how OnEnable and
        /// OnDisable treat the object; only money drops are returned to the pool.
        /// </summary>
        [SerializeField] private DropTypes _dropType;

        [ShowIf("_isMoniesDrop")]
        [SerializeField] private float _moniesValue;
        [ShowIf("_isMoniesDrop")]
        [SerializeField] private MoniesDisplay[] _moniesSprites;

        [ShowIf("_isItemDrop")]
        public bool _forcePickPrefabItem;
        [ShowIf("_forcePickPrefabItem")]
        [SerializeField] private Data_AllInventoryDatabases _allItems;
        [ShowIf("_forcePickPrefabItem")]
        [SerializeField] private string _itemName;

        [ShowIf("_isItemDrop")]
        [SerializeField] private Data_Item _item;

        [BoxGroup("Spawn Anim")][SerializeField] private bool _hasSpawnAnim;
        [BoxGroup("Spawn Anim")][SerializeField] private Transform _spawnAnimShadowTransform;
        [BoxGroup("Spawn Anim")][SerializeField] private float _spawnAnimTime;
        [BoxGroup("Spawn Anim")][SerializeField] private Vector2 _spawnAnimMoveDirectionRange;
        [BoxGroup("Spawn Anim")][SerializeField] private AnimationCurve _spawnAnimXCurve;
        [BoxGroup("Spawn Anim")][SerializeField] private float _spawnAnimYFactor;
        [BoxGroup("Spawn Anim")][SerializeField] private AnimationCurve _spawnAnimYCurve;
        [BoxGroup("Spawn Anim")][SerializeField] private AnimationCurve _spawnAnimZCurve;
        [BoxGroup("Spawn Anim")][SerializeField] private float _spawnAnimShadowScaleFactor;
        [BoxGroup("Spawn Anim")][SerializeField] private float _spawnAnimShadowScaleMin;

        [BoxGroup("Pickup Anim")][SerializeField] private bool _hasPickupAnim;
        [BoxGroup("Pickup Anim")][SerializeField] private float _pickupAnimTime;
        [BoxGroup("Pickup Anim")][SerializeField] private float _pickupAnimYFactor;
        [BoxGroup("Pickup Anim")][SerializeField] private AnimationCurve _pickupAnimYCurve;
        [BoxGroup("Pickup Anim")][SerializeField] private AnimationCurve _pickupAnimFadeCurve;

        [SerializeField] private bool _useMomentOnPickup;

        /// <summary>
        /// Flags read by the ShowIf attributes above; OnDrawGizmos recomputes them from _dropType.
        /// </summary>
        protected bool _isMoniesDrop = true;
        protected bool _isItemDrop = true;
        /// <summary>
        /// Gates the flight step in DoSpawnAnimation; set on every enable and cleared when the drop
        /// settles after a bounce.
        /// </summary>
        private bool _canDoSpawnAnim = true;
        private float _spawnAnimTimer;
        private float _pickupAnimTimer;
        private Vector3 _spawnAnimStartPos;
        private Vector3 _spawnAnimStartBouncePos;
        private Vector3 _spawnAnimStartShadowScale;
        private Vector3 _spawnAnimMoveDirection;
        private Vector3 _pickupAnimStartPosition;
        private bool _canDoPickupAnim;
        private bool _canPickup;

        /// <summary>
        /// Display entry matched in InitMonies, which supplies the animation prefix, gravity scale,
        /// stop velocity and fall-speed cap; it keeps its previous value when no entry matches.
        /// </summary>
        private MoniesDisplay _currentMoneyData;

        private Rigidbody myRigidbody;

        /// <summary>
        /// Velocity advanced by hand each fixed step and copied onto the Rigidbody; x and z are
        /// horizontal drift, y the vertical speed.
        /// </summary>
        private Vector3 _vec3DirectionAndVelocity = Vector3.zero;


        [BoxGroup("Drop Verson2"), SerializeField] private float mVelocityAtEachBounce_X = .9f; //How much are they losing on X velocity each bounce
        [BoxGroup("Drop Verson2"), SerializeField] private float mVelocityAtEachBounce_Y = .5f; //How high do they bounce each time?
        [BoxGroup("Drop Verson2"), SerializeField] private float mVelocityAtEachBounce_Z = .9f; //How much are they losing on Z velocity each bounce
        private float mVelocitySpeedLostOverTime_X = 10;
        private float mVelocitySpeedLostOverTime_Z = 10; //How much velocity is lost every frame  
        [BoxGroup("Drop Verson2"), SerializeField] private float mGravity = 9.8f; //How much Gravity do we want these things to have
        /// <summary>
        /// Multiplier on mGravity taken from the matched MoniesDisplay; stays 1 when InitMonies
        /// finds no match.
        /// </summary>
        private float mGravityScale = 1f;
        [BoxGroup("Drop Verson2"), SerializeField] private float mFirstHightAbove = 1.35f; //The hight of the first bounce
        [BoxGroup("Drop Verson2"), SerializeField] private float mWhatVelocityToStopOnBounce = 1; //At what velocity do they stop bouncing    
        [BoxGroup("Drop Verson2"), SerializeField] private float mBounceSpeed = 1; //How Fast they Bounce up
        [BoxGroup("Drop Verson2"), SerializeField] private float mShadowShrinkSpeed = .9f; //How fast do shadows shrink the further away the object is.
        /// <summary>
        /// Buffer of wall normals reused by OnCollisionStay and cleared at the start of each call.
        /// </summary>
        private List<Vector3> lstVector3_Normal = new List<Vector3>();


        public DropTypes DropType => _dropType;

        /// <summary>
        /// While this collider is disabled, Update turns it back on once the drop stops rising.
        /// </summary>
        [BoxGroup("Misc"), SerializeField] private Collider ColliderMain;
        /// <summary>
        /// When true the shadow stays visible after the drop has settled.
        /// </summary>
        [BoxGroup("Misc"), SerializeField] protected bool PermanentShadow;

        protected override void Awake()
        {
            base.Awake();
            myRigidbody = GetComponent<Rigidbody>();
        }

        /// <summary>
        /// Avatar offset captured on enable for money drops and restored in OnDisable, so a pooled
        /// object starts again from the same offset.
        /// </summary>
        private Vector3 _vec3_AvatarStartLocalPosition = new Vector3();

        public override void Interact(int _player, out bool _successfulInteract)
        {

            if (_canInteract)
            {
                if (_dropType == DropTypes.Monies)
                {
                    var moneyForPlayer = _moniesValue;

                    // Hard difficulty scales the credited amount, e.g. a value of 10 with a factor
                    // of 0.5 credits 5.
                    if (GlobalSettings.instance.GameDifficulty == GameDifficulties.Hard)
                    {
                        moneyForPlayer *= DifficultySettings.PlayerMoneyDecreasePct;
                    }

                    PlayerGlobalInventory.instance.ReceiveMonies(PlayerManager.Instance.Players[_player].ClassNameToPlayerCharacter, moneyForPlayer);
                    // Money is accepted without a check, while for items the result of ReceiveItem
                    // decides whether the pickup goes ahead.
                    _canPickup = true;
                }

                else
                    _canPickup = PlayerGlobalInventory.instance.ReceiveItem(PlayerManager.Instance.Players[_player].ClassNameToPlayerCharacter, _item);

                if (_canPickup)
                {
                    _successfulInteract = true;
                    //Temp way to get bill sounds
                    if(_moniesValue >= 1)
                    {
                        // Drops with a _moniesValue of 1 or more get the bills sound; others use
                        // the generic interact sound.
                        RCGAudio.instance.PlayOneShot(_onInteractSound_Bills, Vector3.zero);
                    }else
                        RCGAudio.instance.PlayOneShot(_onInteractSound, Vector3.zero);

                    EventManager.instance.CallEvents(_onInteractEvents);

                    // GetCurrentMoney yields a default MoniesDisplay when no entry matches, and
                    // its null VFX makes the effect below be skipped.
                    var moneyData = GetCurrentMoney();

                    if (moneyData._VFXOnPickup != null)
                    {
                        var vfxObject = VfxManager.Get.PlayInWorld(moneyData._VFXOnPickup, VfxManager.Flags.None, this.transform.position, true);

                        var sortProxy = vfxObject.Vfx.GetComponentInChildren<RalleLio.SortProxy>();

                        if (sortProxy != null)
                            sortProxy.updateTarget(null);
                    }

                    // Deactivation runs OnDisable at once, which for money drops not recorded as a
                    // moment returns the object to MoneyObjectPool.
                    this.gameObject.SetActive(false); //Turn this off immediately so the player doesn't see this item after picking it up.

                    // Money drops recorded here are kept out of the pool by the check in
                    // OnDisable.
                    if (_useMomentOnPickup)
                        RCG_Moments.RecordMoment(this.gameObject);
                }

                else
                    _canInteract = true;
            }

            // After a pickup the out value is finally assigned by base.Interact, replacing the
            // true set above; otherwise it is false. When _canInteract was already false, this
            // branch rests on _canPickup from earlier calls.
            if (_canPickup)
                base.Interact(_player, out _successfulInteract);

            else
                _successfulInteract = false;
        }

        /// <summary>
        /// Creates a new Data_Item initialised from the given one and shows its sprite on the
        /// avatar.
        /// </summary>
        public void InitItem(Data_Item _item)
        {
            var item = ScriptableObject.CreateInstance<Data_Item>();
            item.Init(_item);
            _item = item;

            _avatarSprite.sprite = _item.Sprite;
        }

        /// <summary>
        /// Editor helper called from OnDrawGizmos: sets the item ShowIf flag and clears
        /// _forcePickPrefabItem on money drops, which keeps OnEnable from looking up a forced item.
        /// </summary>
        protected void IsItemDrop()
        {
            _isItemDrop = _dropType == DropTypes.Item;

            if (!_isItemDrop)
            {
                _forcePickPrefabItem = false;
            }
        }

        /// <summary>
        /// Matches the amount against _moniesSprites with Mathf.Approximately, first match winning;
        /// on a match it adopts that sprite, gravity scale and stop velocity and starts the in-air
        /// animation, otherwise the previous display data stays in place.
        /// </summary>
        public void InitMonies(float _amount)
        {
            _moniesValue = _amount;

            var _displayFound = false;

            for (var i = 0; i < _moniesSprites.Length; i++)
            {
                if (Mathf.Approximately(_moniesSprites[i].Value, _moniesValue))
                {
                    _currentMoneyData = _moniesSprites[i];
                    _displayFound = true;
                    break;
                }
            }

            if (_displayFound)
            {
                _avatarSprite.sprite = _currentMoneyData.Sprite;
                mGravityScale = _currentMoneyData._GravityScale;
                mWhatVelocityToStopOnBounce = _currentMoneyData._StopVelocity;
                PlayAnimation("_InAir");
            }
        }

        /// <summary>
        /// Uses the same matching rule against the current _moniesValue and returns a default
        /// struct, with all fields zero or null, when nothing matches.
        /// </summary>
        protected MoniesDisplay GetCurrentMoney()
        {
            for (var i = 0; i < _moniesSprites.Length; i++)
            {
                if (Mathf.Approximately(_moniesSprites[i].Value, _moniesValue))
                {
                    return _moniesSprites[i];
                }
            }

            return new MoniesDisplay();
        }

        /// <summary>
        /// Sprite of the first entry matching _moniesValue, or null when none matches.
        /// </summary>
        protected Sprite GetMoniesSprite()
        {
            Sprite sprite = null;

            for (var i = 0; i < _moniesSprites.Length; i++)
            {
                if (Mathf.Approximately(_moniesSprites[i].Value, _moniesValue))
                {
                    sprite = _moniesSprites[i].Sprite;
                    break;
                }
            }

            return sprite;
        }

        /// <summary>
        /// Checks every entry against _moniesValue, so the last match wins; returns 1 when none
        /// match.
        /// </summary>
        protected float GetGravityScale(float _amount)
        {
            float gravityScale = 1;

            for (var i = 0; i < _moniesSprites.Length; i++)
            {
                if (Mathf.Approximately(_moniesSprites[i].Value, _moniesValue))
                    gravityScale = _moniesSprites[i]._GravityScale;
            }

            return gravityScale;
        }

        /// <summary>
        /// Editor helper that sets the money ShowIf flag.
        /// </summary>
        protected void IsMoniesDrop()
        {
            _isMoniesDrop = _dropType == DropTypes.Monies;
        }

        /// <summary>
        /// Launch speed from v = sqrt(2·g·h) so the first arc peaks at mFirstHightAbove: with 9.8
        /// and 1.35, 2·9.8·1.35 = 26.46, giving about 5.14. mGravityScale is left out here, so a
        /// scale of 2 halves that peak.
        /// </summary>
        private float CalculateStartingVelocity()
        {
            float HightPow2 = 2 * mGravity * mFirstHightAbove;
            return Mathf.Sqrt(HightPow2);
        }

        [SerializeField] private Animator _animator;

        /// <summary>
        /// Steps the flight: gravity times scale is taken off the vertical speed, falling speed is
        /// capped, and the whole vector is handed to the Rigidbody, which does the actual moving.
        /// </summary>
        protected void DoSpawnAnimation()
        {
            if (_canDoSpawnAnim && _hasSpawnAnim)
            {
                var _pos = transform.position;

                _pos.x += _vec3DirectionAndVelocity.x * Time.fixedDeltaTime;
                _pos.z += _vec3DirectionAndVelocity.z * Time.fixedDeltaTime;
                _pos.y += _vec3DirectionAndVelocity.y * Time.fixedDeltaTime;
                // With gravity 9.8, scale 1 and a 0.02 s step, vertical speed drops by 0.196 each
                // step.
                _vec3DirectionAndVelocity.y -= mGravity * mGravityScale * Time.fixedDeltaTime;

                // A cap of 0 or less turns the limit off; with a cap of 3 the vertical speed never
                // goes below -3.
                if (_currentMoneyData._MaxDropVelocity > 0 && _vec3DirectionAndVelocity.y < -_currentMoneyData._MaxDropVelocity)
                {
                    _vec3DirectionAndVelocity.y = -_currentMoneyData._MaxDropVelocity;
                }

                // Fetches the Rigidbody again if the lookup in Awake came back empty.
                if (myRigidbody == null)
                {
                    myRigidbody = GetComponent<Rigidbody>();
                }

                myRigidbody.velocity = _vec3DirectionAndVelocity;
            }
        }

        /// <summary>
        /// Raises the avatar along _pickupAnimYCurve and fades sprite and shadow with
        /// _pickupAnimFadeCurve over _pickupAnimTime, then deactivates the object once normalised
        /// time reaches 1. Called from FixedUpdate, Time.deltaTime equals the fixed step.
        /// </summary>
        protected void DoPickupAnimation()
        {
            if (_canDoPickupAnim)
            {
                _pickupAnimTimer = Mathf.Min(_pickupAnimTimer + Time.deltaTime, _pickupAnimTime);

                var _time = _pickupAnimTimer / _pickupAnimTime;
                var _pos = _avatar.localPosition;
                _pos.y = _pickupAnimStartPosition.y + (_pickupAnimYFactor * _pickupAnimYCurve.Evaluate(_time));
                _avatar.localPosition = _pos;
                var _col = _avatarSprite.color;
                _col.a = _pickupAnimFadeCurve.Evaluate(_time);
                _avatarSprite.color = _col;
                _shadowSprite.color = _col;

                if (_time >= 1f)
                {
                    gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Places the spawn shadow where a downward ray meets the ground and hides it when nothing
        /// is hit. The ray starts half a unit above the drop and reaches 20 units on the Default
        /// layer.
        /// </summary>
        private void TempShadow()
        {
            var shadowDistance = 20f;
            var shadowRayHit = new RaycastHit();
            var shadowRayPosition = transform.position;
            shadowRayPosition.y += .5f;
            var shadowRayResult = Physics.Raycast(shadowRayPosition, Vector3.down, out shadowRayHit, shadowDistance, 1 << LayerMask.NameToLayer("Default"));

            //If nothing found, then hide, else find where it hit, and move the shadow to that position
            if (shadowRayHit.collider == null)
            {
                _spawnAnimShadowTransform.gameObject.SetActive(false);
            }
            else
            {
                _spawnAnimShadowTransform.gameObject.SetActive(true);
                _spawnAnimShadowTransform.position = transform.position;
                _spawnAnimShadowTransform.SetY(shadowRayHit.point.y);

                var shadowRayScale = _spawnAnimShadowTransform.localScale;
                // The shadow shrinks as the hit gets closer: start scale 1, mShadowShrinkSpeed 0.9
                // and a hit distance of 3 give (1 - 0.3) × 0.15 = 0.105.
                shadowRayScale.x = ((_spawnAnimStartShadowScale.x) - (mShadowShrinkSpeed / shadowRayHit.distance)) * .15f;
                shadowRayScale.y = ((_spawnAnimStartShadowScale.y) - (mShadowShrinkSpeed / shadowRayHit.distance)) * .15f;
                _spawnAnimShadowTransform.localScale = shadowRayScale;
            }
        }

        /// <summary>
        /// Turns ColliderMain back on once the Rigidbody's vertical speed is 0.05 or less, that is
        /// from the top of the arc onward.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (!ColliderMain.enabled)
            {
                if (myRigidbody.velocity.y <= .05f)
                {
                    ColliderMain.enabled = true;
                }
            }
        }

        /// <summary>
        /// Both steps run once per physics step, matching the fixedDeltaTime used in
        /// DoSpawnAnimation.
        /// </summary>
        protected void FixedUpdate()
        {
            DoSpawnAnimation();
            DoPickupAnimation();
        }

        /// <summary>
        /// A contact counts as a floor hit only when its normal points up (y above 0.01) while the
        /// drop is falling. Contacts with |normal.y| of 0.01 or less are collected as walls and the
        /// velocity is mirrored off each in turn after the floor handling; downward-facing normals
        /// are ignored.
        /// </summary>
        private void OnCollisionStay(Collision other)
        {
            var _hitCube = false;
            lstVector3_Normal.Clear(); //clear this out so we can do reflects

            for (int i = 0; i < other.contacts.Length; i++)
            {
                Vector3 normal = other.contacts[i].normal;

                if (normal.y > 0.01f && _vec3DirectionAndVelocity.y < 0)
                {
                    _hitCube = true;
                }

                //If we don't hit the floor or ceiling, add these to a list that we will do a mirror
                if (normal.y <= .01f && normal.y >= -.01f)
                    lstVector3_Normal.Add(normal);
            }


            if (_hitCube)
            {
                // Each bounce flips and damps the vertical speed and damps the drift: falling at
                // -5 with factor 0.5 leaves at 2.5, then 1.25, then about 0.62, which is under a
                // stop velocity of 1 and ends the bouncing.
                _vec3DirectionAndVelocity.y = -_vec3DirectionAndVelocity.y;
                _vec3DirectionAndVelocity.y *= mVelocityAtEachBounce_Y;
                _vec3DirectionAndVelocity.x *= mVelocityAtEachBounce_X;
                _vec3DirectionAndVelocity.z *= mVelocityAtEachBounce_Z;

                //If the y is low enough, then stop it
                if (_vec3DirectionAndVelocity.y < mWhatVelocityToStopOnBounce)
                {
                    // To settle, velocity is zeroed and the drop snaps to the ground point of a
                    // ray cast from half a unit above; if nothing is hit within 20 units it keeps
                    // its position. The ground animation then plays and the body is frozen, and
                    // clearing _canDoSpawnAnim stops DoSpawnAnimation from writing velocity again.
                    _vec3DirectionAndVelocity = Vector3.zero;
                    //Move it to the ground
                    var _newPosition = transform.position;
                    var findHeightDistance = 20f;
                    var _rayResult = new RaycastHit();
                    var _rayResultFound = Physics.Raycast(_newPosition + Vector3.up * .5f, Vector3.down, out _rayResult, findHeightDistance, 1 << LayerMask.NameToLayer("Default"));

                    if (_rayResult.collider != null)
                    {
                        _newPosition = _rayResult.point;
                    }

                    transform.position = _newPosition;

                    GetComponent<Rigidbody>().MovePosition(_newPosition);
                    PlayAnimation("_OnGround");
                    _canDoSpawnAnim = false;
                    myRigidbody.velocity = Vector3.zero;
                    myRigidbody.constraints = RigidbodyConstraints.FreezeAll;

                    // The shadow is hidden on landing unless PermanentShadow is set.
                    if (!PermanentShadow)
                    {
                        _shadowSprite.gameObject.SetActive(false);
                    }
                }
            }

            // Mirroring a zeroed velocity still gives zero, so a settled drop stays put.
            for (int i = 0; i < lstVector3_Normal.Count; i++)
            {
                //Do a mirror
                var dir = _vec3DirectionAndVelocity;
                Vector3 newDir = Vector3.Reflect(dir, lstVector3_Normal[i]);
                _vec3DirectionAndVelocity = newDir;
            }
        }

        /// <summary>
        /// Runs on every activation, including reuse from the pool, so flight state is reset here.
        /// It relies on the Rigidbody fetched in Awake, which Unity runs before OnEnable.
        /// </summary>
        private void OnEnable()
        {
            _canDoSpawnAnim = true;
            _spawnAnimTimer = 0f;
            _spawnAnimStartPos = transform.position;

            // Only money drops reset pickup flags, prompt visibility, colours and the avatar
            // offset.
            if (DropType == DropTypes.Monies)
            {
                _pickupAnimTimer = 0f;
                _canPickup = false;
                _canDoPickupAnim = false;
                _canInteract = true;
                enabled = true;

                if (_interactSymbol != null)
                    _interactSymbol.enabled = true;

                if (_promptText)
                    _promptText.gameObject.SetActive(true);

                _avatarSprite.color = Color.white;
                _shadowSprite.color = Color.white;

                _vec3_AvatarStartLocalPosition = _avatar.localPosition;
            }

            //shadow
            _spawnAnimStartShadowScale = _spawnAnimShadowTransform.localScale;

            // Random drift within ±_spawnAnimMoveDirectionRange; the Vector2 is stored with z = 0,
            // and its second component becomes the z speed below. For example, a range of (2, 1)
            // might give (-1.3, 0.4).
            _spawnAnimMoveDirection = new Vector2(UnityEngine.Random.Range(-_spawnAnimMoveDirectionRange.x, _spawnAnimMoveDirectionRange.x), UnityEngine.Random.Range(-_spawnAnimMoveDirectionRange.y, _spawnAnimMoveDirectionRange.y));

            _vec3DirectionAndVelocity.x = _spawnAnimMoveDirection.x;
            _vec3DirectionAndVelocity.y = CalculateStartingVelocity();
            _vec3DirectionAndVelocity.z = _spawnAnimMoveDirection.y;
            // While flying only rotation is frozen; settling switches to FreezeAll.
            myRigidbody.constraints = RigidbodyConstraints.FreezeRotation;

            // With a forced pick, the item is looked up by _itemName in _allItems before InitItem
            // runs.
            if (_forcePickPrefabItem)
            {
                _item = _allItems.GetItem(_itemName);
            }

            if (_dropType == DropTypes.Item)
            {
                InitItem(_item);
            }
            else
            {
                // Money drops re-run the display match with the current value, which also sets the
                // gravity scale and starts the in-air animation.
                InitMonies(_moniesValue);
            }


            // Drops deactivate themselves when a scene unloads; OnDisable removes this handler, so
            // each enable adds exactly one.
            SceneManager.sceneUnloaded += OnLevelUnloaded;
        }

        private void OnDisable()
        {
            if (DropType == DropTypes.Monies)
            {
                _avatar.localPosition = _vec3_AvatarStartLocalPosition;
            }

            SceneManager.sceneUnloaded -= OnLevelUnloaded;


            // Money drops not recorded as moments go back to MoneyObjectPool here, whatever
            // deactivated them: pickup, the end of the pickup animation or a scene unload.
            if(_dropType == DropTypes.Monies && !_useMomentOnPickup)
            {
                MoneyObjectPool.Instance.ReturnMoneyObject(gameObject);
            }

            // An empty name makes PlayAnimation play the Nothing state.
            PlayAnimation(string.Empty);
        }

        private void OnLevelUnloaded(Scene scene)
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Refreshes the ShowIf flags whenever the editor draws gizmos.
        /// </summary>
        private void OnDrawGizmos()
        {
            IsItemDrop();
            IsMoniesDrop();
        }

        /// <summary>
        /// Per-denomination settings for money drops, matched against _moniesValue through Value.
        /// </summary>
        [Serializable]
        protected struct MoniesDisplay
        {
            public float Value;
            public Sprite Sprite;
            /// <summary>
            /// Joined in PlayAnimation with suffixes such as _InAir and _OnGround.
            /// </summary>
            public string _AnimationNamePrefix;
            public float _GravityScale;
            /// <summary>
            /// Bounce speed below which the drop settles.
            /// </summary>
            public float _StopVelocity;
            /// <summary>
            /// Cap on falling speed; 0 or less means no cap.
            /// </summary>
            public float _MaxDropVelocity;
            public GameObject _VFXOnPickup;
        }

        /// <summary>
        /// Inspector button that resets the spawn timer.
        /// </summary>
        [Button("Do Spawn Anim")]
        private void DEBUGDoSpawnAnim()
        {
            _spawnAnimTimer = 0f;
        }

        /// <summary>
        /// The state name is the current money prefix plus the suffix, e.g. prefix Bill and _InAir
        /// give Bill_InAir; an empty suffix plays Nothing, and a missing animator only logs an
        /// error.
        /// </summary>
        private void PlayAnimation(string szAnimation = "")
        {
            if (_animator == null)
            {
                Debug.LogError("No Animator");
                return;
            }

            if (string.IsNullOrEmpty(szAnimation))
            {
                _animator.Play("Nothing");
            }
            else
            {
                var _animation = _currentMoneyData._AnimationNamePrefix + szAnimation;
                _animator.Play(_animation);
            }
        }
    }
}
