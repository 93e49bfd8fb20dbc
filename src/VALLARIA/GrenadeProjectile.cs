/*
 * Moves a BulletProjectiles projectile under its own gravity, bounces it off floor and wall
 * triggers picked out by object name, and turns it off when its bounces or optional lifetime run
 * out. Update counts elapsed time, while LateUpdate adds gravity to the rigidbody velocity and,
 * when a shadow transform is set, box-casts downward to place that shadow. OnTriggerEnter routes
 * floor hits to CollideWithGround and wall hits to one of the two wall methods, and those methods
 * rewrite velocity. m_BounceCountBeforeDestroy, from the base class, is the counter shared by the
 * trigger routing and ground bounces.
 */
using NaughtyAttributes;
using UnityEngine;



namespace VALLARIA
{
    public class GrenadeProjectile : BulletProjectiles
    {
        #region VARIABLE_INSPECTOR
        /// <summary>
        /// Added to the vertical velocity every LateUpdate, scaled by frame time; at 60 fps the
        /// default -9.8 takes about 0.163 off y per frame.
        /// </summary>
        [SerializeField]
        float fGravity = -9.8f;
        [SerializeField]
        Transform mShadow;
        [SerializeField]
        float raycastDistance = 25.0f;
        [SerializeField]
        float raycastStartHeight = 0.5f;

        [BoxGroup("FishRainProjectile")]
        [SerializeField]
        private GameObject _VFX_Bounce;


        /// <summary>
        /// Only a positive value turns on the timeout in Awake; zero or negative, as in the default
        /// -1, means the projectile never times out on its own.
        /// </summary>
        [BoxGroup("FishRainProjectile")]
        public float fLifeTime = -1f;

        /// <summary>
        /// When true, OnTriggerEnter returns at once, so no floor or wall trigger changes the
        /// motion.
        /// </summary>
        [BoxGroup("FishRainProjectile")]
        [SerializeField]
        private bool _DoNotUseOnTrigger; 
        #endregion




        #region FIELD
        /// <summary>
        /// Decided once in Awake, so changing fLifeTime later neither starts nor stops the timeout.
        /// </summary>
        bool bUseLifeTime;
        float fLifeTimeCounter;


        [BoxGroup("For Shadow")]
        public Collider Collider;


        /// <summary>
        /// Filled by the box cast in TempShadow and read straight after it to place or hide the
        /// shadow.
        /// </summary>
        RaycastHit _raycastHit_Shadow = new RaycastHit();
        bool _LastRaycastShadowHit;
        #endregion



        #region PRIVATE_METHOD
        protected override void Awake()
        {
            base.Awake();

            if (fLifeTime > 0f)
                bUseLifeTime = true;
        }


        private void Update()
        {
            base.Update();


            // The counter runs even with the timeout off, but it only matters when bUseLifeTime is
            // set; with fLifeTime 3 at 60 fps the object turns off after about 180 frames.
            fLifeTimeCounter += Time.deltaTime;

            if (bUseLifeTime && fLifeTimeCounter >= fLifeTime)
            {
                TurnOffGameObject();
            }
        }


        protected override void LateUpdate()
        {
            base.LateUpdate();

            // Gravity is applied by hand after the base LateUpdate, by reading, changing and
            // writing back the whole velocity.
            Vector3 vel = myRigidbody.velocity;
            vel.y += fGravity * Time.deltaTime;
            myRigidbody.velocity = vel;

            if (mShadow)
            {
                TempShadow();
                
            }
        }


        /// <summary>
        /// Casts the collider's bounds box straight down up to 20 units, against the Default layer
        /// only and ignoring triggers, then hides the shadow on a miss or moves it under the
        /// projectile on a hit.
        /// </summary>
        void TempShadow()
        {
            int iDistance = 20;


            // The Collider is looked up once and cached in the public field; with no Collider at
            // all the shadow is left as it was.
            if (Collider == null)
                Collider = GetComponent<Collider>();

            if (Collider == null)
                return;


            Vector3 center = Collider.bounds.center;
            Vector3 extents = Collider.bounds.extents;

            //So it doesn't collide with theMEgrounder anymore.
            extents.x -= 0.01f;
            // A half extent of 0.5 becomes 0.49, so the box starts slightly inside the collider's
            // own bounds.
            extents.y -= 0.01f;
            extents.z -= 0.01f;


            _LastRaycastShadowHit = Physics.BoxCast(center,
                                                    extents,
                                                    Vector3.down,
                                                    out _raycastHit_Shadow,
                                                    transform.rotation,
                                                    iDistance,
                                                    1 << LayerMask.NameToLayer("Default"),
                                                    QueryTriggerInteraction.Ignore);


            // On a miss the out hit carries no collider, so the shadow is hidden.
            if (_raycastHit_Shadow.collider == null)
            {
                mShadow.gameObject.SetActive(false);
            }
            else
            {
                mShadow.gameObject.SetActive(true);

                mShadow.position = transform.position;
                // The shadow keeps the projectile's x and z and takes the height of the surface
                // that was hit.
                mShadow.SetY(_raycastHit_Shadow.point.y);
            }
        }
        #endregion



        #region PUBLIC_METHOD
        /// <summary>
        /// A name containing "Floor" is handled as ground first, even if it also ends with
        /// "Collision". Other names ending in "Collision" are walls whose first letter picks the
        /// axis, so "LeftCollision" flips x and "BackCollision" flips z. Wall hits don't use up a
        /// bounce unless the count is already zero or less, and in that case they turn the object
        /// off.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (_DoNotUseOnTrigger)
                return;


            Debug.Log("FishRainProjectile: " + other.name);

            if (other.name.Contains("Floor"))
            {
                CollideWithGround();
                return;
            }
            else if (other.name.EndsWith("Collision"))
            {
                if (m_BounceCountBeforeDestroy <= 0)
                {
                    TurnOffGameObject();
                    return;
                }


                //L, R, B, F
                switch (other.name[0])
                {
                    case 'B':
                        CollideWithBackFrontWall();
                        break;

                    case 'F':
                        CollideWithBackFrontWall();
                        break;

                    case 'L':
                        CollideWithSideWall();
                        break;

                    case 'R':
                        CollideWithSideWall();
                        break;
                }
            }
        }
        #endregion


        /// <summary>
        /// Always reports no wall collision, because walls are handled by the name-based trigger
        /// routing instead.
        /// </summary>
        public override bool Update_WallCollisionTest()
        {
            return false;
        }

        /// <summary>
        /// The count is decremented before the check, so a count of 3 gives two bounces and the
        /// third ground hit turns the object off. A bounce reverses y and keeps 90 percent of it,
        /// so y -5 becomes 4.5.
        /// </summary>
        public void CollideWithGround()
        {
            m_BounceCountBeforeDestroy -= 1;
            if (m_BounceCountBeforeDestroy <= 0)
            {
                TurnOffGameObject();
                return;
            }


            Vector3 vel = myRigidbody.velocity;
            vel.y = -(vel.y * 0.9f);
            myRigidbody.velocity = vel;


            if (_VFX_Bounce != null)
            {
                quaveLia.VfxManager.Get.PlayInWorld(_VFX_Bounce,
                                                        quaveLia.VfxManager.Flags.FireAndForget,
                                                        transform.position,
                                                        true);
            }
        }


        /// <summary>
        /// The object is deactivated first, and then the disburst VFX is spawned at the position it
        /// had.
        /// </summary>
        public void TurnOffGameObject()
        {
            this.gameObject.SetActive(false);


            if (mPrefab_VFXWhenHitWall_Disburst != null)
            {
                // Play a fire and forget VFX IN the world
                quaveLia.VfxObject _VfxObject_Disburst =
                    quaveLia.VfxManager.Get.PlayInWorld(mPrefab_VFXWhenHitWall_Disburst,
                                                            quaveLia.VfxManager.Flags.None,
                                                             this.transform.position,
                                                             true, mCollisionShape);

                // Now set it to the lowest priority so it does hide under terrains etc
                _VfxObject_Disburst.SetSortProxy(int.MinValue);
            }
        }


        public void CollideWithSideWall()
        {
            Vector3 vel = myRigidbody.velocity;
            // x is reversed, y is kept and z is replaced by a small random drift, so a velocity of
            // (4, 2, 1) becomes (-4, 2, r) with r near zero.
            vel.x = -vel.x;



            vel.z = UnityEngine.Random.Range(-0.25f, 0.251f);


            myRigidbody.velocity = vel;
        }


        public void CollideWithBackFrontWall()
        {
            Vector3 vel = myRigidbody.velocity;
            vel.z = -vel.z;


            // z is reversed and x is replaced by a random value between -1.5 and 1.51.
            vel.x = UnityEngine.Random.Range(-1.5f, 1.51f);


            myRigidbody.velocity = vel;
        }
    }
}
