/*
 * Places a text mark on one straight segment of a reinforcement drawing, showing the segment's
 * length as formatted dimension text. PlaceMarkAlongSegment orders the segment's ends and picks a
 * side from where the segment's midpoint sits in a bounding box, which ComputeBoundingBox can
 * build from a point list. It inserts the mark, then shifts it by half its own size while a local
 * plane from the segment is active. The placing settings live in the properties below, and
 * HasSomethingToDraw checks their ranges.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Tekla.Structures.Drawing;
using Tekla.Structures.Geometry3d;
using pelnovel;
using CS_Draw_Rebar_Symbols_DR002;

internal class SegmentMarkPlacer : RebarSymbolBase
{
	private bool isActive;

	private int placementType;

	private int numberFormat;

	private int useCustomLength;

	private int justification;

	private double[] offsets;

	private int offsetMode;

	private int precisionIndex;

	private string textAttributesName;

	private int unitIndex;

	public bool IsActive
	{
		get
		{
			return isActive;
		}
		set
		{
			isActive = value;
		}
	}

	public int PlacementType
	{
		get
		{
			return placementType;
		}
		set
		{
			placementType = value;
		}
	}

	public int NumberFormat
	{
		get
		{
			return numberFormat;
		}
		set
		{
			numberFormat = value;
		}
	}

	public int UseCustomLength
	{
		get
		{
			return useCustomLength;
		}
		set
		{
			useCustomLength = value;
		}
	}

	public int Justification
	{
		get
		{
			return justification;
		}
		set
		{
			justification = value;
		}
	}

	public double[] Offsets
	{
		get
		{
			return offsets;
		}
		set
		{
			offsets = value;
		}
	}

	public int OffsetMode
	{
		get
		{
			return offsetMode;
		}
		set
		{
			offsetMode = value;
		}
	}

	public int PrecisionIndex
	{
		get
		{
			return precisionIndex;
		}
		set
		{
			precisionIndex = value;
		}
	}

	public string TextAttributesName
	{
		get
		{
			return textAttributesName;
		}
		set
		{
			textAttributesName = value;
		}
	}

	public int UnitIndex
	{
		get
		{
			return unitIndex;
		}
		set
		{
			unitIndex = value;
		}
	}

	public SegmentMarkPlacer(MainForm form, RebarSymbolsDrawer drawer)
		: base(form, drawer)
	{
		IsActive = false;
		PlacementType = 0;
		// Index 0 holds an absolute offset, and index 1 holds a percentage of the segment length
		// used when OffsetMode is 1.
		Offsets = new double[2];
		OffsetMode = 0;
		Justification = 0;
		UnitIndex = 0;
		PrecisionIndex = 0;
		NumberFormat = 0;
		TextAttributesName = string.Empty;
	}

	/// <summary>
	/// This method places the mark on a line segment with the correct orientation
	/// </summary>
	/// <param name="rebarSet">The rebar set the mark belongs to</param>
	/// <param name="pt1">The starting point of the line segment</param>
	/// <param name="pt2">The end point of the line segment</param>
	/// <param name="view">The view the mark belongs to</param>
	/// <param name="useJustification">Is the mark placed along the segment using the justification</param>
	/// <param name="length">The length of the line segment</param>
	/// <param name="boundingBox">AABB</param>
	public void PlaceMarkAlongSegment(RebarSetInfo rebarSet, Point pt1, Point pt2, Tekla.Structures.Drawing.View view, bool useJustification, double length, AABB boundingBox)
	{
		Point from = new Point(pt1);
		Point to = new Point(pt2);
		// Orders the ends so that from has the lower Y, or the lower X when the Y values are
		// equal, so both input orders give the same result.
		if (Compare.GT(from.Y, to.Y) || (Compare.EQ(from.Y, to.Y) && Compare.GT(from.X, to.X)))
		{
			Compare.Swap(ref from, ref to);
		}
		Point max = new Point(boundingBox.MaxPoint);
		Point min = new Point(boundingBox.MinPoint);
		Point centerPoint3D = Geo.GetCenterPoint3D(to, from);
		double distToMaxX = Math.Abs(centerPoint3D.X - max.X);
		double distToMinX = Math.Abs(centerPoint3D.X - min.X);
		double distToMaxY = Math.Abs(centerPoint3D.Y - max.Y);
		double distToMinY = Math.Abs(centerPoint3D.Y - min.Y);
		double directionX = 1.0;
		double directionY = 1.0;
		bool closerToMaxX = Compare.LE(distToMaxX, distToMinX);
		bool closerToMaxY = Compare.LE(distToMaxY, distToMinY);
		// After these two tie-breaks exactly one of the two flags is true. For example, with
		// distances of 10 to max X, 50 to min X, 20 to max Y and 40 to min Y, both flags start
		// true, and since 10 <= 20 the X edge wins.
		if (closerToMaxX == closerToMaxY && closerToMaxX)
		{
			closerToMaxX = Compare.LE(distToMaxX, distToMaxY);
			closerToMaxY = !closerToMaxX;
		}
		if (closerToMaxX == closerToMaxY && !closerToMaxX)
		{
			closerToMaxX = Compare.GT(distToMinX, distToMinY);
			closerToMaxY = !closerToMaxX;
		}
		Tekla.Structures.Geometry3d.Vector vectorLineSegment = Geo.GetVectorLineSegment(from, to);
		double angleBetweenVectors = 0.0;
		GetLineAngle(vectorLineSegment, out angleBetweenVectors);
		Tekla.Structures.Geometry3d.Vector rotatedAxis = new Tekla.Structures.Geometry3d.Vector(1.0, 0.0, 0.0);
		// GetLineAngle returns the same angle for both directions of a line, so rotating the unit
		// X axis by it gives a fixed reference direction.
		RotateVector(ref rotatedAxis, angleBetweenVectors);
		bool isMirroredLineSegment = Compare.GE(vectorLineSegment.X, 0.0) == Compare.GE(rotatedAxis.X, 0.0);
		bool isMirroredLineSegment2 = Compare.GE(vectorLineSegment.Y, 0.0) == Compare.GE(rotatedAxis.Y, 0.0);
		// The ends are swapped when the segment vector and the rotated axis agree in the sign of
		// both X and Y. For example, a vector (1,1) gives angle 45 and an axis of about
		// (0.71,0.71), so it is reversed.
		if (isMirroredLineSegment == isMirroredLineSegment2 && isMirroredLineSegment)
		{
			Compare.Swap(ref from, ref to);
			vectorLineSegment = Geo.GetVectorLineSegment(from, to);
		}
		// This is the segment direction turned by -90 degrees in the XY plane, and it becomes the
		// second axis of the local plane.
		Tekla.Structures.Geometry3d.Vector normalVector = new Tekla.Structures.Geometry3d.Vector(vectorLineSegment.Y, (0.0 - vectorLineSegment.X), 0.0);
		Mark drawingObject = new Mark(drawingContext.ReinforcementBases[rebarSet.SetNumber] as Tekla.Structures.Drawing.ModelObject);
		pelnovel.SetPlane setPlane = new pelnovel.SetPlane(drawingContext.Model);
		// The segment ends are registered with the plane before Begin, and the insertion point is
		// added at the end of the try block. End runs on both the normal path and the failure
		// path.
		setPlane.Add(from, to);
		setPlane.Begin(new Point(from), vectorLineSegment, normalVector);
		try
		{
			// Because exactly one flag is true, this flips both directions whenever the midpoint
			// counts as nearest an X edge. With justification on, the directions stay +1.
			if (!useJustification && (closerToMaxX || !closerToMaxY))
			{
				directionX = -1.0;
				directionY = -1.0;
			}
			TextAttributes textAttributes = new TextAttributes(TextAttributesName);
			// The measured length replaces the given one when none was given, or when
			// UseCustomLength is set.
			if (Compare.EQ(length, 0.0) || UseCustomLength != 0)
			{
				length = Geo.GetDistanceBeetveenTwoPoints3D(from, to);
			}
			string text = drawingContext.FormatDimensionText(length, NumberFormat, PrecisionIndex, UnitIndex, view);
			drawingObject.Attributes.Content.Clear();
			drawingObject.Attributes.Content.Add(new TextElement(text, textAttributes.Font));
			double offset = Offsets[0];
			if (OffsetMode == 1)
			{
				// For example, a length of 2000 with Offsets[1] = 25 gives an offset of 500.
				offset = Offsets[1] / 100.0 * length;
			}
			if (useJustification)
			{
				drawingObject.Placing = new AlongLinePlacing(from, to);
				// Values 1–2 start at from, moved forward by the offset. Values 3–4 use the
				// midpoint, and 5–6 start at to, moved back by the offset. Any other value sets no
				// insertion point here.
				switch (Justification)
				{
				case 1:
				case 2:
					drawingObject.InsertionPoint = new Point(from);
					drawingObject.InsertionPoint.X += offset;
					break;
				case 3:
				case 4:
					drawingObject.InsertionPoint = Geo.GetCenterPoint3D(from, to);
					break;
				case 5:
				case 6:
					drawingObject.InsertionPoint = new Point(to);
					drawingObject.InsertionPoint.X -= offset;
					break;
				}
			}
			else
			{
				Point centerPoint;
				Point directionPoint;
				if (PlacementType == 1)
				{
					centerPoint = Geo.GetCenterPoint3D(from, to);
					directionPoint = new Point(centerPoint);
					// With PlacementType 1, the mark follows a 10-unit horizontal line from the
					// midpoint, pointing in directionX, instead of following the segment.
					directionPoint.X += 10.0 * directionX;
					drawingObject.Placing = new AlongLinePlacing(centerPoint, directionPoint);
				}
				else
				{
					drawingObject.Placing = new AlongLinePlacing(from, to);
				}
				drawingObject.InsertionPoint = Geo.GetCenterPoint3D(from, to);
			}
			drawingObject.Attributes.Frame.Type = FrameTypes.None;
			// The mark must be inserted before its object-aligned bounding box can be read, so the
			// size-based shifts below come after Insert.
			drawingObject.Insert();
			RectangleBoundingBox objectAlignedBoundingBox = drawingObject.GetObjectAlignedBoundingBox();
			if (useJustification)
			{
				// Odd justifications move the mark up by half its height and even ones move it
				// down. Values 1–2 also move it back by half its width, and 5–6 move it forward.
				// For example, a 40×10 box with value 1 gives X -= 20 and Y += 5.
				if (Justification == 1)
				{
					drawingObject.InsertionPoint.X -= objectAlignedBoundingBox.Width / 2.0 * directionX;
					drawingObject.InsertionPoint.Y += objectAlignedBoundingBox.Height / 2.0 * directionY;
				}
				else if (Justification == 2)
				{
					drawingObject.InsertionPoint.X -= objectAlignedBoundingBox.Width / 2.0 * directionX;
					drawingObject.InsertionPoint.Y -= objectAlignedBoundingBox.Height / 2.0 * directionY;
				}
				else if (Justification == 3)
				{
					drawingObject.InsertionPoint.Y += objectAlignedBoundingBox.Height / 2.0 * directionY;
				}
				else if (Justification == 4)
				{
					drawingObject.InsertionPoint.Y -= objectAlignedBoundingBox.Height / 2.0 * directionY;
				}
				else if (Justification == 5)
				{
					drawingObject.InsertionPoint.X += objectAlignedBoundingBox.Width / 2.0 * directionX;
					drawingObject.InsertionPoint.Y += objectAlignedBoundingBox.Height / 2.0 * directionY;
				}
				else if (Justification == 6)
				{
					drawingObject.InsertionPoint.X += objectAlignedBoundingBox.Width / 2.0 * directionX;
					drawingObject.InsertionPoint.Y -= objectAlignedBoundingBox.Height / 2.0 * directionY;
				}
			}
			else
			{
				// For horizontal placing, half the width is used instead of half the height.
				drawingObject.InsertionPoint.Y = ((PlacementType != 1) ? (drawingObject.InsertionPoint.Y + objectAlignedBoundingBox.Height / 2.0 * directionY) : (drawingObject.InsertionPoint.Y + objectAlignedBoundingBox.Width / 2.0 * directionY));
			}
			setPlane.Add(drawingObject.InsertionPoint);
		}
		catch
		{
			setPlane.End();
			throw;
		}
		setPlane.End();
		// Placing is built again here, after the plane has ended. In the horizontal case the
		// direction point is always +10 in X, and directionX is not applied.
		if (useJustification)
		{
			drawingObject.Placing = new AlongLinePlacing(from, to);
		}
		else
		{
			Point centerPoint;
			if (PlacementType == 1)
			{
				centerPoint = Geo.GetCenterPoint3D(from, to);
				Point directionPoint = new Point(centerPoint);
				directionPoint.X += 10.0;
				drawingObject.Placing = new AlongLinePlacing(centerPoint, directionPoint);
			}
			else
			{
				drawingObject.Placing = new AlongLinePlacing(from, to);
			}
		}
		// Modify writes the shifted insertion point and the new placing to the mark that was
		// already inserted.
		drawingObject.Modify();
		drawingContext.MarkWithRebarId(drawingObject, rebarSet);
	}

	/// <summary>
	/// Extremes start at the opposite limits, so an empty list returns a box with min at
	/// double.MaxValue and max at double.MinValue.
	/// </summary>
	public AABB ComputeBoundingBox(List<Point> points)
	{
		Point maxPoint = new Point(double.MinValue, double.MinValue, double.MinValue);
		Point minPoint = new Point(double.MaxValue, double.MaxValue, double.MaxValue);
		foreach (Point point in points)
		{
			if (Compare.GT(point.X, maxPoint.X))
			{
				maxPoint.X = point.X;
			}
			if (Compare.GT(minPoint.X, point.X))
			{
				minPoint.X = point.X;
			}
			if (Compare.GT(point.Y, maxPoint.Y))
			{
				maxPoint.Y = point.Y;
			}
			if (Compare.GT(minPoint.Y, point.Y))
			{
				minPoint.Y = point.Y;
			}
			if (Compare.GT(point.Z, maxPoint.Z))
			{
				maxPoint.Z = point.Z;
			}
			if (Compare.GT(minPoint.Z, point.Z))
			{
				minPoint.Z = point.Z;
			}
		}
		return new AABB(minPoint, maxPoint);
	}

	public override bool HasSomethingToDraw()
	{
		// This is true only when the placer is active and every index is in range: PlacementType
		// 0–2, OffsetMode 0 or 1, Justification 0–6, PrecisionIndex 0–9 and NumberFormat 0–7.
		// UnitIndex and TextAttributesName are not checked.
		bool result = IsActive;
		if (result)
		{
			result &= PlacementType > -1 && PlacementType < 3;
			result &= OffsetMode == 0 || OffsetMode == 1;
			result &= Justification > -1 && Justification < 7;
			result &= PrecisionIndex > -1 && PrecisionIndex < 10;
			result &= NumberFormat > -1 && NumberFormat < 8;
		}
		return result;
	}

	/// <summary>
	/// Folds a direction into a line angle in degrees so that opposite vectors match. For example,
	/// (1,1) gives X and Y angles of 45, so the angle is 45. Its reverse, (-1,-1), gives 135 and
	/// 135, so the angle is 180 - 135 = 45. The vector (-1,1) gives 135 and 45, so the angle is
	/// -45. A null vector gives 0.
	/// </summary>
	private void GetLineAngle(Tekla.Structures.Geometry3d.Vector vector, out double angle)
	{
		angle = 0.0;
		if (!(vector == null))
		{
			Tekla.Structures.Geometry3d.Vector xAxis = new Tekla.Structures.Geometry3d.Vector(1.0, 0.0, 0.0);
			Tekla.Structures.Geometry3d.Vector yAxis = new Tekla.Structures.Geometry3d.Vector(0.0, 1.0, 0.0);
			double angleToXAxis = GetAngleOfVector(xAxis, vector);
			double angleToYAxis = GetAngleOfVector(yAxis, vector);
			angle = angleToXAxis;
			if (Compare.EQ(angleToXAxis, 0.0) && Compare.EQ(angleToXAxis, 90.0))
			{
				angle = 0.0;
			}
			else if (Compare.EQ(angleToXAxis, 90.0) && Compare.EQ(angleToYAxis, 180.0))
			{
				angle = 90.0;
			}
			else if (Compare.EQ(angleToXAxis, 180.0) && Compare.EQ(angleToYAxis, 90.0))
			{
				angle = 0.0;
			}
			else if (Compare.EQ(angleToXAxis, 90.0) && Compare.EQ(angleToYAxis, 0.0))
			{
				angle = 90.0;
			}
			else if (Compare.LT(angleToXAxis, 90.0) && Compare.LT(angleToYAxis, 90.0))
			{
				angle = angleToXAxis;
			}
			else if (Compare.GT(angleToXAxis, 90.0) && Compare.LT(angleToYAxis, 90.0))
			{
				angle = (180.0 - angleToXAxis) * -1.0;
			}
			else if (Compare.LT(angleToXAxis, 90.0) && Compare.GT(angleToYAxis, 90.0))
			{
				angle = angleToXAxis * -1.0;
			}
			else if (Compare.GT(angleToXAxis, 90.0) && Compare.GT(angleToYAxis, 90.0))
			{
				angle = 180.0 - angleToXAxis;
			}
		}
	}

	private double GetAngleOfVector(Tekla.Structures.Geometry3d.Vector axis, Tekla.Structures.Geometry3d.Vector vector)
	{
		double angleBetween = axis.GetAngleBetween(vector);
		angleBetween *= pelnovel.Constants.RAD_TO_DEG;
		// For vectors in the XY plane, the cross product lies along Z and its Y component is 0. So
		// for those vectors the angle stays in the range 0–180 and is not mirrored to 360 minus
		// the angle.
		if (Compare.GT(axis.GetNormal().Cross(vector.GetNormal()).GetNormal()
			.Y, 0.0))
		{
			angleBetween = 360.0 - angleBetween;
		}
		return angleBetween;
	}

	private void RotateVector(ref Tekla.Structures.Geometry3d.Vector vector, double angle)
	{
		double x = vector.X;
		double y = vector.Y;
		// This is a counterclockwise rotation in the XY plane by an angle given in degrees. Z is
		// left unchanged.
		double radians = angle * Math.PI / 180.0;
		vector.X = x * Math.Cos(radians) - y * Math.Sin(radians);
		vector.Y = x * Math.Sin(radians) + y * Math.Cos(radians);
	}
}
