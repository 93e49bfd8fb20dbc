/*
 * Finds a child mesh component at Start and exposes its vertices and planes, with empty arrays
 * when none is found. It also keeps a list of attached sprites and builds triangle indices that
 * extrude the vertex outline in z.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace RalleLio {
	[AddComponentMenu("RalleLio/Shape")]
	[ExecuteInEditMode]
	public class Shape : MonoBehaviour {

		[Header("Shape 2.5")]
		[Space(10)]
		Mesh m_mesh;
		
		List<SpriteComponent> m_attachedSprites = new List<SpriteComponent>();
		static Vector3[] s_emptyVerts = new Vector3[0];
		/// <summary>
		/// Returns a shared empty array, not null, before Start runs or when no mesh is found.
		/// </summary>
		public Vector3[] verts => m_mesh ? m_mesh.verts : s_emptyVerts;
		static Plane[] s_emptyPlanes;
		Plane[] emptyPlanes {
			get {
				if (s_emptyPlanes == null) {
					s_emptyPlanes = new Plane[0];
				}
				return s_emptyPlanes;
			}
		}
		public Plane[] planes => m_mesh ? m_mesh.planes : emptyPlanes;
		public List<SpriteComponent> attachedSprites => m_attachedSprites;
		public void attachSprite(SpriteComponent sprite) {
			m_attachedSprites.Add(sprite);
		}
		public void detachSprite(SpriteComponent sprite) {
			m_attachedSprites.Remove(sprite);
		}
		protected virtual void Start() {
		    // Looks only for a direct child named "mesh"; without one, verts and planes stay
		    // empty.
		    var meshTransform = transform.Find("mesh");
		    if (meshTransform) {
		        m_mesh = meshTransform.GetComponent<Mesh>();
		    }
		}

		//Extrudes the shape in z, returns triangle indices
		protected int[] GetTriangleIndex()
		{
			var triIndexList = new List<int>();
			var triIndexList2 = new List<int>(); //backface triangles
			var includesList = new List<int>();


			// The first half of verts is the front outline and the second half is its back copy,
			// so 8 verts give count 4.
			int count = verts.Length / 2;

			if (count == 0)
				return new int[0];

			for (var i = 0; i < count; ++i)
			{
				// Wraps the last vertex to the first: with count 4, side 3 joins front vertices 3
				// and 0 to back vertices 7 and 4.
				int next = (i + 1) % count;

				//extrude the front, and add indices per side
				int frontLeft			= i;
				int frontRight			= next;
				int backLeft			= i + count;
				int backRight			= next + count;


				//Front faces
				if (!includesList.Contains(frontLeft))
					includesList.Add(frontLeft);
				if (includesList.Contains(frontRight))
					includesList.Add(frontRight);
				if (!triIndexList2.Contains(backLeft))
					triIndexList2.Add(backLeft);
				if (includesList.Contains(backRight))
					triIndexList2.Add(backRight);

				// Two triangles per side form the quad between the front and back edges.
				triIndexList.Add(frontLeft);
				triIndexList.Add(backLeft);
				triIndexList.Add(frontRight);

				triIndexList.Add(backLeft);
				triIndexList.Add(backRight);
				triIndexList.Add(frontRight);
			}

			var startIndex = includesList[0];

			//triangulate the front
			for (var i = 0; i < includesList.Count - 2; ++i)
			{
				var second = includesList[i + 1];
				var third = includesList[i + 2];

				// Fans out from the first entry, so n outline indices give n-2 triangles.
				triIndexList.Add(startIndex);
				triIndexList.Add(second);
				triIndexList.Add(third);
			}

			//triangulate the back
			startIndex = triIndexList2[0];
			for (var i = 0; i < triIndexList2.Count - 2; ++i)
			{
				var second = triIndexList2[i + 1];
				var third = triIndexList2[i + 2];

				// Third comes before second, which reverses the winding so the back cap faces the
				// other way.
				triIndexList.Add(startIndex);
				triIndexList.Add(third);
				triIndexList.Add(second);
			}
			return triIndexList.ToArray();
		}
	}

}
