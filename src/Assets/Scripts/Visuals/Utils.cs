namespace RalleLio
{
	using UnityEngine;
	using System;
	public static class Utils
	{
		private static Material s_defaultMaterial;
		public static Material defaultMaterial
		{
			get
			{
				if(!s_defaultMaterial)
				{
					// For whatever reason, asking explicitly for "Sprite-Default-Material" results
					// in null being returned, so we'll ask the shader. Needs verification under
					// compression if this works
					s_defaultMaterial = new Material(Shader.Find("Sprites/Default"));
				}
				return s_defaultMaterial;
			}
		}

		public static Vector2[] GetBoundaryMesh(BoxCollider2D boxCollider)
		{
			Vector2[] boundaryMesh = new Vector2[4];
			Vector2 halfSize = boxCollider.size * 0.5f;
			Vector2 offset = boxCollider.offset;
			boundaryMesh[0].Set(offset.x-halfSize.x,offset.y-halfSize.y);
			boundaryMesh[1].Set(offset.x-halfSize.x,offset.y+halfSize.y);
			boundaryMesh[2].Set(offset.x+halfSize.x,offset.y+halfSize.y);
			boundaryMesh[3].Set(offset.x+halfSize.x,offset.y-halfSize.y);
			return boundaryMesh;
		}

		public static Vector2[] GetBoundaryMesh(PolygonCollider2D polygonCollider)
		{
			Vector2[] mesh = polygonCollider.points;
			System.Array.Reverse(mesh);
			return mesh;
		}

		public static Vector2[] GetBoundaryMesh(EdgeCollider2D edgeCollider)
		{
			Vector2[] mesh = edgeCollider.points;
			return mesh;
		}

		// Determines whether the given points are counter clockwise (return value > 0) or clockwise (return value < 0)
		// when viewed with "y" showing the viewer and the "x" horizontal.
		// See : http://stackoverflow.com/questions/1165647/how-to-determine-if-a-list-of-polygon-points-are-in-clockwise-order
		//		returns += : (a,b,c) are ccw
		//					0 : (a,b,c) are linear
		//		returns -  : (a,b,c) are cw
		private static float WindingDir(Vector2 o,Vector2 a,Vector2 b)
		{
			return (a.x - o.x)*(b.y - o.y) - (a.y - o.y)*(b.x - o.x);
		}
		private static Vector2[] GenHSorted(Vector2[] points)
		{
			int n = points.Length, k = 0;
			Vector2[] pts = new Vector2[2*n];

			// Build lower hull
			for(var i = 0; i < n; i++)
			{
				while(k >= 2 && WindingDir(pts[k-2], pts[k-1], points[i]) >= 0) k--;
				pts[k++] = points[i];
			}

			// Build upper hull
			var lowerCount = k + 1;
			for(int i = n-2; 0 <= i; i--)
			{
				while(k >= lowerCount && WindingDir(pts[k-2], pts[k-1], points[i]) >= 0) k--;
				pts[k++] = points[i];
			}

			// This appears to now be necessary, as sorting .left<.right is no longer enough
			// to obtain a consistent angle
			if(k > 1) k--;

			// Resize output
			Array.Resize(ref pts, k);
			return pts;
		}
		public static Vector2[] GenH(Vector2[] points)
		{
			// Clone the points so we don't modify the original array
			Vector2[] pointsCopy = (Vector2[])points.Clone();

			// Sort points by minimum x 
			Array.Sort(pointsCopy, (Vector2 a, Vector2 b) => {
				return a.x < b.x ? -1 : a.x > b.x ? 1 : 0;
			});

			// Use the sorted list of points to generate
			return GenHSorted(pointsCopy);
		}
	}
} // namespace RalleLio
