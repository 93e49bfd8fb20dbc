/*
 * Handles animation events whose object parameter carries a VfxData2D or VfxData component. Each
 * handler turns that component's booleans into VfxManager flags and asks VfxManager to play the
 * effect on this transform, or on a named child for the 3D case. A missing object or missing data
 * component logs a warning, and a null event does nothing.
 */
using UnityEngine;

namespace quaveLia
{
	public class VfxAttachmentPlayer : MonoBehaviour
	{
		[Tooltip("Use this to force the vfx and all sub emitters to the same layer as the parent.")]
		[SerializeField]
		bool m_setToParentLayer;

		public void VfxAttachment2D(AnimationEvent animEvent)
		{
			if(animEvent != null)
			{
				if(animEvent.objectReferenceParameter != null)
				{
					GameObject rawGO = (animEvent.objectReferenceParameter as GameObject);
					VfxData2D data = rawGO.GetComponent<VfxData2D>();
					if(data != null)
					{
						// Flags are OR-ed together, so inheritPosition and playOnce both true give
						// InheritParentPosition | PlayWhileInAnimationState.
						VfxManager.Flags flag = VfxManager.Flags.None;
						if(data.inheritPosition) flag |= VfxManager.Flags.InheritParentPosition;
						if(data.inheritRotation) flag |= VfxManager.Flags.InheritParentRotation;
						if(data.playOnce) flag |= VfxManager.Flags.PlayWhileInAnimationState;

						VfxManager.Get.Play(data.vfx, transform, flag, data.frameOffsets.ToArray(), data.spawnOffset, true, m_setToParentLayer);
					}
					else
					{
						Debug.LogWarning("couldn't find VfxData");
					}
				}
				else
				{
					Debug.LogWarning("<color=red>VfxPlayer error:</color> Animation event has no vfx object.");
				}
			}
		}

		public void VfxAttachment(AnimationEvent animEvent)
		{
			// Unlike the 2D handler, this one does nothing outside play mode.
			if(Application.isPlaying == false)
			{
				return;
			}
			if(animEvent != null)
			{
				if(animEvent.objectReferenceParameter != null)
				{
					GameObject rawGO = (animEvent.objectReferenceParameter as GameObject);
					VfxData data = rawGO.GetComponent<VfxData>();
					if(data != null)
					{
						VfxManager.Flags flag = VfxManager.Flags.None;
						if(data.inheritPosition) flag |= VfxManager.Flags.InheritParentPosition;
						// Parent rotation wins when set. Otherwise the animator root rotation is
						// used, unless world rotation is asked for, in which case no rotation flag
						// is added.
						if(data.inheritRotation)
						{
							flag |= VfxManager.Flags.InheritParentRotation;
						}
						else if(!data.inheritWorldRotation)
						{
							flag |= VfxManager.Flags.InheritAnimatorRootRotation;
						}
						if(data.updateRotation) flag |= VfxManager.Flags.UpdateRotation;
						if(data.playOnce) flag |= VfxManager.Flags.PlayWhileInAnimationState;

						Transform relativeParent = transform;
						// An empty bone name keeps this transform. A name that transform.Find
						// can't resolve logs a warning and plays on this transform instead.
						if(data.boneName != string.Empty)
						{
							Transform bone = transform.Find(data.boneName);
							if(bone != null)
							{
								relativeParent = bone;
							}
							else
							{
								Debug.LogWarning("<color=red>VfxPlayer error:</color> Bone not found: " + data.boneName, rawGO);
							}
						}

						// Passes this object's Animator, which is null when the object has none.
						VfxManager.Get.Play(data.vfx, relativeParent, flag, data.offset, true, this.GetComponent<Animator>());
					}
					else
					{
						Debug.LogWarning("couldn't find VfxData");
					}
				}
				else
				{
					Debug.LogWarning("<color=red>VfxPlayer error:</color> Animation event has no vfx object.");
				}
			}
		}
	}
}
