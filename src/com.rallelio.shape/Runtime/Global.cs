using UnityEngine;
namespace RalleLio {
	public static class Global {
		// Projects the 2.5D world onto the screen plane along the view direction (0,-1,1): depth z shows as height.
		static Matrix4x4 s_orthoProjection = CreateOrthoProjection();

		public static Matrix4x4 orthoProjection => s_orthoProjection;

		static Matrix4x4 CreateOrthoProjection() {
			Matrix4x4 m = Matrix4x4.identity;
			m.m12 = 1f;
			return m;
		}
	}
}
