/*
 * Plays pooled particle effects that are either attached to transforms or placed in the world, and
 * moves, winds down and recycles them each LateUpdate. The Play methods take an instance from a
 * pool keyed by prefab name and wrap it in a VfxObject. They pass it to GetObjectToPlay, which may
 * reject a duplicate, restores the prefab's looping and emission, and registers it under its
 * parent transform in a static dictionary. LateUpdate walks that dictionary and returns finished
 * effects to their pools. It makes followers track their parent's position and rotation, with 2D
 * attachments using animation-time keyed offsets. It also turns off looping and emission when a
 * fire-and-forget parent goes inactive or a state-bound effect's animation state changes.
 * VfxManager.Get creates the singleton on first use and keeps it across scene loads, and each
 * scene load returns the registered effects to their pools.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace quaveLia
{
    /// <summary>
    /// A position offset keyed by a point in the parent's animation, as a normalized time where 0
    /// to 1 covers one play of the state; LateUpdate blends between the two nearest keys.
    /// Serializable so arrays of it can be edited in the inspector.
    /// </summary>
    [Serializable]
    public class VfxFrameOffset : IEquatable<VfxFrameOffset>
    {
        public float normalizedTime;
        public Vector3 offset;
        public VfxFrameOffset(float normalizedTime,Vector3 offset)
        {
            this.normalizedTime = normalizedTime;
            this.offset = offset;
        }
        /// <summary>
        /// Equality looks at offset only, so two keys at different times with the same offset
        /// compare equal.
        /// </summary>
        public bool Equals(VfxFrameOffset other)
        {
            return offset == other.offset;
        }
    }

    public class VfxManager : MonoBehaviour
    {
        /// <summary>
        /// Bits combine. LateUpdate clears FireAndForget and PlayWhileInAnimationState from an
        /// object once it has wound that object down, so each wind-down runs once.
        /// </summary>
        [Flags]
		public enum Flags
		{
            None                        = 0,

            // Kill vfx when being played once
            FireAndForget               = 1 << 0,

            // Will only keep playing while parent is in animation state
            PlayWhileInAnimationState   = 1 << 1,    

            // Never kill this, gets destroyed when parent gets destroyed
            NoAutoKill                  = 1 << 2,

            // Position changes with parent

            InheritParentPosition       = 1 << 3,

            // Rotation changes with parent

            InheritParentRotation       = 1 << 4,

            // Rotation changes with parent animator root

            InheritAnimatorRootRotation = 1 << 5,

            // Should update rotation at all

            UpdateRotation              = 1 << 6
        }

        /// <summary>
        /// Scratch list for LateUpdate holding the object found finished for the current entry; it
        /// is emptied after each object is handled.
        /// </summary>
        private List<VfxObject> m_returnToPoolList = new List<VfxObject>();
        /// <summary>
        /// Keys whose lists emptied. They are removed after the dictionary walk in LateUpdate,
        /// because removing from a Dictionary inside its foreach throws. KillAllObjects also queues
        /// keys here.
        /// </summary>
        private List<Transform> m_removeList = new List<Transform>();

        /// <summary>
        /// Live effects grouped by the transform they follow. Static, so it is shared by every
        /// VfxManager and by the static Reset.
        /// </summary>
        static Dictionary<Transform, List<VfxObject>> m_dictionary = new Dictionary<Transform, List<VfxObject>>();
        /// <summary>
        /// Pools keyed by prefab name; prefabs with the same name share one pool, built for
        /// whichever of them was seen first.
        /// </summary>
        private Dictionary<string, GameObjectPool> m_pools = new Dictionary<string, GameObjectPool>();

        private static VfxManager m_instance;

        /// <summary>
        /// Lazily creates the manager on a new GameObject kept across scene loads. Awake runs
        /// inside AddComponent, before m_instance is assigned, so this manager passes its own
        /// duplicate check and subscribes to sceneLoaded.
        /// </summary>
        public static VfxManager Get
        { 
            get
            {
                if (m_instance == null)
                {
                    m_instance = new GameObject("VfxManager").AddComponent<VfxManager>();
                    DontDestroyOnLoad(m_instance);
                }

                return m_instance;
            }
        }

        /// <summary>
        /// Returns a copy of the list, so callers can't change the registration; returns null, not
        /// an empty array, when the transform has nothing registered.
        /// </summary>
        public VfxObject[] GetVfxObjectsForTransform(Transform parentTransform)
        {
            if (m_dictionary.ContainsKey(parentTransform))
                return m_dictionary[parentTransform].ToArray();
            return null;
        }

        /// <summary>
        /// Registers a freshly taken instance or rejects it. With PlayWhileInAnimationState, an
        /// effect already on the same parent whose instance has the same name blocks a second one;
        /// the rejected instance goes back to its pool and null is returned. A parent seen for the
        /// first time gets an empty list, so the Add further down finds its key.
        /// </summary>
        private VfxObject GetObjectToPlay(VfxObject tempObj,GameObject vfxPrefab,bool playOnAwake)
        {
            bool shouldPlay = true;
            if (m_dictionary.ContainsKey(tempObj.m_parent))
            {
                if(IsPlayWhileInAnimationState(tempObj.m_flags))
                {
                    var vfxObjs = m_dictionary[tempObj.m_parent];
                    for(int i = 0;i < vfxObjs.Count;i++)
                    { 
                        if (vfxObjs[i].Vfx.name == tempObj.Vfx.name)
                        {
                            shouldPlay = false;
                            break;
                        }
                    }
                }
            }
            else
            {
                m_dictionary.Add(tempObj.m_parent,new List<VfxObject>());
            }

            if (shouldPlay)
            {
                // Copy particle settings from prefab to instance

                List<ParticleSystem> instanceParticleSystems = new List<ParticleSystem>(tempObj.Vfx.GetComponentsInChildren<ParticleSystem>());
                // LateUpdate turns looping and emission off while winding an effect down, and
                // pooled instances keep that state, so both are reset from the prefab before
                // reuse. Systems match by name, with or without the (Clone) suffix Instantiate
                // adds, and each matched instance system is removed from the list so it matches at
                // most once.
                foreach (var prefabParticleSystem in vfxPrefab.GetComponentsInChildren<ParticleSystem>())
                {
                    // Find particle system on instance with same name

                    for (int i = 0; i < instanceParticleSystems.Count; i++)
                    {
                        var instancedParticleSystem = instanceParticleSystems[i];
                        if (prefabParticleSystem.name == instancedParticleSystem.name ||
                            (prefabParticleSystem.name + "(Clone)") == instancedParticleSystem.name)
                        {
                            SetMainModuleLooping(ref instancedParticleSystem, prefabParticleSystem.main.loop);

                            ParticleSystem.EmissionModule emmisionModule = instancedParticleSystem.emission;
                            emmisionModule.enabled = prefabParticleSystem.emission.enabled;

                            instanceParticleSystems.Remove(instancedParticleSystem);
                            break;
                        }
                    }
                }

                // Registered before activation, so LateUpdate handles it from its next run.
                m_dictionary[tempObj.m_parent].Add(tempObj);

                // With playOnAwake false the instance is registered but left inactive, and its
                // systems were already stopped when Vfx was set.
                tempObj.Vfx.SetActive(playOnAwake);

                // Only the first particle system found is played and, for 2D attachments, turned;
                // Play without arguments also plays its children.
                var particle = tempObj.Vfx.GetComponentInChildren<ParticleSystem>();
                if (particle != null)
                {
                    if (playOnAwake)
                    {
                        particle.Play();
                    }
                    if (tempObj.m_is2dAttachment)
                    {
                        // A 2D attachment faces right when the parent's x scale is not negative
                        // and its yaw is within 0.1 degrees above zero. eulerAngles reports 0 to
                        // 360, so a yaw of 359.95 counts as turned. Any other case, such as a
                        // parent with x scale -1, rotates the system 180 degrees about Y.
                        if (tempObj.m_parent.localScale.x >= 0.0f)
                        {
                            if (Mathf.Abs(tempObj.m_parent.rotation.eulerAngles.y) <= 0.1f)
                            {
                                particle.transform.localRotation = Quaternion.identity;
                                return tempObj;
                            }
                        }

                        particle.transform.localRotation = Quaternion.AngleAxis(180, Vector3.up);
                    }
                }

                return tempObj;
            }
            tempObj.Vfx.GetComponentInChildren<PooledGameObject>().ReturnToPool();
            return null;
        }

        /// <summary>
        /// Plays an effect as a 2D attachment to parentTransform, following keyed offsets along the
        /// parent's animation. The Animator is read from the parent itself, and frameOffsets is
        /// copied into a new list, so a null array throws. spawnOffset only sets the first
        /// position; afterwards LateUpdate places 2D attachments from the keyed offsets.
        /// </summary>
        public VfxObject Play(GameObject vfxPrefab,Transform parentTransform,Flags flags,VfxFrameOffset[] frameOffsets,Vector3 spawnOffset, bool playOnAwake = true, bool forceTopParentLayer = false)
        {
            var instance = GetVfxObjectInstance(vfxPrefab);
            instance.transform.position = parentTransform.localToWorldMatrix.MultiplyPoint(spawnOffset);
            if (instance != null)
            {
                var vfxObject = new VfxObject();
                vfxObject.Vfx = instance;
                vfxObject.m_flags = flags;
                vfxObject.m_parent = parentTransform;
                vfxObject.m_anim = parentTransform.GetComponent<Animator>();
                vfxObject.m_frameOffsets = new List<VfxFrameOffset>(frameOffsets);
                vfxObject.m_is2dAttachment = true;
                vfxObject.m_offset = spawnOffset;

                // Records the current or incoming animation state now, so AnimStateChanged can
                // later tell when that state is left.
                if (IsPlayWhileInAnimationState(flags))
                {
                    vfxObject.SetAnimationInfo(parentTransform);
                }

                var obj = GetObjectToPlay(vfxObject, vfxPrefab, playOnAwake);

                // parentTransform is tested with Unity's bool conversion, which is false for a
                // destroyed transform as well as for null.
                if (obj != null && forceTopParentLayer && parentTransform)
                {
                    SetToParentLayer(obj.Vfx, parentTransform.gameObject);
                }

                return obj;
            }
            return null;
        }

        /// <summary>
        /// Plays an effect attached to parentTransform in 3D. LateUpdate places it at
        /// positionOffset in the parent's local space, so the offset follows the parent's rotation
        /// and scale.
        /// </summary>
        public VfxObject Play(GameObject vfxPrefab, Transform parentTransform, Flags flags = Flags.None,Vector3 positionOffset = new Vector3(),bool playOnAwake = true, Animator parentAnimator = null, bool forceTopParentLayer = false)
        {
            // Rotation is chosen in this order: the parent's rotation if InheritParentRotation is
            // set, else the animator root's if InheritAnimatorRootRotation is set and
            // parentAnimator is given, else the prefab's own. For example,
            // InheritAnimatorRootRotation with parentAnimator null falls through to the prefab
            // rotation.
            Quaternion rotation = IsInheritParentRotation(flags) ? parentTransform.rotation :
                (IsInheritAnimatorRootRotation(flags) && parentAnimator != null ? parentAnimator.transform.rotation : vfxPrefab.transform.rotation);
            var instance = GetVfxObjectInstance(vfxPrefab);
            instance.transform.position = parentTransform.localToWorldMatrix.MultiplyPoint(positionOffset);
            instance.transform.rotation = rotation;
            
            if (instance != null)
            {
                var vfxObject = new VfxObject();
                vfxObject.Vfx = instance;
                vfxObject.m_flags = flags;
                vfxObject.m_parent = parentTransform;
                vfxObject.m_offset = positionOffset;
                vfxObject.m_anim = parentAnimator;
                // Not a 2D attachment and has no frame offsets, so LateUpdate positions it from
                // m_offset through the parent's matrix.
                vfxObject.m_is2dAttachment = false;

                var obj = GetObjectToPlay(vfxObject,vfxPrefab,playOnAwake);

                if (obj != null && forceTopParentLayer && parentTransform)
                {
                    SetToParentLayer(obj.Vfx, parentTransform.gameObject);
                }

                return obj;
            }
            return null;
        }

        // shape: the vfx sorts with this object at sortPriority (without one, a non-zero sortPriority forces its sort); raiseSort puts it in front
        public VfxObject PlayInWorld(GameObject vfxPrefab,Flags flags = Flags.None, Vector3 position = new Vector3(), bool playOnAwake = true, Component shape = null, int sortPriority = 0, bool raiseSort = false)
        {
            // The effect is its own parent: the dictionary key is the instance's transform and the
            // offset is zero, so following the parent keeps it where it was put. Its entry goes
            // away when the effect finishes.
            var instance = GetVfxObjectInstance(vfxPrefab);
            if (instance != null)
            {
                instance.transform.position = position;

                var vfxObject = new VfxObject();
                vfxObject.Vfx = instance;
                vfxObject.m_flags = flags; 
                vfxObject.m_parent = instance.transform;
                vfxObject.m_anim = null;
                vfxObject.m_frameOffsets = null;
                vfxObject.m_is2dAttachment = true;
                vfxObject.m_offset = Vector3.zero;

                var obj = GetObjectToPlay(vfxObject, vfxPrefab, playOnAwake);
                // Proxies change only when one of the three sort options is set; otherwise they
                // keep the prefab's values. With shape null and sortPriority 5, there is no sort
                // object, the priority is 5 and the sort is forced at 5. With raiseSort and
                // priority 0, the sort priority becomes 1 and the forced priority short.MaxValue,
                // 32767.
                if (obj != null && (shape != null || sortPriority != 0 || raiseSort))
                {
                    foreach (var proxy in obj.Vfx.GetComponentsInChildren<RalleLio.SortProxy>())
                    {
                        proxy.sortWithObj = shape != null ? shape.gameObject : null;
                        proxy.sortWithPriority = raiseSort ? Mathf.Max(sortPriority, 1) : sortPriority;
                        proxy.forceSort = shape == null;
                        proxy.forceSortPriority = raiseSort ? short.MaxValue : sortPriority;
                    }
                }
                return obj;
            }


            return null;
        }

        /// <summary>
        /// Keeps the two keys nearest to normalizedTime, with each key's time shifted by
        /// normalizedTimeOffset. It is called once for each shift of -1, 0 and 1, so keys near the
        /// far end of the loop also compete. A new nearest pushes the old nearest to second place,
        /// and strict comparisons keep the earlier of two equal candidates. Example: with keys at
        /// 0.1 and 0.9 and time 0.05, the nearest is 0.1 at distance 0.05 and the second is 0.9
        /// shifted to -0.1 at distance 0.15.
        /// </summary>
        private void UpdateClosest(List<VfxFrameOffset> offsets, float normalizedTime,
            ref VfxFrameOffset closestOffset, ref VfxFrameOffset secondClosestOffset,
            ref float closestDistance, ref float secondClosestDistance,
            ref float closestNormalizedTime, ref float secondClosestNormalizedTime,
            float normalizedTimeOffset)
        {
            for (int i = 0; i < offsets.Count; i++)
            {
                var o = offsets[i];
                float distance = Mathf.Abs(normalizedTime - (o.normalizedTime + normalizedTimeOffset));
                if (distance < closestDistance)
                {
                    secondClosestOffset = closestOffset;
                    secondClosestDistance = closestDistance;
                    secondClosestNormalizedTime = closestNormalizedTime;
                    closestOffset = o;
                    closestDistance = distance;
                    closestNormalizedTime = o.normalizedTime + normalizedTimeOffset;
                }
                else if (distance < secondClosestDistance)
                {
                    secondClosestOffset = o;
                    secondClosestDistance = distance;
                    secondClosestNormalizedTime = o.normalizedTime + normalizedTimeOffset;
                }
            }
        }

        /// <summary>
        /// Runs after animation each frame, so effects follow this frame's pose. Each registered
        /// effect is returned when finished; otherwise it follows its parent and is wound down when
        /// its trigger fires. Keys whose lists emptied are removed after the walk.
        /// </summary>
        public void LateUpdate()
        {
            foreach (var elem in m_dictionary)
            {
                for (int i = 0;i < elem.Value.Count;i++)
                {
                    var obj = elem.Value[i];

                    bool isDone = true;
                    // Unity's == is also true for a destroyed instance, which can't be queried, so
                    // it goes straight to removal.
                    if (obj.Vfx == null)
                    {
                        m_returnToPoolList.Add(obj);
                        goto returnToPool;
                    }

                    // The effect is done only if no system is alive. Children are excluded from
                    // each check because GetComponentsInChildren already lists them, and an
                    // instance with no systems counts as done.
                    var properPS = obj.Vfx.GetComponentsInChildren<ParticleSystem>();
                    for (int j = 0; j < properPS.Length; j++)
                    {
                        var ps = properPS[j];
                        isDone = !ps.IsAlive(withChildren: false);
                        if (!isDone)
                        {
                            break;
                        }
                    }

                    // Paused and NoAutoKill effects stay registered even when done.
                    if (isDone && !obj.m_isPaused && !IsNoAutoKill( obj.m_flags))
                    {
                        m_returnToPoolList.Add(obj);
                    }
                    else if (obj.m_parent != null)
                    {
                        if (IsInheritParentPosition( obj.m_flags))
                        {
                            // m_is2dAttachment means offset is height from ground, * -1 if enemy point left
                            if (obj.m_is2dAttachment)
                            {
                                Vector3 offsetToUse = Vector3.zero;

                                if (obj.m_frameOffsets != null)
                                {
                                    // A single key is used as is; with no keys, offsetToUse stays
                                    // zero.
                                    if (obj.m_frameOffsets.Count == 1)
                                        offsetToUse = obj.m_frameOffsets[0].offset;
                                    else if (obj.m_frameOffsets.Count > 1)
                                    {
                                        VfxFrameOffset closestOffset = null;
                                        VfxFrameOffset secondClosestOffset = null;
                                        float closestDistance = float.MaxValue;
                                        float secondClosestDistance = float.MaxValue;

                                        // Requires m_anim, which the first Play overload takes
                                        // from the parent's Animator.
                                        float targetNormalizedTime = obj.m_anim.GetCurrentAnimatorStateInfo(obj.m_activeAnimLayer).normalizedTime;
                                        float closestNormalizedTime = -1.0f;
                                        float secondClosestNormalizedTime = -1.0f;
                                        // fix for offset values on transition from one instance.
                                        for (int normalizedTimeOffset = -1; normalizedTimeOffset < 2; normalizedTimeOffset++)
                                        {
                                            UpdateClosest(obj.m_frameOffsets, targetNormalizedTime, ref closestOffset, ref secondClosestOffset, ref closestDistance, ref secondClosestDistance, ref closestNormalizedTime, ref secondClosestNormalizedTime, normalizedTimeOffset);
                                        }

                                        // Blends between the two keys in time order. Continuing
                                        // the UpdateClosest example at time 0.05, the second key
                                        // (-0.1) is earlier than the nearest (0.1), so alpha is
                                        // InverseLerp(-0.1, 0.1, 0.05) = 0.75, three quarters of
                                        // the way from the 0.9 key's offset to the 0.1 key's.
                                        // InverseLerp clamps to 0..1 and gives 0 when both times
                                        // are equal.
                                        if (secondClosestNormalizedTime > closestNormalizedTime)
                                        {
                                            float alpha = Mathf.InverseLerp(closestNormalizedTime, secondClosestNormalizedTime, targetNormalizedTime);
                                            offsetToUse = Vector3.Lerp(closestOffset.offset, secondClosestOffset.offset, alpha);
                                        }
                                        else
                                        {
                                            float alpha = Mathf.InverseLerp(secondClosestNormalizedTime, closestNormalizedTime, targetNormalizedTime);
                                            offsetToUse = Vector3.Lerp(secondClosestOffset.offset, closestOffset.offset, alpha);
                                        }
                                    }
                                }

                                // Facing left (a negative x scale, or a yaw not within 0.1 above
                                // zero) turns the first particle system 180 degrees and mirrors
                                // the x offset, so (0.5, 1, 0) becomes (-0.5, 1, 0).
                                if (IsInheritParentRotation(obj.m_flags))
                                {
                                    if (obj.m_parent.localScale.x >= 0.0f && Mathf.Abs(obj.m_parent.rotation.eulerAngles.y) <= 0.1f)
                                    {
                                        obj.Vfx.GetComponentInChildren<ParticleSystem>().transform.localRotation = Quaternion.identity;
                                    }
                                    else
                                    {
                                        obj.Vfx.GetComponentInChildren<ParticleSystem>().transform.localRotation = Quaternion.AngleAxis(180, Vector3.up);
                                        offsetToUse.x *= -1;
                                    }
                                }

                                // 2D offsets are added in world units and are not affected by the
                                // parent's scale or rotation, apart from the mirroring above.
                                obj.Vfx.transform.position = obj.m_parent.transform.position + offsetToUse;
                            }
                            else
                            {
                                // For 3D attachments the offset is in the parent's local space, so
                                // it scales and rotates with the parent.
                                obj.Vfx.transform.position = obj.m_parent.localToWorldMatrix.MultiplyPoint(obj.m_offset);
                            }

                            if (IsUpdateRotation( obj.m_flags))
                            {
                                // Without either inherit flag, the current rotation is kept.
                                obj.Vfx.transform.rotation = IsInheritParentRotation ( obj.m_flags) ? obj.m_parent.rotation : 
                                    (IsInheritAnimatorRootRotation ( obj.m_flags) ? obj.m_anim.transform.rotation : obj.Vfx.transform.rotation);
                            }
                        }
                        else if (!IsFireAndForget( obj.m_flags) && !IsNoAutoKill( obj.m_flags) && !IsPlayWhileInAnimationState( obj.m_flags))
                        {
                            // Plain attached effects that don't follow position lose looping, so
                            // they end after the current cycle and are collected as done.
                            for (int j = 0; j < properPS.Length; j++)
                            {
                                SetMainModuleLooping(ref properPS[j], false);
                            }
                        }

                        if (IsFireAndForget( obj.m_flags))
                        {
                            // When the parent is gone or inactive, emission and looping stop so
                            // live particles die out and the effect is collected. Clearing the
                            // flag makes this run only once.
                            if (obj.m_parent == null || !obj.m_parent.gameObject.activeInHierarchy)
                            {
                                for (int j = 0; j < properPS.Length; j++)
                                {
                                    var ps = properPS[j];
                                    ParticleSystem.EmissionModule em = ps.emission;
                                    em.enabled = false;
                                    SetMainModuleLooping(ref ps, false);
                                }

                                obj.m_flags &= ~Flags.FireAndForget;
                            }
                        }

                        if (IsPlayWhileInAnimationState( obj.m_flags))
                        {
                            // The same wind-down runs when the parent leaves, or when the animator
                            // leaves the state recorded by SetAnimationInfo.
                            if (obj.m_parent == null || !obj.m_parent.gameObject.activeInHierarchy || obj.AnimStateChanged() )
                            {
                                for (int j = 0; j < properPS.Length; j++)
                                {
                                    ParticleSystem.EmissionModule em = properPS[j].emission;
                                    em.enabled = false;
                                    SetMainModuleLooping(ref properPS[j], false);
                                }

                                obj.m_flags &=  ~Flags.PlayWhileInAnimationState;
                            }
                        }
                    }

                    // Handles the object queued for this entry, if any. The object is taken out of
                    // the current key's list and its instance returned to the pool if one remains.
                    // A key left with an empty list is queued for removal after the walk.
                    returnToPool:
                    for (int k = 0; k < m_returnToPoolList.Count; k++)
                    {
                        var transform = elem.Key;
                        if (!m_dictionary.ContainsKey(transform))
                        {
                            m_returnToPoolList[k] = null;
                            continue;
                        }
                        m_dictionary[transform].Remove(m_returnToPoolList[k]);
                        if (m_returnToPoolList[k].Vfx != null)
                        {
                            PooledGameObject pooledObj = m_returnToPoolList[k].Vfx.GetComponent<PooledGameObject>();
                            if (pooledObj)
                            {
                                pooledObj.ReturnToPool();
                            }
                        }
                        if (m_dictionary[transform].Count <= 0)
                        {
                            m_removeList.Add(transform);
                        }
                    }

                    m_returnToPoolList.Clear();
                }
            }

            // Keys are removed only here, once the foreach over m_dictionary has ended.
            for (int i = 0; i < m_removeList.Count; i++)
            {
                if (m_dictionary.ContainsKey(m_removeList[i]))
                {
                    m_dictionary.Remove(m_removeList[i]);
                }
            }

            m_removeList.Clear();
        }

        /// <summary>
        /// Finds del_obj by reference in every list, returns its instance to the pool and drops it
        /// from the list. Keys whose lists empty are collected and removed after the walk, since
        /// the dictionary can't change inside its foreach.
        /// </summary>
        public void KillVfxObject(VfxObject del_obj)
        {
            List<Transform> del_trans = new List<Transform>();
            foreach (var elem in m_dictionary)
            {
                for (int i = 0; i < elem.Value.Count; ++i)
                {
                    VfxObject cur_obj = elem.Value[i];
                    Transform cur_trans = elem.Key;
                    if (del_obj == cur_obj)
                    {
                        m_dictionary[cur_trans].Remove(cur_obj);
                        cur_obj.Vfx.GetComponent<PooledGameObject>().ReturnToPool();
                    }
                    if (m_dictionary[cur_trans].Count <= 0)
                    {
                        del_trans.Add(cur_trans);
                    }
                }
            }
            for (int i = 0; i < del_trans.Count; ++i)
            {
                m_dictionary.Remove(del_trans[i]);
            }
        }

        /// <summary>
        /// Returns every registered effect that has a live instance to its pool. Each list is
        /// walked backwards so removals don't skip items. Emptied keys are only queued in
        /// m_removeList, and LateUpdate removes them at the end of its next run.
        /// </summary>
        public void KillAllObjects()
        {
            foreach (var elem in m_dictionary)
            {
                for (int i = elem.Value.Count - 1; i >= 0; --i)
                {
                    VfxObject cur_obj = elem.Value[i];
                    Transform cur_trans = elem.Key;
                    m_dictionary[cur_trans].Remove(cur_obj);
                    if (cur_obj != null && cur_obj.Vfx != null)
                    {
                        cur_obj.Vfx.GetComponent<PooledGameObject>().ReturnToPool();
                    }

                    if (m_dictionary[cur_trans].Count <= 0)
                    {
                        m_removeList.Add(cur_trans);
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribes from scene loads and empties the shared registry. It frees the singleton
        /// slot only if that slot holds this manager, so Get builds a new manager on next use.
        /// </summary>
        public void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;

            foreach(var elem in m_dictionary)
            {
                var transform = elem.Key;
                m_dictionary[transform].Clear();
            }

            m_dictionary.Clear();

            if (m_instance == this)
                m_instance = null;
        }

        /// <summary>
        /// Static: when a manager exists, drops every effect whose parent transform has been
        /// destroyed (Unity null) and returns its instance to the pool. Keys left empty are removed
        /// after the walk.
        /// </summary>
        public static void Reset()
        {
            if (m_instance != null)
            {
                List<VfxObject> destroyObjects = new List<VfxObject>();
                List<Transform> destroyObjKeys = new List<Transform>();
                foreach (var elem in m_dictionary)
                {
                    var transform = elem.Key;
                    for (int i = 0; i < elem.Value.Count; i++)
                    {
                        VfxObject objToCheck = elem.Value[i];
                        if (objToCheck.m_parent == null)
                            destroyObjects.Add(objToCheck);
                    }
                    for (int i = 0; i < destroyObjects.Count; ++i)
                    {
                        VfxObject objToKill = destroyObjects[i];
                        m_dictionary[transform].Remove(objToKill);
                        objToKill.Vfx.GetComponent<PooledGameObject>().ReturnToPool();
                        if (m_dictionary[transform].Count <= 0)
                        {
                            destroyObjKeys.Add(transform);
                        }
                    }
                    destroyObjects.Clear();
                }
                for (int i = 0; i < destroyObjKeys.Count; ++i)
                {
                    m_dictionary.Remove(destroyObjKeys[i]);
                }
                destroyObjKeys.Clear();
            }

        }

        /// <summary>
        /// MainModule is a struct that writes straight through to the particle system, so setting
        /// loop on the local copy takes effect.
        /// </summary>
        private void SetMainModuleLooping(ref ParticleSystem particleSystem, bool loop)
        {
            ParticleSystem.MainModule mainModule = particleSystem.main;
            mainModule.loop = loop;
        }

        /// <summary>
        /// Takes an instance from the prefab's pool, creating that pool on first use.
        /// </summary>
        private GameObject GetVfxObjectInstance(GameObject prefab)
        {
            GameObject instance = FindGameObjectPool(prefab).TakeObject();
            return instance;
        }

        /// <summary>
        /// Pools live as children of the manager, so they survive scene loads along with it.
        /// </summary>
        private GameObjectPool FindGameObjectPool(GameObject gameObj)
        {
            if (m_pools.ContainsKey(gameObj.name))
                return m_pools[gameObj.name];

            GameObject poolObj = new GameObject(gameObj.name + " Pool");
            poolObj.transform.parent = transform;
            GameObjectPool poolScript = poolObj.AddComponent<GameObjectPool>();
            poolScript.m_prefab = gameObj;
            m_pools[gameObj.name] = poolScript;

            return poolScript;
        }       

        /// <summary>
        /// Recursive: obj takes parent's layer, then each child takes obj's, so the whole hierarchy
        /// ends up on parent's layer. Null arguments do nothing.
        /// </summary>
        void SetToParentLayer(GameObject obj, GameObject parent)
        {
            if(obj == null || parent == null)
            {
                return;
            }

            obj.layer = parent.layer;

            for (int i = 0; i < obj.transform.childCount; ++i)
            {
                SetToParentLayer(obj.transform.GetChild(i).gameObject, obj);
            }
        }

        /// <summary>
        /// Each helper tests a single flag bit; other bits set in f don't affect the result.
        /// </summary>
        private bool IsInheritParentPosition(Flags f){return (f & Flags.InheritParentPosition) != 0;}
        private bool IsPlayWhileInAnimationState(Flags f) { return (f & Flags.PlayWhileInAnimationState) != 0; }
        private bool IsFireAndForget(Flags f) { return (f & Flags.FireAndForget) != 0; }
        private bool IsNoAutoKill(Flags f) { return (f & Flags.NoAutoKill) != 0; }
        private bool IsInheritParentRotation(Flags f){return (f & Flags.InheritParentRotation) != 0;}
        private bool IsInheritAnimatorRootRotation(Flags f){return (f & Flags.InheritAnimatorRootRotation) != 0;}
        private bool IsUpdateRotation(Flags f){return (f & Flags.UpdateRotation) != 0;}
        /// <summary>
        /// Maps s linearly from a1..a2 to b1..b2, so Remap(5, 0, 10, 100, 200) = 150; when a1
        /// equals a2 it divides by zero.
        /// </summary>
        private float Remap(float s, float a1, float a2, float b1, float b2) { return b1 + (s - a1) * (b2 - b1) / (a2 - a1); }

        #region SceneManager

        /// <summary>
        /// A second manager destroys its own GameObject. The one created by Get passes this check
        /// because its Awake runs before m_instance is assigned.
        /// </summary>
        private void Awake()
        {
            if (m_instance != null)
            {
                Destroy(base.gameObject);
                return;
            }

            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        /// <summary>
        /// Every scene load returns all registered effects to their pools.
        /// </summary>
        protected void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            KillAllObjects();
        }

        #endregion
    }


    /// <summary>
    /// Runtime record of one playing effect: its pooled instance, its flags, the transform and
    /// animator it follows, and its offset data. VfxManager reads and changes it each frame.
    /// </summary>
    public class VfxObject
    {
        #region fields
        public VfxManager.Flags m_flags;
        public Transform m_parent;
        public Animator m_anim;
        /// <summary>
        /// Holds an animator state's fullPathHash, not a name; set by SetAnimationInfo.
        /// </summary>
        public int m_animStateName;
        public Vector3 m_offset;
        /// <summary>
        /// Set by PauseVfx and cleared by UnpauseVfx, Done and StopEmitting. While it is set,
        /// LateUpdate won't return the effect even when it is done.
        /// </summary>
        public bool m_isPaused;
        public string m_name;
        public int m_activeAnimLayer;
        private GameObject m_vfx;
        /// <summary>
        /// Scale last applied by SetScale; it starts at 1, so the first call scales by the full
        /// newScale.
        /// </summary>
        private float m_lastScale = 1.0f;

        /// <summary>
        /// True for 2D attachments, whose offsets come from m_frameOffsets in world units and are
        /// mirrored when the parent faces left.
        /// </summary>
        public bool m_is2dAttachment;
        public List<VfxFrameOffset> m_frameOffsets;

        #endregion

        #region methods

        public VfxObject()
        {
            m_vfx = null;
            m_flags = VfxManager.Flags.None;
            m_parent = null;
            m_anim = null;
            m_animStateName = 0;
            m_offset = Vector3.zero;
            m_isPaused = false;
            m_activeAnimLayer = 0;       
        }

        /// <summary>
        /// Setting an instance also stops its systems and turns off their playOnAwake, so the Play
        /// methods decide when it starts.
        /// </summary>
        public GameObject Vfx
        {
            get { return m_vfx;}
            set { m_vfx = value; DontPlayOnAwake(); }
        }

        /// <summary>
        /// Pauses every system and its children; m_isPaused is set only if there is at least one
        /// system.
        /// </summary>
        public void PauseVfx()
        {
            ParticleSystem[] properPS = m_vfx.GetComponentsInChildren<ParticleSystem>();
            for (int j = 0; j < properPS.Length; j++)
            {
                properPS[j].Pause(true);
                m_isPaused = true;
            }
        }

        /// <summary>
        /// Resumes playback; Play on a paused system continues from where it was rather than
        /// restarting.
        /// </summary>
        public void UnpauseVfx()
        {
            ParticleSystem[] properPS = m_vfx.GetComponentsInChildren<ParticleSystem>();
            for (int j = 0; j < properPS.Length; j++)
            {
                properPS[j].Play(true);
                m_isPaused = false;
            }
        }

        public void SetSortProxy(int overrideSortPriorty = int.MinValue, GameObject gameObjectToSortWith = null, int nSortWithNumber = 0) { VALLARIA.VfxHelper.SetSortProxy(this, overrideSortPriorty, gameObjectToSortWith, nSortWithNumber); }

        /// <summary>
        /// Rescales by the ratio newScale / m_lastScale so repeated calls don't compound. Going
        /// from 1 to 2 multiplies sizes, speeds and live particles' positions and velocities by 2,
        /// and going on to 0.5 multiplies them by 0.25. Repeating the same scale does nothing, and
        /// zero is ignored, since it would wipe sizes and make the next ratio divide by zero.
        /// </summary>
        public void SetScale(float newScale)
        {
            if (newScale == m_lastScale)
                return;

            if (newScale == 0.0f)
                return;

            foreach (ParticleSystem ps in m_vfx.GetComponentsInChildren<ParticleSystem>())
            {
                ParticleSystem.MainModule main = ps.main;
                main.startSizeMultiplier = main.startSizeMultiplier * newScale / m_lastScale;
                main.startSpeedMultiplier = main.startSpeedMultiplier * newScale / m_lastScale;

                // Live particles are rescaled too; their positions scale about the origin of the
                // simulation space.
                var parts = new ParticleSystem.Particle[ps.particleCount];
                int numAlive = ps.GetParticles(parts);
                for (int i = 0; i < numAlive; i++)
                {
                    var part = parts[i];
                    // Scales from each particle's current size rather than its start size.
                    part.startSize = part.GetCurrentSize(ps) * newScale / m_lastScale;
                    part.position = part.position * newScale / m_lastScale;
                    part.velocity = part.velocity * newScale / m_lastScale;
                    parts[i] = part;
                }
                ps.SetParticles(parts, numAlive);
            }

            m_lastScale = newScale;
        }

        /// <summary>
        /// Stops and clears every system so no particle is alive, and LateUpdate returns the effect
        /// on its next run unless NoAutoKill is set.
        /// </summary>
        public void Done()
        {
            ParticleSystem[] properPS = m_vfx.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < properPS.Length; ++i)
            {
                properPS[i].Stop(true);
                properPS[i].Clear(withChildren: true);
            }
            m_isPaused = false;
        }

        /// <summary>
        /// Stops emission but lets live particles finish. It skips a null instance and clears the
        /// pause flag so the effect can be collected once its particles die.
        /// </summary>
        public void StopEmitting()
        {
            if (m_vfx != null)
            {
                ParticleSystem[] properPS = m_vfx.GetComponentsInChildren<ParticleSystem>();
                for (int i = 0; i < properPS.Length; ++i)
                {
                    properPS[i].Stop(true);
                }
            }
            m_isPaused = false;
        }

        /// <summary>
        /// Looks for an animator in trans or its children if none is set. Without one,
        /// PlayWhileInAnimationState becomes FireAndForget, so the effect instead ends when its
        /// parent goes inactive. Otherwise it records the incoming state's hash during a transition
        /// (a non-zero next hash), or else the current state's hash.
        /// </summary>
        public void SetAnimationInfo(Transform trans)
        {
            if (m_anim == null)
                m_anim = trans.GetComponentInChildren<Animator>();
            
            //check if need to auto turn off
            if (m_anim == null)
            {
                m_flags &= ~VfxManager.Flags.PlayWhileInAnimationState;
                m_flags |= VfxManager.Flags.FireAndForget;
                return;
            }

            m_activeAnimLayer = FindCurrentLayerIndex(m_anim);
            int currAnimToUse = m_anim.GetCurrentAnimatorStateInfo(m_activeAnimLayer).fullPathHash;
            int nextAnimToUse = m_anim.GetNextAnimatorStateInfo(m_activeAnimLayer).fullPathHash;
            m_animStateName = nextAnimToUse == 0 ? currAnimToUse : nextAnimToUse;
        }

        /// <summary>
        /// Advances every system by deltaTime without restarting it, then resumes playback.
        /// </summary>
        public void ForceUpdate(float deltaTime)
        {
            ParticleSystem[] properPS = m_vfx.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < properPS.Length; ++i)
            {
                properPS[i].Simulate(deltaTime, true, false);
                properPS[i].Play(true);
            }
        }


        public int FindCurrentLayerIndex(Animator anim)
        {
            int currentLayer = 0;

            return currentLayer;
        }

        /// <summary>
        /// True when the recorded state is neither the current nor the next state, so a transition
        /// into or out of it still counts as unchanged. Returns false when there is no animator.
        /// </summary>
        public bool AnimStateChanged()
        {
            if (m_anim == null)
                return false;

            int currentLayer = FindCurrentLayerIndex(m_anim);
            int newAnimToUse = m_anim.GetCurrentAnimatorStateInfo(m_activeAnimLayer).fullPathHash;
            int nextAnimToUse = m_anim.GetNextAnimatorStateInfo(m_activeAnimLayer).fullPathHash;

            return (currentLayer != m_activeAnimLayer) || ((m_animStateName != newAnimToUse) && m_animStateName != nextAnimToUse);
        }

        /// <summary>
        /// Turns off playOnAwake and stops each system along with its children; does nothing when
        /// there is no instance.
        /// </summary>
        void DontPlayOnAwake()
        {
            if (m_vfx == null)
                return;

            ParticleSystem[] properPS = m_vfx.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < properPS.Length; ++i)
            {
                var main = properPS[i].main;
                main.playOnAwake = false;
                properPS[i].Stop(true);
            }
        }
        #endregion
    }
}
