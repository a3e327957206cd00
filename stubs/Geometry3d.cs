// Stand-in for Tekla Structures (Tekla.Structures.Geometry3d), written from this program's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Tekla.Structures.Geometry3d
{
    // `==` stays reference equality; Equals compares the coordinates exactly.
    public class Point
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Point() { }
        public Point(double x, double y) : this(x, y, 0) { }
        public Point(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point(Point p) : this(p.X, p.Y, p.Z) { }

        public void Translate(double dx, double dy, double dz) { X += dx; Y += dy; Z += dz; }

        public bool Equals(Point p) { return !ReferenceEquals(p, null) && X == p.X && Y == p.Y && Z == p.Z; }
        public override bool Equals(object o) { return Equals(o as Point); }
        // + 0.0 turns -0.0 into 0.0, which Equals treats as equal.
        public override int GetHashCode() { return ((X + 0.0).GetHashCode() * 397 ^ (Y + 0.0).GetHashCode()) * 397 ^ (Z + 0.0).GetHashCode(); }

        public static Vector operator -(Point a, Point b) { return new Vector(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Point operator +(Point p, Vector v) { return new Point(p.X + v.X, p.Y + v.Y, p.Z + v.Z); }
        public static Point operator -(Point p, Vector v) { return new Point(p.X - v.X, p.Y - v.Y, p.Z - v.Z); }
    }

    public class Vector : Point
    {
        public Vector() { }
        public Vector(double x, double y, double z) : base(x, y, z) { }
        public Vector(Point p) : base(p) { }

        public double GetLength() { return Math.Sqrt(X * X + Y * Y + Z * Z); }

        // Both return the length the vector had before.
        public double Normalize() { return Normalize(1.0); }
        public double Normalize(double length)
        {
            double old = GetLength();
            if (old > 0) { double f = length / old; X *= f; Y *= f; Z *= f; }
            return old;
        }

        public Vector GetNormal() { Vector v = new Vector(this); v.Normalize(); return v; }
        internal double Dot(Vector v) { return X * v.X + Y * v.Y + Z * v.Z; }
        public Vector Cross(Vector v) { return new Vector(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X); }

        // Radians, 0..PI.
        public double GetAngleBetween(Vector v)
        {
            double lengths = GetLength() * v.GetLength();
            if (lengths == 0) return 0;
            double c = Dot(v) / lengths;
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, c)));
        }

        public void Zero() { X = 0; Y = 0; Z = 0; }

        public static Vector operator *(Vector v, double d) { return new Vector(v.X * d, v.Y * d, v.Z * d); }
        public static Vector operator +(Vector a, Vector b) { return new Vector(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
    }

    // Infinite line through Origin along Direction (Direction = second point - first point, not normalised).
    public class Line
    {
        public Point Origin { get; set; }
        public Vector Direction { get; set; }

        public Line(Point p1, Point p2) { Origin = new Point(p1); Direction = p2 - p1; }
    }

    public class LineSegment
    {
        public Point Point1 { get; set; }
        public Point Point2 { get; set; }

        public LineSegment() { Point1 = new Point(); Point2 = new Point(); }
        public LineSegment(Point p1, Point p2) { Point1 = p1; Point2 = p2; }

        public Vector GetDirectionVector() { return Point2 - Point1; }
    }

    public class PolyLine
    {
        public ArrayList Points { get; set; }

        public PolyLine() { Points = new ArrayList(); }
    }

    public class CoordinateSystem
    {
        public Point Origin { get; set; }
        public Vector AxisX { get; set; }
        public Vector AxisY { get; set; }

        public CoordinateSystem() : this(new Point(), new Vector(1, 0, 0), new Vector(0, 1, 0)) { }
        public CoordinateSystem(Point origin, Vector axisX, Vector axisY) { Origin = origin; AxisX = axisX; AxisY = axisY; }
    }

    public class AABB
    {
        public Point MinPoint { get; set; }
        public Point MaxPoint { get; set; }

        public AABB() { MinPoint = new Point(); MaxPoint = new Point(); }
        public AABB(Point minPoint, Point maxPoint) { MinPoint = minPoint; MaxPoint = maxPoint; }

        public Point GetCenterPoint()
        {
            return new Point((MinPoint.X + MaxPoint.X) / 2, (MinPoint.Y + MaxPoint.Y) / 2, (MinPoint.Z + MaxPoint.Z) / 2);
        }
    }

    // 4x3 matrix for row vectors: p' = [x y z 1] * M; rows 0..2 hold the linear part, row 3 the translation.
    public class Matrix
    {
        private readonly double[,] m = new double[4, 3];

        public Matrix() { m[0, 0] = 1; m[1, 1] = 1; m[2, 2] = 1; }

        /// <summary>
        /// This indexer is internal here, while the real Matrix exposes its elements publicly, so
        /// code outside this assembly can only build matrices through MatrixFactory.
        /// </summary>
        internal double this[int row, int column] { get { return m[row, column]; } set { m[row, column] = value; } }

        public Point Transform(Point p)
        {
            double[] r = new double[3];
            for (int j = 0; j < 3; j++)
                r[j] = p.X * m[0, j] + p.Y * m[1, j] + p.Z * m[2, j] + m[3, j];
            return new Point(r[0], r[1], r[2]);
        }
    }

    public static class MatrixFactory
    {
        // Rotation by angle (radians, right hand rule) about the axis through the origin.
        public static Matrix Rotate(double angle, Vector axis)
        {
            Vector u = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double[,] r =
            {
                { t * u.X * u.X + c,       t * u.X * u.Y - s * u.Z, t * u.X * u.Z + s * u.Y },
                { t * u.X * u.Y + s * u.Z, t * u.Y * u.Y + c,       t * u.Y * u.Z - s * u.X },
                { t * u.X * u.Z - s * u.Y, t * u.Y * u.Z + s * u.X, t * u.Z * u.Z + c }
            };
            Matrix result = new Matrix();
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    result[i, j] = r[j, i];
            return result;
        }

        // Global -> local coordinates of the system.
        public static Matrix ToCoordinateSystem(CoordinateSystem cs)
        {
            Vector[] a = Axes(cs);
            Matrix result = new Matrix();
            for (int j = 0; j < 3; j++)
            {
                result[0, j] = a[j].X; result[1, j] = a[j].Y; result[2, j] = a[j].Z;
                result[3, j] = -(cs.Origin.X * a[j].X + cs.Origin.Y * a[j].Y + cs.Origin.Z * a[j].Z);
            }
            return result;
        }

        // Local coordinates of the system -> global.
        public static Matrix FromCoordinateSystem(CoordinateSystem cs)
        {
            Vector[] a = Axes(cs);
            Matrix result = new Matrix();
            for (int i = 0; i < 3; i++)
            {
                result[i, 0] = a[i].X; result[i, 1] = a[i].Y; result[i, 2] = a[i].Z;
            }
            result[3, 0] = cs.Origin.X; result[3, 1] = cs.Origin.Y; result[3, 2] = cs.Origin.Z;
            return result;
        }

        // Orthonormal axes: X along AxisX, Y in the plane of AxisX and AxisY, Z = X x Y.
        private static Vector[] Axes(CoordinateSystem cs)
        {
            Vector x = cs.AxisX.GetNormal();
            Vector z = x.Cross(cs.AxisY).GetNormal();
            return new[] { x, z.Cross(x), z };
        }
    }

    public static class Distance
    {
        public static double PointToPoint(Point p1, Point p2) { return (p2 - p1).GetLength(); }

        public static double PointToLine(Point p, Line line)
        {
            return (p - line.Origin).Cross(line.Direction).GetLength() / line.Direction.GetLength();
        }
    }

    public static class Parallel
    {
        public static bool LineToLine(Line line1, Line line2)
        {
            return line1.Direction.GetNormal().Cross(line2.Direction.GetNormal()).GetLength() < 1e-9;
        }
    }

    public static class Intersection
    {
        // Shortest segment between two lines: Point1 on line1, Point2 on line2; null when they are parallel.
        public static LineSegment LineToLine(Line line1, Line line2)
        {
            Vector d1 = line1.Direction, d2 = line2.Direction, r = line1.Origin - line2.Origin;
            double a = d1.Dot(d1), b = d1.Dot(d2), c = d2.Dot(d2), d = d1.Dot(r), e = d2.Dot(r);
            double den = a * c - b * b;
            if (den <= 1e-18 * a * c) return null;
            double s = (b * e - c * d) / den, t = (a * e - b * d) / den;
            return new LineSegment(line1.Origin + d1 * s, line2.Origin + d2 * t);
        }
    }

    public static class PolygonOperation
    {
        // True when the polygon runs clockwise in the XY plane (negative signed area).
        // RebarInfo.GetHookPoint offsets to the right of the bar (-PI/2) when this is true,
        // which is the inner side of the bend only for a clockwise turn.
        public static bool GetPolygonOrientation(List<Point> polygon)
        {
            double area = 0;
            for (int i = 0; i < polygon.Count; i++)
            {
                Point p = polygon[i], q = polygon[(i + 1) % polygon.Count];
                area += p.X * q.Y - q.X * p.Y;
            }
            return area < 0;
        }
    }
}
