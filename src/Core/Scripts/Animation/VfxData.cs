/*
 * Holds the settings for a 3D effect started from an animation event, read by
 * VfxAttachmentPlayer.VfxAttachment.
 */
using UnityEngine;

namespace quaveLia
{
	public class VfxData : MonoBehaviour
	{
		public class RawData
		{
			public bool inheritPosition;
			public bool inheritBoneRotation;
			public bool inheritWorldRotation;
			public bool updateRotation;
			public bool playOnce;
			public Vector3 offset;
			public string boneName;
			public GameObject vfx;
		}

		public bool inheritPosition;
		public bool inheritRotation;
		public bool inheritWorldRotation;
		public bool updateRotation;
		public bool playOnce;
		public Vector3 offset;
		public string boneName;
		public GameObject vfx;

		/// <summary>
		/// Copies every field from data, and returns true if at least one differed. Once a
		/// difference is found, the || skips the remaining comparisons but the assignments still
		/// run. RawData.inheritBoneRotation lands in inheritRotation. For example, if only the
		/// offset changes, the result is true and all fields still match data afterwards.
		/// </summary>
		public bool AssignNewSettings(RawData data)
		{
			bool rebuildAnim = false;
			rebuildAnim = rebuildAnim || inheritPosition != data.inheritPosition;
			inheritPosition = data.inheritPosition;
			rebuildAnim = rebuildAnim || inheritRotation != data.inheritBoneRotation;
			inheritRotation = data.inheritBoneRotation;
			rebuildAnim = rebuildAnim || inheritWorldRotation != data.inheritWorldRotation;
			inheritWorldRotation = data.inheritWorldRotation;
			rebuildAnim = rebuildAnim || updateRotation != data.updateRotation;
			updateRotation = data.updateRotation;
			rebuildAnim = rebuildAnim || playOnce != data.playOnce;
			playOnce = data.playOnce;
			rebuildAnim = rebuildAnim || offset != data.offset;
			offset = data.offset;
			rebuildAnim = rebuildAnim || vfx != data.vfx;
			vfx = data.vfx;
			rebuildAnim = rebuildAnim || boneName != data.boneName;
			boneName = data.boneName;
			return rebuildAnim;
		}
	}
}
