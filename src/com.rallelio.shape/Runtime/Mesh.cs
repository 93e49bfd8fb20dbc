using UnityEngine;
namespace RalleLio {
	// The volume of a Shape: a 2D outline (local x/y, raised by planeShift) extruded in z from extrudeMin to extrudeMax.
	// verts holds the front ring then the back ring; planes are the outward faces, with distance = dot(normal, point on face).
	[AddComponentMenu("RalleLio/Mesh")]
	public class Mesh : MonoBehaviour {

		public Vector2[] outline = new Vector2[0];
		public float extrudeMin = -0.5f;
		public float extrudeMax = 0.5f;
		public float planeShift;

		Vector3[] m_verts;
		Plane[] m_planes;
		Vector2[] m_builtOutline;
		int m_builtCount = -1;
		float m_builtMin, m_builtMax, m_builtShift;

		public Vector3[] verts {
			get {
				Build();
				return m_verts;
			}
		}

		public Plane[] planes {
			get {
				Build();
				return m_planes;
			}
		}

		void OnValidate() {
			m_builtCount = -1;
		}

		void Build() {
			Vector2[] points = outline ?? new Vector2[0];
			if (m_builtOutline == points && m_builtCount == points.Length
				&& m_builtMin == extrudeMin && m_builtMax == extrudeMax && m_builtShift == planeShift) {
				return;
			}
			m_builtOutline = points;
			m_builtCount = points.Length;
			m_builtMin = extrudeMin;
			m_builtMax = extrudeMax;
			m_builtShift = planeShift;

			int count = points.Length;
			m_verts = new Vector3[count * 2];
			for (int i = 0; i < count; ++i) {
				m_verts[i] = new Vector3(points[i].x, points[i].y + planeShift, extrudeMin);
				m_verts[i + count] = new Vector3(points[i].x, points[i].y + planeShift, extrudeMax);
			}

			if (count < 3) {
				m_planes = new Plane[0];
				return;
			}

			// Winding decides which side of each edge is outside
			float area = 0f;
			for (int i = 0; i < count; ++i) {
				Vector2 a = points[i];
				Vector2 b = points[(i + 1) % count];
				area += a.x * b.y - b.x * a.y;
			}
			float outward = area >= 0f ? 1f : -1f;

			m_planes = new Plane[count + 2];
			for (int i = 0; i < count; ++i) {
				Vector3 a = m_verts[i];
				Vector3 b = m_verts[(i + 1) % count];
				Vector3 normal = new Vector3((b.y - a.y) * outward, (a.x - b.x) * outward, 0f).normalized;
				m_planes[i] = new Plane(normal, Vector3.Dot(normal, a));
			}
			m_planes[count] = new Plane(Vector3.back, -extrudeMin);
			m_planes[count + 1] = new Plane(Vector3.forward, extrudeMax);
		}
	}
}
