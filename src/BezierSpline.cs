using System.Collections.Generic;
using UnityEngine;

// A path of cubic Bezier curves: the start point, then three control points a curve, its end last.
public class BezierSpline : MonoBehaviour
{
	public Vector3[] points;
	private const int stepsPerCurve = 100;
	private List<float> lengths;

	// The point at fraction t of the path's length, in world space.
	public Vector3 GetPointByDistance(float t)
	{
		if(lengths == null)
		{
			lengths = new List<float> { 0f };
			for(int i = 1, cnt = (points.Length - 1) / 3 * stepsPerCurve; i <= cnt; i++)
				lengths.Add(lengths[i - 1] + Vector3.Distance(GetPoint(i - 1), GetPoint(i)));
		}
		float distance = System.Math.Max(0f, System.Math.Min(1f, t)) * lengths[lengths.Count - 1];
		int step = lengths.BinarySearch(distance);
		if(step < 0)
			step = ~step;
		if(step == 0)
			return transform.TransformPoint(points[0]);
		float f = (distance - lengths[step - 1]) / (lengths[step] - lengths[step - 1]);
		return transform.TransformPoint(Vector3.Lerp(GetPoint(step - 1), GetPoint(step), f));
	}

	private Vector3 GetPoint(int step)
	{
		int curve = System.Math.Min(step / stepsPerCurve, (points.Length - 1) / 3 - 1);
		float u = (float)(step - curve * stepsPerCurve) / stepsPerCurve;
		float v = 1f - u;
		return points[curve * 3] * (v * v * v) + points[curve * 3 + 1] * (3f * v * v * u) + points[curve * 3 + 2] * (3f * v * u * u) + points[curve * 3 + 3] * (u * u * u);
	}
}
