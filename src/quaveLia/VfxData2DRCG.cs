/*
 * Keeps spawn settings for an effect on a component and copies them in from a plain RawData
 * object, reporting whether any value differed.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace quaveLia
{
	public class VfxData2DRCG : MonoBehaviour
	{
		/// <summary>
		/// Has the same fields as the component, so settings can be built or passed around without
		/// a MonoBehaviour.
		/// </summary>
		public class RawData
		{
			public GameObject vfx;

			public int sortWithPriority;

			public bool playOnce = true;

			public bool inheritPosition = true;

			public bool inheritRotation = true;

			public Vector3 spawnOffset = Vector3.zero;

			public List<VfxFrameOffset> frameOffsets = new List<VfxFrameOffset>();
		}

		public GameObject vfx;

		public int sortWithPriority;

		public bool playOnce = true;

		public bool inheritPosition = true;

		public bool inheritRotation = true;

		public Vector3 spawnOffset = Vector3.zero;

		public List<VfxFrameOffset> frameOffsets = new List<VfxFrameOffset> ();

		public bool AssignNewSettings (RawData data)
		{
			// After changed becomes true, the || skips the remaining comparisons, but every field
			// is still assigned.
			bool changed = false;
			changed = changed || this.vfx != data.vfx;
			this.vfx = data.vfx;

			changed = changed || this.playOnce != data.playOnce;
			this.playOnce = data.playOnce;

			changed = changed || this.inheritPosition != data.inheritPosition;
			this.inheritPosition = data.inheritPosition;

			changed = changed || this.inheritRotation != data.inheritRotation;
			this.inheritRotation = data.inheritRotation;

			// Unity's Vector3 equality is approximate, so very small offset differences are not
			// reported as a change.
			changed = changed || this.spawnOffset != data.spawnOffset;
			this.spawnOffset = data.spawnOffset;

			// Compares element by element with VfxFrameOffset's default equality, so the same
			// offsets in another order count as a change.
			changed = changed || !data.frameOffsets.SequenceEqual(this.frameOffsets);
			// A new list is stored, so later edits to data.frameOffsets do not alter this
			// component's list.
			this.frameOffsets = new List<VfxFrameOffset> (data.frameOffsets);

			changed = changed || this.sortWithPriority != data.sortWithPriority;
			this.sortWithPriority = data.sortWithPriority;

			return changed;
		}
	}
}
