using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A path of quadratic Bézier segments laid end to end. Evaluate takes t over the whole path by
/// length, so a steady step in t moves at a steady speed from one segment to the next.
/// </summary>
public class QuadraticBezierCurve
{
	private List<Vector3> _starts = new List<Vector3>();
	private List<Vector3> _controls = new List<Vector3>();
	private List<Vector3> _ends = new List<Vector3>();
	private List<float> _lengths = new List<float>();	// The length of each segment
	private float _totalLength;							// The length of the entire path

	/// <summary>
	/// Measures the segment as it is added, from samples 0.1 apart along its control polygon.
	/// </summary>
	public void AddSegment(Vector3 start, Vector3 control, Vector3 end)
	{
		_starts.Add(start);
		_controls.Add(control);
		_ends.Add(end);

		int steps = Mathf.Max(2, (int)Mathf.Ceil(((control - start).magnitude + (end - control).magnitude) / 0.1f));
		float length = 0f;
		Vector3 lastPoint = start;
		for (int j = 1; j <= steps; j++)
		{
			Vector3 point = GetPoint(start, control, end, j / (float)steps);
			length += (point - lastPoint).magnitude;
			lastPoint = point;
		}

		_lengths.Add(length);
		_totalLength += length;
	}

	/// <summary>
	/// Evaluates the path at t between 0 and 1. Within a segment the distance maps to the segment's
	/// own parameter, which is only approximately arc length.
	/// </summary>
	public void Evaluate(float t, out Vector3 position, out Vector3 tangent)
	{
		t = Mathf.Clamp01(t);

		float scaledT = t * _totalLength;
		// t of 1 falls outside every half-open range below and is the end of the last segment.
		int segmentIndex = _lengths.Count - 1;
		float segmentT = 1f;

		float totalLength = 0f;
		for (int i = 0; i < _lengths.Count; i++)
		{
			float length = _lengths[i];
			if (scaledT >= totalLength && scaledT < totalLength + length)
			{
				segmentIndex = i;
				segmentT = (scaledT - totalLength) / length;
				break;
			}
			totalLength += length;
		}

		position = GetPoint(_starts[segmentIndex], _controls[segmentIndex], _ends[segmentIndex], segmentT);
		tangent = GetTangent(_starts[segmentIndex], _controls[segmentIndex], _ends[segmentIndex], segmentT);
	}

	Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, float t)
	{
		float u = 1f - t;
		return u * u * p0 + 2f * u * t * p1 + t * t * p2;
	}

	Vector3 GetTangent(Vector3 p0, Vector3 p1, Vector3 p2, float t)
	{
		return 2f * (1f - t) * (p1 - p0) + 2f * t * (p2 - p1);
	}

	// Gets the length of a specific segment
	public float GetSegmentLength(int index)
	{
		return _lengths[index];
	}

	// Gets the length of the entire path
	public float GetLength()
	{
		return _totalLength;
	}

	/// <summary>
	/// Draws the path in steps lines, and with drawControls each segment's control polygon.
	/// </summary>
	public void DebugRender(Color color, int steps, bool drawControls, Color controlColor)
	{
		Vector3 lastPoint = Vector3.zero;
		for (int i = 0; i < steps; i++)
		{
			Vector3 point, tangent;
			Evaluate(i / (float)(steps - 1), out point, out tangent);
			if (i > 0)
			{
				Debug.DrawLine(lastPoint, point, color);
			}
			lastPoint = point;
		}

		if (drawControls)
		{
			for (int i = 0; i < _starts.Count; i++)
			{
				Debug.DrawLine(_starts[i], _controls[i], controlColor);
				Debug.DrawLine(_controls[i], _ends[i], controlColor);
			}
		}
	}
}
