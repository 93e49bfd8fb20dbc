using UnityEngine;

//a quadratic segment: from _start to the next point's start, bent toward controlPoint
[System.Serializable]
public class QuadraticSplinePoint : SplinePoint
{
	/// <summary>
	/// This point's segment bends toward it on the way to the next point's start.
	/// </summary>
	public Vector3 controlPoint;
}
