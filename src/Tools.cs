using System.Collections.Generic;
using Tekla.Structures.Drawing;
using Tekla.Structures.Model;
using Tekla.Structures.Geometry3d;
using System;
using ModelObject = Tekla.Structures.Model.ModelObject;

namespace CS_Draw_Rebar_Symbols_DR002
{
    /// <summary>
    /// Additional utilities and calculations
    /// </summary>
    public class Tools
    {
        /// <summary>
        /// Get the rebar reinforcement class from the model object. If modelRebar is, or refers to, a RebarSet, it will be re-mapped to one of its subnets.
        /// </summary>
        /// <param name="modelRebar">The ModelObject that corresponds to a rebar, or rebarset.</param>
        public static int GetModelRebarClass(ModelObject modelRebar)
        {
            // Stays 0 for null input, for other object types, and for a set whose first member is
            // not a SingleRebar.
            int classNumber = 0;

            // If given a rebarset, try and use the first Reinforcement object in the set instead.
            if (modelRebar != null)
            {
                Type modelRebarType = modelRebar.GetType();

                // Reinforcement and its subclasses are matched first, while RebarSet must match
                // exactly.
                if (typeof(Reinforcement).IsAssignableFrom(modelRebarType))
                    classNumber = (modelRebar as Reinforcement).Class;

                else if (modelRebarType.Equals(typeof(RebarSet)))
                {
                    SingleRebar rebar = GetFirstRebarFromRebarSet(modelRebar as RebarSet);
                    if(rebar!=null)
                        classNumber = rebar.Class;
                }
            }

            return classNumber;
        }

        /// <summary>
        /// Attempts to return the first child object in the given rebar set
        /// - Assumes the rebarSet will only ever contain one SingleRebar object
        /// </summary>
        /// <param name="rebarSet">The rebar set.</param>
        /// <returns>
        /// returns a SingleRebar object or null
        /// </returns>
        public static SingleRebar GetFirstRebarFromRebarSet(RebarSet rebarSet)
        {
            SingleRebar rebar = null;

            if (rebarSet != null)
            {
                ModelObjectEnumerator enumerator = rebarSet.GetReinforcements();
                // Only the first member is inspected, so this returns null when that member is not
                // a SingleRebar, even if later ones are.
                if (enumerator.MoveNext() && enumerator.Current != null)
                {
                    // The type must be exactly SingleRebar, so subclasses are rejected.
                    if (enumerator.Current.GetType().Equals(typeof(SingleRebar)))
                    {
                        rebar = enumerator.Current as SingleRebar;
                    }
                }
            }

            return rebar;
        }

        /// <summary>
        /// Attempts to return the last child object in the given rebar set
        /// - Assumes the rebarSet will only ever contain one SingleRebar object
        /// </summary>
        /// <param name="rebarSet">The rebar set.</param>
        /// <returns>
        /// returns a SingleRebar object or null
        /// </returns>
        public static SingleRebar GetLastRebarFromRebarSet(RebarSet rebarSet)
        {
            SingleRebar rebar = null;

            if (rebarSet != null)
            {
                ModelObjectEnumerator enumerator = rebarSet.GetReinforcements();
                // Walks every member and keeps the last SingleRebar seen. Members of other types
                // are skipped, so the result can come before the final member.
                while (enumerator.MoveNext())
                {
                    var currentRebar = enumerator.Current;
                    if (currentRebar != null)
                    {
                        if (enumerator.Current.GetType().Equals(typeof(SingleRebar)))
                        {
                            rebar = enumerator.Current as SingleRebar;
                        }
                    }
                }
            }

            return rebar;
        }

        /// <summary>
        /// Get the Reinforcement's parent reinforcement group or node - If given a rebarset, it will be re-mapped to one of its subnets.
        /// </summary>
        /// <param name="modelRebar">The ModelObject which represents a model reinforcement or rebarset.</param>
        public static ModelObject GetModelRebarFather(ModelObject modelRebar)
        {
            ModelObject rebarParent = null;

            // Given a rebarset
            if (modelRebar != null)
            {
                Type modelRebarType = modelRebar.GetType();

                if (typeof(Reinforcement).IsAssignableFrom(modelRebarType))
                    rebarParent = (modelRebar as Reinforcement).Father;

                else if (modelRebarType.Equals(typeof(RebarSet)))
                {
                    SingleRebar rebar = GetFirstRebarFromRebarSet(modelRebar as RebarSet);
                    if (rebar != null)
                        rebarParent = rebar.Father;
                }
            }

            return rebarParent;
        }


        // Tools
        // =================================================================================================================
        #region Tools
        /// <summary>
        /// Returns a list of integers that correspond with visible rebar positions within a BaseRebarGroup drawing object.
        /// </summary>
        /// <param name="rebarCount">The total count of rebars.</param>
        /// <param name="currentVisibility">A Tekla drawing visibility enum enumeration.</param>
        /// <param name="invertVector">A boolean which will flip the direction of the vector.</param>
        /// <returns>
        /// A list of the visible rebar positions within the drawing base rebar group object.
        /// </returns>
        public static List<int> GetVisibleRebarPositionsFromReinforcementGroup(int rebarCount, ReinforcementBase.ReinforcementVisibilityTypes currentVisibility, bool invertVector)
        {
            List<int> positions = new List<int>();
            // Expects rebarCount >= 1. With 0, lastIndex is -1: All returns an empty list, but
            // First, Last and FirstAndLast add 0 or -1.
            int lastIndex = rebarCount - 1;

            // Constants for ReinforcementVisibilityTypes
            ReinforcementBase.ReinforcementVisibilityTypes _FIRST = ReinforcementBase.ReinforcementVisibilityTypes.First;
            ReinforcementBase.ReinforcementVisibilityTypes _LAST = ReinforcementBase.ReinforcementVisibilityTypes.Last;
            ReinforcementBase.ReinforcementVisibilityTypes _FIRST_LAST = ReinforcementBase.ReinforcementVisibilityTypes.FirstAndLast;
            ReinforcementBase.ReinforcementVisibilityTypes _ALL = ReinforcementBase.ReinforcementVisibilityTypes.All;

            // Return a list of positions which indicate visible rebars
            if (currentVisibility == _ALL)
            {
                // Any visibility not handled below returns an empty list.
                for (int num = 0; num < lastIndex + 1; num++)
                    positions.Add(num);
            }
            else if (currentVisibility == _FIRST)
            {
                // invertVector mirrors the index, so "first" is counted from the other end.
                if (!invertVector)
                    positions.Add(0);
                else
                    positions.Add(lastIndex);
            }
            else if (currentVisibility == _LAST)
            {
                if (!invertVector)
                    positions.Add(lastIndex);
                else
                    positions.Add(0);
            }
            else if (currentVisibility == _FIRST_LAST)
            {
                // With a single rebar both entries are 0, so the list holds a duplicate.
                positions.Add(0);
                positions.Add(lastIndex);
            }
            else if (currentVisibility == ReinforcementBase.ReinforcementVisibilityTypes.OneInTheMiddle)
            {
                // Takes 35% of lastIndex, truncated. For 11 rebars, lastIndex is 10, giving 3, or
                // 7 when inverted.
                int middleIndex = (int)(lastIndex * 0.35);

                if (invertVector)
                    middleIndex = lastIndex - middleIndex;

                positions.Add(middleIndex);
            }
            else if (currentVisibility == ReinforcementBase.ReinforcementVisibilityTypes.TwoInTheMiddle)
            {
                // For 11 rebars this gives 3 and 4, or 6 and 7 when inverted. The bound checks
                // keep a single rebar at position 0 only.
                int middleIndex = (int)(lastIndex * 0.35);

                if (!invertVector)
                {
                    positions.Add(middleIndex);
                    if (middleIndex + 1 <= lastIndex)
                        positions.Add(middleIndex + 1);
                }
                else
                {
                    middleIndex = lastIndex - middleIndex;
                    if (middleIndex - 1 >= 0)
                        positions.Add(middleIndex - 1);
                    positions.Add(middleIndex);
                }
            }

            return positions;
        }

        /// <summary>
        /// A helper method to get all the single rebars in a rebar set.
        /// </summary>
        /// <param name="rebarSet">A Tekla rebarset</param>
        /// <returns>
        /// A collection of single rebar objects.
        /// </returns>
        public static IEnumerable<SingleRebar> GetRebarSetRebars(RebarSet rebarSet)
        {
            // This is an iterator, so the exception is raised on the first MoveNext, not at the
            // call.
            if (rebarSet == null)
                throw new ArgumentNullException("Argument may not be null.");

            ModelObjectEnumerator enumerator = rebarSet.GetReinforcements();
            // Members that are not SingleRebar are yielded as null rather than skipped.
            while (enumerator.MoveNext())
                yield return enumerator.Current as SingleRebar;
        }

        /// <summary>
        /// A helper method to get the 3d geometry points of a rebar set one rebar at a time.
        /// </summary>
        /// <param name="rebarSet">A Tekla rebarset</param>
        /// <param name="withHooks">Include rebar hooks. Optional argument set to true by default.</param>
        /// <returns>
        /// A list of list containing geometry points.
        /// </returns>
        public static List<List<Point>> GetRebarSetGeometryPoints(RebarSet rebarSet, Boolean withHooks = true)
        {
            var points = new List<List<Point>>();

            if (rebarSet != null)
            {
                var first = GetFirstRebarFromRebarSet(rebarSet);
                // Only the first rebar's geometries are used. If there is none, an empty list
                // stands in, so the loop runs zero times.
                var geometries = first != null ? first.GetRebarGeometries(withHooks) : new System.Collections.ArrayList();

                foreach (RebarGeometry rebarGeometry in geometries)
                {
                    if (rebarGeometry != null)
                    {
                        List<Point> rebarPoints = new List<Point>();
                        for (int i = 0; i < rebarGeometry.Shape.Points.Count; i++)
                        {
                            Point item = (Point)rebarGeometry.Shape.Points[i];
                            rebarPoints.Add(item);
                        }

                        // Shapes without points are dropped, so every inner list holds at least
                        // one point.
                        if (rebarPoints.Count > 0)
                            points.Add(rebarPoints);
                    }
                }

            }

            return points;
        }
        #endregion
    }
}
