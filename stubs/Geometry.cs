// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry: only the members PlaceBlockGroupC3D calls.
using System;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    /// <summary>
    /// A point in the drawing.
    /// </summary>
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double DistanceTo(Point3d point)
        {
            return Math.Sqrt(Math.Pow(point.X - this.X, 2) + Math.Pow(point.Y - this.Y, 2) + Math.Pow(point.Z - this.Z, 2));
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", this.X, this.Y, this.Z);
        }

        /// <summary>
        /// Reads "x,y" or "x,y,z", as the stand-in's drawing files and command line give a point.
        /// </summary>
        internal static bool TryParse(string text, out Point3d point)
        {
            point = default(Point3d);
            string[] parts = (text ?? string.Empty).Split(',');
            double[] values = new double[3];
            if (parts.Length < 2 || parts.Length > 3)
            {
                return false;
            }
            for (int i = 0; i < parts.Length; i++)
            {
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                {
                    return false;
                }
            }
            point = new Point3d(values[0], values[1], values[2]);
            return true;
        }
    }

    /// <summary>
    /// A direction in the drawing.
    /// </summary>
    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }
}
