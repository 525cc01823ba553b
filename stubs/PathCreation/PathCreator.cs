// Stand-in for the Bezier Path Creator plugin (PathCreation): PathCreator, the component holding a path
// in its own local space, the BezierPath it is edited as, and the VertexPath sampled from it. Plain:
// the path runs in straight segments through the BezierPath's anchor points (no curve handles), and
// VertexPath answers points by fraction or distance along that polyline.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PathCreation
{
    [Serializable]
    public class BezierPath
    {
        [SerializeField]
        private List<Vector3> points = new List<Vector3>();

        [SerializeField]
        private bool isClosed;

        [SerializeField]
        private PathSpace space = PathSpace.xyz;

        public BezierPath(IEnumerable<Vector3> anchorPoints, bool isClosed = false, PathSpace space = PathSpace.xyz)
        {
            points = new List<Vector3>(anchorPoints);
            this.isClosed = isClosed;
            this.space = space;
        }

        public int NumAnchorPoints => points.Count;

        public bool IsClosed => isClosed;

        public PathSpace Space => space;

        public Vector3 GetAnchor(int index)
        {
            return points[index];
        }

        /// <summary>
        /// The anchor points flattened onto the path's space (xy drops z, xz drops y).
        /// </summary>
        internal List<Vector3> GetPlacedPoints()
        {
            var result = new List<Vector3>(points.Count);
            foreach (var p in points)
            {
                switch (space)
                {
                    case PathSpace.xy:
                        result.Add(new Vector3(p.x, p.y, 0f));
                        break;
                    case PathSpace.xz:
                        result.Add(new Vector3(p.x, 0f, p.z));
                        break;
                    default:
                        result.Add(p);
                        break;
                }
            }
            if (isClosed && result.Count > 1)
            {
                result.Add(result[0]);
            }
            return result;
        }
    }

    public class VertexPath
    {
        private readonly Vector3[] _points;
        private readonly float[] _cumulativeLength;

        public VertexPath(BezierPath bezierPath)
        {
            var points = bezierPath.GetPlacedPoints();
            if (points.Count == 0)
            {
                throw new ArgumentException("A path needs at least one point", nameof(bezierPath));
            }
            _points = points.ToArray();
            _cumulativeLength = new float[_points.Length];
            for (int i = 1; i < _points.Length; i++)
            {
                _cumulativeLength[i] = _cumulativeLength[i - 1] + Distance(_points[i - 1], _points[i]);
            }
            length = _cumulativeLength[_points.Length - 1];
        }

        /// <summary>Total length of the path.</summary>
        public readonly float length;

        public int NumPoints => _points.Length;

        /// <summary>The index-th vertex of the path, in the path's local space.</summary>
        public Vector3 GetPoint(int index)
        {
            return _points[index];
        }

        /// <summary>
        /// The point at fraction t of the path's length (0 = start, 1 = end), in local space.
        /// </summary>
        public Vector3 GetPoint(float t, EndOfPathInstruction endOfPathInstruction = EndOfPathInstruction.Loop)
        {
            return GetPointAtDistance(t * length, endOfPathInstruction);
        }

        public Vector3 GetPointAtTime(float t, EndOfPathInstruction endOfPathInstruction = EndOfPathInstruction.Loop)
        {
            return GetPoint(t, endOfPathInstruction);
        }

        /// <summary>
        /// The point at the given distance along the path, in local space.
        /// </summary>
        public Vector3 GetPointAtDistance(float distance, EndOfPathInstruction endOfPathInstruction = EndOfPathInstruction.Loop)
        {
            if (_points.Length == 1 || length <= 0f)
            {
                return _points[0];
            }
            float d = WrapDistance(distance, endOfPathInstruction);
            int i = 1;
            while (i < _points.Length - 1 && _cumulativeLength[i] < d)
            {
                i++;
            }
            float segmentStart = _cumulativeLength[i - 1];
            float segmentLength = _cumulativeLength[i] - segmentStart;
            float f = segmentLength <= 0f ? 0f : (d - segmentStart) / segmentLength;
            Vector3 a = _points[i - 1], b = _points[i];
            return new Vector3(a.x + (b.x - a.x) * f, a.y + (b.y - a.y) * f, a.z + (b.z - a.z) * f);
        }

        private float WrapDistance(float distance, EndOfPathInstruction instruction)
        {
            switch (instruction)
            {
                case EndOfPathInstruction.Loop:
                {
                    float d = distance % length;
                    return d < 0f ? d + length : d;
                }
                case EndOfPathInstruction.Reverse:
                {
                    float period = 2f * length;
                    float d = distance % period;
                    if (d < 0f)
                    {
                        d += period;
                    }
                    return d > length ? period - d : d;
                }
                default:
                    return Math.Max(0f, Math.Min(length, distance));
            }
        }

        private static float Distance(Vector3 a, Vector3 b)
        {
            float dx = b.x - a.x, dy = b.y - a.y, dz = b.z - a.z;
            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }

    public class PathCreator : MonoBehaviour
    {
        [SerializeField]
        private BezierPath _bezierPath;

        private VertexPath _vertexPath;
        private BezierPath _vertexPathSource;

        /// <summary>
        /// The editable path; a new one starts as a short straight line along x, as the plugin's default.
        /// </summary>
        public BezierPath bezierPath
        {
            get
            {
                if (_bezierPath == null)
                {
                    _bezierPath = new BezierPath(new[] { new Vector3(-2f, 0f, 0f), new Vector3(2f, 0f, 0f) });
                }
                return _bezierPath;
            }
            set
            {
                _bezierPath = value;
                _vertexPath = null;
            }
        }

        /// <summary>
        /// The sampled path, rebuilt when bezierPath is replaced.
        /// </summary>
        public VertexPath path
        {
            get
            {
                var source = bezierPath;
                if (_vertexPath == null || _vertexPathSource != source)
                {
                    _vertexPath = new VertexPath(source);
                    _vertexPathSource = source;
                }
                return _vertexPath;
            }
        }
    }
}
