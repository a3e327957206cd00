using System;
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;
using TSM = Tekla.Structures.Model;

namespace pelnovel
{
    /// <summary>
    /// Geometry functions on points of the current work plane.
    /// Functions named ...2D use only X and Y.
    /// </summary>
    public static class Geo
    {
        public static double GetDistanceBeetveenTwoPoints3D(Point point1, Point point2)
        {
            double dx = point2.X - point1.X;
            double dy = point2.Y - point1.Y;
            double dz = point2.Z - point1.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public static double GetDistanceBeetveenTwoPoints2D(Point point1, Point point2)
        {
            return GetVectorLength2D(point2.X - point1.X, point2.Y - point1.Y);
        }

        /// <summary>
        /// Are the points at the same place
        /// </summary>
        public static bool CompareTwoPoints3D(Point point1, Point point2)
        {
            return Compare.EQ(point1.X, point2.X) && Compare.EQ(point1.Y, point2.Y) && Compare.EQ(point1.Z, point2.Z);
        }

        /// <summary>
        /// Are the points at the same place in the XY plane
        /// </summary>
        public static bool CompareTwoPoints2D(Point point1, Point point2)
        {
            return Compare.EQ(point1.X, point2.X) && Compare.EQ(point1.Y, point2.Y);
        }

        /// <summary>
        /// Middle point of two points
        /// </summary>
        public static Point GetCenterPoint3D(Point point1, Point point2)
        {
            return new Point((point1.X + point2.X) / 2, (point1.Y + point2.Y) / 2, (point1.Z + point2.Z) / 2);
        }

        /// <summary>
        /// Point of the smallest coordinates of two points, coordinate by coordinate
        /// </summary>
        public static Point GetSmallest(Point point1, Point point2)
        {
            return new Point(Math.Min(point1.X, point2.X), Math.Min(point1.Y, point2.Y), Math.Min(point1.Z, point2.Z));
        }

        /// <summary>
        /// Point of the biggest coordinates of two points, coordinate by coordinate
        /// </summary>
        public static Point GetBiggest(Point point1, Point point2)
        {
            return new Point(Math.Max(point1.X, point2.X), Math.Max(point1.Y, point2.Y), Math.Max(point1.Z, point2.Z));
        }

        /// <summary>
        /// New point at the given distance from the start point towards the direction point
        /// (a negative distance goes away from it)
        /// </summary>
        public static Point MovePointOnLine(Point startPoint, Point directionPoint, double distance)
        {
            // Start (0,0,0), direction (3,4,0) and distance 10 give factor 2 and the point
            // (6,8,0). Equal points divide by zero, and the coordinates come out as NaN or
            // infinity.
            double factor = distance / GetDistanceBeetveenTwoPoints3D(startPoint, directionPoint);
            return new Point(startPoint.X + (directionPoint.X - startPoint.X) * factor,
                             startPoint.Y + (directionPoint.Y - startPoint.Y) * factor,
                             startPoint.Z + (directionPoint.Z - startPoint.Z) * factor);
        }

        /// <summary>
        /// The direction point turned around the start point by the angle in the XY plane
        /// </summary>
        /// <param name="startPoint">center of the turn</param>
        /// <param name="directionPoint">point to turn</param>
        /// <param name="angle">angle in radians, counterclockwise</param>
        public static Point GetPointByAngleDistance2D(Point startPoint, Point directionPoint, double angle)
        {
            // The distance to the direction point is kept, so this only turns it, e.g. start
            // (0,0), direction (1,0) and PI/2 give (0,1).
            return GetPointByAngleDistance2D(startPoint, directionPoint, angle, GetDistanceBeetveenTwoPoints2D(startPoint, directionPoint));
        }

        /// <summary>
        /// Point at the given distance from the start point, in the direction to the direction point
        /// turned by the angle in the XY plane
        /// </summary>
        /// <param name="startPoint">point to start from</param>
        /// <param name="directionPoint">point giving the direction</param>
        /// <param name="angle">angle in radians, counterclockwise</param>
        /// <param name="distance">distance from the start point</param>
        public static Point GetPointByAngleDistance2D(Point startPoint, Point directionPoint, double angle, double distance)
        {
            // Z comes from the start point. The Z of the direction point is ignored.
            double dx = directionPoint.X - startPoint.X;
            double dy = directionPoint.Y - startPoint.Y;
            double factor = distance / GetVectorLength2D(dx, dy);
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);

            // The unit direction is turned by the standard 2D rotation and scaled, e.g. dx=3,
            // dy=4, angle 0 and distance 10 give factor 2 and the point start + (6,8).
            return new Point(startPoint.X + (dx * cos - dy * sin) * factor,
                             startPoint.Y + (dx * sin + dy * cos) * factor,
                             startPoint.Z);
        }

        /// <summary>
        /// Vector from the first point to the second point
        /// </summary>
        public static Vector GetVectorLineSegment(Point startPoint, Point endPoint)
        {
            return new Vector(endPoint.X - startPoint.X, endPoint.Y - startPoint.Y, endPoint.Z - startPoint.Z);
        }

        /// <summary>
        /// Length of the vector in the XY plane
        /// </summary>
        public static double GetVectorLength2D(Point vector)
        {
            return GetVectorLength2D(vector.X, vector.Y);
        }

        /// <summary>
        /// Length of the vector (x, y)
        /// </summary>
        public static double GetVectorLength2D(double x, double y)
        {
            return Math.Sqrt(x * x + y * y);
        }

        /// <summary>
        /// Point of the line segment closest to the given point
        /// </summary>
        /// <param name="point">point to project</param>
        /// <param name="lineSegment">line segment to project to</param>
        /// <param name="insideSegment">true: the result stays between the end points; false: the result is on the infinite line</param>
        public static Point GetClosestPointBetweenPointAndLineSegment3D(Point point, LineSegment lineSegment, bool insideSegment)
        {
            return GetClosestPointBetweenPointAndLineSegment3D(point, lineSegment.Point1, lineSegment.Point2, insideSegment);
        }

        /// <summary>
        /// Point of the line segment from start point to end point closest to the given point
        /// </summary>
        /// <param name="insideSegment">true: the result stays between the end points; false: the result is on the infinite line</param>
        public static Point GetClosestPointBetweenPointAndLineSegment3D(Point point, Point startPoint, Point endPoint, bool insideSegment)
        {
            double dx = endPoint.X - startPoint.X;
            double dy = endPoint.Y - startPoint.Y;
            double dz = endPoint.Z - startPoint.Z;
            // Projection parameter: 0 at the start point and 1 at the end point. For start
            // (0,0,0), end (10,0,0) and point (15,3,0) it is 1.5, so the result is (10,0,0) inside
            // the segment and (15,0,0) on the line. A zero-length segment divides by zero.
            double position = ((point.X - startPoint.X) * dx + (point.Y - startPoint.Y) * dy + (point.Z - startPoint.Z) * dz)
                              / (dx * dx + dy * dy + dz * dz);

            if (insideSegment)
            {
                position = Math.Max(0.0, Math.Min(1.0, position));
            }

            return new Point(startPoint.X + dx * position, startPoint.Y + dy * position, startPoint.Z + dz * position);
        }

        /// <summary>
        /// Angle at the vertex between the lines to the two other points
        /// </summary>
        /// <returns>angle in radians, 0 to PI</returns>
        public static double GetAngle3D(Point vertex, Point point1, Point point2)
        {
            Vector vector1 = GetVectorLineSegment(vertex, point1);
            Vector vector2 = GetVectorLineSegment(vertex, point2);
            double dot = vector1.X * vector2.X + vector1.Y * vector2.Y + vector1.Z * vector2.Z;
            // Atan2 of the cross length and the dot product needs no normalizing and keeps
            // precision near 0 and PI. The cross length is never negative, so the result stays in
            // 0..PI, e.g. vertex at origin with (1,0,0) and (0,1,0) gives PI/2.
            return Math.Atan2(vector1.Cross(vector2).GetLength(), dot);
        }

        /// <summary>
        /// Coordinate system of the plane of the polygon: origin at the first point,
        /// X axis towards the second point, the other points on the positive Y side.
        /// A straight polygon gets a Y axis that is horizontal when possible.
        /// </summary>
        public static CoordinateSystem GetCoordinateSystemFromPolygon(List<Point> polygon)
        {
            // Needs at least two points, and the first two must differ, or the X axis has no
            // direction.
            Point origin = polygon[0];
            Vector axisX = GetVectorLineSegment(origin, polygon[1]);
            Vector axisY = null;

            for (int i = 2; i < polygon.Count && axisY == null; i++)
            {
                // The first point off the line of the X axis fixes the plane. normal × X is the
                // part of that point's vector perpendicular to X, so that point lies on the
                // positive Y side.
                Vector normal = axisX.Cross(GetVectorLineSegment(origin, polygon[i]));
                // The tolerance applies to the unnormalized cross length, which grows with both
                // vector lengths, so points very close to the X line count as on it.
                if (Compare.NZ(normal.GetLength()))
                {
                    axisY = normal.Cross(axisX);
                }
            }

            if (axisY == null)
            {
                // Z × X is horizontal and perpendicular to X. It is zero when X is vertical, and
                // then the global X axis is used.
                axisY = new Vector(0, 0, 1).Cross(axisX);
                if (Compare.ZR(axisY.GetLength()))
                {
                    axisY = new Vector(1, 0, 0);
                }
            }

            // Normalized only after the choices, because the tolerance tests above use the raw
            // lengths.
            axisX.Normalize();
            axisY.Normalize();
            // The origin is a new point, so later changes to the polygon's first point do not move
            // the system.
            return new CoordinateSystem(new Point(origin), axisX, axisY);
        }

        /// <summary>
        /// Copies of the points of the shape of the rebar geometry
        /// </summary>
        public static List<Point> ConvertPolygon(TSM.RebarGeometry rebarGeometry)
        {
            return ConvertPolygon(rebarGeometry.Shape);
        }

        /// <summary>
        /// Copies of the points of the polyline
        /// </summary>
        public static List<Point> ConvertPolygon(PolyLine polyLine)
        {
            List<Point> points = new List<Point>();
            foreach (Point point in polyLine.Points)
            {
                // Each point is a new object, so changing the list leaves the source geometry
                // untouched.
                points.Add(new Point(point));
            }

            return points;
        }
    }
}
