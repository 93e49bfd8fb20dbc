/*
 * Summons up to six damage objects into slots around a point that trails a target, then orbits,
 * contracts and flings them outward through a small state machine. The public calls set the state:
 * SummonObjects places and shows the objects in StartingUp, StartSpinning turns on their colliders
 * and audio, PrepairToFire speeds the spin while pulling them in, and FireObjects lets the radius
 * grow until ForceStop clears everything. Each LateUpdate updates the radius and spin speed for
 * the current state, rotates the spin transform, and repositions every filled slot from the
 * origin, a per-slot direction and the radius.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VALLARIA
{
    /// <summary>
    /// This spawn 3 objects, which will spin around the RC (YamadaForceFieldObject_Single_Damage)
    /// </summary>
    public class YamadaForceFieldObjectCircle : MonoBehaviour
    {
        [System.Serializable]
        public enum State
        {
            Nothing,
            StartingUp,
            Spinning,
            Firing,
            PrepairToFire,
            MAX,
        }

        [NaughtyAttributes.BoxGroup("Reference")]
        public YamadaForceFieldObject_Single_Damage[] _allSingleObjects = null;
        /// <summary>
        /// Slots for the summoned objects, filled from index 0 by SetObjects. Six is the six-item
        /// count. Loops over this array stop at the first null slot, so three-item mode leaves
        /// slots 3 to 5 empty.
        /// </summary>
        private YamadaForceFieldObject_Single_Damage[] _allSpots = new YamadaForceFieldObject_Single_Damage[6];
        /// <summary>
        /// Indices into _allSingleObjects already taken in this summon, so no object fills two
        /// slots.
        /// </summary>
        private List<int> _Lst_ObjectSet = new List<int>();

        [NaughtyAttributes.BoxGroup("Reference")]
        public Transform _TransformToSpin = null;
        [NaughtyAttributes.BoxGroup("Reference")]
        public Transform[] _Transforms_Directions = null;
        /// <summary>
        /// The centre the slots are laid out around. It trails _Target except while firing.
        /// </summary>
        [NaughtyAttributes.BoxGroup("Reference")]
        public Transform _TransformOriginPosition = null;

        [NaughtyAttributes.BoxGroup("Following")]
        public Transform _Target = null;
        [NaughtyAttributes.BoxGroup("Following")]
        public float smoothTime = 0.3f;
        /// <summary>
        /// Bounds on the target's Y that the origin follows. The defaults are wide enough to leave
        /// Y effectively unclamped.
        /// </summary>
        [NaughtyAttributes.BoxGroup("Following")]
        public float _TargetYPosition_Min = -99999;
        [NaughtyAttributes.BoxGroup("Following")]
        public float _TargetYPosition_Max = 99999;

        /// <summary>
        /// Per-axis multiplier on the radius. For example, (1, 0, 1) keeps every slot level with
        /// the origin whatever the direction's Y.
        /// </summary>
        [NaughtyAttributes.BoxGroup("Scale")]
        [SerializeField]
        private Vector3 _ScaleExpand;
        /// <summary>
        /// The current radius from the origin. The Range only limits inspector edits; LateUpdate
        /// rewrites this value every active frame, for example up to _DistanceToStop while firing.
        /// </summary>
        [NaughtyAttributes.BoxGroup("Scale")]
        [Range(0.5f/*The Minimum distance*/, 100f /*The max distance*/)]
        [SerializeField]
        private float _HowFarAway;

        /// <summary>
        /// Velocity carried by SmoothDamp. SummonObjects zeroes it so a new summon does not inherit
        /// the last drift.
        /// </summary>
        private Vector3 velocity = Vector3.zero;

        /// <summary>
        /// Degrees per second that the spin transform turns about its local Y. It ramps up from 0
        /// after each summon.
        /// </summary>
        [NaughtyAttributes.BoxGroup("SpinSpeed")]
        [SerializeField]
        private float _CurrentSpinSpeed = 0f;
        [NaughtyAttributes.BoxGroup("SpinSpeed")]
        public float _SpinSpeed_WhileSpinning = 1.0f;
        [NaughtyAttributes.BoxGroup("SpinSpeed")]
        public float _SpinAcceleration = 1.0f;
        [NaughtyAttributes.BoxGroup("SpinSpeed")]
        public AnimationCurve _Spin_Curve = null;
        [NaughtyAttributes.BoxGroup("SpinSpeed")]
        public float _SpinDistanceMin = 2.5f;
        [NaughtyAttributes.BoxGroup("SpinSpeed")]
        public float _SpinDistanceMax = 3.5f;
        [NaughtyAttributes.BoxGroup("SpinSpeed")]
        public float _CurveChangeSpeed = 1f;
        /// <summary>
        /// +1 while _CurveChange_Percentage climbs to 1 and -1 while it falls to 0, which gives a
        /// back-and-forth sweep of the curve.
        /// </summary>
        [NaughtyAttributes.BoxGroup("SpinSpeed")]
        private int _CurveDirection = 1;
        private float _CurveChange_Percentage = 0f;

        [NaughtyAttributes.BoxGroup("SFX")]
        [FMODUnity.EventRef]
        public string spinningSFX = string.Empty;
        /// <summary>
        /// Created in Start only if an event is set. StartSpinning starts it, and firing, ForceStop
        /// or OnDestroy stop it. Each call is guarded by hasHandle, so nothing is called when no
        /// event was configured.
        /// </summary>
        private FMOD.Studio.EventInstance spinningSFXInstance;

        [NaughtyAttributes.BoxGroup("PrepairToFire")]
        public float _PrepairToFire_SpinSpeed;
        [NaughtyAttributes.BoxGroup("PrepairToFire")]
        public float _PrepairToFire_Acceleration;
        [NaughtyAttributes.BoxGroup("PrepairToFire")]
        public float _PrepairToFire_CloseToDistance = 1f;
        [NaughtyAttributes.BoxGroup("PrepairToFire")]
        public float _PrepairToFire_CloseToDistance_Speed = 1f;

        [NaughtyAttributes.BoxGroup("Fire")]
        public float _FiringSpeed = 1f;
        [NaughtyAttributes.BoxGroup("Fire")]
        public float _DistanceToStop = 40;

        /// <summary>
        /// Chooses between three slots along the forward axes and six slots along the ±right axes.
        /// SetObjects and getDirectionBaseOnIndex both read it, so it must be set before either
        /// runs.
        /// </summary>
        private bool _SummonThreeItems = true;

        public State currentState = State.Nothing;
        

        /// <summary>
        /// Hides each filled slot's object and empties the slot, so the slot loops elsewhere then
        /// end at once.
        /// </summary>
        private void ClearAllObjects()
        {
            for (int nIndex = 0; nIndex < _allSpots.Length; nIndex++)
            {
                if (_allSpots[nIndex] != null)
                {
                    _allSpots[nIndex].gameObject.SetActive(false);
                }

                _allSpots[nIndex] = null;
            }
        }

        /// <summary>
        /// Fills slots 0..n-1 with distinct objects. Slot 0 always gets _allSingleObjects[6], and
        /// each later slot draws random indices until an unused one turns up. Example in three-item
        /// mode: 6, then say 2, then say 4, where a second draw of 2 would be redrawn.
        /// </summary>
        private void SetObjects()
        {
            _Lst_ObjectSet.Clear();

            int nTotalNumber = (_SummonThreeItems ? 3 : 6);

            for (int nIndex = 0; nIndex < nTotalNumber; nIndex++)
            {
                int nRandomNumber = -1;

                /// Set the deafulte summon spot to front. Because we are only using on in z as opponent. 
                if (nIndex == 0)
                {
                    nRandomNumber = 6;
                }
                else
                {
                    while (true)
                    {
                        // The int overload's upper bound is exclusive, so picks range from 0 to
                        // Length-1.
                        nRandomNumber = Random.Range(0, _allSingleObjects.Length);

                        if (!_Lst_ObjectSet.Contains(nRandomNumber))
                        {
                            break;
                        }
                    }
                }

                // Recording every index, including the fixed 6, keeps the random picks from
                // reusing it.
                _Lst_ObjectSet.Add(nRandomNumber);

                _allSpots[nIndex] = _allSingleObjects[nRandomNumber];
            }
        }

        /// <summary>
        /// Counts active objects across the whole pool, not just the filled slots.
        /// activeInHierarchy also counts an object under a hidden parent as inactive.
        /// </summary>
        public int GetNumberOfActiveObjects()
        {
            int nCount = 0;

            for (int nIndex = 0; nIndex < _allSingleObjects.Length; nIndex++)
            {
                if (_allSingleObjects[nIndex].gameObject.activeInHierarchy)
                {
                    nCount++;
                }
            }

            return nCount;
        }

        // Start is called before the first frame update
        private void Start()
        {
            if (!string.IsNullOrEmpty(spinningSFX))
            {
                spinningSFXInstance = RCGAudio.instance.CreateEventInstance(spinningSFX);
            }
        }

        // Update is called once per frame
        private void LateUpdate()
        {
            /// Coming in from the enemy.
            if (currentState == State.Spinning)
            {
                // Spin speed rises by _SpinAcceleration per second up to the cap. For example, an
                // acceleration of 1 with a cap of 1 reaches full speed after one second.
                _CurrentSpinSpeed += Time.deltaTime * _SpinAcceleration;
                _CurrentSpinSpeed = Mathf.Min(_CurrentSpinSpeed, _SpinSpeed_WhileSpinning);

                // Ping-pongs the curve position between 0 and 1 at _CurveChangeSpeed per second,
                // clamping and reversing at each end.
                if (_CurveDirection == 1)
                {
                    _CurveChange_Percentage += Time.deltaTime * _CurveChangeSpeed;
                    if (_CurveChange_Percentage >= 1f)
                    {
                        _CurveChange_Percentage = 1f;
                        _CurveDirection = -1;
                    }
                }
                else
                {
                    _CurveChange_Percentage -= Time.deltaTime * _CurveChangeSpeed;
                    if (_CurveChange_Percentage <= 0f)
                    {
                        _CurveChange_Percentage = 0f;
                        _CurveDirection = 1;
                    }
                }

                float fValue = _Spin_Curve.Evaluate(_CurveChange_Percentage);

                // Maps the curve output onto the radius band. With the defaults 2.5 and 3.5, a
                // curve value of 0.5 gives a radius of 3.
                _HowFarAway = Mathf.Lerp(_SpinDistanceMin, _SpinDistanceMax, fValue);
            }
            if (currentState == State.PrepairToFire)
            {
                _CurrentSpinSpeed += Time.deltaTime * _PrepairToFire_Acceleration;
                _CurrentSpinSpeed = Mathf.Min(_CurrentSpinSpeed, _PrepairToFire_SpinSpeed);

                // Shrinks the radius at a fixed rate down to the floor. For example, from 3.5 at
                // speed 1 it takes 2.5 seconds to reach 1.
                _HowFarAway -= Time.deltaTime * _PrepairToFire_CloseToDistance_Speed;
                _HowFarAway = Mathf.Max(_HowFarAway, _PrepairToFire_CloseToDistance); /// We need to make sure it is at least
            }


            if (currentState == State.Firing)
            {
                // While firing, the origin no longer follows the target, so the objects fly out
                // radially from where it stopped as the radius grows by _FiringSpeed per second.
                _HowFarAway += Time.deltaTime * _FiringSpeed;

                if (_HowFarAway >= _DistanceToStop)
                {
                    /// this will disable all object and change the state to nothing. 
                    ForceStop();
                }
            }
            else
            {
                // In every non-firing state, including Nothing and StartingUp, the origin eases
                // toward the target with its Y clamped to the configured band.
                Vector3 vTargetPosition = _Target.position;
                vTargetPosition.y = Mathf.Clamp(vTargetPosition.y, _TargetYPosition_Min, _TargetYPosition_Max);

                _TransformOriginPosition.position = Vector3.SmoothDamp(
                    _TransformOriginPosition.position,
                    vTargetPosition,
                    ref velocity,
                    smoothTime);
            }

            // Rotate takes degrees, so the spin speed is in degrees per second. In StartingUp the
            // speed is still 0 and the circle does not turn.
            _TransformToSpin.Rotate(0, Time.deltaTime * _CurrentSpinSpeed, 0, Space.Self);

            // Runs in every state. With no filled slots it finds nothing active and calls
            // ForceStop, which just keeps the state at Nothing.
            SetObjectPosition(false);
        }

        /// <summary>
        /// Resets the radius, spin, sweep, rotation and follow velocity, and snaps the origin onto
        /// the target. It then clears, refills and places the slots. Clearing must come first
        /// because it hides and empties the previous slots.
        /// </summary>
        public void SummonObjects(bool bSummonThreeItems = true)
        {
            currentState = State.StartingUp;
            velocity = Vector3.zero;
            _CurrentSpinSpeed = 0;
            _CurveChange_Percentage = 0;
            _HowFarAway = _SpinDistanceMin;
            _TransformToSpin.rotation = Quaternion.identity;
            _TransformOriginPosition.position = _Target.position;

            _SummonThreeItems = bSummonThreeItems;

            /// make sure to clear this
            ClearAllObjects();

            SetObjects();

            // The init pass teleports each object and activates it. Until this runs, the newly
            // chosen objects stay as they were.
            SetObjectPosition(true);
        }

        /// <summary>
        /// Returns to Nothing, fades out the loop audio and hides every slotted object.
        /// </summary>
        public void ForceStop()
        {
            currentState = State.Nothing;

            if (spinningSFXInstance.hasHandle())
            {
                spinningSFXInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }

            ClearAllObjects();
        }

        /// <summary>
        /// Colliders come on only here, because each object disables them when it is enabled. The
        /// loop stops at the first empty slot.
        /// </summary>
        public void StartSpinning()
        {
            currentState = State.Spinning;

            if (spinningSFXInstance.hasHandle())
            {
                spinningSFXInstance.start();
            }

            // enabling all hit object colliders around.
            for (int nIndex = 0; nIndex < _allSpots.Length; nIndex++)
            {
                YamadaForceFieldObject_Single_Damage fieldObject = _allSpots[nIndex];

                if (fieldObject == null)
                {
                    break;
                }

                fieldObject.EnableCollision(true);
            }
        }

        public void PrepairToFire()
        {
            currentState = State.PrepairToFire;
        }

        /// <summary>
        /// Only switches the state and fades the audio. The outward motion and the stop at
        /// _DistanceToStop happen in LateUpdate.
        /// </summary>
        public void FireObjects()
        {
            currentState = State.Firing;

            if (spinningSFXInstance.hasHandle())
            {
                spinningSFXInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
        }

        /// <summary>
        /// if we are just starting to summon the object, then we skip the move by using rigidbody,
        /// We are just going to move the object by setting the position itself. 
        /// </summary>
        private void SetObjectPosition(bool AtInit)
        {
            /// this will only be true, if we have atleast one object alive.
            bool bIsAllObjectInActive = false;

            // Each slot's target is the origin plus the direction, scaled per axis by _ScaleExpand
            // times the radius. For example, direction (0,0,1), scale (1,1,1) and radius 3 put the
            // object 3 units along +Z from the origin.
            for (int nIndex = 0; nIndex < _allSpots.Length; nIndex++)
            {
                YamadaForceFieldObject_Single_Damage fieldObject = _allSpots[nIndex];

                if (fieldObject == null)
                {
                    break;
                }

                Vector3 DirectionVector = getDirectionBaseOnIndex(nIndex);
                Vector3 vPosition = _TransformOriginPosition.position;

                Vector3 vMovingToPosition = new Vector3(
                    DirectionVector.x * (_ScaleExpand.x * _HowFarAway),
                    DirectionVector.y * (_ScaleExpand.y * _HowFarAway),
                    DirectionVector.z * (_ScaleExpand.z * _HowFarAway));

                // At init the object is teleported through its transform; afterwards it moves
                // through its rigidbody.
                fieldObject.Move(vPosition + vMovingToPosition, !AtInit);

                if (AtInit)
                {
                    _allSpots[nIndex].gameObject.SetActive(true);

                    bIsAllObjectInActive = true;
                }
                else if (_allSpots[nIndex].gameObject.activeSelf) // we make sure the gameobjetc is active
                {
                    bIsAllObjectInActive = true;
                }
            }

            // If every slotted object has deactivated itself, for example after hitting or being
            // hit, the whole circle stops.
            if (!bIsAllObjectInActive)
            {
                ForceStop();
            }
        }

        /// <summary>
        /// Three-item mode uses the forward axes of the three direction transforms. Six-item mode
        /// uses their -right axes for slots 0 to 2 and their right axes for slots 3 to 5. Any other
        /// index logs an error and returns the zero vector.
        /// </summary>
        public Vector3 getDirectionBaseOnIndex(int nIndex)
        {
            Vector3 vDirection = new Vector3();

            if (_SummonThreeItems)
            {
                switch (nIndex)
                {
                    case 0:
                        {
                            return (_Transforms_Directions[0].forward);
                        }

                    case 1:
                        {
                            return (_Transforms_Directions[1].forward);
                        }

                    case 2:
                        {
                            return (_Transforms_Directions[2].forward);
                        }
                }
            }
            else
            {
                switch (nIndex)
                {
                    case 0:
                        {
                            return (-_Transforms_Directions[0].right);
                        }

                    case 1:
                        {
                            return (-_Transforms_Directions[1].right);
                        }

                    case 2:
                        {
                            return (-_Transforms_Directions[2].right);
                        }

                    case 3:
                        {
                            return (_Transforms_Directions[0].right);
                        }

                    case 4:
                        {
                            return (_Transforms_Directions[1].right);
                        }

                    case 5:
                        {
                            return (_Transforms_Directions[2].right);
                        }
                }
            }

            Debug.LogErrorFormat("Cannot get direction, _SummonThreeItems = {0}, nIndext = {1}", _SummonThreeItems, nIndex);

            return vDirection;
        }

        public bool IsCurrentlyActive()
        {
            return !(currentState == State.Nothing);
        }

        /// <summary>
        /// Leaves StartingUp, Spinning or MAX, and additionally needs at least one active object
        /// anywhere in the pool.
        /// </summary>
        public bool IsCurrentlyActiveAndNotFiring()
        {
            return (currentState != State.Nothing && 
                currentState != State.PrepairToFire && 
                currentState != State.Firing && 
                (GetNumberOfActiveObjects() > 0));
        }

        /// <summary>
        /// Stops the loop immediately, without the fade used elsewhere.
        /// </summary>
        private void OnDestroy()
        {
            if (spinningSFXInstance.hasHandle())
            {
                spinningSFXInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            }
        }
    }
}
