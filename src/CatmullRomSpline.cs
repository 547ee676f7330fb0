using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CatmullRomSpline
{
    /// <summary>
    /// Stored in _parent's local space when a parent is set at Add time; GetPoint converts back to
    /// world space.
    /// </summary>
    public List<Vector3>   _points;               // The points in this spline
    [HideInInspector]
    public bool            _isLooping;            // Whether this spline loops
    [HideInInspector]
    public List<float>     _lengths;              // The length of each segment of the spline
    [HideInInspector]
    public float           _totalLength;          // The length of the entire spline
    [HideInInspector]
    public Transform       _parent = null;

    public CatmullRomSpline()
    {
        _points = new List<Vector3>();
        _lengths = null;
        _totalLength = 0f;
    }

    public void Add(Vector3 p)
    {
        _points.Add(_parent ? _parent.InverseTransformPoint( p ) : p);
    }

    public void Add( Vector3 p, int i )
    {
        _points.Insert( i, _parent ? _parent.InverseTransformPoint( p ) : p );
    }

    // Builds and caches the length of each segment in the spline along with the total length
    public void Build(bool isLooping)
    {
        Build(isLooping, 0.1f);
    }

    public void Build(bool isLooping, float stepSize)
    {
        if (_points.Count < 2)
        {
            Debug.LogError("At least two points needs to be provided.");
            return;
        }

        _isLooping = isLooping;
        _totalLength = 0f;

        // Create the spline segments
        int numTemp = _points.Count - (_isLooping?0:1);
        _lengths = new List<float>(numTemp);
        for (int i = 0; i < numTemp; i++)
        {
            Vector3 p0, p1, p2, p3;
            GetControlPoints(i, out p0, out p1, out p2, out p3);

            // Evaluate points in the segment
            float distance = (p1 - p2).magnitude;
            // Sampling based on 1.5× the chord length to cover curvature. Example: chord 1, step
            // 0.1 gives 15 samples.
            int steps = (int)Mathf.Ceil(distance*1.5f / stepSize);
            float totalLength = 0f;
            Vector3 lastPoint = Vector3.zero;
            Vector3 point = Vector3.zero;
            for (int j = 0; j < steps; j++)
            {
                // With fewer than two steps the divisor is 0 or negative, so a segment whose
                // endpoints coincide yields no length.
                point = GetPoint(p0, p1, p2, p3, j / (float) (steps-1));
                if (j > 0)
                {
                    // Sums chord lengths in local space; parent scaling is not included in the
                    // lengths.
                    totalLength += (point - lastPoint).magnitude;
                }
                lastPoint = point;
            }

            _lengths.Add(totalLength);
            _totalLength += totalLength;
        }
    }

    // Evaluates the spline at a point between 0 and 1 to get the point and tangent
    public void Evaluate(float t, out Vector3 point, out Vector3 tangent)
    {
        t = Mathf.Clamp01(t);

        // Calculate the segment and t in that segment
        float scaledT = t*_totalLength;
        int segmentIndex = 0;
        float segmentT = 0f;
        // t of 1 equals the total length and falls outside every half-open range in the loop
        // below, so it is mapped to the end of the last segment.
        if (_lengths.Count > 0 && _totalLength > 0f && scaledT >= _totalLength)
        {
            segmentIndex = _lengths.Count - 1;
            segmentT = 1f;
        }
        
        float totalLength = 0f;
        for (int i = 0; i < _lengths.Count; i++)
        {
            float length = _lengths[i];
            if (scaledT >= totalLength && scaledT < totalLength + length)
            {
                segmentIndex = i;
                // Maps by distance along the segment to a parameter, which is only approximately
                // arc length within the segment.
                segmentT = (scaledT - totalLength) / length;
                break;
            }
            totalLength += length;
        }

        // Evaluate
        Vector3 p0, p1, p2, p3;
        GetControlPoints(segmentIndex, out p0, out p1, out p2, out p3);
        point = GetPoint(p0, p1, p2, p3, segmentT);
        tangent = GetTangent(p0, p1, p2, p3, segmentT);
    }

    // Gets the control points for a give spline segment. Takes looping into account when returning the points
    void GetControlPoints(int index, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
    {
        // Clamps so a t of 1 on a non-looping spline can never index past the last point.
        index = Mathf.Min(index, _points.Count-1);

        p1 = _points[index];
        p2 = _points[(index + 1) % _points.Count];
        if (index-1 < 0)
        {
            if (_isLooping)
            {
                p0 = _points[(index - 1)+_points.Count];
            }
            else
            {
                // Open ends are extrapolated by mirroring the neighbour so the curve still reaches
                // the first and last points.
                p0 = p1 * 2 - p2;
            }
        }
        else
        {
            p0 = _points[index - 1];
        }
        if (index + 2 >= _points.Count)
        {
            if (_isLooping)
            {
                p3 = _points[(index + 2) - _points.Count];
            }
            else
            {
                p3 = p2 * 2 - p1;
            }
        }
        else
        {
            p3 = _points[index + 2];
        }

    }

    // Evaluates a point in a Catmull Rom spline
    Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        Vector3 ret = Vector3.zero;
        ret += 2.0f * p1;
        ret += (-p0 + p2) * t;
        ret += (2.0f * p0 - 5.0f * p1 + 4.0f * p2 - p3) * t * t;
        ret += (-p0 + 3.0f * p1 - 3.0f * p2 + p3) * t * t * t;
        ret *= 0.5f;
        // The tangent is not transformed, so it stays in the parent's local space.
        return _parent != null? _parent.TransformPoint( ret ) : ret;
    }

    // Evaluates a tangent in a Catmull Rom spline
    Vector3 GetTangent(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        Vector3 ret = Vector3.zero;
        ret += -p0 + p2;
        ret += 2.0f * (2.0f * p0 - 5.0f * p1 + 4.0f * p2 - p3) * t;
        ret += 3.0f * (-p0 + 3.0f * p1 - 3.0f * p2 + p3) * t * t;
        ret *= 0.5f;
        return ret;
    }

    // Gets the length of a specific segment
    public float GetSegmentLength(int index)
    {
        return _lengths[index];
    }

    // Gets the length of the entire spline
    public float GetLength()
    {
        return _totalLength;
    }

    // Returns whether this spline is looping
    public bool IsLooping()
    {
        return _isLooping;
    }

    // Draws the spline for debugging purposes
    public void DebugRender(Color color, int steps)
    {
        Vector3 lastPoint = Vector3.zero;
        Vector3 point = Vector3.zero;
        // Needs at least two steps; one step divides by zero.
        for (int i = 0; i < steps; i++)
        {
            Vector3 tmp0, tmp1;
            Evaluate(i / (float) (steps-1), out tmp0, out tmp1);
            lastPoint = point;
            point = tmp0;
            if (i > 0)
            {
                Debug.DrawLine(point, lastPoint, color);
            }
        }
    }
}
