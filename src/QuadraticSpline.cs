/*
 * Describes a path made of quadratic Bezier segments, built from an editable point list, and
 * registers itself with SplineUtils while enabled. The point list is packed into a Spline on first
 * use of the spline property. Evaluate asks that spline for a segment and a local parameter, then
 * applies the Bezier formula. When the entry and exit transforms are set, they replace the curve's
 * own ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuadraticSpline : MonoBehaviour, ISpline
{
	//unique identifier for the spline
	public string _splineName;
	
	
	//the spline representation of the set points
	private Spline<QuadraticSplinePoint> _spline;
	
	
	public bool loop = false;
	public Transform entryPoint;
	public Transform exitPoint;


	public List<QuadraticSplinePoint> splinePoints = new List<QuadraticSplinePoint>();
	
	
	public string splineName
	{
		get { return (_splineName); }
	}

	/// <summary>
	/// The spline is built lazily on first access only. Later edits to splinePoints are not seen
	/// here until ConstructSpline runs again, which OnDrawGizmos does on every draw.
	/// </summary>
	public Spline<QuadraticSplinePoint> spline
	{
		get
		{
			if (_spline == null)
			{
				ConstructSpline();
			}
			return _spline;
		}
	}

	public Vector3 startPos
	{
		get
		{
			if (entryPoint != null)
				return entryPoint.position;
			else
				return Evaluate(0);
		}
	}

	public Vector3 endPos
	{
		get
		{
			if (exitPoint != null)
				return exitPoint.position;
			else
				return Evaluate(1);
		}
	}
	
	public void AddSplinePoint(QuadraticSplinePoint _point)
	{
		splinePoints.Add(_point);
	}
	
	public void Clear()
	{
		splinePoints.Clear();
	}

	void OnEnable()
	{
		SplineUtils.RegisterSpline(this);
	}
	
	void OnDisable()
	{
		SplineUtils.DeregisterSpline(this);
	}

	
	/// <summary>
	/// Reuses any existing Spline instance and copies the loop flag before construction, passing an
	/// array snapshot of the current points.
	/// </summary>
	void ConstructSpline()
	{
		if (_spline == null)
		{
			_spline = new Spline<QuadraticSplinePoint>();
		}
		_spline.loop = loop;
		_spline.Construct(splinePoints.ToArray());
	}

	//returns the spline's position at point pos
	public Vector3 Evaluate(float pos)
	{
		float newPos = 0;
		QuadraticSplinePoint point = spline.GetPoint(pos, out newPos);
		// Quadratic Bezier with newPos as t: at t = 0.5 the weights are 0.25, 0.5 and 0.25 for the
		// start, control and end points.
		return ((1f-newPos)*(1f-newPos)*point.startPoint + 2f*(1f-newPos)*newPos*point.controlPoint + newPos*newPos*point.endPoint);
	}

	/// <summary>
	/// Only start points are enclosed; with no points, an empty box at the origin is returned.
	/// </summary>
	public Bounds GetBoundingBox()
	{
		if (splinePoints.Count > 0)
		{
			Bounds bb = new Bounds(splinePoints[0].startPoint, Vector3.zero);
			for (int i = 1; i < splinePoints.Count; i++)
			{
				bb.Encapsulate(splinePoints[i].startPoint);
			}
			return (bb);
		}
		else
		{
			return (new Bounds(Vector3.zero, Vector3.zero));
		}
	}

	public Vector3 GetClosestPoint(Vector3 incPos, out float pos)
	{
		pos = 0f;
		return (incPos);
	}

	void OnDrawGizmos()
	{
		//if there are enough points, draw the spline as a set of line
		//segments
		if ((splinePoints != null) && (splinePoints.Count > 0))
		{	
			ConstructSpline();
		
			//draw the original points in red
			Gizmos.color = new Color(0.9f, 0.1f, 0.25f, 1f);
			for (int i = 0; i < splinePoints.Count; i ++)
			{
				Gizmos.DrawWireSphere(splinePoints[i].startPoint, 0.25f);
				Gizmos.color = Color.blue;
				Gizmos.DrawWireSphere(splinePoints[i].controlPoint, 0.25f);
				Gizmos.color = new Color(0.9f, 0.1f, 0.25f, 1f);
			}
			
			
			Gizmos.color = new Color(0.7f, 0.1f, 0.25f, 1f);
			for (float i = 0f; i < 1f; i += .01f)
				Gizmos.DrawLine(Evaluate(i), Evaluate(i += .01f));
		}
		Gizmos.color = new Color(0.5f, 0.25f, 0.1f, 1f);
		// Offsets of 0.25·√2 on both X and Z give diagonal arms of half-length 0.5, so the start X
		// marker matches the size of the end plus marker.
		float scaleVal = Mathf.Sqrt(2);
		Gizmos.DrawLine(startPos + new Vector3(0.25f*scaleVal, 0f, 0.25f*scaleVal), 	startPos +  new Vector3(-0.25f*scaleVal, 0f, -0.25f*scaleVal));
		Gizmos.DrawLine(startPos + new Vector3(-0.25f*scaleVal, 0f, 0.25f*scaleVal),	startPos + new Vector3(0.25f*scaleVal, 0f, -0.25f*scaleVal));
		Gizmos.DrawLine(endPos+ new Vector3(0.5f, 0f,0f), 								endPos + new Vector3(-0.5f, 0f, 0f));
		Gizmos.DrawLine(endPos + new Vector3(0f, 0f, 0.5f),								endPos + new Vector3(0f, 0f, -0.5f));

	}
}
