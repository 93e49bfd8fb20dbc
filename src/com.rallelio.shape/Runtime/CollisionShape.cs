using UnityEngine;
namespace RalleLio {
	// The shape that a character or projectile collides and sorts with (its mesh child is the volume).
	[AddComponentMenu("RalleLio/CollisionShape")]
	public class CollisionShape : Shape {
	}
}
