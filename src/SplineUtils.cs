using System.Collections.Generic;

//keeps track of the splines that are enabled in the scene
public static class SplineUtils
{
	private static List<ISpline> _splines = new List<ISpline>();

	public static void RegisterSpline(ISpline spline)
	{
		// The Contains check keeps each spline listed once, even if it is registered twice.
		if (!_splines.Contains(spline))
		{
			_splines.Add(spline);
		}
	}

	public static void DeregisterSpline(ISpline spline)
	{
		_splines.Remove(spline);
	}
}
