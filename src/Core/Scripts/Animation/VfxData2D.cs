/*
 * Holds the settings for a 2D effect started from an animation event, with playOnce and both
 * inherit flags defaulting to true. AssignNewSettings copies a RawData in and reports whether
 * anything changed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

namespace quaveLia
{
	public class VfxData2D : MonoBehaviour
	{
		public class RawData
		{
			public GameObject vfx;
			public bool playOnce = true;
			public bool inheritPosition = true;
			public bool inheritRotation = true;
			public Vector3 spawnOffset = Vector3.zero;
			public List<VfxFrameOffset> frameOffsets = new List<VfxFrameOffset>();
		}

		public GameObject vfx;
		public bool playOnce = true;
		public bool inheritPosition = true;
		public bool inheritRotation = true;
		public Vector3 spawnOffset = Vector3.zero;
		public List<VfxFrameOffset> frameOffsets = new List<VfxFrameOffset>();

		public bool AssignNewSettings(RawData data)
		{
			bool rebuildAnim = false;
			rebuildAnim = rebuildAnim || vfx != data.vfx;
			vfx = data.vfx;
			rebuildAnim = rebuildAnim || playOnce != data.playOnce;
			playOnce = data.playOnce;
			rebuildAnim = rebuildAnim || inheritPosition != data.inheritPosition;
			inheritPosition = data.inheritPosition;
			rebuildAnim = rebuildAnim || inheritRotation != data.inheritRotation;
			inheritRotation = data.inheritRotation;
			rebuildAnim = rebuildAnim || spawnOffset != data.spawnOffset;
			spawnOffset = data.spawnOffset;
			// Frame offsets count as unchanged only when they hold equal elements in the same
			// order. The list is then copied, so later edits to data.frameOffsets don't alter this
			// component's list.
			rebuildAnim = rebuildAnim || !data.frameOffsets.SequenceEqual(frameOffsets);
			frameOffsets = new List<VfxFrameOffset>(data.frameOffsets);
			return rebuildAnim;
		}
	}
}
