// Stand-in for AutoCAD's curves and Civil 3D's Alignment: each curve is straight segments through
// its points; only the members PlaceBlockGroupC3D calls.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Every query works on the point list: Locate projects a point onto each segment in turn,
    /// keeps the nearest and sums segment lengths into its distance, and GetDistAtPoint,
    /// GetClosestPointTo and GetFirstDerivative all go through it, while GetPointAtDist walks the
    /// same sums the other way.
    /// </summary>
    public abstract class Curve : Entity
    {
        private const double Tolerance = 1e-9;

        internal Curve(IEnumerable<Point3d> points)
        {
            this.Points = points.ToList();
        }

        public Point3d StartPoint => this.Points[0];

        public Point3d EndPoint => this.Points[this.Points.Count - 1];

        internal List<Point3d> Points { get; }

        internal double Length
        {
            get
            {
                double length = 0;
                for (int i = 0; i + 1 < this.Points.Count; i++)
                {
                    length += this.Points[i].DistanceTo(this.Points[i + 1]);
                }
                return length;
            }
        }

        /// <summary>
        /// AutoCAD throws for a point that is not on the curve; this stub returns the distance of
        /// the curve's closest point instead.
        /// </summary>
        public double GetDistAtPoint(Point3d point)
        {
            return this.Locate(point, out int segment);
        }

        public Point3d GetPointAtDist(double value)
        {
            if (value < -Tolerance || value > this.Length + Tolerance)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "The distance is off the curve.");
            }
            double start = 0;
            for (int i = 0; ; i++)
            {
                double length = this.Points[i].DistanceTo(this.Points[i + 1]);
                if (value <= start + length || i + 2 == this.Points.Count)
                {
                    return Along(this.Points[i], this.Points[i + 1], length == 0 ? 0 : Math.Min(1, Math.Max(0, (value - start) / length)));
                }
                start += length;
            }
        }

        /// <summary>
        /// extend is ignored: the point found always lies on the curve, whereas AutoCAD with extend
        /// true may give one on the curve's extension.
        /// </summary>
        public Point3d GetClosestPointTo(Point3d givenPoint, bool extend)
        {
            return this.GetPointAtDist(this.Locate(givenPoint, out int segment));
        }

        /// <summary>
        /// The direction of the segment the point lies on: at a vertex, the segment that starts there.
        /// </summary>
        public Vector3d GetFirstDerivative(Point3d point)
        {
            this.Locate(point, out int i);
            return new Vector3d(this.Points[i + 1].X - this.Points[i].X, this.Points[i + 1].Y - this.Points[i].Y, this.Points[i + 1].Z - this.Points[i].Z);
        }

        /// <summary>
        /// One polyline at that distance: positive to the right of the direction of travel, negative
        /// to the left, each vertex moved along the mitre of the segments that meet there.
        /// </summary>
        public DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            List<Point3d> offset = new List<Point3d>();
            for (int i = 0; i < this.Points.Count; i++)
            {
                Vector3d before = this.RightNormal(Math.Max(i - 1, 0));
                Vector3d after = this.RightNormal(Math.Min(i, this.Points.Count - 2));
                double scale = offsetDist / (1 + (before.X * after.X) + (before.Y * after.Y));
                offset.Add(new Point3d(this.Points[i].X + ((before.X + after.X) * scale), this.Points[i].Y + ((before.Y + after.Y) * scale), this.Points[i].Z));
            }
            return new DBObjectCollection { new Polyline(offset) };
        }

        private static Point3d Along(Point3d a, Point3d b, double fraction)
        {
            return new Point3d(a.X + ((b.X - a.X) * fraction), a.Y + ((b.Y - a.Y) * fraction), a.Z + ((b.Z - a.Z) * fraction));
        }

        private Vector3d RightNormal(int segment)
        {
            Point3d a = this.Points[segment];
            Point3d b = this.Points[segment + 1];
            double length = a.DistanceTo(b);
            return new Vector3d((b.Y - a.Y) / length, (a.X - b.X) / length, 0);
        }

        /// <summary>
        /// The distance along the curve of its point closest to the given one, and the segment that
        /// point lies on; of segments equally close, the later wins.
        /// </summary>
        private double Locate(Point3d point, out int segment)
        {
            double best = double.MaxValue;
            double result = 0;
            double start = 0;
            segment = 0;
            for (int i = 0; i + 1 < this.Points.Count; i++)
            {
                Point3d a = this.Points[i];
                Point3d b = this.Points[i + 1];
                double length = a.DistanceTo(b);
                double fraction = length == 0 ? 0 : (((point.X - a.X) * (b.X - a.X)) + ((point.Y - a.Y) * (b.Y - a.Y)) + ((point.Z - a.Z) * (b.Z - a.Z))) / (length * length);
                fraction = Math.Min(1, Math.Max(0, fraction));
                double distance = Along(a, b, fraction).DistanceTo(point);
                if (distance <= best + Tolerance)
                {
                    best = distance;
                    segment = i;
                    result = start + (fraction * length);
                }
                start += length;
            }
            return result;
        }
    }

    public class Polyline : Curve
    {
        internal Polyline(IEnumerable<Point3d> vertices)
            : base(vertices)
        {
        }

        public int NumberOfVertices => this.Points.Count;

        public Point3d GetPoint3dAt(int value)
        {
            return this.Points[value];
        }
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    public class Alignment : Curve
    {
        internal Alignment(string name, double startingStation, IEnumerable<Point3d> points)
            : base(points)
        {
            this.Name = name;
            this.StartingStation = startingStation;
        }

        public string Name { get; }

        public double StartingStation { get; }

        public double EndingStation => this.StartingStation + this.Length;
    }
}
