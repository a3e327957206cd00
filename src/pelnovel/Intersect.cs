using System;
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;

namespace pelnovel
{
    public static class Intersect
    {
        /// <summary>
        /// Intersection of a ray (or line) with a plane
        /// </summary>
        /// <param name="rayOrigin">start point of the ray</param>
        /// <param name="rayDirection">direction of the ray</param>
        /// <param name="planeNormal">normal of the plane</param>
        /// <param name="planePoint">a point of the plane</param>
        /// <param name="onlyForward">true: only points in the direction of the ray count; false: the whole line through the ray counts</param>
        /// <returns>the intersection point, or null when there is none</returns>
        public static Point RayToPlaneIntersection3D(Point rayOrigin, Vector rayDirection, Vector planeNormal, Point planePoint, bool onlyForward)
        {
            // Dot product of direction and normal. Zero means the ray runs parallel to the plane,
            // inside it or not, so there is no single point.
            double denominator = rayDirection.X * planeNormal.X + rayDirection.Y * planeNormal.Y + rayDirection.Z * planeNormal.Z;
            if (Compare.ZR(denominator))
            {
                return null;
            }

            // Position is measured in lengths of rayDirection, not model units. Example: origin
            // (0,0,0), direction (0,0,2), plane z = 10 with normal (0,0,1): 10 / 2 = 5, giving
            // point (0,0,10).
            double position = ((planePoint.X - rayOrigin.X) * planeNormal.X
                               + (planePoint.Y - rayOrigin.Y) * planeNormal.Y
                               + (planePoint.Z - rayOrigin.Z) * planeNormal.Z) / denominator;
            // A negative position lies behind the origin.
            if (onlyForward && Compare.LT(position, 0.0))
            {
                return null;
            }

            return new Point(rayOrigin.X + rayDirection.X * position,
                             rayOrigin.Y + rayDirection.Y * position,
                             rayOrigin.Z + rayDirection.Z * position);
        }

        /// <summary>
        /// Intersections of the infinite line through two points with a circle, in the XY plane.
        /// A tangent line gives one point.
        /// </summary>
        /// <param name="point1">first point of the line</param>
        /// <param name="point2">second point of the line</param>
        /// <param name="center">center of the circle</param>
        /// <param name="radius">radius of the circle</param>
        /// <param name="intersections">cleared and filled with 0, 1 or 2 points, ordered from point1 towards point2</param>
        public static void IntersectLineToCircle2D(Point point1, Point point2, Point center, double radius, ref List<Point> intersections)
        {
            // GetHookPoint reuses one list across calls, so no earlier result may remain.
            intersections.Clear();

            double dx = point2.X - point1.X;
            double dy = point2.Y - point1.Y;
            double dz = point2.Z - point1.Z;
            // The line is taken in XY, so point1 and point2 must differ in X or Y; Z is only
            // interpolated.
            double length = Geo.GetVectorLength2D(dx, dy);

            // position of the point of the line closest to the center, as a distance from point1
            double closest = ((center.X - point1.X) * dx + (center.Y - point1.Y) * dy) / length;
            double distance = Math.Abs((center.X - point1.X) * dy - (center.Y - point1.Y) * dx) / length;

            if (Compare.GT(distance, radius))
            {
                return;
            }

            List<double> positions = new List<double>();
            if (Compare.EQ(distance, radius))
            {
                positions.Add(closest);
            }
            else
            {
                // Half chord by Pythagoras; it is subtracted first so the points come out ordered
                // from point1. Example: centre (0,0), radius 5, line from (−10,3) to (10,3):
                // closest 10, distance 3, half 4, points (−4,3) and (4,3).
                double half = Math.Sqrt(radius * radius - distance * distance);
                positions.Add(closest - half);
                positions.Add(closest + half);
            }

            foreach (double position in positions)
            {
                // Turns the XY distance into a fraction of point1→point2, so Z follows the same
                // fraction.
                double factor = position / length;
                intersections.Add(new Point(point1.X + dx * factor, point1.Y + dy * factor, point1.Z + dz * factor));
            }
        }
    }
}
