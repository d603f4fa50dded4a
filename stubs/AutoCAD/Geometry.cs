// Stand-in for AutoCAD (Autodesk.AutoCAD.Geometry): the points, vectors, matrices and planes the
// plug-ins call. Not the real product; see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public override string ToString() { return "(" + Fmt.D(X) + "," + Fmt.D(Y) + ")"; }
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Point3d Origin { get { return new Point3d(0, 0, 0); } }
        public Point3d Add(Vector3d v) { return new Point3d(X + v.X, Y + v.Y, Z + v.Z); }
        public Point3d Subtract(Vector3d v) { return new Point3d(X - v.X, Y - v.Y, Z - v.Z); }
        public Vector3d GetVectorTo(Point3d p) { return new Vector3d(p.X - X, p.Y - Y, p.Z - Z); }
        public double DistanceTo(Point3d p) { return GetVectorTo(p).Length; }
        public Vector3d GetAsVector() { return new Vector3d(X, Y, Z); }
        public Point3d TransformBy(Matrix3d m) { return m.Apply(X, Y, Z, 1).ToPoint(); }
        public bool IsEqualTo(Point3d p, Tolerance t) { return DistanceTo(p) <= t.EqualPoint; }
        public override string ToString() { return "(" + Fmt.D(X) + "," + Fmt.D(Y) + "," + Fmt.D(Z) + ")"; }
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Vector3d XAxis { get { return new Vector3d(1, 0, 0); } }
        public static Vector3d YAxis { get { return new Vector3d(0, 1, 0); } }
        public static Vector3d ZAxis { get { return new Vector3d(0, 0, 1); } }
        public double Length { get { return Math.Sqrt(X * X + Y * Y + Z * Z); } }
        public Vector3d GetNormal()
        {
            double l = Length;
            if (l == 0) throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.InvalidInput, "zero-length vector");
            return new Vector3d(X / l, Y / l, Z / l);
        }
        public Vector3d Negate() { return new Vector3d(-X, -Y, -Z); }
        public Vector3d MultiplyBy(double f) { return new Vector3d(X * f, Y * f, Z * f); }
        public Vector3d Add(Vector3d v) { return new Vector3d(X + v.X, Y + v.Y, Z + v.Z); }
        public Vector3d Subtract(Vector3d v) { return new Vector3d(X - v.X, Y - v.Y, Z - v.Z); }
        public double DotProduct(Vector3d v) { return X * v.X + Y * v.Y + Z * v.Z; }
        public Vector3d CrossProduct(Vector3d v) { return new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X); }
        /// <summary>
        /// IsParallelTo uses a fixed bound here, 1e-9 times the product of both lengths, while
        /// AutoCAD's IsParallelTo without a tolerance argument compares against the global
        /// tolerance.
        /// </summary>
        public bool IsParallelTo(Vector3d v) { return CrossProduct(v).Length <= 1e-9 * Length * v.Length; }
        /// <summary>A unit vector perpendicular to this one, by the arbitrary axis rule of the drawing format.</summary>
        public Vector3d GetPerpendicularVector() { return Plane.ArbitraryXAxis(GetNormal()); }
        public Vector3d TransformBy(Matrix3d m) { return m.Apply(X, Y, Z, 0).ToVector(); }
        public override string ToString() { return "(" + Fmt.D(X) + "," + Fmt.D(Y) + "," + Fmt.D(Z) + ")"; }
    }

    public sealed class Tolerance
    {
        public Tolerance(double equalVector, double equalPoint) { EqualVector = equalVector; EqualPoint = equalPoint; }
        public double EqualVector { get; }
        public double EqualPoint { get; }
    }

    /// <summary>A 4x4 affine matrix, applied to column vectors.</summary>
    public struct Matrix3d
    {
        readonly double[] m;
        Matrix3d(double[] v) { m = v; }
        double[] M { get { return m ?? Identity.m; } }

        public static Matrix3d Identity { get { return new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }); } }

        internal struct V4 { public double X, Y, Z; public Point3d ToPoint() { return new Point3d(X, Y, Z); } public Vector3d ToVector() { return new Vector3d(X, Y, Z); } }
        internal V4 Apply(double x, double y, double z, double w)
        {
            double[] a = M;
            return new V4
            {
                X = a[0] * x + a[1] * y + a[2] * z + a[3] * w,
                Y = a[4] * x + a[5] * y + a[6] * z + a[7] * w,
                Z = a[8] * x + a[9] * y + a[10] * z + a[11] * w
            };
        }

        /// <summary>The matrix whose columns are the given axes and origin.</summary>
        static Matrix3d FromAxes(Point3d o, Vector3d x, Vector3d y, Vector3d z)
        {
            return new Matrix3d(new double[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1 });
        }

        public static Matrix3d Displacement(Vector3d v) { return FromAxes(Point3d.Origin.Add(v), Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis); }

        /// <summary>Rotation by angle (radians, right-handed) about the axis through center.</summary>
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
            Vector3d cv = center.GetAsVector();
            return Displacement(cv) * r * Displacement(cv.Negate());
        }

        public static Matrix3d AlignCoordinateSystem(Point3d fromOrigin, Vector3d fromXAxis, Vector3d fromYAxis, Vector3d fromZAxis,
                                                     Point3d toOrigin, Vector3d toXAxis, Vector3d toYAxis, Vector3d toZAxis)
        {
            return FromAxes(toOrigin, toXAxis, toYAxis, toZAxis) * FromAxes(fromOrigin, fromXAxis, fromYAxis, fromZAxis).Inverse();
        }

        public static Matrix3d PlaneToWorld(Plane plane) { return FromAxes(plane.PointOnPlane, plane.XAxis, plane.YAxis, plane.Normal); }
        public static Matrix3d WorldToPlane(Plane plane) { return PlaneToWorld(plane).Inverse(); }
        public static Matrix3d WorldToPlane(Vector3d normal) { return WorldToPlane(new Plane(Point3d.Origin, normal)); }

        public Point3d Origin { get { return new Point3d(M[3], M[7], M[11]); } }
        public Vector3d XAxis { get { return new Vector3d(M[0], M[4], M[8]); } }
        public Vector3d YAxis { get { return new Vector3d(M[1], M[5], M[9]); } }
        public Vector3d ZAxis { get { return new Vector3d(M[2], M[6], M[10]); } }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            double[] x = a.M, y = b.M, r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
            return new Matrix3d(r);
        }

        /// <summary>Gauss-Jordan inverse; throws for a singular matrix.</summary>
        public Matrix3d Inverse()
        {
            double[] a = (double[])M.Clone(), r = (double[])Identity.m.Clone();
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int i = c + 1; i < 4; i++) if (Math.Abs(a[i * 4 + c]) > Math.Abs(a[p * 4 + c])) p = i;
                if (Math.Abs(a[p * 4 + c]) < 1e-300) throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.InvalidInput, "singular matrix");
                for (int j = 0; j < 4; j++)
                {
                    double t = a[c * 4 + j]; a[c * 4 + j] = a[p * 4 + j]; a[p * 4 + j] = t;
                    t = r[c * 4 + j]; r[c * 4 + j] = r[p * 4 + j]; r[p * 4 + j] = t;
                }
                double d = a[c * 4 + c];
                for (int j = 0; j < 4; j++) { a[c * 4 + j] /= d; r[c * 4 + j] /= d; }
                for (int i = 0; i < 4; i++)
                {
                    if (i == c) continue;
                    double f = a[i * 4 + c];
                    for (int j = 0; j < 4; j++) { a[i * 4 + j] -= f * a[c * 4 + j]; r[i * 4 + j] -= f * r[c * 4 + j]; }
                }
            }
            return new Matrix3d(r);
        }

        internal bool IsMirroring { get { return Det3() < 0; } }
        /// <summary>The factor by which the matrix scales lengths (uniform scaling assumed).</summary>
        internal double ScaleFactor { get { return Math.Pow(Math.Abs(Det3()), 1.0 / 3); } }
        double Det3()
        {
            double[] a = M;
            return a[0] * (a[5] * a[10] - a[6] * a[9]) - a[1] * (a[4] * a[10] - a[6] * a[8]) + a[2] * (a[4] * a[9] - a[5] * a[8]);
        }
    }

    /// <summary>A plane through a point with a normal; its in-plane axes follow the drawing format's arbitrary axis rule.</summary>
    public class Plane
    {
        public Plane(Point3d origin, Vector3d normal)
        {
            PointOnPlane = origin;
            Normal = normal.GetNormal();
            XAxis = ArbitraryXAxis(Normal);
            YAxis = Normal.CrossProduct(XAxis).GetNormal();
        }
        public Point3d PointOnPlane { get; }
        public Vector3d Normal { get; }
        internal Vector3d XAxis { get; }
        internal Vector3d YAxis { get; }

        internal static Vector3d ArbitraryXAxis(Vector3d n)
        {
            Vector3d ax = (Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64) ? Vector3d.YAxis.CrossProduct(n) : Vector3d.ZAxis.CrossProduct(n);
            return ax.GetNormal();
        }
    }

    public class Point3dCollection : IEnumerable<Point3d>
    {
        readonly List<Point3d> items = new List<Point3d>();
        public int Add(Point3d p) { items.Add(p); return items.Count - 1; }
        public int Count { get { return items.Count; } }
        public Point3d this[int i] { get { return items[i]; } }
        public IEnumerator<Point3d> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    static class Fmt
    {
        internal static string D(double d) { return d.ToString("0.####", CultureInfo.InvariantCulture); }
    }
}
