/*
 * Picks one of the child SabukoMirageSingle locations at random and starts the teleport effects on
 * all the others. Start gathers every child, inactive ones included, and picks the first index.
 * DoTeleportIn then re-picks or clears that index, starts teleport-in on the non-selected
 * locations, places the entity at the selected one and plays a sound. DoTeleportOut clears the
 * guard flag and starts teleport-out on the same set. GetVelocityOfSelectedLocation returns a flat
 * direction toward the mirrored index 7 minus the selection. mSelectedLocation is the state they
 * share, and -1 means no selection.
 */
using UnityEngine;



namespace VALLARIA
{
    public class RabbitMirageLocationController : MonoBehaviour
    {
        #region FIELD
        /// <summary>
        /// Whatever is set in the inspector is replaced in Start by the children found at runtime,
        /// and their order fixes each location's index.
        /// </summary>
        [SerializeField]
        SabukoMirageSingle[] mAllSabukoMirageSingle;
        int mSelectedLocation = -1;

        /// <summary>
        /// Set by DoTeleportIn and cleared only by DoTeleportOut, so a second teleport-in before a
        /// teleport-out is ignored.
        /// </summary>
        bool bTeleportIn;

        [NaughtyAttributes.BoxGroup("SFX")]
        [FMODUnity.EventRef]
        public string sfx_hologram_begin;

        [NaughtyAttributes.BoxGroup("SFX")]
        [FMODUnity.EventRef]
        public string sfx_hologram_disappear;
        #endregion

        #region PRIVATE_METHOD
        private void Start()
        {
            mAllSabukoMirageSingle = GetComponentsInChildren<SabukoMirageSingle>(true);
            RandomizeLocaiton();
        }


        // Update is called once per frame
        void Update()
        {

        }
        #endregion



        /// <summary>
        /// Pick a SabukoMirageSingle instance from the list randomly.
        /// </summary>
        public void RandomizeLocaiton()
        {
            // The integer Range excludes its upper bound, so the result lies from 0 to Length - 1.
            mSelectedLocation = Random.Range(0, mAllSabukoMirageSingle.Length);
        }


        /// <summary>
        /// Obtain the position of the selected location.
        /// </summary>
        public Vector3 GetPositionOfSelectedLocation()
        {
            // The check only logs, and the indexing below still runs with the same value.
            if (mSelectedLocation < 0 ||
                mSelectedLocation >= mAllSabukoMirageSingle.Length)
            {
                Debug.LogErrorFormat("Out of bound: mSelectedLocaiton = {0} , mAllSabukoMirageSingle.Length = {1}", mSelectedLocation, mAllSabukoMirageSingle.Length);
            }



            return mAllSabukoMirageSingle[mSelectedLocation].GetPosition();
        }


        /// <summary>
        /// Returns a unit direction on the horizontal plane from the selected location toward its
        /// counterpart.
        /// </summary>
        public Vector3 GetVelocityOfSelectedLocation()
        {
            if (mSelectedLocation < 0 ||
                mSelectedLocation >= mAllSabukoMirageSingle.Length)
            {
                Debug.LogErrorFormat("Out of bound: mSelectedLocaiton = {0} , mAllSabukoMirageSingle.Length = {1}", mSelectedLocation, mAllSabukoMirageSingle.Length);
            }



            int _CounterPoint = -1;



            switch (mSelectedLocation)
            {
                case 0:
                    // Each index from 0 to 7 maps to 7 minus itself, so 2 pairs with 5 and 4 pairs
                    // with 3; any other index leaves -1. This needs at least eight locations.
                    _CounterPoint = 7 - mSelectedLocation;
                    break;
                case 1:
                    _CounterPoint = 7 - mSelectedLocation;
                    break;
                case 2:
                    _CounterPoint = 7 - mSelectedLocation;
                    break;
                case 3:
                    _CounterPoint = 7 - mSelectedLocation;
                    break;
                case 4:
                    //Mid
                    _CounterPoint = 7 - mSelectedLocation;
                    break;
                case 5:
                    _CounterPoint = 7 - mSelectedLocation;
                    break;
                case 6:
                    _CounterPoint = 7 - mSelectedLocation;
                    break;
                case 7:
                    _CounterPoint = 7 - mSelectedLocation;
                    break;
            }



            Vector3 _OriginPosition = mAllSabukoMirageSingle[mSelectedLocation].GetPosition();
            Vector3 _TargetPosition = mAllSabukoMirageSingle[_CounterPoint].GetPosition();
            Vector3 _DirVBC = _TargetPosition - _OriginPosition;
            // Flattening y before normalizing means an origin of (-3, 1, 0) and a target of (3, 2,
            // 0) give (1, 0, 0).
            _DirVBC.y = 0f;


            return _DirVBC.normalized;
        }


        /// <summary>
        /// With bRandomize false the index becomes -1, so every location teleports in and no entity
        /// is placed. A location with x above 1 puts the entity 0.3 to its left, facing left; for
        /// example x = 4 gives 3.7. Otherwise the entity goes 0.3 to the right, facing right.
        /// </summary>
        public void DoTeleportIn(SabukoEntity inSabuko, bool bRandomize = true)
        {
            if (bTeleportIn)
                return;

            bTeleportIn = true;
            if (bRandomize)
                RandomizeLocaiton();
            else
                mSelectedLocation = -1;

            DoTeleportIn();



            if (inSabuko != null && mSelectedLocation >= 0)
            {
                Vector3 _Origin = mAllSabukoMirageSingle[mSelectedLocation].GetPosition();
                if(_Origin.x > 1f)
                {
                    inSabuko.Facing.FaceLeft();
                    _Origin.x -= .3f;
                }
                else
                {
                    inSabuko.Facing.FaceRight();
                    _Origin.x += .3f;
                }


                inSabuko.transform.position = _Origin;

                inSabuko.PlayAnimation("SabukoRabbitMirage_Phasing", 0f);
                inSabuko.PlayRabbitMirage_PhaseIn();
            }


            // The begin sound plays at the world origin whether or not an entity was given.
            RCGAudio.instance.PlayOneShot(sfx_hologram_begin, new Vector3());
        }



        void DoTeleportIn()
        {
            if (mSelectedLocation < 0 ||
                mSelectedLocation >= mAllSabukoMirageSingle.Length)
            {
                Debug.LogErrorFormat("Out of bound: mSelectedLocaiton = {0} , mAllSabukoMirageSingle.Length = {1}", mSelectedLocation, mAllSabukoMirageSingle.Length);
            }


            // The selected location is skipped, so the entity stands there while every other
            // location runs its teleport-in.
            for (int i = 0; i < mAllSabukoMirageSingle.Length; i++)
            {
                if (i != mSelectedLocation)
                {
                    mAllSabukoMirageSingle[i].StartTeleportIn();
                }
            }
        }


        public void DoTeleportOut()
        {
            // Clearing the flag lets the next DoTeleportIn run. The selection is left alone, so
            // the same locations that teleported in now teleport out.
            bTeleportIn = false;

            if (mSelectedLocation < 0 ||
                mSelectedLocation >= mAllSabukoMirageSingle.Length)
            {
                Debug.LogErrorFormat("Out of bound: mSelectedLocaiton = {0} , mAllSabukoMirageSingle.Length = {1}", mSelectedLocation, mAllSabukoMirageSingle.Length);
            }


            for (int i = 0; i < mAllSabukoMirageSingle.Length; i++)
            {
                if (i != mSelectedLocation)
                {
                    mAllSabukoMirageSingle[i].StartTeleportOut();
                }
            }

            RCGAudio.instance.PlayOneShot(sfx_hologram_disappear, new Vector3());
        }
    }
}
