using System.Collections.Generic;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace pelnovel
{
    /// <summary>
    /// Changes the work plane of the model and carries the added points along,
    /// so that they always hold coordinates of the current work plane.
    /// Points are changed in place.
    /// Every Begin is undone by one End; an End without an open Begin does nothing.
    /// </summary>
    public class SetPlane
    {
        /// <summary>
        /// Holds the callers' own Point objects, not copies; every plane change overwrites their X,
        /// Y and Z, so callers see the new coordinates.
        /// </summary>
        private readonly WorkPlaneHandler workPlaneHandler;
        private readonly List<Point> points = new List<Point>();
        /// <summary>
        /// Holds one entry per open Begin: the plane that was current before that Begin. End pops
        /// it.
        /// </summary>
        private readonly Stack<TransformationPlane> previousPlanes = new Stack<TransformationPlane>();

        public SetPlane(Model model)
        {
            workPlaneHandler = model.GetWorkPlaneHandler();
        }

        /// <summary>
        /// Sets the global plane
        /// </summary>
        public void Begin()
        {
            ChangePlane(new TransformationPlane());
        }

        /// <summary>
        /// Sets the plane given in coordinates of the current work plane
        /// </summary>
        /// <param name="origin">origin of the new plane</param>
        /// <param name="axisX">X axis of the new plane</param>
        /// <param name="axisY">Y axis of the new plane</param>
        public void Begin(Point origin, Vector axisX, Vector axisY)
        {
            // The new plane is handed to TransformationPlane in global coordinates. Each axis is
            // transformed as its tip and then the origin is subtracted, because Transform also
            // applies the shift. With a pure shift of (1000,0,0), axisX (1,0,0) gives (1001,0,0) -
            // (1000,0,0) = (1,0,0).
            Matrix toGlobal = workPlaneHandler.GetCurrentTransformationPlane().TransformationMatrixToGlobal;
            Point globalOrigin = toGlobal.Transform(origin);
            ChangePlane(new TransformationPlane(globalOrigin,
                                                toGlobal.Transform(origin + axisX) - globalOrigin,
                                                toGlobal.Transform(origin + axisY) - globalOrigin));
        }

        /// <summary>
        /// Sets the plane of the coordinate system given in coordinates of the current work plane
        /// </summary>
        public void Begin(CoordinateSystem coordinateSystem)
        {
            Begin(coordinateSystem.Origin, coordinateSystem.AxisX, coordinateSystem.AxisY);
        }

        /// <summary>
        /// Restores the work plane that was current before the last Begin
        /// </summary>
        public void End()
        {
            if (previousPlanes.Count == 0)
            {
                return;
            }

            // This is read before the plane is changed, because the points still hold coordinates
            // of this plane.
            TransformationPlane current = workPlaneHandler.GetCurrentTransformationPlane();
            TransformationPlane previous = previousPlanes.Pop();
            workPlaneHandler.SetCurrentTransformationPlane(previous);
            TransformPoints(current, previous);
        }

        public void Add(Point point1, Point point2)
        {
            Add(point1);
            Add(point2);
        }

        /// <summary>
        /// Adds a point in coordinates of the current work plane; a point already added is carried only once
        /// </summary>
        public void Add(Point point)
        {
            // Points are compared by reference because the same object added twice would be
            // transformed twice on each change. Distinct points with equal coordinates are all
            // kept.
            foreach (Point added in points)
            {
                if (ReferenceEquals(added, point))
                {
                    return;
                }
            }

            points.Add(point);
        }

        public void Add(Point[] pointArray)
        {
            foreach (Point point in pointArray)
            {
                Add(point);
            }
        }

        public void Add(List<Point> pointList)
        {
            foreach (Point point in pointList)
            {
                Add(point);
            }
        }

        private void ChangePlane(TransformationPlane plane)
        {
            TransformationPlane current = workPlaneHandler.GetCurrentTransformationPlane();
            // The current plane is pushed before the switch so End can restore it, and the points
            // are still in its coordinates.
            previousPlanes.Push(current);
            workPlaneHandler.SetCurrentTransformationPlane(plane);
            TransformPoints(current, plane);
        }

        private void TransformPoints(TransformationPlane from, TransformationPlane to)
        {
            Matrix toGlobal = from.TransformationMatrixToGlobal;
            Matrix toLocal = to.TransformationMatrixToLocal;

            foreach (Point point in points)
            {
                Point transformed = toLocal.Transform(toGlobal.Transform(point));
                point.X = transformed.X;
                point.Y = transformed.Y;
                point.Z = transformed.Z;
            }
        }
    }
}
