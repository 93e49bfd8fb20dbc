// Registered with SplineUtils by the splines that implement it (QuadraticSpline).
public interface ISpline
{
}
