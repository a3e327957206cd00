/*
 * Turns one geometry of a Tekla reinforcement into a list of straight Segment objects with
 * lengths, plus two parallel angle lists giving each segment's rotation about X and bending about
 * Y relative to the previous segment. The constructor runs a fixed pipeline: GetOriginalGeometry
 * may swap a circle rebar group for a short axis line, CalculateAngles creates segments and
 * angles, CorrectLengthsByBends adds developed-minus-theoretical differences, UpdatePositions
 * folds bent-back hooks into neighbouring legs, and FixCircleRebarGroupGeometry and
 * UpdateLongestSegments finish. Segments and both angle lists share positions, so every removal
 * touches all three. Helpers work inside SetPlane frames built from their points.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;
using TSG = Tekla.Structures.Geometry3d;
using TSM = Tekla.Structures.Model;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;

namespace pelnovel
{
    /// <summary>
    /// This class holds information about 3d shape of rebar.
    /// It also includes their Length, 
    /// RotationalAngles and BendingAngles. 
    /// </summary>
    public partial class RebarInfo : List<RebarInfo.Segment>
    {
        private const int REFERENCE_DIMENSION = 2;
        /// <summary>
        /// Chosen by the caller; the constructor, GetOriginalGeometry and
        /// FixCircleRebarGroupGeometry branch on whether it is RealTeklaLength, the only member of
        /// SummaryType.
        /// </summary>
        private SummaryType lengthsType;
        /// <summary>
        /// One entry per segment, in degrees: the bending about Y of that segment relative to the
        /// frame of the previous one. Kept index-aligned with the segments and with
        /// rotationXAngles.
        /// </summary>
        private List<double> bendingYAngles;
        private RebarGeometry geometry;
        /// <summary>
        /// Index of the segment whose longest part spans the greatest 2D distance; its final value
        /// comes from UpdateLongestSegments.
        /// </summary>
        private int indexOfLongestSegment2D;
        /// <summary>
        /// Index of the segment with the greatest Length, also final only after
        /// UpdateLongestSegments.
        /// </summary>
        private int indexOfLongestSegment3D;
        /// <summary>
        /// Twice the common bending radius taken from RebarGeometry, or 0 when the radii differ,
        /// there are none, or a circle group was replaced.
        /// </summary>
        private double mandrelSize;
        /// <summary>
        /// Size text from the reinforcement, or the diameter written in invariant culture for other
        /// types; the constructor parses it into the working diameter.
        /// </summary>
        private string nominalDiameter;
        private TSM.Reinforcement parent;
        /// <summary>
        /// Rotation about X per segment, in degrees, parallel to bendingYAngles.
        /// </summary>
        private List<double> rotationXAngles;

        #region Main Methods

        /// <summary>
        /// Creates new instance of this class
        /// </summary>
        /// <param name="reinforcement">reinforcement to read</param>
        /// <param name="geometryIndex">index of the rebar geometry of the reinforcement</param>
        /// <param name="lengthsType"> type of summary of the lengths of all parts of rebar</param>
        public RebarInfo(Tekla.Structures.Model.Reinforcement reinforcement, int geometryIndex, SummaryType lengthsType = SummaryType.RealTeklaLength)
            : this(reinforcement,
                  reinforcement.GetRebarGeometries(true)[geometryIndex] as TSM.RebarGeometry,
                  reinforcement.GetRebarGeometries(false)[geometryIndex] as TSM.RebarGeometry,
                  lengthsType)
        { }

        /// <summary>
        /// Creates new instance of this class.
        /// </summary>
        /// <param name="reinforcement">reinforcement to read</param>
        /// <param name="geometryWithHooks"> Geometry of rebar including hooks </param>
        /// <param name="geometryWithoutHooks"> Geometry of rebar without hooks</param>
        /// <param name="lengthsType"> type of summary of the lengths of all parts of rebar</param>
        public RebarInfo(TSM.Reinforcement reinforcement, TSM.RebarGeometry geometryWithHooks, 
                TSM.RebarGeometry geometryWithoutHooks, SummaryType lengthsType = SummaryType.RealTeklaLength)
        {
            // Stored before anything else because GetOriginalGeometry, further down, reads it to
            // decide whether to rewrite the shape points.
            this.lengthsType = lengthsType;
            Parent = reinforcement;
            // Throws ArgumentNullException when the reinforcement or either geometry is null;
            // GetOriginalGeometry may replace Geometry later for circle rebar groups.
            Geometry = new RebarGeometry(Parent, geometryWithHooks, geometryWithoutHooks);
            NominalDiameter = Geometry.RebarSize;
            MandrelSize = Geometry.MandrelSize;
            // Both angle lists must exist and be empty before CalculateAngles appends one entry
            // per segment.
            RotationXAngles = new List<double>();
            BendingYAngles = new List<double>();
            IndexOfLongestSegment2D = 0;
            IndexOfLongestSegment3D = 0;
            // The hooked polyline is the starting point set; GetOriginalGeometry may replace it
            // through its ref parameter.
            var realPoints = Geometry.Shape.Points.Cast<TSG.Point>().ToList();
            List<TSG.Point> circleGroupPoints = null;
            TSM.RebarGeometry circleGroupGeometry = null;
            LineSegment axisLine = null;
            bool haveStirrupInto1Line = false;
            double axisSlopeAngle = 0;

            // Stays 0 when both parse attempts fail, so the diameter terms in
            // CorrectLengthsByBends and the end adjustment below then add nothing.
            double dia=0.0;
            try
            {
                // Invariant culture with NumberStyles.Any accepts plain sizes such as "16" or
                // "12.5"; text with letters or symbols throws and falls through to the second
                // attempt.
                dia = double.Parse(NominalDiameter, NumberStyles.Any, CultureInfo.InvariantCulture);
            }catch (Exception ex) {
                try
                {
                    ex.ToString();
                    // Keeps only digits and the invariant decimal point, which is literal inside
                    // the character class, so "T16" becomes "16"; a failure of this second parse
                    // is caught and leaves dia at 0.
                    string withoutDecimalSeparator = Regex.Replace(NominalDiameter, "[^\\d" + CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator + "]", "");
                    dia = double.Parse(withoutDecimalSeparator, NumberStyles.Any, CultureInfo.InvariantCulture);
                }catch(Exception ex2) {
                    ex2.ToString();
                }
            }

            // For circle rebar groups that qualify, this swaps realPoints and Geometry for a
            // one-unit line and returns the data FixCircleRebarGroupGeometry needs; otherwise
            // every output stays null, false or 0.
            GetOriginalGeometry(geometryWithoutHooks, ref realPoints, out circleGroupPoints, out circleGroupGeometry, out axisLine, out haveStirrupInto1Line, out axisSlopeAngle);

            // Order matters: CalculateAngles creates the segments and angle entries that
            // CorrectLengthsByBends adjusts by index, and UpdatePositions merges hook segments
            // only after both steps are done.
            CalculateAngles(realPoints);
            CorrectLengthsByBends(Geometry, dia);
            UpdatePositions(realPoints);

            // Every segment gains a full diameter and the two end segments give half of it back,
            // so ends gain d/2 and inner legs gain d. Example with d 10 and lengths 100, 200, 100:
            // 110, 210, 110, then 105, 210, 105. A single segment gains d and loses d/2 twice,
            // ending unchanged.
            if (lengthsType == SummaryType.RealTeklaLength)
            {
                ForEach(a => { a.Length += dia; });
                this.First().Length -= dia / 2;
                this.Last().Length -= dia / 2;
            }
            // Lengths are rounded to one decimal before the circle-group step and the
            // longest-segment search, so those work with rounded values.
            ForEach(a => a.Round(1));
            FixCircleRebarGroupGeometry(circleGroupPoints, circleGroupGeometry, axisLine, haveStirrupInto1Line, axisSlopeAngle);
            // Needed because the merges and replacements above shift positions, so indices set in
            // CalculateAngles may no longer point at the intended segment.
            UpdateLongestSegments();
        }

        public List<double> BendingYAngles
        {
            get { return bendingYAngles; }
            private set { bendingYAngles = value; }
        }

        public RebarGeometry Geometry
        {
            get { return geometry; }
            private set { geometry = value; }
        }

        public int IndexOfLongestSegment2D
        {
            get { return indexOfLongestSegment2D; }
            private set { indexOfLongestSegment2D = value; }
        }

        public int IndexOfLongestSegment3D
        {
            get { return indexOfLongestSegment3D; }
            private set { indexOfLongestSegment3D = value; }
        }

        /// <summary>
        /// Indexes the list directly, so reading it on an empty list throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public Segment LongestSegment2D
        {
            get { return this[IndexOfLongestSegment2D]; }
        }

        public Segment LongestSegment3D
        {
            get { return this[IndexOfLongestSegment3D]; }
        }

        public double MandrelSize
        {
            get { return mandrelSize; }
            private set { mandrelSize = value; }
        }

        public string NominalDiameter
        {
            get { return nominalDiameter; }
            private set { nominalDiameter = value; }
        }

        public TSM.Reinforcement Parent
        {
            get { return parent; }
            private set { parent = value; }
        }

        public List<double> RotationXAngles
        {
            get { return rotationXAngles; }
            private set { rotationXAngles = value; }
        }

        /// <summary>
        /// Length correction of a straight part caused by a bend with the given angle.
        /// </summary>
        private static double GetBendCorrection(double diameter, double angle, double bendingRadius)
        {
            // angle is the deflection between two consecutive leg directions in radians, so (π −
            // angle)/2 is half the interior angle. Up to a right angle only half the diameter is
            // projected: at π/2 the tangent is 1 and the result is d/2, for example 8 for d 16.
            if (angle <= Math.PI / 2)
            {
                return diameter / 2 / Math.Tan((Math.PI - angle) / 2);
            }

            // Sharper bends also count the bending radius. Both formulas give d/2 at π/2, so the
            // correction is continuous there. Example with angle 2π/3, R 32, d 16: tan(π/6) ≈
            // 0.577, so 48 − 40/0.577 ≈ −21.3.
            return bendingRadius + diameter - (bendingRadius + diameter / 2) / Math.Tan((Math.PI - angle) / 2);
        }

        /// <summary>
        /// Lengths of the straight parts corrected by the bends on both of their ends.
        /// </summary>
        private static IList<double> GetDevelopedLengths(RebarGeometry geometry)
        {
            // Returns one value per leg of geometry.Shape, that is point count minus one, in leg
            // order.
            List<double> lengths = new List<double>();
            Vector previous = null;

            // Leg i runs from point i−1 to point i. Its start bend sits at point i−1 and uses
            // BendingRadiuses[i−2]; its end bend sits at point i and uses BendingRadiuses[i−1], so
            // radius k belongs to the bend at point k+1.
            for (int i = 1; i < geometry.Shape.Points.Count; i++)
            {
                Vector current = new Vector((TSG.Point)geometry.Shape.Points[i] - (TSG.Point)geometry.Shape.Points[i - 1]);
                double length = current.GetLength();

                // The first leg has no previous direction, so only its end bend is counted.
                if (previous != null)
                {
                    double previousAngle = previous.GetAngleBetween(current);
                    length += GetBendCorrection(geometry.Diameter, previousAngle, (double)geometry.BendingRadiuses[i - 2]);
                }

                // The last leg has no next point, so only its start bend is counted. Example: two
                // legs of 100 at a right angle with d 16 each gain 8, giving 108 and 108.
                if (i < geometry.Shape.Points.Count - 1)
                {
                    Vector next = new Vector((TSG.Point)geometry.Shape.Points[i + 1] - (TSG.Point)geometry.Shape.Points[i]);
                    double nextAngle = current.GetAngleBetween(next);
                    length += GetBendCorrection(geometry.Diameter, nextAngle, (double)geometry.BendingRadiuses[i - 1]);
                }

                lengths.Add(length);
                previous = current;
            }

            return lengths;
        }

        /// <summary>
        /// Calculates the rotation around X and the bending around Y of a line segment in the current plane.
        /// </summary>
        private static void GetSegmentAngles(LineSegment segment, ref double rotationX, ref double bendingY)
        {
            // Coordinates are read as given, so the frame the caller has begun with SetPlane
            // decides what X, Y and Z mean here.
            TSG.Point startPoint = segment.Point1;
            TSG.Point endPoint = segment.Point2;
            Vector direction = new Vector(endPoint - startPoint);
            Vector axis = new Vector(0, 0, 1);
            double angle = 0;

            // Rotation about X is measured in the YZ projection: X is dropped and the angle to +Z
            // is taken; a direction along X alone gets 0.
            direction.X = 0;
            if (Compare.EQ(direction.Z, 0) && Compare.EQ(direction.Y, 0))
            {
                angle = 0;
            }
            else
            {
                // Angle from +Z in degrees; for downward directions it is replaced by 180 minus
                // itself.
                angle = axis.GetAngleBetween(direction) * Constants.RAD_TO_DEG;
                if (Compare.LT(direction.Z, 0))
                {
                    angle = 180 - angle;
                }

                // The cross product of +Z with (0, y, z) is (−y, 0, 0), so this test makes the
                // angle negative whenever y is positive. Example: direction (0, 1, 0) is 90 from
                // +Z and becomes −90; (0, −1, 0) stays 90.
                Vector cross = axis.Cross(direction);
                if (Compare.LT(cross.Z, 0) || Compare.LT(cross.Y, 0) || Compare.LT(cross.X, 0))
                {
                    angle = -angle;
                }
            }

            rotationX = angle;

            // Bending about Y uses the full direction again, measured against +X.
            direction = new Vector(endPoint - startPoint);
            axis = new Vector(1, 0, 0);
            angle = direction.GetAngleBetween(axis) * Constants.RAD_TO_DEG;

            // Folding into 0..90, mirroring for negative X and negating for negative Z places the
            // result in −180..180. Example: (−1, 0, −1) gives 135, folds to 45, mirrors to 135 and
            // ends at −135; (1, 0, 1) gives 45.
            if (Compare.GT(angle, 90))
            {
                angle = 180 - angle;
            }

            if (Compare.LT(direction.X, 0))
            {
                angle = 180 - angle;
            }

            if (Compare.LT(direction.Z, 0))
            {
                angle = -angle;
            }

            // A negative bending flips the sign of the rotation computed above, so both angles
            // change sign together.
            if (Compare.LT(angle, 0))
            {
                rotationX = -rotationX;
            }

            bendingY = angle;
        }

        /// <summary>
        /// Finds the axis of a circular polygon.
        /// </summary>
        /// <returns>
        ///  Item1 - start point of the axis
        ///  Item2 - direction of the axis
        ///  Item3 - up direction perpendicular to the axis
        ///  Item4 - length of the axis
        /// </returns>
        private static Tuple<TSG.Point, Vector, Vector, double> GetCircleAxis(List<TSG.Point> points)
        {
            // Running extremes seeded with the largest and smallest doubles so the first fold
            // replaces them: one pair for the points, one for scaled normals, one for opposite
            // normals.
            TSG.Point minPoint = new TSG.Point(double.MaxValue, double.MaxValue, double.MaxValue);
            TSG.Point maxPoint = new TSG.Point(double.MinValue, double.MinValue, double.MinValue);
            TSG.Point minNormal = new TSG.Point(double.MaxValue, double.MaxValue, double.MaxValue);
            TSG.Point maxNormal = new TSG.Point(double.MinValue, double.MinValue, double.MinValue);
            TSG.Point minOppositeNormal = new TSG.Point(double.MaxValue, double.MaxValue, double.MaxValue);
            TSG.Point maxOppositeNormal = new TSG.Point(double.MinValue, double.MinValue, double.MinValue);

            // Walks every consecutive triple of points; with fewer than three points the loop does
            // not run and the seed values remain.
            for (int i = 0; i < points.Count - 2; i++)
            {
                int next = i + 1;
                int afterNext = i + 2;

                minPoint = Geo.GetSmallest(points[i], minPoint);
                maxPoint = Geo.GetBiggest(points[i], maxPoint);
                minPoint = Geo.GetSmallest(points[next], minPoint);
                maxPoint = Geo.GetBiggest(points[next], maxPoint);
                minPoint = Geo.GetSmallest(points[afterNext], minPoint);
                maxPoint = Geo.GetBiggest(points[afterNext], maxPoint);

                // The normal of each triple is the cross product of the unit vectors from point i
                // to the next and from the point after next back to the next; scaled by 100 and by
                // −100 it feeds the two normal folds.
                Vector toNext = new Vector(points[next] - points[i]);
                toNext.Normalize();
                Vector fromAfterNext = new Vector(points[next] - points[afterNext]);
                fromAfterNext.Normalize();
                Vector normal = toNext.Cross(fromAfterNext);
                normal.Normalize();

                minNormal = Geo.GetSmallest(normal * 100d, minNormal);
                maxNormal = Geo.GetBiggest(normal * 100d, maxNormal);
                minOppositeNormal = Geo.GetSmallest(normal * -100d, minOppositeNormal);
                maxOppositeNormal = Geo.GetBiggest(normal * -100d, maxOppositeNormal);
            }

            // The axis direction runs from the centre of the normal extremes to the centre of the
            // opposite-normal extremes, then is normalized.
            TSG.Point normalCenter = Geo.GetCenterPoint3D(minNormal, maxNormal);
            Vector axis = new Vector(Geo.GetCenterPoint3D(minOppositeNormal, maxOppositeNormal) - normalCenter);
            axis.Normalize();

            // A provisional axis line through the centre of the point extremes, reaching the
            // length of their diagonal in both directions.
            double size = Geo.GetDistanceBeetveenTwoPoints3D(minPoint, maxPoint);
            TSG.Point center = Geo.GetCenterPoint3D(minPoint, maxPoint);
            LineSegment axisLine = new LineSegment(center + axis * size, center - axis * size);

            // Each end is replaced by where a ray along the axis meets the plane through the first
            // or last point with the axis as normal; when an intersection is null, the provisional
            // end stays.
            TSG.Point axisStart = Intersect.RayToPlaneIntersection3D(center + axis, axis, axis, points.First(), false);
            TSG.Point axisEnd = Intersect.RayToPlaneIntersection3D(center + axis, axis, axis, points.Last(), false);
            if (axisStart != null)
            {
                axisLine.Point1 = axisStart;
            }

            if (axisEnd != null)
            {
                axisLine.Point2 = axisEnd;
            }

            double axisLength = Geo.GetDistanceBeetveenTwoPoints3D(axisLine.Point2, axisLine.Point1);
            // With the ends final, the direction is recomputed from them; a zero-length axis keeps
            // the earlier direction.
            if (Compare.GT(axisLength, 0))
            {
                axis = new Vector(axisLine.Point2 - axisLine.Point1);
                axis.Normalize();
            }

            // The horizontal projection of the axis decides how the up vector is built.
            Vector flatAxis = new Vector(axis);
            flatAxis.Z = 0;
            flatAxis.Normalize();

            Vector up;
            // Equal Z means the axis has no vertical component, so world Z is up.
            if (Compare.EQ(flatAxis.Z, axis.Z))
            {
                up = new Vector(0, 0, 1);
            }
            else if (Geo.CompareTwoPoints3D(flatAxis, new TSG.Point(0, 0, 0)))
            {
                // A projection equal to the origin means a vertical axis; then −X serves as up.
                up = new Vector(-1, 0, 0);
            }
            else
            {
                // For a sloped axis, side is perpendicular to the axis and to its projection, and
                // side × axis lies in the vertical plane holding the axis; of the two opposite
                // candidates the one with the larger Z is kept.
                Vector side = axis.Cross(flatAxis);
                side.Normalize();
                Vector up1 = side.Cross(axis);
                up1.Normalize();
                Vector up2 = up1 * -1d;

                if (Compare.LT(up2.Z, up1.Z))
                {
                    up = up1;
                }
                else
                {
                    up = up2;
                }
            }

            // Item1 is the final first end of the axis line and Item4 its length, so Item1 + Item2
            // * Item4 reaches the other end when that length is non-zero.
            return new Tuple<TSG.Point, Vector, Vector, double>(axisLine.Point1, axis, up, axisLength);
        }

        /// <summary>
        /// Angle of the line from the first point to the perpendicular of the second point in the XY plane.
        /// </summary>
        private static double GetAngle2D(TSG.Point point1, TSG.Point point2, bool inRadians = true)
        {
            // Coincident points in XY give 0 regardless of inRadians.
            if (Geo.CompareTwoPoints2D(point1, point2))
            {
                return 0;
            }

            TSG.Point rotated = Geo.GetPointByAngleDistance2D(point1, point2, Math.PI / 2);
            double dx = rotated.X - point1.X;
            double dy = rotated.Y - point1.Y;
            // Atan of dy/dx only covers −90..90, so the branches below move the value into 0..360
            // by quadrant: dx<0 with dy>0 adds 180, dx<0 with dy<0 adds 180, dx>0 with dy<0 adds
            // and removes 180 and the negative result then gains 360.
            double angle = Math.Atan(dy / dx) / Math.PI * 180;

            if (dx < 0 || dy < 0)
            {
                angle += 180;
            }

            if (dx > 0 && dy < 0)
            {
                angle -= 180;
            }

            if (angle < 0)
            {
                angle += 360;
            }

            double result = angle % 360;
            // When dx is 0 both signs of dy end at 90 (atan of +∞ is 90; atan of −∞ is −90, plus
            // 180), so this Y comparison turns the downward case into 270.
            if (Compare.EQ(result, 90) && Compare.LT(rotated.Y, point1.Y))
            {
                result += 180;
            }

            // Result in degrees 0..360, converted to radians unless inRadians is false, which is
            // how GetAnglePoints calls it.
            return result * (inRadians ? Constants.DEG_TO_RAD : 1);
        }

        /// <summary>
        /// Moves from point against (dx, dy) by distance, using distance/length as the fraction;
        /// callers pass vectors pointing toward the corner, so the result lies on the leg away from
        /// it. Only X and Y are used to build the result.
        /// </summary>
        private static TSG.Point GetProportionalPoint(TSG.Point point, double distance, double length, double dx, double dy)
        {
            double factor = distance / length;
            return new TSG.Point(point.X - dx * factor, point.Y - dy * factor);
        }

        /// <summary>
        /// Calculates the points of the fillet arc at the given corner.
        /// </summary>
        private static List<TSG.Point> GetAnglePoints(TSG.Point anglePoint, TSG.Point point1, TSG.Point point2, double radius)
        {
            // All three points are required; any null throws ArgumentNullException.
            if (anglePoint == null || point1 == null || point2 == null)
            {
                throw new ArgumentNullException();
            }

            // The plane is built from the points in leg, corner, leg order, and the arc points are
            // registered with it before End, the same way as the inputs.
            SetPlane sp = new SetPlane(new TSM.Model());
            sp.Add(new TSG.Point[] { anglePoint, point1, point2 });
            sp.Begin(Geo.GetCoordinateSystemFromPolygon(new List<TSG.Point> { point1, anglePoint, point2 }));

            TSG.Point vector1 = new TSG.Point(anglePoint - point1);
            TSG.Point vector2 = new TSG.Point(anglePoint - point2);
            // Half the difference of the two leg directions is half the interior angle, so
            // segmentLength = radius / tan(half) is the distance from the corner to each tangent
            // point. Example: a right-angle corner with radius 80 has tan 1, putting the tangent
            // points 80 along each leg.
            double tangent = Math.Abs(Math.Tan((Math.Atan2(vector1.Y, vector1.X) - Math.Atan2(vector2.Y, vector2.X)) / 2));
            double segmentLength = radius / tangent;
            double arcRadius = radius;
            double length1 = Geo.GetVectorLength2D(vector1);
            double length2 = Geo.GetVectorLength2D(vector2);
            double minLength = Math.Min(length1, length2);

            // When the tangent distance exceeds the shorter leg, it is clamped to that leg and the
            // radius shrinks to fit. Example: right angle, legs 50 and 200, radius 80:
            // segmentLength 50 and arcRadius 50.
            if (segmentLength > minLength)
            {
                segmentLength = minLength;
                arcRadius = minLength * tangent;
            }

            TSG.Point tangentPoint1 = GetProportionalPoint(anglePoint, segmentLength, length1, vector1.X, vector1.Y);
            TSG.Point tangentPoint2 = GetProportionalPoint(anglePoint, segmentLength, length2, vector2.X, vector2.Y);
            // The sum of the vectors from each tangent point to the corner runs along the
            // bisector; the centre lies back along it at the hypotenuse of segmentLength and
            // arcRadius from the corner.
            TSG.Point bisector = new TSG.Point(anglePoint.X * 2 - tangentPoint1.X - tangentPoint2.X, anglePoint.Y * 2 - tangentPoint1.Y - tangentPoint2.Y);
            double bisectorLength = Geo.GetVectorLength2D(bisector);
            double centerDistance = Geo.GetVectorLength2D(segmentLength, arcRadius);
            TSG.Point center = GetProportionalPoint(anglePoint, centerDistance, bisectorLength, bisector.X, bisector.Y);

            // The two tangent points seen from the centre give a start and an end angle in
            // degrees, smaller one first.
            double startAngle = Math.Min(GetAngle2D(center, tangentPoint2, false), GetAngle2D(center, tangentPoint1, false));
            double endAngle = Math.Max(GetAngle2D(center, tangentPoint2, false), GetAngle2D(center, tangentPoint1, false));

            List<TSG.Point> arcPoints = new List<TSG.Point>();
            // Six candidate arc points: indices 0 and 3 at the start and end angles, indices 1 and
            // 2 a quarter turn below the start and above the end, indices 4 and 5 a quarter turn
            // above the start and below the end.
            List<double> angles = new List<double>
            {
                startAngle,
                startAngle - 90,
                endAngle + 90,
                endAngle,
                startAngle + 90,
                endAngle - 90
            };

            foreach (double angle in angles)
            {
                // Each angle is shifted back by 90 degrees before cos and sin.
                double x = center.X + Math.Cos(angle * Math.PI / 180 - Math.PI / 2) * arcRadius;
                double y = center.Y + Math.Sin(angle * Math.PI / 180 - Math.PI / 2) * arcRadius;
                arcPoints.Add(new TSG.Point(x, y));
            }

            // Callers read indices 1 and 2; when index 4 lies nearer the corner than index 1, the
            // pair 4 and 5 takes their place.
            if (Compare.LT(Geo.GetDistanceBeetveenTwoPoints2D(arcPoints[4], anglePoint), Geo.GetDistanceBeetveenTwoPoints2D(arcPoints[1], anglePoint)))
            {
                arcPoints[1] = new TSG.Point(arcPoints[4]);
                arcPoints[2] = new TSG.Point(arcPoints[5]);
            }

            sp.Add(arcPoints);
            sp.End();

            return arcPoints;
        }

        /// <summary>
        /// Finds the point where the bend of a hook starts.
        /// </summary>
        private static TSG.Point GetHookPoint(TSG.Point point1, TSG.Point point2, TSG.Point point3, RebarGeometry geometry, int bendingIndex)
        {
            // Works in a plane from the three points: point1 to point2 is the leg, point2 the
            // corner, point3 the end of the other leg.
            SetPlane sp = new SetPlane(new TSM.Model());
            sp.Add(new TSG.Point[] { point1, point2, point3 });
            sp.Begin(Geo.GetCoordinateSystemFromPolygon(new List<TSG.Point> { point1, point2, point3 }));

            double bendingRadius = (double)geometry.BendingRadiuses[bendingIndex];
            double diameter = geometry.Diameter;
            List<TSG.Point> polygon = new List<TSG.Point> { point1, point2, point3 };
            // The polygon orientation picks the side, ±π/2, on which the bend's centre lies.
            double side = (PolygonOperation.GetPolygonOrientation(polygon) ? -1d : 1d) * (Math.PI / 2);
            // Offset of the bar axis from the bend centre: bending radius plus half the diameter.
            double offset = bendingRadius + diameter / 2;

            // Both legs are offset by that amount toward the chosen side; Point1 of the
            // intersection of the offset lines serves as the bend centre.
            TSG.Point offsetPoint1 = Geo.GetPointByAngleDistance2D(point1, point2, side, offset);
            TSG.Point offsetPoint2 = Geo.GetPointByAngleDistance2D(point2, point1, -side, offset);
            TSG.Point offsetPoint3 = Geo.GetPointByAngleDistance2D(point2, point3, side, offset);
            TSG.Point offsetPoint4 = Geo.GetPointByAngleDistance2D(point3, point2, -side, offset);
            LineSegment centerLine = Intersection.LineToLine(new Line(offsetPoint1, offsetPoint2), new Line(offsetPoint3, offsetPoint4));

            List<TSG.Point> intersections = new List<TSG.Point>();
            // Where the first leg meets the circle of radius offset; no hit leaves hookPoint null
            // and falls back to point2.
            Intersect.IntersectLineToCircle2D(point1, point2, centerLine.Point1, offset, ref intersections);

            TSG.Point hookPoint = null;
            if (intersections.Count > 0)
            {
                TSG.Point lower = intersections[0];
                TSG.Point upper = point2;

                // Bisection between the first hit and the corner: at each midpoint a 1000-long
                // perpendicular toward the chosen side is intersected with the circle of radius R
                // + d. One hit accepts lower; several hits move lower to the midpoint and accept
                // it once the outermost hits are within 5; no hit moves upper down. It stops when
                // lower and upper coincide.
                while (hookPoint == null && Compare.NZ(Geo.GetDistanceBeetveenTwoPoints3D(lower, upper)))
                {
                    TSG.Point middle = Geo.MovePointOnLine(lower, upper, Geo.GetDistanceBeetveenTwoPoints3D(lower, upper) / 2);
                    TSG.Point far = Geo.GetPointByAngleDistance2D(middle, upper, side, 1000d);
                    Intersect.IntersectLineToCircle2D(middle, far, centerLine.Point1, bendingRadius + diameter, ref intersections);

                    if (intersections.Count == 1)
                    {
                        hookPoint = lower;
                    }
                    else if (intersections.Count > 0)
                    {
                        lower = middle;
                        if (Compare.LE(Geo.GetDistanceBeetveenTwoPoints3D(intersections[0], intersections[intersections.Count - 1]), 5d))
                        {
                            hookPoint = lower;
                        }
                    }
                    else
                    {
                        upper = middle;
                    }
                }
            }

            // Without a result, the corner itself is returned.
            if (hookPoint == null)
            {
                hookPoint = point2;
            }

            sp.Add(new TSG.Point[] { hookPoint });
            sp.End();

            return hookPoint;
        }

        /// <summary>
        /// Replaces the geometry of a circle rebar group without hooks by the line of its axis.
        /// </summary>
        private void GetOriginalGeometry(TSM.RebarGeometry geometryWithoutHooks, ref List<TSG.Point> realPoints, out List<TSG.Point> circleGroupPoints,
            out TSM.RebarGeometry circleGroupGeometry, out LineSegment axisLine, out bool haveStirrupInto1Line, out double axisSlopeAngle)
        {
            // Outputs start neutral so every early return leaves FixCircleRebarGroupGeometry with
            // nothing to do.
            circleGroupPoints = null;
            circleGroupGeometry = null;
            axisLine = null;
            haveStirrupInto1Line = false;
            axisSlopeAngle = 0;

            // Only circle rebar groups with at least one bending radius are rewritten.
            if (!(Parent is TSM.CircleRebarGroup) || Geometry.BendingRadiuses.Count <= 0)
            {
                return;
            }

            TSM.CircleRebarGroup groupParent = (TSM.CircleRebarGroup)Parent;
            bool hasStartHook = groupParent.StartHook.Shape != TSM.RebarHookData.RebarHookShapeEnum.NO_HOOK;
            bool hasEndHook = groupParent.EndHook.Shape != TSM.RebarHookData.RebarHookShapeEnum.NO_HOOK;
            // A hook at either end keeps the full geometry; for spirals, more than one distinct
            // spacing value also keeps it.
            bool keepGeometry = hasStartHook | hasEndHook;

            if (groupParent.StirrupType == TSM.CircleRebarGroup.CircleRebarGroupStirrupTypeEnum.STIRRUP_TYPE_SPIRAL && !keepGeometry)
            {
                keepGeometry = groupParent.Spacings.Cast<double>().ToList().Distinct().Count() > 1;
            }

            if (keepGeometry)
            {
                return;
            }

            TSG.Point origin = new TSG.Point(0, 0, 0);
            // From here the unhooked geometry is passed as both arguments of RebarGeometry and
            // becomes the new Geometry.
            circleGroupGeometry = geometryWithoutHooks;
            circleGroupPoints = Geo.ConvertPolygon(circleGroupGeometry);
            Geometry = new RebarGeometry(Parent, circleGroupGeometry, circleGroupGeometry);

            // Item1 is the start of the circle axis, Item2 its unit direction, Item3 the up
            // vector, Item4 its length.
            Tuple<TSG.Point, Vector, Vector, double> axis = GetCircleAxis(circleGroupPoints);
            Vector up = axis.Item3;
            axisLine = new LineSegment(axis.Item1, axis.Item1 + axis.Item2 * axis.Item4);

            // The axis is turned around when its far end is nearer the world origin, so the start
            // ends up nearer the origin; ties are left unchanged.
            if (Compare.LT(Geo.GetDistanceBeetveenTwoPoints3D(origin, axisLine.Point2), Geo.GetDistanceBeetveenTwoPoints3D(origin, axisLine.Point1)))
            {
                axis = new Tuple<TSG.Point, Vector, Vector, double>(axisLine.Point2, axis.Item2 * -1d, axis.Item3, axis.Item4);
                axisLine = new LineSegment(axis.Item1, axis.Item1 + axis.Item2 * axis.Item4);
            }

            // Slope of the axis against the horizontal in degrees: 90 for a vertical axis, else
            // the angle between the direction and its horizontal projection, negated when the
            // direction rises. Example: (0.707, 0, 0.707) gives 45, then −45. A horizontal axis
            // keeps 0.
            if (Compare.NE(axis.Item2.Z, 0))
            {
                TSG.Point direction = new TSG.Point(axis.Item2);
                TSG.Point flatDirection = new TSG.Point(axis.Item2);
                flatDirection.Z = 0;

                if (Geo.CompareTwoPoints3D(flatDirection, origin))
                {
                    axisSlopeAngle = 90;
                }
                else
                {
                    axisSlopeAngle = Geo.GetAngle3D(origin, direction, flatDirection) * Constants.RAD_TO_DEG;
                }

                if (Compare.LT(flatDirection.Z, direction.Z))
                {
                    axisSlopeAngle = axisSlopeAngle * -1;
                }
            }

            // The start lies RadiusValues[0] along −up from the axis start, and the end one unit
            // from it along axis × up.
            TSG.Point startPoint = axis.Item1 - up * (double)groupParent.RadiusValues[0];
            Vector normal = axis.Item2.Cross(up);
            normal.Normalize();
            TSG.Point endPoint = startPoint + normal;

            // The point nearer the origin comes first; a swap sets haveStirrupInto1Line and keeps
            // the slope sign, no swap negates the slope.
            if (Compare.LT(Geo.GetDistanceBeetveenTwoPoints3D(origin, endPoint), Geo.GetDistanceBeetveenTwoPoints3D(origin, startPoint)))
            {
                TSG.Point swap = startPoint;
                startPoint = endPoint;
                endPoint = swap;
                haveStirrupInto1Line = true;
            }
            else
            {
                axisSlopeAngle = axisSlopeAngle * -1;
            }

            // realPoints becomes a two-point line of length 1, so CalculateAngles makes a single
            // segment that FixCircleRebarGroupGeometry later replaces.
            realPoints = new List<TSG.Point> { startPoint, endPoint };

            // For other summary types the geometry's own shape is reduced to the same two points.
            if (lengthsType != SummaryType.RealTeklaLength)
            {
                Geometry.Shape.Points = new System.Collections.ArrayList { startPoint, endPoint };
            }
        }

        /// <summary>
        /// Merges the end hook into the last segment.
        /// </summary>
        private TSG.Point ModifyEndPosition(List<TSG.Point> realPoints, Tuple<bool, bool> positionChangeState)
        {
            // Mirror of ModifyStartPosition for the end hook: it reads the last points of
            // realPoints and replaces the last two segments.
            TSG.Point result = null;

            // Nothing happens unless UpdatePoints reported a bent-back end hook and there are at
            // least two segments.
            if (!positionChangeState.Item2 || Count <= 1)
            {
                return result;
            }

            SetPlane set = new SetPlane(new TSM.Model());
            set.Add(realPoints);
            set.Begin(Geo.GetCoordinateSystemFromPolygon(realPoints));

            // A hook of exactly ±180 degrees keeps its segment lengths and yields no hook point;
            // the merge of angles and segments below still runs.
            if (Compare.NE(Math.Abs(Geometry.EndHook.Angle), 180d))
            {
                // The last three points are kept on the new segments; p3 is the last point and p4
                // the fourth from last.
                List<TSG.Point> originalPoints = new List<TSG.Point> { realPoints[realPoints.Count - 3], realPoints[realPoints.Count - 2], realPoints[realPoints.Count - 1] };
                TSG.Point p3 = realPoints[realPoints.Count - 1];
                TSG.Point p4 = realPoints[realPoints.Count - 4];
                // With a fifth-from-last point and GetAngle3D at p4 below π/2, p4 moves to a
                // fillet tangent point on the leg toward the third-from-last point, using the
                // second-to-last radius and choosing the projection farther from its arc point.
                if (realPoints.Count - 5 >= 0 && Compare.LT(Geo.GetAngle3D(p4, realPoints[realPoints.Count - 5], realPoints[realPoints.Count - 3]), Constants.PI / 2))
                {
                    LineSegment l4 = new LineSegment(realPoints[realPoints.Count - 3], p4);
                    double hookBendingRadius4 = (double)Geometry.BendingRadiuses[Geometry.BendingRadiuses.Count - 2];
                    List<TSG.Point> angle4P = GetAnglePoints(p4, realPoints[realPoints.Count - 3], realPoints[realPoints.Count - 5], hookBendingRadius4);
                    TSG.Point p8 = Geo.GetClosestPointBetweenPointAndLineSegment3D(angle4P[1], l4, true);
                    TSG.Point p9 = Geo.GetClosestPointBetweenPointAndLineSegment3D(angle4P[2], l4, true);

                    if (Compare.GT(Geo.GetDistanceBeetveenTwoPoints3D(p8, angle4P[1]), Geo.GetDistanceBeetveenTwoPoints3D(p9, angle4P[2])))
                    {
                        p4 = p8;
                    }
                    else
                    {
                        p4 = p9;
                    }
                }
                // Point1 of the intersection of the line through the last two points and the line
                // from the third-from-last point to p4 is used as the corner of the two straight
                // lines.
                Line l1 = new Line(p3, realPoints[realPoints.Count - 2]);
                Line l2 = new Line(realPoints[realPoints.Count - 3], p4);
                LineSegment l3 = Intersection.LineToLine(l1, l2);

                GetHookPoint(p3, l3.Point1, p4, Geometry, Geometry.BendingRadiuses.Count - 1);
                // For hooks beyond 90 degrees both lengths stop at a fillet of hook radius plus
                // d/2 around that corner, taking for each line the projection farther from its arc
                // point; otherwise they run to the corner itself.
                if (Compare.GT(Math.Abs(Geometry.EndHook.Angle), 90d))
                {
                    double hookFilletRadius = Geometry.EndHook.Radius + ((Geometry.Diameter / 2));
                    List<TSG.Point> hookCirclePoints4 = GetAnglePoints(l3.Point1, p3, p4, hookFilletRadius);
                    TSG.Point p5 = Geo.GetClosestPointBetweenPointAndLineSegment3D(hookCirclePoints4[1], l3.Point1, p3, true);
                    TSG.Point p6 = Geo.GetClosestPointBetweenPointAndLineSegment3D(hookCirclePoints4[2], l3.Point1, p3, true);
                    TSG.Point p7 = Geo.GetClosestPointBetweenPointAndLineSegment3D(hookCirclePoints4[1], l3.Point1, p4, true);
                    TSG.Point p10 = Geo.GetClosestPointBetweenPointAndLineSegment3D(hookCirclePoints4[2], l3.Point1, p4, true);

                    Segment part1, part2;
                    if (Compare.GT(Geo.GetDistanceBeetveenTwoPoints3D(p5, hookCirclePoints4[1]), Geo.GetDistanceBeetveenTwoPoints3D(p6, hookCirclePoints4[2])))
                    {
                        part1 = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(p3, p5), originalPoints.ToArray());
                    }
                    else
                    {
                        part1 = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(p3, p6), originalPoints.ToArray());
                    }

                    if (Compare.GT(Geo.GetDistanceBeetveenTwoPoints3D(p7, hookCirclePoints4[1]), Geo.GetDistanceBeetveenTwoPoints3D(p10, hookCirclePoints4[2])))
                    {
                        part2 = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(p4, p7), originalPoints.ToArray());
                    }
                    else
                    {
                        part2 = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(p4, p10), originalPoints.ToArray());
                    }

                    this[Count - 1] = part1;
                    this[Count - 2] = part2;
                }
                else
                {
                    this[Count - 1] = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(p3, l3.Point1), originalPoints.ToArray());
                    this[Count - 2] = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(p4, l3.Point1), originalPoints.ToArray());
                }

                // The returned hook point is searched from the p4 side toward the corner with the
                // last bending radius.
                result = new TSG.Point(GetHookPoint(p4, l3.Point1, p3, Geometry, Geometry.BendingRadiuses.Count - 1));
            }

            if (result != null)
            {
                set.Add(new TSG.Point[] { result });
            }

            set.End();

            // The hook segment is folded into the last one: its angles are added to the last
            // entries, its first point is prepended when missing, then it and its angle entries
            // are removed, keeping all three lists aligned.
            BendingYAngles[BendingYAngles.Count - 1] += BendingYAngles[BendingYAngles.Count - 2];
            RotationXAngles[RotationXAngles.Count - 1] += RotationXAngles[RotationXAngles.Count - 2];
            if (!this[Count - 1].Contains(this[Count - 2].First()))
            {
                this[Count - 1].Insert(0, this[Count - 2].First());
            }
            RemoveAt(Count - 2);

            BendingYAngles.RemoveAt(BendingYAngles.Count - 2);
            RotationXAngles.RemoveAt(RotationXAngles.Count - 2);

            return result;
        }

        /// <summary>
        /// Updates the segments at bent back hooks
        /// </summary>
        /// <param name="realPoints"> Points that create the real position of rebar in space</param>
        private void UpdatePositions(List<TSG.Point> realPoints)
        {
            // UpdatePoints reports which hooks are bent back and also removes one bending radius
            // per bent-back hook, so radius indices used below refer to the shortened list.
            var positionChangeState = Geometry.UpdatePoints();
            // The start goes first; ModifyEndPosition reads its segments, angles and radii from
            // the end of the lists, so the removal at index 1 does not move its targets.
            TSG.Point startPoint = ModifyStartPosition(realPoints, positionChangeState);
            TSG.Point endPoint = ModifyEndPosition(realPoints, positionChangeState);

            // With both hooks merged and exactly three segments left, the middle one is remeasured
            // between the two hook points. Example: hook points 500 apart set this[1].Length to
            // 500.
            if (Count - 2 == 1 && startPoint != null && endPoint != null)
            {
                this[1].Length = Geo.GetDistanceBeetveenTwoPoints3D(startPoint, endPoint);
            }
        }

        /// <summary>
        /// Corrects the segment lengths by the difference between developed and theoretical lengths
        /// </summary>
        /// <param name="geometry">geometry of the rebar</param>
        /// <param name="nominalDiameter">nominal diameter of the rebar</param>
        private void CorrectLengthsByBends(RebarGeometry geometry, double nominalDiameter)
        {
            // Developed lengths follow the bend-corrected chords; the theoretical lengths below
            // repeat the fillet shortening of CalculateAngles plus diameter offsets, and their
            // difference is added to each segment.
            List<double> developedLengths = (List<double>)GetDevelopedLengths(geometry);
            List<double> theoreticalLengths = new List<double>();

            // The points come from geometry.Shape while BendingYAngles is indexed with the same
            // positions, so both must describe the same polyline.
            var local = geometry.Shape.Points.Cast<TSG.Point>().ToList();

            SetPlane sp = new SetPlane(new TSM.Model());
            sp.Add(local);
            sp.Begin(Geo.GetCoordinateSystemFromPolygon(local));

            for (int i = 1; i < local.Count; i++)
            {
                var t1 = new TSG.Point(local[i - 1]);
                var t2 = new TSG.Point(local[i]);

                Vector normal = new Vector(t2 - t1);
                double totalLength = normal.Normalize();

                // BendingYAngles[i] belongs to the leg starting at point i, so it is the bend at
                // this leg's end, and [i−1] the bend at its start; out-of-range indices fall back
                // to entry 0.
                double hookBendingAngle = BendingYAngles.Count > i ? BendingYAngles[i] : BendingYAngles[0];
                double prevhookBendingAngle = BendingYAngles.Count > i - 1 ? BendingYAngles[i - 1] : BendingYAngles[0];

                // Bends beyond 90 degrees pull the end back to the fillet tangent point built with
                // that bend's radius plus d/2.
                if (i + 1 < local.Count && Compare.GT(Math.Abs(hookBendingAngle), 90d))
                {
                    var t3 = new TSG.Point(local[i + 1]);
                    double filletRadius = (double)geometry.BendingRadiuses[i - 1] + (geometry.Diameter / 2);
                    var points1 = GetAnglePoints(t2, t1, t3, filletRadius);
                    var tempPoint1 = Geo.GetClosestPointBetweenPointAndLineSegment3D(points1[1], t1, t2, true);
                    var tempPoint2 = Geo.GetClosestPointBetweenPointAndLineSegment3D(points1[2], t1, t2, true);

                    if (Compare.GT(Geo.GetDistanceBeetveenTwoPoints3D(tempPoint1, points1[1]), Geo.GetDistanceBeetveenTwoPoints3D(tempPoint2, points1[2])))
                    {
                        t2 = tempPoint1;
                    }
                    else
                    {
                        t2 = tempPoint2;
                    }
                }

                // For a bend between 0 and 90 degrees the end is pushed forward by (d/2)/tan(half
                // the interior angle), taken from the bisector of the two legs. Example: d 16 and
                // a 120 degree interior: tan 60° ≈ 1.73, giving about 4.6; a right-angle interior
                // gives d/2.
                if (i + 1 < local.Count && Compare.LT(Math.Abs(hookBendingAngle), 90d) && Compare.GT(Math.Abs(hookBendingAngle), 0d))
                {
                    var normal1 = new Vector(new TSG.Point(local[i + 1]) - t2);
                    normal1.Normalize();
                    var normal2 = new Vector(t1 - t2);
                    normal2.Normalize();

                    var normal3 = new Vector(normal1 + normal2);
                    normal3.Normalize();

                    var angle = Geo.GetAngle3D(t2, t2 + normal2, t2 + normal3);
                    var distance = (nominalDiameter / 2) / Math.Tan(angle);

                    t2 += (normal * distance);
                }
                else if (i < local.Count - 1)
                {
                    t2 += (normal * (nominalDiameter / 2));
                }

                // The same two rules apply at the leg's start using the previous bend, moving t1
                // backwards; the first leg's start is never moved.
                if (i > 1 && Compare.GT(Math.Abs(prevhookBendingAngle), 90d))
                {
                    var t0 = new TSG.Point(local[i - 2]);
                    var filletRadius = (double)geometry.BendingRadiuses[i - 2] + (geometry.Diameter / 2);
                    var points1 = GetAnglePoints(t1, t2, t0, filletRadius);
                    var tempPoint1 = Geo.GetClosestPointBetweenPointAndLineSegment3D(points1[1], t2, t1, true);
                    var tempPoint2 = Geo.GetClosestPointBetweenPointAndLineSegment3D(points1[2], t2, t1, true);

                    if (Compare.GT(Geo.GetDistanceBeetveenTwoPoints3D(tempPoint1, points1[1]), Geo.GetDistanceBeetveenTwoPoints3D(tempPoint2, points1[2])))
                    {
                        t1 = tempPoint1;
                    }
                    else
                    {
                        t1 = tempPoint2;
                    }
                }

                if (i > 1 && Compare.LT(Math.Abs(prevhookBendingAngle), 90d) && Compare.GT(Math.Abs(prevhookBendingAngle), 0d))
                {
                    var t0 = new TSG.Point(local[i - 2]);
                    var normal1 = new Vector(t0 - t1);
                    normal1.Normalize();
                    var normal2 = new Vector(t2 - t1);
                    normal2.Normalize();

                    var vector3 = new Vector(normal1 + normal2);
                    vector3.Normalize();

                    var angle = Geo.GetAngle3D(t1, t1 + normal2, t1 + vector3);

                    var distance = (nominalDiameter / 2) / Math.Tan(angle);

                    t1 -= (normal * distance);
                }
                else if (i != 1)
                {
                    t1 -= (normal * (nominalDiameter / 2));
                }

                var realLength = Distance.PointToPoint(t1, t2);

                // Unrounded when a radius exists for this position, otherwise rounded to two
                // decimals, as in CalculateAngles.
                if (geometry.BendingRadiuses != null && geometry.BendingRadiuses.Count > i - 1)
                {
                    theoreticalLengths.Add(realLength);
                }
                else
                {
                    theoreticalLengths.Add(Math.Round(realLength, 2));
                }
            }

            sp.End();

            // Only as many entries as there are segments are used; the + operator builds a new
            // Segment with the same points and the summed length.
            for (int i = 0; i < this.Count; i++)
            {
                // add the difference between developed length and theoretical length.
                this[i] += developedLengths[i] - theoreticalLengths[i];
            }
        }

        /// <summary>
        /// Merges the start hook into the first segment.
        /// </summary>
        private TSG.Point ModifyStartPosition(List<TSG.Point> realPoints, Tuple<bool, bool> positionChangeState)
        {
            TSG.Point result = null;

            // Runs only when UpdatePoints reported a bent-back start hook and there are at least
            // two segments.
            if (!positionChangeState.Item1 || Count <= 1)
            {
                return result;
            }

            SetPlane set = new SetPlane(new TSM.Model());
            set.Add(realPoints);
            set.Begin(Geo.GetCoordinateSystemFromPolygon(realPoints));

            if (Compare.NE(Math.Abs(Geometry.StartHook.Angle), 180d))
            {
                // The first three points are kept on the new segments; p3 is the first point and
                // p4 the fourth.
                var originalPoints = new List<TSG.Point> { realPoints[0], realPoints[1], realPoints[2] };
                TSG.Point p3 = realPoints[0];
                TSG.Point p4 = realPoints[3];
                // With a fifth point and GetAngle3D at p4 below π/2, p4 moves to a fillet tangent
                // point on the leg toward the third point, using BendingRadiuses[2].
                if (realPoints.Count > 4 && Compare.LT(Geo.GetAngle3D(p4, realPoints[4], realPoints[2]), Constants.PI / 2))
                {
                    LineSegment l4 = new LineSegment(realPoints[2], p4);
                    double hookBendingRadius4 = (double)Geometry.BendingRadiuses[2];
                    List<TSG.Point> angle4P = GetAnglePoints(p4, realPoints[2], realPoints[4], hookBendingRadius4);
                    TSG.Point p8 = Geo.GetClosestPointBetweenPointAndLineSegment3D(angle4P[1], l4, true);
                    TSG.Point p9 = Geo.GetClosestPointBetweenPointAndLineSegment3D(angle4P[2], l4, true);

                    if (Compare.GT(Geo.GetDistanceBeetveenTwoPoints3D(p8, angle4P[1]), Geo.GetDistanceBeetveenTwoPoints3D(p9, angle4P[2])))
                    {
                        p4 = p8;
                    }
                    else
                    {
                        p4 = p9;
                    }
                }
                // The line through the first two points and the line through the third point and
                // p4 meet at l3.Point1, used as the corner of the two straight lines.
                Line l1 = new Line(p3, realPoints[1]);
                Line l2 = new Line(realPoints[2], p4);
                LineSegment l3 = Intersection.LineToLine(l1, l2);

                GetHookPoint(p3, l3.Point1, p4, Geometry, 0);
                // Beyond 90 degrees both lengths end at the fillet around that corner with the
                // hook radius plus d/2; otherwise they end at the corner.
                if (Compare.GT(Math.Abs(Geometry.StartHook.Angle), 90d))
                {
                    double hookFilletRadius = Geometry.StartHook.Radius + ((Geometry.Diameter / 2));
                    List<TSG.Point> hookCirclePoints4 = GetAnglePoints(l3.Point1, p3, p4, hookFilletRadius);
                    TSG.Point p5 = Geo.GetClosestPointBetweenPointAndLineSegment3D(hookCirclePoints4[1], l3.Point1, p3, true);
                    TSG.Point p6 = Geo.GetClosestPointBetweenPointAndLineSegment3D(hookCirclePoints4[2], l3.Point1, p3, true);
                    TSG.Point p7 = Geo.GetClosestPointBetweenPointAndLineSegment3D(hookCirclePoints4[1], l3.Point1, p4, true);
                    TSG.Point p10 = Geo.GetClosestPointBetweenPointAndLineSegment3D(hookCirclePoints4[2], l3.Point1, p4, true);

                    Segment part1, part2;
                    if (Compare.GT(Geo.GetDistanceBeetveenTwoPoints3D(p5, hookCirclePoints4[1]), Geo.GetDistanceBeetveenTwoPoints3D(p6, hookCirclePoints4[2])))
                    {
                        part1 = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(p3, p5), originalPoints.ToArray());
                    }
                    else
                    {
                        part1 = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(p3, p6), originalPoints.ToArray());
                    }

                    if (Compare.GT(Geo.GetDistanceBeetveenTwoPoints3D(p7, hookCirclePoints4[1]), Geo.GetDistanceBeetveenTwoPoints3D(p10, hookCirclePoints4[2])))
                    {
                        part2 = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(p4, p7), originalPoints.ToArray());
                    }
                    else
                    {
                        part2 = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(p4, p10), originalPoints.ToArray());
                    }

                    this[0] = part1;
                    this[1] = part2;
                }
                else
                {
                    this[0] = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(p3, l3.Point1), originalPoints.ToArray());
                    this[1] = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(p4, l3.Point1), originalPoints.ToArray());
                }

                // The hook point uses the first bending radius, index 0.
                result = new TSG.Point(GetHookPoint(p4, l3.Point1, p3, Geometry, 0));
            }

            if (result != null)
            {
                set.Add(new TSG.Point[] { result });
            }

            set.End();

            // The second segment's angles are added to the third entries, its last point is
            // appended to the first segment when absent, and then the second segment and its angle
            // entries are removed.
            BendingYAngles[2] += BendingYAngles[1];
            RotationXAngles[2] += RotationXAngles[1];
            if (!this[0].Contains(this[1].Last()))
            {
                this[0].Add(this[1].Last());
            }
            RemoveAt(1);

            BendingYAngles.RemoveAt(1);
            RotationXAngles.RemoveAt(1);

            return result;
        }

        /// <summary>
        /// Calculates the rotation and bending angles and creates the segments
        /// </summary>
        /// <param name="realPoints"> Points that create the real position of rebar in space</param>
        private void CalculateAngles(List<TSG.Point> realPoints)
        {
            // The first frame has its origin at the first point and its X axis along the
            // horizontal projection of the first leg.
            SetPlane set = new SetPlane(new TSM.Model());
            set.Add(realPoints);

            Vector firstDirection = new Vector(realPoints[1] - realPoints[0]);
            firstDirection.Z = 0;
            // The turn about Z is the angle between that projection and +X, negative when the
            // projection points toward −Y.
            Matrix rotation = MatrixFactory.Rotate((Compare.LT(firstDirection.Y, 0) ? -1 : 1) * (firstDirection.GetAngleBetween(new Vector(1, 0, 0)) * Constants.RAD_TO_DEG * Constants.DEG_TO_RAD), new Vector(0, 0, 1000));
            TSG.Point yPoint = rotation.Transform(new TSG.Point(0, 0, 0) + new Vector(0, 1000, 0));
            TSG.Point xPoint = rotation.Transform(new TSG.Point(0, 0, 0) + new Vector(1000, 0, 0));
            Vector axisY = new Vector(yPoint - new TSG.Point(0, 0, 0));
            Vector axisX = new Vector(xPoint - new TSG.Point(0, 0, 0));
            set.Begin(new CoordinateSystem(realPoints[0], axisX, axisY));

            double rotationX = 0;
            double bendingY = 0;
            IndexOfLongestSegment2D = 0;
            IndexOfLongestSegment3D = 0;

            // The first segment's angles are measured directly in this frame.
            GetSegmentAngles(new LineSegment(realPoints[0], realPoints[1]), ref rotationX, ref bendingY);
            RotationXAngles.Add(rotationX);
            BendingYAngles.Add(bendingY);

            // For each inner point a frame is begun there, turned about X by the negated previous
            // rotation and then about Y by the previous bending, so each next leg is measured
            // relative to the one before it.
            for (int i = 1; i < realPoints.Count - 1; i++)
            {
                TSG.Point current = realPoints[i];
                TSG.Point next = realPoints[i + 1];

                yPoint = MatrixFactory.Rotate(-(RotationXAngles[i - 1] * Constants.DEG_TO_RAD), new Vector(1000, 0, 0)).Transform(new TSG.Point(0, 0, 0) + new Vector(0, 1000, 0));
                axisY = new Vector(yPoint - new TSG.Point(0, 0, 0));
                set.Begin(new CoordinateSystem(current, new Vector(1000, 0, 0), axisY));

                axisX = new Vector(MatrixFactory.Rotate(BendingYAngles[i - 1] * Constants.DEG_TO_RAD, new Vector(0, 1000, 0)).Transform(new TSG.Point(0, 0, 0) + new Vector(1000, 0, 0)) - new TSG.Point(0, 0, 0));
                set.Begin(new CoordinateSystem(current, axisX, new Vector(0, 1000, 0)));

                GetSegmentAngles(new LineSegment(current, next), ref rotationX, ref bendingY);
                BendingYAngles.Add(bendingY);
                RotationXAngles.Add(rotationX);
            }

            // The frames begun above are unwound with repeated End calls before any segment is
            // built.
            for (int i = 0; i < realPoints.Count * 2 - 2; i++)
            {
                set.End();
            }

            // A two-point rebar, which includes a replaced circle group, gets one segment of the
            // plain point distance and no bend handling.
            if (realPoints.Count <= 2)
            {
                Add(new Segment(Distance.PointToPoint(realPoints[0], realPoints[1]), new TSG.Point[] { realPoints[0], realPoints[1] }));
                return;
            }

            SetPlane sp = new SetPlane(new TSM.Model());
            sp.Add(realPoints);
            sp.Begin(Geo.GetCoordinateSystemFromPolygon(realPoints));

            Segment longestSegment = new Segment();
            double higherLength2D = double.MinValue;

            for (int i = 1; i < realPoints.Count; i++)
            {
                TSG.Point t1 = new TSG.Point(realPoints[i - 1]);
                TSG.Point t2 = new TSG.Point(realPoints[i]);

                // A bend beyond 90 degrees at the leg's end moves t2 to the fillet tangent point
                // for that bend's radius plus d/2; of the two projected arc points, the one
                // farther from its arc point is taken.
                if (i + 1 < realPoints.Count && Compare.GT(Math.Abs(BendingYAngles[i]), 90d))
                {
                    TSG.Point t3 = new TSG.Point(realPoints[i + 1]);
                    double filletRadius = (double)Geometry.BendingRadiuses[i - 1] + Geometry.Diameter / 2;
                    List<TSG.Point> points1 = GetAnglePoints(t2, t1, t3, filletRadius);
                    TSG.Point tempPoint1 = Geo.GetClosestPointBetweenPointAndLineSegment3D(points1[1], t1, t2, true);
                    TSG.Point tempPoint2 = Geo.GetClosestPointBetweenPointAndLineSegment3D(points1[2], t1, t2, true);

                    if (Compare.GT(Geo.GetDistanceBeetveenTwoPoints3D(tempPoint1, points1[1]), Geo.GetDistanceBeetveenTwoPoints3D(tempPoint2, points1[2])))
                    {
                        t2 = tempPoint1;
                    }
                    else
                    {
                        t2 = tempPoint2;
                    }
                }

                // The same shortening at the leg's start for a bend beyond 90 degrees at the
                // previous point.
                if (i > 1 && Compare.GT(Math.Abs(BendingYAngles[i - 1]), 90d))
                {
                    TSG.Point t0 = new TSG.Point(realPoints[i - 2]);
                    double filletRadius = (double)Geometry.BendingRadiuses[i - 2] + Geometry.Diameter / 2;
                    List<TSG.Point> points1 = GetAnglePoints(t1, t2, t0, filletRadius);
                    TSG.Point tempPoint1 = Geo.GetClosestPointBetweenPointAndLineSegment3D(points1[1], t2, t1, true);
                    TSG.Point tempPoint2 = Geo.GetClosestPointBetweenPointAndLineSegment3D(points1[2], t2, t1, true);

                    if (Compare.GT(Geo.GetDistanceBeetveenTwoPoints3D(tempPoint1, points1[1]), Geo.GetDistanceBeetveenTwoPoints3D(tempPoint2, points1[2])))
                    {
                        t1 = tempPoint1;
                    }
                    else
                    {
                        t1 = tempPoint2;
                    }
                }

                // The segment keeps the original corner points, while its length is measured
                // between the possibly shortened ends.
                double realLength = Distance.PointToPoint(t1, t2);
                double distance2D = Geo.GetDistanceBeetveenTwoPoints2D(t1, t2);

                if (Geometry.BendingRadiuses != null && Geometry.BendingRadiuses.Count > i - 1)
                {
                    Add(new Segment(realLength, new TSG.Point[] { realPoints[i - 1], realPoints[i] }));
                }
                else
                {
                    Add(new Segment(Math.Round(realLength, 2), new TSG.Point[] { realPoints[i - 1], realPoints[i] }));
                }

                // Ties keep the earlier segment; both indices are recomputed by
                // UpdateLongestSegments at the end of the constructor.
                if (this[Count - 1] > longestSegment)
                {
                    longestSegment = this[Count - 1];
                    IndexOfLongestSegment3D = i;
                }

                if (Compare.GT(distance2D, higherLength2D))
                {
                    higherLength2D = distance2D;
                    IndexOfLongestSegment2D = i;
                }
            }

            sp.End();
        }

        /// <summary>
        /// Fix IndexOfLongest Segments based on 3D or 2D length
        /// </summary>
        private void UpdateLongestSegments()
        {
            // One pass over the final segments; strict comparisons keep the first of equal
            // candidates. The 2D measure uses the longest part of each segment's point list, not
            // its Length.
            double higherLength2D = double.MinValue;
            double longestLength = double.MinValue;
            for (int i = 0; i < this.Count; i++)
            {
                double distance2D = Geo.GetDistanceBeetveenTwoPoints2D(this[i].MainPoint1, this[i].MainPoint2);

                if (Compare.GT(this[i].Length, longestLength))
                {
                    longestLength = this[i].Length;
                    IndexOfLongestSegment3D = i;
                }

                if (Compare.GT(distance2D, higherLength2D))
                {
                    higherLength2D = distance2D;
                    IndexOfLongestSegment2D = i;
                }
            }
        }

        /// <summary>
        /// Replaces the segments of a circle rebar group by one circular segment
        /// </summary>
        private void FixCircleRebarGroupGeometry(List<TSG.Point> circleGroupPoints, TSM.RebarGeometry circleGroupGeometry, LineSegment axisLine, bool haveStirrupInto1Line, double axisSlopeAngle)
        {
            // Does nothing unless GetOriginalGeometry replaced the geometry of a circle rebar
            // group.
            if (circleGroupPoints == null || circleGroupGeometry == null)
            {
                return;
            }

            TSM.CircleRebarGroup groupParent = (TSM.CircleRebarGroup)Parent;
            TSG.Point centerPoint = new TSG.Point(0, 0, 0);
            // A circle has no mandrel value here.
            MandrelSize = 0;

            // The single axis segment becomes an empty one, which the RealTeklaLength branch
            // removes again.
            base[0] = new Segment();
            double circleRadius = groupParent.RadiusValues.Cast<double>().ToList()[0];
            TSG.Point startPoint = new TSG.Point(circleRadius, 0, 0);
            double angle_variation_z = 0;
            double angle_variation_y = 0;
            double circumference = Math.PI * 2 * circleRadius;
            double arcLength = 0;

            // Polygonal: the arc is the full circumference less both offsets, with a proportional
            // sweep in degrees. Example: radius 200 gives 1256.6; offsets 50 and 50 leave 1156.6
            // and about 331.4 degrees.
            if (groupParent.StirrupType == TSM.CircleRebarGroup.CircleRebarGroupStirrupTypeEnum.STIRRUP_TYPE_POLYGONAL)
            {
                arcLength = circumference - groupParent.StartPointOffsetValue - groupParent.EndPointOffsetValue;
                angle_variation_z = 360 * (arcLength / circumference);
                // When the sweep reaches a full turn, the Y angle is the angle at the origin
                // between (r, 0, 0) and (r, d, 0).
                if (Compare.GE(angle_variation_z, 360))
                {
                    var endPoint = new TSG.Point(circleRadius, circleGroupGeometry.Diameter, 0);
                    angle_variation_y = Geo.GetAngle3D(centerPoint, startPoint, endPoint) * Constants.RAD_TO_DEG;
                }
            }
            else
            {
                // Spiral: turns are axis length over the first spacing, the arc is that many
                // circumferences, and the Y angle is asin(spacing / r) in degrees. Example: radius
                // 200, spacing 100, axis 1000: 10 turns, about 12566 long, 30 degrees, a sweep of
                // 3600.
                double spacing = (double)groupParent.Spacings[0];
                double realNumberOfCircles = Geo.GetDistanceBeetveenTwoPoints3D(axisLine.Point1, axisLine.Point2) / spacing;

                arcLength = circumference * realNumberOfCircles;

                double angle_between_radius_and_line_betweencircle = spacing / circleRadius;

                angle_variation_y = Math.Asin(angle_between_radius_and_line_betweencircle) * Constants.RAD_TO_DEG;

                // Asin gives NaN when spacing exceeds the radius; the angle is then 90 and the arc
                // is scaled by spacing / r.
                if (Double.IsNaN(angle_variation_y))
                {
                    angle_variation_y = 90;
                    if (Compare.GT(spacing, circleRadius)) arcLength *= angle_between_radius_and_line_betweencircle;
                }

                angle_variation_z = 360 * (arcLength / circumference);
            }

            // The Y angle keeps its sign only when GetOriginalGeometry swapped the line points.
            if (!haveStirrupInto1Line)
            {
                angle_variation_y *= -1;
            }
            // The first rotation becomes the axis slope, and a second angle entry is added for the
            // circular segment.
            RotationXAngles[0] = axisSlopeAngle;
            RotationXAngles.Add(angle_variation_y);
            BendingYAngles.Add(angle_variation_z);

            // For RealTeklaLength the empty first segment is dropped, leaving one segment with the
            // arc length and the points of the Geometry list; other types keep the empty one and
            // add a segment holding the radius.
            if (lengthsType == SummaryType.RealTeklaLength)
            {
                Add(new Segment(arcLength, Geometry.ToArray()));
                RemoveAt(0);
            }
            else
            {
                Add(new Segment(circleRadius, Geometry.ToArray()));
            }
        }

        /// <summary>
        /// Reverses segments, angle lists, geometry and each segment's points; indices mirror as
        /// Count − 1 − index, so 1 of 4 becomes 2. Angle values keep their signs.
        /// </summary>
        public new virtual void Reverse()
        {
            base.Reverse();
            IndexOfLongestSegment2D = Count - 1 - IndexOfLongestSegment2D;
            IndexOfLongestSegment3D = Count - 1 - IndexOfLongestSegment3D;
            RotationXAngles.Reverse();
            BendingYAngles.Reverse();
            Geometry.Reverse();
            ForEach(item => item.Reverse());
        }

        #endregion

        public partial class RebarGeometry : List<TSG.Point>
        {
            private System.Collections.ArrayList bendingRadiuses;
            private double diameter;
            private TSM.RebarHookData endHook;
            private double mandrelSize;
            private string rebarSize;
            private PolyLine shape;
            private TSM.RebarHookData startHook;

            public RebarGeometry(TSM.Reinforcement reinforcement, TSM.RebarGeometry rebarGeometry, TSM.RebarGeometry rebarGeometryNoHooks)
            {
                // All three inputs are required; the hooked geometry supplies diameter, radii and
                // shape, while the unhooked one is only used to detect hooks.
                if (reinforcement == null || rebarGeometry == null || rebarGeometryNoHooks == null)
                {
                    throw new ArgumentNullException();
                }

                Diameter = rebarGeometry.Diameter;
                BendingRadiuses = rebarGeometry.BendingRadiuses;
                Shape = rebarGeometry.Shape;
                StartHook = new TSM.RebarHookData();
                StartHook.Shape = TSM.RebarHookData.RebarHookShapeEnum.NO_HOOK;
                EndHook = new TSM.RebarHookData();
                EndHook.Shape = TSM.RebarHookData.RebarHookShapeEnum.NO_HOOK;

                // MandrelSize is twice the first radius only when every radius equals its
                // neighbour within Compare's tolerance; otherwise it keeps its default of 0.
                // Example: radii 32, 32, 32 give 64.
                if (BendingRadiuses.Count > 0)
                {
                    bool sameRadiuses = true;
                    for (int i = 1; i < BendingRadiuses.Count & sameRadiuses; i++)
                    {
                        if (Compare.NE((double)BendingRadiuses[i - 1], (double)BendingRadiuses[i]))
                        {
                            sameRadiuses = false;
                        }
                    }

                    if (sameRadiuses)
                    {
                        MandrelSize = (double)BendingRadiuses[0] * 2;
                    }
                }
                else
                {
                    MandrelSize = 0;
                }

                // Hook data comes from the reinforcement type; any other type keeps the NO_HOOK
                // defaults.
                if (reinforcement is TSM.SingleRebar)
                {
                    TSM.SingleRebar singleRebar = reinforcement as TSM.SingleRebar;
                    StartHook = singleRebar.StartHook;
                    EndHook = singleRebar.EndHook;
                }
                else if (reinforcement is TSM.RebarGroup)
                {
                    TSM.RebarGroup rebarGroup = reinforcement as TSM.RebarGroup;
                    StartHook = rebarGroup.StartHook;
                    EndHook = rebarGroup.EndHook;
                }
                else if (reinforcement is TSM.RebarMesh)
                {
                    TSM.RebarMesh rebarMesh = reinforcement as TSM.RebarMesh;
                    StartHook = rebarMesh.StartHook;
                    EndHook = rebarMesh.EndHook;
                }
                else if (reinforcement is TSM.CircleRebarGroup)
                {
                    TSM.CircleRebarGroup circleRebarGroup = reinforcement as TSM.CircleRebarGroup;
                    StartHook = circleRebarGroup.StartHook;
                    EndHook = circleRebarGroup.EndHook;
                }

                List<TSG.Point> pointsWithoutHooks = Geo.ConvertPolygon(rebarGeometryNoHooks);
                List<TSG.Point> pointsWithHooks = Geo.ConvertPolygon(Shape);

                // A hook is treated as absent at an end where the hooked and unhooked polylines
                // share the end point.
                if (Geo.CompareTwoPoints3D(pointsWithoutHooks.First(), pointsWithHooks.First()))
                {
                    StartHook.Shape = TSM.RebarHookData.RebarHookShapeEnum.NO_HOOK;
                }

                if (Geo.CompareTwoPoints3D(pointsWithoutHooks.Last(), pointsWithHooks.Last()))
                {
                    EndHook.Shape = TSM.RebarHookData.RebarHookShapeEnum.NO_HOOK;
                }

                // The list itself holds the shape's points, so Reverse can reorder both.
                SetRebarSize(reinforcement);
                AddRange(Shape.Points.ToArray().Cast<TSG.Point>().ToList());
            }

            public System.Collections.ArrayList BendingRadiuses
            {
                get { return bendingRadiuses; }
                private set { bendingRadiuses = value; }
            }

            public double Diameter
            {
                get { return diameter; }
                private set { diameter = value; }
            }

            public TSM.RebarHookData EndHook
            {
                get { return endHook; }
                private set { endHook = value; }
            }

            public double MandrelSize
            {
                get { return mandrelSize; }
                private set { mandrelSize = value; }
            }

            public string RebarSize
            {
                get { return rebarSize; }
                private set { rebarSize = value; }
            }

            /// <summary>
            /// Any other reinforcement type falls back to the diameter in invariant culture, so 16
            /// becomes "16".
            /// </summary>
            private void SetRebarSize(TSM.Reinforcement reinforcement)
            {
                if (reinforcement is TSM.SingleRebar)
                    RebarSize = (reinforcement as TSM.SingleRebar).Size;
                else if (reinforcement is TSM.RebarGroup)
                    RebarSize = (reinforcement as TSM.RebarGroup).Size;
                else if (reinforcement is TSM.RebarStrand)
                    RebarSize = (reinforcement as TSM.RebarStrand).Size;
                else
                    RebarSize = Diameter.ToString(CultureInfo.InvariantCulture);
            }

            public PolyLine Shape
            {
                get { return shape; }
                private set { shape = value; }
            }

            public TSM.RebarHookData StartHook
            {
                get { return startHook; }
                private set { startHook = value; }
            }

            /// <summary>
            /// Reverses the point list and the shape's points and swaps the start and end hook
            /// data.
            /// </summary>
            public new virtual void Reverse()
            {
                base.Reverse();
                Shape.Points.Reverse();
                TSM.RebarHookData tempHook = StartHook;
                StartHook = EndHook;
                EndHook = tempHook;
            }

            /// <summary>
            /// Removes the radius of bent back hooks
            /// </summary>
            /// <returns>
            ///  Item1 - start hook is bent back
            ///  Item2 - end hook is bent back
            /// </returns>
            public Tuple<bool, bool> UpdatePoints()
            {
                // The start is checked directly; reversing radii and points lets the same check
                // treat the end hook as if it were at the start, and the second pair of reversals
                // restores the order. Example: radii [r0, r1, r2, r3, r4] with both hooks bent
                // back end as [r0, r2, r4].
                bool startHookBentBack = IsHookBentBack(StartHook);
                BendingRadiuses.Reverse();
                Shape.Points.Reverse();
                bool endHookBentBack = IsHookBentBack(EndHook);
                BendingRadiuses.Reverse();
                Shape.Points.Reverse();
                return new Tuple<bool, bool>(startHookBentBack, endHookBentBack);
            }

            private bool IsHookBentBack(TSM.RebarHookData hook)
            {
                bool result = false;

                // No hook, or three points or fewer, means not bent back.
                if (hook.Shape == TSM.RebarHookData.RebarHookShapeEnum.NO_HOOK)
                {
                    return result;
                }

                if (Shape.Points.Count <= 3)
                {
                    return result;
                }

                // Angles strictly beyond 90 degrees up to 180 either way count as bent back;
                // exactly ±90 does not. The radius at index 1 is removed as a side effect.
                if ((Compare.GE(hook.Angle, -180d) && Compare.LT(hook.Angle, -90d)) ||
                    (Compare.GT(hook.Angle, 90d) && Compare.LE(hook.Angle, 180d)))
                {
                    result = true;
                    BendingRadiuses.RemoveAt(1);
                }

                return result;
            }
        }

        /// <summary>
        /// The debugger shows the length and the point count.
        /// </summary>
        [DebuggerDisplay("{Length}, Count = {Count}")]
        public class Segment : List<TSG.Point>
        {
            /// <summary>
            /// Stored apart from the points and never derived from them.
            /// </summary>
            private double length;

            public Segment()
            {
                Length = 0;
            }

            public Segment(double length)
                : this()
            {
                Length = length;
            }

            public Segment(double length, params TSG.Point[] points)
                : this()
            {
                Length = length;
                AddRange(points);
            }

            public double Length
            {
                get { return length; }
                set { length = value; }
            }

            public TSG.Point MainPoint1
            {
                get { return GetMainPoint(true); }
            }

            public TSG.Point MainPoint2
            {
                get { return GetMainPoint(false); }
            }

            /// <summary>
            /// Sums the lengths but keeps only the first segment's points.
            /// </summary>
            public static Segment operator +(Segment segment1, Segment segment2)
            {
                if (segment1 == null || segment2 == null)
                {
                    throw new ArgumentNullException();
                }

                return new Segment(segment1.Length + segment2.Length, segment1.ToArray());
            }

            /// <summary>
            /// Used by CorrectLengthsByBends to add a correction while keeping the points.
            /// </summary>
            public static Segment operator +(Segment segment1, double length)
            {
                if (segment1 == null)
                {
                    throw new ArgumentNullException();
                }

                return new Segment(segment1.Length + length, segment1.ToArray());
            }

            /// <summary>
            /// A null on either side makes both &lt; and &gt; false; lengths compare through
            /// Compare, so nearly equal lengths are neither.
            /// </summary>
            public static bool operator <(Segment segment1, Segment segment2)
            {
                if (segment1 == null || segment2 == null)
                {
                    return false;
                }

                return Compare.LT(segment1.Length, segment2.Length);
            }

            public static bool operator >(Segment segment1, Segment segment2)
            {
                if (segment1 == null || segment2 == null)
                {
                    return false;
                }

                return Compare.GT(segment1.Length, segment2.Length);
            }

            /// <summary>
            /// Similar means equal Length and main parts that are parallel or opposite, judged by
            /// the angle between them.
            /// </summary>
            public bool AreSimilar(Segment other)
            {
                if (other == null)
                {
                    throw new ArgumentNullException();
                }

                bool similar = Compare.EQ(Length, other.Length);
                if (similar)
                {
                    Vector vector1 = Geo.GetVectorLineSegment(MainPoint1, MainPoint2);
                    Vector vector2 = Geo.GetVectorLineSegment(other.MainPoint1, other.MainPoint2);
                    double angle = vector1.GetAngleBetween(vector2) * Constants.RAD_TO_DEG;

                    similar = Compare.ZR(angle) || Compare.EQ(angle, 180d) || Compare.EQ(angle, 360d) ||
                              Compare.EQ(angle, -180d) || Compare.EQ(angle, -360d);
                }

                return similar;
            }

            public void Round(int digits)
            {
                Length = Math.Round(Length, digits);
            }

            /// <summary>
            /// Returns a point of the longest part of the segment
            /// </summary>
            private TSG.Point GetMainPoint(bool first)
            {
                // The longest consecutive pair decides, ties keeping the earlier one; an empty
                // segment returns null, and MainPoint2 needs at least two points.
                if (Count == 0)
                {
                    return null;
                }

                int index = 0;
                double longest = 0;
                for (int i = 0; i < Count - 1; i++)
                {
                    double distance = Geo.GetDistanceBeetveenTwoPoints3D(this[i], this[i + 1]);
                    if (Compare.GT(distance, longest))
                    {
                        index = i;
                        longest = distance;
                    }
                }

                return first ? this[index] : this[index + 1];
            }
        }

        /// <summary>
        /// The single summary type adds the bar diameter to segment ends in the constructor and
        /// keeps one arc segment for circle groups.
        /// </summary>
        public enum SummaryType
        {
            RealTeklaLength = 0,
        }
    }
}
