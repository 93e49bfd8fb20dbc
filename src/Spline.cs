using UnityEngine;

//a point of a spline: where its segment starts; endPoint is the next point's start, set when the spline is constructed
[System.Serializable]
public class SplinePoint
{
	public Vector3 _start;

	[System.NonSerialized]
	public Vector3 endPoint;

	public Vector3 startPoint
	{
		get { return (_start); }
	}
}

//a chain of segments, one per point (the last point only ends the chain unless it loops)
public class Spline<T> where T : SplinePoint
{
	public bool loop = false;

	private T[] _points = new T[0];

	public void Construct(T[] points)
	{
		_points = points;
		for (int i = 0; i < _points.Length; i++)
		{
			int next = i + 1;
			if (next >= _points.Length)
			{
				// Without loop, the last point ends at its own start, giving a zero-length
				// segment.
				next = loop ? 0 : i;
			}
			_points[i].endPoint = _points[next]._start;
		}
	}

	//returns the segment at pos (0 to 1 along the whole spline) and, in newPos, how far along that segment pos is
	public T GetPoint(float pos, out float newPos)
	{
		int segments = loop ? _points.Length : _points.Length - 1;
		// With too few points for a segment, returns the first point or null.
		if (segments <= 0)
		{
			newPos = 0f;
			return (_points.Length > 0 ? _points[0] : null);
		}

		// E.g. 4 points, no loop: 3 segments. pos 0.5 gives index 1, newPos 0.5; pos 1 gives index
		// 2, newPos 1. With loop, 1.25 wraps to 0.25.
		pos = loop ? pos - (float)System.Math.Floor(pos) : Mathf.Clamp01(pos);
		float scaled = pos * segments;
		int index = Mathf.Min((int)scaled, segments - 1);
		newPos = scaled - index;
		return (_points[index]);
	}
}
