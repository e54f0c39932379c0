// Stand-in for the CAD host: the geometry types of its .NET API, with real math.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public readonly record struct Point2d(double X, double Y);

    public readonly record struct Vector3d(double X, double Y, double Z)
    {
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        internal double Length => Math.Sqrt(DotProduct(this));

        internal double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;

        internal Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

        internal Vector3d GetNormal() => this * (1 / Length);

        public static Vector3d operator *(Vector3d v, double factor) => new Vector3d(v.X * factor, v.Y * factor, v.Z * factor);
    }

    public readonly record struct Point3d(double X, double Y, double Z)
    {
        public static Point3d Origin => new Point3d(0, 0, 0);

        public Vector3d GetVectorTo(Point3d point) => point - this;

        public bool IsEqualTo(Point3d point) => GetVectorTo(point).Length < 1e-10;

        public Point3d TransformBy(Matrix3d matrix) => matrix.Apply(this);

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
    }

    /// <summary>An affine transform: three rows of a 4x4 matrix whose last row is 0 0 0 1.</summary>
    public sealed class Matrix3d
    {
        /// <summary>
        /// Matrix3d is a class here, so a default value is null, whereas AutoCAD's Matrix3d is a
        /// struct whose default is all zeros.
        /// </summary>
        private readonly double[] m;

        private Matrix3d(params double[] rows) => m = rows;

        public static Matrix3d Identity => new Matrix3d(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0);

        public static Matrix3d Displacement(Vector3d v) => new Matrix3d(1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z);

        public static Matrix3d Scaling(double factor, Point3d center)
        {
            double keep = 1 - factor;
            return new Matrix3d(factor, 0, 0, center.X * keep, 0, factor, 0, center.Y * keep, 0, 0, factor, center.Z * keep);
        }

        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d u = axis.GetNormal();
            double c = Math.Cos(angle);
            double s = Math.Sin(angle);
            double t = 1 - c;
            Matrix3d turn = new Matrix3d(
                t * u.X * u.X + c, t * u.X * u.Y - s * u.Z, t * u.X * u.Z + s * u.Y, 0,
                t * u.X * u.Y + s * u.Z, t * u.Y * u.Y + c, t * u.Y * u.Z - s * u.X, 0,
                t * u.X * u.Z - s * u.Y, t * u.Y * u.Z + s * u.X, t * u.Z * u.Z + c, 0);
            return Displacement(center - Point3d.Origin) * turn * Displacement(Point3d.Origin - center);
        }

        public static Matrix3d WorldToPlane(Vector3d normal)
        {
            // The arbitrary-axis rule picks the plane's X axis from the normal alone.
            Vector3d n = normal.GetNormal();
            Vector3d world = Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64 ? new Vector3d(0, 1, 0) : Vector3d.ZAxis;
            Vector3d x = world.CrossProduct(n).GetNormal();
            Vector3d y = n.CrossProduct(x);
            return new Matrix3d(x.X, x.Y, x.Z, 0, y.X, y.Y, y.Z, 0, n.X, n.Y, n.Z, 0);
        }

        public Matrix3d Inverse()
        {
            double det = m[0] * (m[5] * m[10] - m[6] * m[9]) - m[1] * (m[4] * m[10] - m[6] * m[8]) + m[2] * (m[4] * m[9] - m[5] * m[8]);
            Matrix3d turn = new Matrix3d(
                (m[5] * m[10] - m[6] * m[9]) / det, (m[2] * m[9] - m[1] * m[10]) / det, (m[1] * m[6] - m[2] * m[5]) / det, 0,
                (m[6] * m[8] - m[4] * m[10]) / det, (m[0] * m[10] - m[2] * m[8]) / det, (m[2] * m[4] - m[0] * m[6]) / det, 0,
                (m[4] * m[9] - m[5] * m[8]) / det, (m[1] * m[8] - m[0] * m[9]) / det, (m[0] * m[5] - m[1] * m[4]) / det, 0);
            return turn * Displacement(new Vector3d(-m[3], -m[7], -m[11]));
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            double[] rows = new double[12];
            for (int i = 0; i < 12; i++)
            {
                int row = i / 4 * 4;
                int column = i % 4;
                rows[i] = a.m[row] * b.m[column] + a.m[row + 1] * b.m[4 + column] + a.m[row + 2] * b.m[8 + column] + (column == 3 ? a.m[row + 3] : 0);
            }
            return new Matrix3d(rows);
        }

        internal Point3d Apply(Point3d p) => new Point3d(Row(0, p), Row(4, p), Row(8, p));

        private double Row(int i, Point3d p) => m[i] * p.X + m[i + 1] * p.Y + m[i + 2] * p.Z + m[i + 3];
    }

    public struct Extents3d(Point3d min, Point3d max)
    {
        public Point3d MinPoint { get; private set; } = min;
        public Point3d MaxPoint { get; private set; } = max;

        public void TransformBy(Matrix3d matrix)
        {
            Extents3d box = this;
            for (int i = 0; i < 8; i++)
            {
                Point3d corner = new Point3d(i % 2 == 0 ? box.MinPoint.X : box.MaxPoint.X, i / 2 % 2 == 0 ? box.MinPoint.Y : box.MaxPoint.Y, i < 4 ? box.MinPoint.Z : box.MaxPoint.Z).TransformBy(matrix);
                this = i == 0 ? new Extents3d(corner, corner) : With(corner);
            }
        }

        internal Extents3d With(Point3d p)
        {
            return new Extents3d(
                new Point3d(Math.Min(MinPoint.X, p.X), Math.Min(MinPoint.Y, p.Y), Math.Min(MinPoint.Z, p.Z)),
                new Point3d(Math.Max(MaxPoint.X, p.X), Math.Max(MaxPoint.Y, p.Y), Math.Max(MaxPoint.Z, p.Z)));
        }

        // A crossing window is flat, so only X and Y are compared.
        internal bool Overlaps(Extents3d other) => MinPoint.X <= other.MaxPoint.X && other.MinPoint.X <= MaxPoint.X && MinPoint.Y <= other.MaxPoint.Y && other.MinPoint.Y <= MaxPoint.Y;
    }
}
