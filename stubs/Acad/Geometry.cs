// Stand-in for the CAD host's .NET API (geometry): the host can't run here, so this plain
// replacement does the real vector and matrix math for the members that the plug-in calls.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Vector3d
    {
        public double X, Y, Z;

        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static readonly Vector3d XAxis = new Vector3d(1, 0, 0);
        public static readonly Vector3d YAxis = new Vector3d(0, 1, 0);
        public static readonly Vector3d ZAxis = new Vector3d(0, 0, 1);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public Vector3d GetNormal()
        {
            double length = Length;
            return length == 0 ? this : this / length;
        }

        public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;

        public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

        /// <summary>Unsigned angle, 0..pi.</summary>
        public double GetAngleTo(Vector3d v) => Math.Atan2(CrossProduct(v).Length, DotProduct(v));

        /// <summary>Angle from this vector to v, counterclockwise about the reference, 0..2pi.</summary>
        public double GetAngleTo(Vector3d v, Vector3d referenceVector)
        {
            double angle = GetAngleTo(v);
            if (CrossProduct(v).DotProduct(referenceVector) < 0)
                angle = 2 * Math.PI - angle;
            return angle >= 2 * Math.PI ? 0 : angle;
        }

        public bool IsCodirectionalTo(Vector3d v)
        {
            Vector3d a = GetNormal(), b = v.GetNormal();
            return (a - b).Length <= 1e-10;
        }

        public Vector3d TransformBy(Matrix3d m) => m.Apply(X, Y, Z, 0).GetAsVector();

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double k) => new Vector3d(a.X * k, a.Y * k, a.Z * k);
        public static Vector3d operator /(Vector3d a, double k) => new Vector3d(a.X / k, a.Y / k, a.Z / k);

        public override string ToString() => $"({X},{Y},{Z})";
    }

    public struct Point3d
    {
        public double X, Y, Z;

        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static readonly Point3d Origin = new Point3d(0, 0, 0);

        public Vector3d GetVectorTo(Point3d p) => new Vector3d(p.X - X, p.Y - Y, p.Z - Z);

        public double DistanceTo(Point3d p) => GetVectorTo(p).Length;

        public Vector3d GetAsVector() => new Vector3d(X, Y, Z);

        public Point3d Add(Vector3d v) => new Point3d(X + v.X, Y + v.Y, Z + v.Z);

        public Point3d TransformBy(Matrix3d m) => m.Apply(X, Y, Z, 1);

        public static Point3d operator +(Point3d p, Vector3d v) => p.Add(v);
        public static Point3d operator -(Point3d p, Vector3d v) => p.Add(-v);

        /// <summary>Equal within 1e-10, as the host's global tolerance.</summary>
        public static bool operator ==(Point3d a, Point3d b) => a.DistanceTo(b) <= 1e-10;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public override bool Equals(object obj) => obj is Point3d p && this == p;
        public override int GetHashCode() => 0;

        public override string ToString() => $"({X},{Y},{Z})";
    }

    public struct Vector2d
    {
        public double X, Y;

        public Vector2d(double x, double y) { X = x; Y = y; }

        public static readonly Vector2d XAxis = new Vector2d(1, 0);
    }

    public struct Point2d
    {
        public double X, Y;

        public Point2d(double x, double y) { X = x; Y = y; }
    }

    /// <summary>4x4 matrix acting on column vectors; new Matrix3d() is the zero matrix.</summary>
    public struct Matrix3d
    {
        private double[] _m;

        private Matrix3d(double[] m) { _m = m; }

        private double this[int row, int col] => _m == null ? 0 : _m[row * 4 + col];

        public static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        public static Matrix3d Displacement(Vector3d v) =>
            new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

        /// <summary>Counterclockwise rotation by angle about the axis through center.</summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d u = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            var r = new Matrix3d(new double[]
            {
                t * u.X * u.X + c, t * u.X * u.Y - s * u.Z, t * u.X * u.Z + s * u.Y, 0,
                t * u.X * u.Y + s * u.Z, t * u.Y * u.Y + c, t * u.Y * u.Z - s * u.X, 0,
                t * u.X * u.Z - s * u.Y, t * u.Y * u.Z + s * u.X, t * u.Z * u.Z + c, 0,
                0, 0, 0, 1
            });
            Vector3d toCenter = center.GetAsVector();
            return Displacement(toCenter) * r * Displacement(-toCenter);
        }

        public static Matrix3d Scaling(double scale, Point3d center)
        {
            Vector3d toCenter = center.GetAsVector();
            var s = new Matrix3d(new double[] { scale, 0, 0, 0, 0, scale, 0, 0, 0, 0, scale, 0, 0, 0, 0, 1 });
            return Displacement(toCenter) * s * Displacement(-toCenter);
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var m = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        m[i * 4 + j] += a[i, k] * b[k, j];
            return new Matrix3d(m);
        }

        /// <summary>other times this.</summary>
        public Matrix3d PreMultiplyBy(Matrix3d other) => other * this;

        /// <summary>this times other.</summary>
        public Matrix3d PostMultiplyBy(Matrix3d other) => this * other;

        public Matrix3d Inverse()
        {
            // Gauss-Jordan elimination with partial pivoting.
            var a = new double[4, 8];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                    a[i, j] = this[i, j];
                a[i, i + 4] = 1;
            }
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < 4; r++)
                    if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col])) pivot = r;
                if (Math.Abs(a[pivot, col]) < 1e-300)
                    throw new InvalidOperationException("Matrix is singular");
                for (int j = 0; j < 8; j++)
                {
                    double tmp = a[col, j]; a[col, j] = a[pivot, j]; a[pivot, j] = tmp;
                }
                double d = a[col, col];
                for (int j = 0; j < 8; j++) a[col, j] /= d;
                for (int r = 0; r < 4; r++)
                {
                    if (r == col) continue;
                    double f = a[r, col];
                    for (int j = 0; j < 8; j++) a[r, j] -= f * a[col, j];
                }
            }
            var m = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    m[i * 4 + j] = a[i, j + 4];
            return new Matrix3d(m);
        }

        internal Point3d Apply(double x, double y, double z, double w)
        {
            return new Point3d(
                this[0, 0] * x + this[0, 1] * y + this[0, 2] * z + this[0, 3] * w,
                this[1, 0] * x + this[1, 1] * y + this[1, 2] * z + this[1, 3] * w,
                this[2, 0] * x + this[2, 1] * y + this[2, 2] * z + this[2, 3] * w);
        }
    }

    public class Point3dCollection : List<Point3d>
    {
    }

    public class IntegerCollection : List<int>
    {
    }
}
