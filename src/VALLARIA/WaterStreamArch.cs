/*
 * Grows a water arc from a start point over an apex toward an end point, holds it, and then pulls
 * it back, all driven by a timed state machine. GetPosition maps a 0 to 1 value to a point on the
 * arc. It lerps between the start and end objects and takes the height from a half-arch curve
 * mirrored about 0.5 and scaled by the apex's y. Each Update first places the two moving points
 * from _Arch_Front and _Arch_Back, along with the collision boxes between them, and then runs the
 * state machine, which raises those two values. StartAttack resets and activates the object,
 * EndAttack collapses and deactivates it, and a wall contact jumps the arc to FullArch. The battle
 * interface members hand out the damage settings.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;



namespace VALLARIA
{
    public class WaterStreamArch : Entity, IAttacking
    {
        #region STATE
        /// <summary>
        /// States advance in the order declared, except that HitWall jumps to FullArch from any
        /// state.
        /// </summary>
        private enum state
        {
            Start,
            MovingStart,
            FullArch,
            MovingEnd,
            Ending,
            FinalEnding
        }
        #endregion


        #region VARIABLE_INSPECTOR
        /// <summary>
        /// Evaluated from 0 at the arc's ends to 1 at its middle, and the result is multiplied by
        /// the apex's world y.
        /// </summary>
        public AnimationCurve _halfArch;

        [BoxGroup("Location")]
        public GameObject _pointStart;
        [BoxGroup("Location")]
        public GameObject _pointApex;
        [BoxGroup("Location")]
        public GameObject _pointEnd;

        /// <summary>
        /// Seconds spent in Start; StartAttack raises zero or a negative value to 0.0001.
        /// </summary>
        [BoxGroup("Setting")]
        public float _Duration_BeforeMoving = 1f;
        /// <summary>
        /// The reciprocal of the current state's duration, so fTimeCounter runs from 0 to 1 in each
        /// state; a 2 second state gives 0.5 per second.
        /// </summary>
        float fSpeed = 1f;
        [BoxGroup("Setting")]
        public float _Duration_MovingStart = 1f;
        [BoxGroup("Setting")]
        public float _Duration_StayAtFullArch = 1f;
        [BoxGroup("Setting")]
        public float _Duration_MovingEnd = 1f;
        [BoxGroup("Setting")]
        public float _Duration_StayingEnd = 1f;

        /// <summary>
        /// The arc value of _movingPoint_Start, raised from 0 to 1 during MovingStart.
        /// </summary>
        [BoxGroup("PointLocation_Start")]
        [Range(0f, 1f)]
        public float _Arch_Front;

        [BoxGroup("PointLocation_Start")]
        [SerializeField]
        public GameObject _movingPoint_Start;
        VfxPlayOnEnableDisable _movingPoint_Start_MainVFX;
        [BoxGroup("PointLocation_Start")]
        [SerializeField]
        public GameObject _vfx_Start;
        [BoxGroup("PointLocation_Start")]
        [SerializeField]
        public GameObject _vfx_Start_HitGround;
        [BoxGroup("PointLocation_Start")]
        [SerializeField]
        public GameObject _vfx_Start_HitWall;


        /// <summary>
        /// The arc value of _movingPoint_End, raised during MovingEnd until it reaches _Arch_Front.
        /// </summary>
        [BoxGroup("PointLocation_End")]
        [Range(0f, 1f)]
        public float _Arch_Back;

        [BoxGroup("PointLocation_End")]
        [SerializeField]
        public GameObject _movingPoint_End;
        [BoxGroup("PointLocation_End")]
        [SerializeField]
        public GameObject _vfx_End;


        /// <summary>
        /// When false, SetCollsionBoxes leaves every box as it is.
        /// </summary>
        [BoxGroup("Collision Points")]
        [SerializeField]
        private bool _EnableCollisions;
        /// <summary>
        /// Placed along the arc by SetCollisionLocation; the active ones also give the line
        /// renderer its points.
        /// </summary>
        [BoxGroup("Collision Points")]
        [SerializeField]
        private GameObject[] _AllCollisions;

        [BoxGroup("Sounds")]
        [FMODUnity.EventRef]
        public string sfx_water_arch_appear;
        #endregion


        #region FIELD
        state _CurrentState;
        float fTimeCounter;
        /// <summary>
        /// Chooses between the wall and ground VFX during FullArch; it is reset when MovingStart
        /// ends and set by HitWall.
        /// </summary>
        bool _HitWall;


        [BoxGroup("LineRender")]
        [SerializeField]
        LineRenderer _LineRenderer;

        /// <summary>
        /// Reused by UpdatePosition, so the point list is not rebuilt from a new allocation each
        /// call.
        /// </summary>
        List<Vector3> _lstPosition = new List<Vector3>();
        #endregion



        #region PRIVATE_METHOD
        void Awake()
        {
            _movingPoint_Start_MainVFX = _movingPoint_Start.GetComponent<VfxPlayOnEnableDisable>();
        }


        [Button(null)]
        public void SetPositionOfStartAndEnd()
        {
            _Arch_Front = Mathf.Clamp(_Arch_Front, 0f, 1f);
            _Arch_Back = Mathf.Clamp(_Arch_Back, 0f, 1f);

            Rigidbody _rb = _movingPoint_Start.GetComponent<Rigidbody>();
            _rb.MovePosition(GetPosition(_Arch_Front));
            _movingPoint_Start.transform.position = _rb.position;
            _movingPoint_End.transform.position = GetPosition(_Arch_Back);

            SetCollsionBoxes();
        }


        [Button(null)]
        public void TurnOffAllCollisionBoxes()
        {
            for (int i = 0; i < _AllCollisions.Length; i++)
            {
                _AllCollisions[i].SetActive(false);
            }
        }


        /// <summary>
        /// The horizontal position is a plain lerp, and the height curve is mirrored. For example,
        /// 0.25 and 0.75 both read the curve at 0.5, 0.5 reads it at 1 and 1 reads it at 0. The
        /// height is absolute and does not depend on the y of the start or end points.
        /// </summary>
        Vector3 GetPosition(float fT)
        {
            Vector3 _Output = Vector3.Lerp(_pointStart.transform.position,
                                            _pointEnd.transform.position,
                                            fT);

            if (fT < 0.5f)
                fT *= 2f;
            else
            {
                fT -= 0.5f;
                fT = 0.5f - fT;
                fT *= 2f;
            }

            _Output.y = _halfArch.Evaluate(fT) * _pointApex.transform.position.y;


            return _Output;
        }


        /// <summary>
        /// Note that the end flag comes first and the start flag second.
        /// </summary>
        public void EnableVFXPositions(bool bEnd, bool bStart)
        {
            _vfx_Start.SetActive(bStart);
            _vfx_End.SetActive(bEnd);
        }


        public void SetCollsionBoxes()
        {
            if (!_EnableCollisions)
                return;


            float fXpos_A = 0f;
            float fXpos_B = 0f;

            // Boxes whose local x lies in the closed range between the two moving points turn on
            // and all others turn off; with the points at -2 and 1.5, a box at 0 turns on and one
            // at 2 turns off.
            fXpos_A = Mathf.Min(_movingPoint_Start.transform.localPosition.x, _movingPoint_End.transform.localPosition.x);
            fXpos_B = Mathf.Max(_movingPoint_Start.transform.localPosition.x, _movingPoint_End.transform.localPosition.x);

            for (int i = 0; i < _AllCollisions.Length; i++)
            {
                Transform _TempTransform = _AllCollisions[i].transform;
                float fXpos_Current = _TempTransform.localPosition.x;

                if (fXpos_A <= fXpos_Current && fXpos_Current <= fXpos_B)
                    _AllCollisions[i].SetActive(true);
                else
                    _AllCollisions[i].SetActive(false);
            }
        }


        private void Update()
        {
            // Placement runs before the state step, so the points shown each frame use the arc
            // values from the previous frame.
            SetPositionOfStartAndEnd();
            Update_StateController();
        }



        private void FixedUpdate()
        {

        }
        #endregion


        #region PUBLIC_METHOD
        private void OnEnable()
        {

        }


        public void StartAttack()
        {
            fTimeCounter = 0f;
            _CurrentState = state.Start;
            _vfx_End.SetActive(true);

            _Arch_Front = 0f;
            _Arch_Back = 0f;


            // Only this duration is guarded, because it is used before any state change.
            if (_Duration_BeforeMoving <= 0f)
                _Duration_BeforeMoving = 0.0001f;

            fSpeed = 1f / _Duration_BeforeMoving;


            // The start point's collider stays off until Start ends, so no wall contact can fire
            // before the arc begins moving.
            _movingPoint_Start.GetComponent<Collider>().enabled = false;


            SetPositionOfStartAndEnd();
            TurnOffAllCollisionBoxes();

            this.gameObject.SetActive(true);
        }


        public void EndAttack()
        {
            _movingPoint_Start.GetComponent<Collider>().enabled = false;

            _Arch_Front = 0f;
            _Arch_Back = 0f;


            SetPositionOfStartAndEnd();
            TurnOffAllCollisionBoxes();

            this.gameObject.SetActive(false);
        }
        #endregion


        #region CONTROLLER
        private void Update_StateController()
        {
            // As an example, with every duration set to 1 the attack spends a second each in
            // Start, MovingStart, FullArch and MovingEnd (or less if the back catches the front),
            // then a second in Ending and a second in FinalEnding. After that EndAttack runs.
            fTimeCounter += Time.deltaTime * fSpeed;

            switch (_CurrentState)
            {
                case state.Start:
                    if (fTimeCounter >= 1f)
                    {
                        _CurrentState = state.MovingStart;


                        RCGAudio.instance.PlayOneShot(sfx_water_arch_appear, transform.position);


                        fTimeCounter = 0f;
                        fSpeed = 1f / _Duration_MovingStart;

                        _movingPoint_Start.GetComponent<Collider>().enabled = true;
                    }
                    break;
                case state.MovingStart:
                    _Arch_Front = fTimeCounter;

                    // The start VFX is switched on every frame in this state, so it is showing by
                    // the time FullArch begins.
                    _vfx_Start.SetActive(true);

                    if (fTimeCounter >= 1f)
                    {
                        _CurrentState = state.FullArch;
                        fTimeCounter = 0f;
                        fSpeed = 1f / _Duration_StayAtFullArch;

                        _vfx_Start.transform.localRotation = Quaternion.identity;

                        _HitWall = false;
                    }

                    break;
                case state.FullArch:
                    // Only one of the two landing VFX is switched on per attack, because each is
                    // skipped while the other is active. Both stay on until Ending turns them off.
                    if (_HitWall &&
                        !_vfx_Start_HitGround.activeSelf)
                    {
                        if (!_vfx_Start_HitWall.activeSelf)
                            _vfx_Start_HitWall.SetActive(true);
                    }
                    else
                    {
                        if (!_vfx_Start_HitWall.activeSelf &&
                            !_vfx_Start_HitGround.activeSelf)
                            _vfx_Start_HitGround.SetActive(true);
                    }

                    if (fTimeCounter >= 1f)
                    {
                        _CurrentState = state.MovingEnd;
                        _vfx_End.SetActive(false);
                        fTimeCounter = 0f;
                        fSpeed = 1f / _Duration_MovingEnd;
                    }
                    break;
                case state.MovingEnd:
                    _Arch_Back = fTimeCounter;
                    if (fTimeCounter >= 0.5f)
                    {
                        if (_vfx_Start.activeSelf)
                            _vfx_Start.SetActive(false);
                    }

                    // After a wall hit the front may stop at, say, 0.6, and then the back catches
                    // it after 60 percent of the duration.
                    if (fTimeCounter >= 1f || _Arch_Back >= _Arch_Front)
                    {
                        // Snapping the back to the front leaves an arc of zero length.
                        _Arch_Back = _Arch_Front;
                        _CurrentState = state.Ending;
                        fTimeCounter = 0f;
                        // The MovingEnd speed is reused here, and FinalEnding keeps it too because
                        // it sets no new speed.
                        fSpeed = 1f / _Duration_MovingEnd;
                    }

                    break;
                case state.Ending:
                    if (fTimeCounter >= 1f)
                    {
                        fTimeCounter = 0f;
                        _CurrentState = state.FinalEnding;

                        _vfx_Start.SetActive(false);
                        _vfx_Start_HitGround.SetActive(false);
                        _vfx_Start_HitWall.SetActive(false);
                    }
                    break;
                case state.FinalEnding:
                    if (fTimeCounter >= 1f)
                    {
                        EndAttack();
                    }
                    break;
            }
        }


        /// <summary>
        /// This stops the front where it is, because only MovingStart raises _Arch_Front. The start
        /// VFX is turned 90 degrees about z to face the wall, and because the start point's
        /// collider stays on until EndAttack, a later contact restarts FullArch from whatever state
        /// is current.
        /// </summary>
        void HitWall()
        {
            _CurrentState = state.FullArch;
            fTimeCounter = 0f;
            fSpeed = 1f / _Duration_StayAtFullArch;


            _vfx_Start.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
            _vfx_Start.SetActive(true);

            _HitWall = true;
        }
        #endregion



        #region BATTLE_INTERFACE
        public bool Unblockable
        {
            // Always unblockable; the setter ignores any value given.
            get { return true; }
            set { }
        }
        public int HitId { get; set; }

        public bool CheckZPosition => true;

        [SerializeField]
        ProjectileSetting mProjectileSetting;
        public ProjectileSetting GetProjectileSetting()
        {
            return mProjectileSetting;
        }

        public DamageInfo GetDamageInfo(Transform _victim)
        {
            // Each call takes a new hit id before the damage info is built, and the victim is not
            // used.
            HitId = UniqueHitId.GetId();

            return mProjectileSetting.mDamageInfo.Get(this);
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public void HitSomething(IDamageable victim, DamageInfo damageInfo)
        {
        }

        public void KilledSomething(IDamageable victim, DamageInfo damageInfo)
        {
        }

        public void HitBlockingVictim(IDamageable victim, DamageInfo damageInfo)
        {
        }

        public GameObject HitVfx() { return null; }

        #endregion



        #region COLLISION
        public void OnCollision_WallCheck(CollisionResponse inCollisionResponse, Collider inCollider)
        {
            // Walls are recognised by the "Collision" suffix in their names, the same rule the
            // projectiles use.
            if (inCollider.name.EndsWith("Collision"))
            {
                HitWall();
            }
        }


        [Button(null)]
        public void UpdatePosition()
        {
            // The line is hidden when the arc is fully collapsed at either end; both values at 0
            // or both at 1 mean there is nothing to draw.
            if ((_Arch_Back == 0f && _Arch_Front == 0f) ||
                (_Arch_Back == 1f && _Arch_Front == 1f))
            {
                _LineRenderer.enabled = false;
                return;
            }


            //Update the vector position
            _lstPosition.Clear();


            _lstPosition.Add(_movingPoint_End.transform.localPosition);
            for (int i = 0; i < _AllCollisions.Length; i++)
            {
                if (_AllCollisions[i].activeSelf)
                {
                    _lstPosition.Add(_AllCollisions[i].transform.localPosition);
                }
            }
            _lstPosition.Add(_movingPoint_Start.transform.localPosition);




            // Sorting by x makes the line run left to right through the end point, the active
            // boxes and the start point, whichever way the arc faces.
            _lstPosition.Sort(CompareVec);


            //Update the _LineRenderer
            _LineRenderer.positionCount = _lstPosition.Count;
            _LineRenderer.SetPositions(_lstPosition.ToArray());

            _LineRenderer.enabled = true;
        }



        /// <summary>
        /// Returns -1 only when the first x is smaller, and otherwise 1, which covers equal values
        /// too.
        /// </summary>
        public int CompareVec(Vector3 vec1, Vector3 vec2)
        {
            if (vec1.x < vec2.x)
                return -1;

            return 1;
        }


        [Button(null)]
        public void SetCollisionLocation()
        {
            // The boxes are spaced evenly from 0.01 on; with 10 boxes the step is 0.098, giving
            // 0.01, 0.108 and so on up to 0.892. Each value is also stored on the box's
            // WaterStreamCollisionBox, which every box needs.
            float fStep = 0.98f / _AllCollisions.Length;

            for (int i = 0; i < _AllCollisions.Length; i++)
            {
                float fT = 0.01f + fStep * i;
                _AllCollisions[i].transform.position = GetPosition(fT);
                _AllCollisions[i].GetComponent<WaterStreamCollisionBox>()._WhenToTurnOn = fT;
            }
        }
        #endregion
    }
}
