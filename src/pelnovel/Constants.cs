using System;

namespace pelnovel
{
    public static class Constants
    {
        /// <summary>
        /// The value a numeric field of the dialog has when it is left empty
        /// (the undefined value of Tekla Structures attributes, int.MinValue).
        /// </summary>
        public const double DEF = int.MinValue;

        public const double PI = Math.PI;

        /// <summary>
        /// Multiply degrees by this to get radians, e.g. 90 * DEG_TO_RAD = PI / 2.
        /// </summary>
        public const double DEG_TO_RAD = Math.PI / 180.0;

        public const double RAD_TO_DEG = 180.0 / Math.PI;

        /// <summary>
        /// The version of the program, shown on the About page.
        /// </summary>
        public static string GetProtectedVersion()
        {
            // The assembly version has four parts, shown as "major.minor.build.revision".
            return typeof(Constants).Assembly.GetName().Version.ToString();
        }
    }
}
