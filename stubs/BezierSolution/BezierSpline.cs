// Stand-in for the BezierSolution asset: a cubic Bezier spline through its points, with real points, tangents and arc length.
using System.Collections.Generic;
using UnityEngine;

namespace BezierSolution
{
    public enum SplineAutoConstructMode { None, Linear, Smooth }

    /// <summary>
    /// Segment i runs from point i to point i+1 (and, when looping, from the last point back to the
    /// first), with control points followingControlPointPosition of the first and
    /// precedingControlPointPosition of the second. t runs 0..1 over the whole spline, each segment
    /// taking an equal share. With an auto-construct mode the control points follow the points:
    /// Linear puts them a third of the way along each segment, Smooth along the line through the
    /// neighbours, a third of each segment's length away.
    /// </summary>
    public class BezierSpline : MonoBehaviour
    {
        readonly List<BezierPoint> points = new List<BezierPoint>();

        public SplineAutoConstructMode autoConstructMode = SplineAutoConstructMode.None;
        public bool autoCalculateNormals;
        public bool loop;

        public int Count => points.Count;
        public BezierPoint this[int index] => points[index];

        /// <summary>Makes the spline hold exactly `count` points, keeping the first ones already there.</summary>
        public void Initialize(int count)
        {
            while (points.Count > count)
                points.RemoveAt(points.Count - 1);
            while (points.Count < count)
                points.Add(new BezierPoint(this));
        }

        /// <summary>Total arc length, summed over short chords.</summary>
        public float length
        {
            get
            {
                const int steps = 64;
                int segments = SegmentCount;
                float sum = 0f;
                Vector3 prev = GetPoint(0f);
                for (int i = 1; i <= steps * segments; i++)
                {
                    Vector3 p = GetPoint((float)i / (steps * segments));
                    sum += Vector3.Distance(prev, p);
                    prev = p;
                }
                return sum;
            }
        }

        int SegmentCount => points.Count < 2 ? 0 : (loop ? points.Count : points.Count - 1);

        /// <summary>The segment t falls in and t within it (0..1). Loops wrap t; open splines clamp it.</summary>
        void Locate(float t, out int segment, out float local)
        {
            int n = SegmentCount;
            t = loop ? t - Mathf.Floor(t) : Mathf.Clamp01(t);
            float scaled = t * n;
            segment = Mathf.Min((int)scaled, n - 1);
            local = scaled - segment;
        }

        void Segment(int segment, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
        {
            AutoConstruct();
            BezierPoint a = points[segment], b = points[(segment + 1) % points.Count];
            p0 = a.position;
            p1 = a.followingControlPointPosition;
            p2 = b.precedingControlPointPosition;
            p3 = b.position;
        }

        void AutoConstruct()
        {
            int n = points.Count;
            if (autoConstructMode == SplineAutoConstructMode.None || n < 2)
                return;
            for (int i = 0; i < n; i++)
            {
                BezierPoint p = points[i];
                bool hasPrev = loop || i > 0, hasNext = loop || i < n - 1;
                Vector3 prev = hasPrev ? points[(i - 1 + n) % n].position : p.position;
                Vector3 next = hasNext ? points[(i + 1) % n].position : p.position;
                if (autoConstructMode == SplineAutoConstructMode.Linear)
                {
                    p.precedingControlPointPosition = p.position + (prev - p.position) / 3f;
                    p.followingControlPointPosition = p.position + (next - p.position) / 3f;
                    continue;
                }
                Vector3 dir = (next - prev).normalized;
                p.precedingControlPointPosition = p.position - dir * Vector3.Distance(prev, p.position) / 3f;
                p.followingControlPointPosition = p.position + dir * Vector3.Distance(next, p.position) / 3f;
            }
        }

        public Vector3 GetPoint(float t)
        {
            if (points.Count == 0)
                return transform.position;
            if (points.Count == 1)
                return points[0].position;
            Locate(t, out int s, out float u);
            Segment(s, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);
            float v = 1f - u;
            return v * v * v * p0 + 3f * v * v * u * p1 + 3f * v * u * u * p2 + u * u * u * p3;
        }

        /// <summary>Derivative of the position with respect to t over the whole spline.</summary>
        public Vector3 GetTangent(float t)
        {
            if (points.Count < 2)
                return Vector3.forward;
            Locate(t, out int s, out float u);
            Segment(s, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);
            float v = 1f - u;
            Vector3 d = 3f * v * v * (p1 - p0) + 6f * v * u * (p2 - p1) + 3f * u * u * (p3 - p2);
            return d * SegmentCount;
        }

        /// <summary>The rotations of the segment's two points, blended by t within the segment.</summary>
        public Quaternion GetRotation(float t)
        {
            if (points.Count == 0)
                return transform.rotation;
            if (points.Count == 1)
                return points[0].rotation;
            Locate(t, out int s, out float u);
            return Quaternion.Slerp(points[s].rotation, points[(s + 1) % points.Count].rotation, u);
        }

        /// <summary>
        /// Advances t by `distance` along the curve (negative goes back), in `accuracy` steps that
        /// each divide by the local speed. t is not clamped, so a caller can see it pass 0 or 1.
        /// </summary>
        public Vector3 MoveAlongSpline(ref float normalizedT, float deltaMovement, int accuracy = 3)
        {
            float step = deltaMovement / Mathf.Max(1, accuracy);
            for (int i = 0; i < accuracy; i++)
            {
                float speed = GetTangent(normalizedT).magnitude;
                if (speed > 1e-6f)
                    normalizedT += step / speed;
            }
            return GetPoint(normalizedT);
        }
    }

    /// <summary>A point of a spline: its position, rotation and the two control points around it.</summary>
    public class BezierPoint
    {
        readonly BezierSpline spline;

        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 precedingControlPointPosition;
        public Vector3 followingControlPointPosition;

        internal BezierPoint(BezierSpline spline)
        {
            this.spline = spline;
        }

        /// <summary>With no auto-construct mode the control points collapse onto the point (a straight segment); otherwise the spline places them before use.</summary>
        public void Refresh()
        {
            if (spline.autoConstructMode == SplineAutoConstructMode.None)
                precedingControlPointPosition = followingControlPointPosition = position;
        }
    }

    /// <summary>Draws a spline as a line (holds which spline).</summary>
    public class BezierLineRenderer : MonoBehaviour
    {
        public BezierSpline spline;
    }
}
