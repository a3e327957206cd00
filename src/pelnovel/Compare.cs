using System;

namespace pelnovel
{
    /// <summary>
    /// Comparisons of model values with a small tolerance.
    /// The values are millimetres, degrees, radians or components of unit vectors,
    /// so a thousandth is far below anything the drawings show.
    /// </summary>
    public static class Compare
    {
        /// <summary>
        /// Two values closer to each other than this are equal.
        /// </summary>
        private const double EPSILON = 0.001;

        public static bool EQ(double value1, double value2)
        {
            // Values whose difference is below the tolerance are equal, e.g. EQ(1.0, 1.0005) is
            // true. The test is strict, so a difference of the full tolerance is unequal.
            return Math.Abs(value1 - value2) < EPSILON;
        }

        public static bool NE(double value1, double value2)
        {
            return !EQ(value1, value2);
        }

        public static bool GT(double value1, double value2)
        {
            // GT is exactly the negation of LE, and LT of GE, so each pair splits every input
            // without overlap.
            return value1 - value2 >= EPSILON;
        }

        public static bool GE(double value1, double value2)
        {
            // Also true inside the tolerance, e.g. GE(0.9995, 1.0) is true.
            return value1 - value2 > -EPSILON;
        }

        public static bool LT(double value1, double value2)
        {
            return value2 - value1 >= EPSILON;
        }

        public static bool LE(double value1, double value2)
        {
            return value2 - value1 > -EPSILON;
        }

        /// <summary>
        /// Is the value zero
        /// </summary>
        public static bool ZR(double value)
        {
            return EQ(value, 0.0);
        }

        /// <summary>
        /// Is the value not zero
        /// </summary>
        public static bool NZ(double value)
        {
            return !ZR(value);
        }

        public static void Swap<T>(ref T value1, ref T value2)
        {
            T temp = value1;
            value1 = value2;
            value2 = temp;
        }
    }
}
