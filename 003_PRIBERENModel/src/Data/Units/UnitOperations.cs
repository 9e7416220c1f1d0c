using PRIBEREN.Model.Data.Units;

namespace PRIBEREN.Model.Data.Units
{
    /// <summary>
    /// Unit operations
    /// </summary>
    public static class UnitOperations
    {
        /// <summary>
        /// A length in model units (centimetres) as millimetres.
        /// </summary>
        public static Millimeter ToMillimeter(this double value) => Centimeter.ToMillimeter(value);

        /// <summary>
        /// A whole number of millimetres, e.g. 50.Millimeter().
        /// </summary>
        public static Millimeter Millimeter(this int value) => new Millimeter(value);

        /// <summary>
        /// A whole number of degrees, e.g. 15.Degree().
        /// </summary>
        public static Degree Degree(this int value) => new Degree(value);

        /// <summary>
        /// Returns the sinus of the degree.
        /// </summary>
        public static double Sin(this Degree degree)
        {
            // The degree goes through ToRadian first because System.Math works in radians.
            return System.Math.Sin(degree.ToRadian().Value);
        }
        /// <summary>
        /// Returns the cosinuns of the degree.
        /// </summary>
        public static double Cos(this Degree degree)
        {
            return System.Math.Cos(degree.ToRadian().Value);
        }
        /// <summary>
        /// Returns the tangens of the degree.
        /// </summary>
        public static double Tan(this Degree degree)
        {
            return System.Math.Tan(degree.ToRadian().Value);
        }
        /// <summary>
        /// Returns the sinus of the radian.
        /// </summary>
        public static double Sin(this Radian radian)
        {
            // Radian values go straight to System.Math. Tan of π/2 held as a double gives a huge
            // finite number, not infinity.
            return System.Math.Sin(radian.Value);
        }
        /// <summary>
        /// Returns the cosinuns of the radian.
        /// </summary>
        public static double Cos(this Radian radian)
        {
            return System.Math.Cos(radian.Value);
        }
        /// <summary>
        /// Returns the tangens of the radian.
        /// </summary>
        public static double Tan(this Radian radian)
        {
            return System.Math.Tan(radian.Value);
        }
    }
}
