/*
 * Plays a VFX prefab through VfxManager when this component is enabled or disabled, chosen by
 * _PlayMode. In StartEnableStopDisable, OnEnable starts an effect attached to this transform and
 * keeps it in mVFXObject, and OnDisable either stops its emission or kills it, then clears the
 * reference. OnEnableOneTime plays once on enable, either attached to a transform or in world
 * space at this position plus an offset. OnDisableOneTime plays once in world space on disable. In
 * both enable modes, a SortProxy found under the spawned effect is reset and, when a sort object
 * is set, given that object and its priority; PlayNow lets other code fire the prefab on demand.
 */
using UnityEngine;
using quaveLia;
using RalleLio;
using NaughtyAttributes;


namespace VALLARIA
{
    public class VfxPlayOnEnableDisable : MonoBehaviour
    {
        public enum PlayMode
        {
            StartEnableStopDisable,
            OnDisableOneTime,
            OnEnableOneTime,

            /// <summary>
            /// NoAutoPlay matches no case in OnEnable or OnDisable, so in this mode the effect
            /// plays only through PlayNow.
            /// </summary>
            NoAutoPlay
        }
        /// <summary>
        /// Attach target for OnEnableOneTime when _OnEnableOneTime_UsePlayInsteadOfInWorld is set;
        /// if it is left empty, it is filled with this component's own transform on first use.
        /// </summary>
        [SerializeField] public Transform _Transform;
        [SerializeField] public GameObject mPrefab_VFX;
        [SerializeField] PlayMode _PlayMode;
        [SerializeField] bool bInharitRotation = false;
        [SerializeField] bool bInharetPosition = true;
        [SerializeField] bool bNoAutoKill = false;
        [SerializeField] bool killOnDisable = false;
        /// <summary>
        /// Added to this transform's position for the world-space plays in OnEnableOneTime and
        /// OnDisableOneTime; the attached plays and PlayNow ignore it.
        /// </summary>
        [SerializeField] Vector3 vec3Offset = Vector3.zero;


        [BoxGroup("Sort Proxy")] [SerializeField] private GameObject _SortProxy_gameObject;
        [BoxGroup("Sort Proxy")] [SerializeField] private int _SortProxy_priority;
        /// <summary>
        /// Read only in OnEnableOneTime: true attaches the effect through Play, false spawns it at
        /// a fixed world position through PlayInWorld.
        /// </summary>
        [BoxGroup("OnEnableOneTime")] [SerializeField] private bool _OnEnableOneTime_UsePlayInsteadOfInWorld;

        /// <summary>
        /// Holds the effect started on enable so OnDisable can stop or kill it; OnEnableOneTime
        /// also writes it, but only the StartEnableStopDisable path clears it.
        /// </summary>
        public VfxObject mVFXObject = null;

        void OnEnable()
        {
            // Without a prefab nothing plays on enable, whatever the mode.
            if (mPrefab_VFX != null)
            {
                // Flags start empty and each enabled option ORs in one bit, so turning on position
                // and rotation gives InheritParentPosition | InheritParentRotation.
                VfxManager.Flags flags = VfxManager.Flags.None;
                switch (_PlayMode)
                {
                    case PlayMode.StartEnableStopDisable:
                        {
                            var cs = this.GetComponent<CollisionShape>();
                            if (bInharetPosition)
                            {
                                flags |= VfxManager.Flags.InheritParentPosition; ;
                            }
                            if (bInharitRotation)
                            {
                                flags |= VfxManager.Flags.InheritParentRotation;
                            }
                            if (bNoAutoKill)
                            {
                                flags |= VfxManager.Flags.NoAutoKill;
                            }
                            // Spawned on this transform itself, so vec3Offset plays no part in
                            // this mode.
                            mVFXObject = VfxManager.Get.Play(mPrefab_VFX, this.transform, flags);
                            SortProxy sp = mVFXObject.Vfx.GetComponentInChildren<SortProxy>();
                            if (sp != null)
                            {
                                // The target is reset to null first; when _SortProxy_gameObject is
                                // empty, the proxy is left with only that reset.
                                sp.updateTarget(null);
                                if (_SortProxy_gameObject != null)
                                {
                                    sp.sortWithObj = _SortProxy_gameObject;
                                    sp.sortWithPriority = _SortProxy_priority;
                                }
                            }
                        }
                        break;
                    case PlayMode.OnEnableOneTime:
                        {
                            // The offset position is worked out here, but only the PlayInWorld
                            // branch below uses it.
                            Vector3 vec = this.transform.position;
                            vec += vec3Offset;
                            if (bInharetPosition)
                            {
                                flags |= VfxManager.Flags.InheritParentPosition; ;
                            }
                            if (bInharitRotation)
                            {
                                flags |= VfxManager.Flags.InheritParentRotation;
                            }
                            if( bNoAutoKill)
                            {
                                flags |= VfxManager.Flags.NoAutoKill;
                            }
                            if (_OnEnableOneTime_UsePlayInsteadOfInWorld)
                            {
                                if( _Transform == null)
                                {
                                    _Transform = this.transform;
                                }
                                mVFXObject = VfxManager.Get.Play(mPrefab_VFX, _Transform, flags);
                            }
                            else
                            {
                                mVFXObject = VfxManager.Get.PlayInWorld(mPrefab_VFX, flags, vec);
                            }

                            // Rotation is copied once at spawn, so a world-space effect keeps that
                            // rotation even if this object turns afterwards.
                            if( bInharitRotation)
                            {
                                mVFXObject.Vfx.transform.rotation = this.transform.rotation;
                            }
                            SortProxy sp = mVFXObject.Vfx.GetComponentInChildren<SortProxy>();
                            if (sp != null)
                            {
                                sp.updateTarget(null);
                                if (_SortProxy_gameObject != null)
                                {
                                    sp.sortWithObj = _SortProxy_gameObject;
                                    sp.sortWithPriority = _SortProxy_priority;
                                }
                            }
                        }
                        break;
                    // Nothing happens on enable in this mode; the effect is played from OnDisable.
                    case PlayMode.OnDisableOneTime:
                        break;
                }


            }
        }
        void OnDisable()
        {
            // Unlike OnEnable, this does not check mPrefab_VFX; only the StartEnableStopDisable
            // case checks whether an effect was recorded.
            switch (_PlayMode)
            {
                case PlayMode.StartEnableStopDisable:
                    if( mVFXObject != null)
                    {
                        // The default only stops emission and leaves the effect object in place;
                        // with killOnDisable set, the effect is killed through VfxManager at once.
                        if(!killOnDisable)
                        {
                            mVFXObject.StopEmitting();
                        }
                        else
                        {
                            VfxManager.Get.KillVfxObject(mVFXObject);
                        }                        
                        // Cleared so the next enable starts a new effect and a second disable does
                        // nothing.
                        mVFXObject = null;
                    }
                    break;
                case PlayMode.OnDisableOneTime:
                    if( this.gameObject != null)
                    {
                        Vector3 vec = this.transform.position;
                        vec += vec3Offset;
                        // Played in world space with no flags, so the effect is not attached to
                        // this object while it is being disabled; its SortProxy is only reset and
                        // is not given the configured sort object.
                        VfxObject vo = VfxManager.Get.PlayInWorld(mPrefab_VFX, VfxManager.Flags.None, vec);
                        SortProxy sp = vo.Vfx.GetComponentInChildren<SortProxy>();
                        if( sp != null)
                        {
                            sp.updateTarget(null);
                        }
                    }
                    break;
            }
        }

        public void PlayNow()
        {
            if( this.gameObject != null && mPrefab_VFX != null)
            {
                VfxObject vo = VfxManager.Get.PlayInWorld(mPrefab_VFX, VfxManager.Flags.None, this.transform.position);
                // Spawns at the raw position without vec3Offset and hands int.MinValue plus the
                // serialized sort object and priority to VfxHelper.SetSortProxy.
                VfxHelper.SetSortProxy(vo, int.MinValue, _SortProxy_gameObject, _SortProxy_priority);
            }            
        }

        public void PlayNow(GameObject go_SortProxy, int nSortPriority)
        {
            // A null sort object falls back to the parameterless overload, which uses the
            // serialized sort settings instead.
            if( go_SortProxy == null)
            {
                PlayNow();
                return;
            }
            if (this.gameObject != null && mPrefab_VFX != null)
            {
                VfxObject vo = VfxManager.Get.PlayInWorld(mPrefab_VFX, VfxManager.Flags.None, this.transform.position);
                VfxHelper.SetSortProxy(vo, int.MinValue, go_SortProxy, nSortPriority);
            }
        }
    }
}
