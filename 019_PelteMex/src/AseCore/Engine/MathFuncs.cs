using PelteMex.AseActionCommon;

namespace PelteMex.AseCore.Engine
{
    /// <summary>
    /// All trigonometric functions here take and return angles in degrees, not radians. They
    /// convert through DegToRad and RadToDeg.
    /// </summary>
    [ActionAttr(null, null, ActionCategory.Math)]
    public class MathFuncs
    {
        // Functions @begin mth

        #region Private math functions

        /// <summary>
        /// Converts radians to degrees.
        /// </summary>
        [ActionAttr("RadToDeg_DescriptionKey")]
        private static double RadToDeg([ActionParam("RadToDeg_value_desc")] double value)
        {
            // One radian gives about 57.2958 degrees.
            return (value * 180.0D) / System.Math.PI;
        }

        /// <summary>
        /// Converts degrees to radians.
        /// </summary>
        [ActionAttr("DegToRad_DescriptionKey")]
        private static double DegToRad([ActionParam("DegToRad_value_desc")] double value)
        {
            // 180 degrees gives pi, about 3.14159.
            return (value * System.Math.PI) / 180.0D;
        }

        #endregion

        #region Public math functions

        /// <summary>
        /// Returns the absolute value of a specified number.
        /// </summary>
        [ActionAttr("Abs_DescriptionKey")]
        public static double Abs([ActionParam("Abs_value_desc")] double value)
        {
            return System.Math.Abs(value);
        }

        /// <summary>
        /// Returns the angle whose cosine is the specified number.
        /// </summary>
        [ActionAttr("Acos_DescriptionKey")]
        public static double Acos([ActionParam("Acos_value_desc")] double value)
        {
            // The result lies between 0 and 180 degrees, and Acos(0.5) gives 60. Input outside -1
            // to 1 gives NaN.
            return RadToDeg(System.Math.Acos(value));
        }

        /// <summary>
        /// Returns the angle whose sine is the specified number.
        /// </summary>
        [ActionAttr("Asin_DescriptionKey")]
        public static double Asin([ActionParam("Asin_value_desc")] double value)
        {
            // The result lies between -90 and 90 degrees. Input outside -1 to 1 gives NaN.
            return RadToDeg(System.Math.Asin(value));
        }

        /// <summary>
        /// Returns the angle whose tangent is the specified number.
        /// </summary>
        [ActionAttr("Atan_DescriptionKey")]
        public static double Atan([ActionParam("Atan_value_desc")] double value)
        {
            // The result lies between -90 and 90 degrees, and Atan(1) gives 45.
            return RadToDeg(System.Math.Atan(value));
        }

        /// <summary>
        /// Returns the smallest whole number greater than or equal to the specified number.
        /// </summary>
        [ActionAttr("Ceiling_DescriptionKey")]
        public static double Ceiling([ActionParam("Ceiling_value_desc")] double value)
        {
            return System.Math.Ceiling(value);
        }

        /// <summary>
        /// Returns the cosine of the specified angle.
        /// </summary>
        [ActionAttr("Cos_DescriptionKey")]
        public static double Cos([ActionParam("Cos_value_desc")] double value)
        {
            // Because of floating point, Cos(60) gives about 0.5, not exactly 0.5.
            return System.Math.Cos(DegToRad(value));
        }

        /// <summary>
        /// Returns the hyperbolic cosine of the specified angle.
        /// </summary>
        [ActionAttr("Cosh_DescriptionKey")]
        public static double Cosh([ActionParam("Cosh_value_desc")] double value)
        {
            // The hyperbolic functions also scale their input by pi/180 first. For example,
            // Cosh(180) equals Math.Cosh(pi), about 11.59.
            return System.Math.Cosh(DegToRad(value));
        }

        /// <summary>
        /// Returns e raised to the specified power.
        /// </summary>
        [ActionAttr("Exp_DescriptionKey")]
        public static double Exp([ActionParam("Exp_value_desc")] double value)
        {
            return System.Math.Exp(value);
        }

        /// <summary>
        /// Returns the largest whole number less than or equal to the specified number.
        /// </summary>
        [ActionAttr("Floor_DescriptionKey")]
        public static double Floor([ActionParam("Floor_value_desc")] double value)
        {
            return System.Math.Floor(value);
        }

        /// <summary>
        /// Returns the natural (base e) logarithm of the specified number.
        /// </summary>
        [ActionAttr("Ln_DescriptionKey")]
        public static double Ln([ActionParam("Ln_value_desc")] double value)
        {
            // Zero gives negative infinity, and a negative value gives NaN.
            return System.Math.Log(value);
        }

        /// <summary>
        /// Returns the base 10 logarithm of the specified number.
        /// </summary>
        [ActionAttr("Log10_DescriptionKey")]
        public static double Log10([ActionParam("Log10_value_desc")] double value)
        {
            // Zero gives negative infinity, and a negative value gives NaN.
            return System.Math.Log10(value);
        }

        /// <summary>
        /// Returns the larger of two numbers.
        /// </summary>
        [ActionAttr("Max_DescriptionKey")]
        public static double Max([ActionParam("Max_value1_desc")] double value1, [ActionParam("Max_value2_desc")] double value2)
        {
            return System.Math.Max(value1, value2);
        }

        /// <summary>
        /// Returns the smaller of two numbers.
        /// </summary>
        [ActionAttr("Min_DescriptionKey")]
        public static double Min([ActionParam("Min_value1_desc")] double value1, [ActionParam("Min_value2_desc")] double value2)
        {
            return System.Math.Min(value1, value2);
        }

        /// <summary>
        /// Returns a specified number raised to the specified power.
        /// </summary>
        [ActionAttr("Power_DescriptionKey")]
        public static double Power([ActionParam("Power_value_desc")] double value, [ActionParam("Power_power_desc")] double power)
        {
            return System.Math.Pow(value, power);
        }

        /// <summary>
        /// Rounds the specified number.
        /// </summary>
        [ActionAttr("Round1_DescriptionKey")]
        public static double Round([ActionParam("Round1_value_desc")] double value)
        {
            // Midpoints round to the nearest even number, so 2.5 gives 2 and 3.5 gives 4.
            return System.Math.Round(value);
        }

        /// <summary>
        /// Rounds the specified number.
        /// </summary>
        [ActionAttr("Round2_DescriptionKey")]
        public static double Round([ActionParam("Round2_value_desc")] double value, [ActionParam("Round2_places_desc")] double places)
        {
            // Places are truncated to an integer, so 2.7 means 2 places. Math.Round throws for
            // places outside 0 to 15. Midpoints round to even, and binary representation makes
            // 2.675 round to 2.67.
            return System.Math.Round(value, (int)places);
        }

        /// <summary>
        /// Returns the sign of the specified number.
        /// </summary>
        [ActionAttr("Sign_DescriptionKey")]
        public static double Sign([ActionParam("Sign_value_desc")] double value)
        {
            // The result is -1, 0 or 1. A NaN input throws ArithmeticException.
            return System.Math.Sign(value);
        }

        /// <summary>
        /// Returns the sine of the specified angle.
        /// </summary>
        [ActionAttr("Sin_DescriptionKey")]
        public static double Sin([ActionParam("Sin_value_desc")] double value)
        {
            return System.Math.Sin(DegToRad(value));
        }

        /// <summary>
        /// Returns the hyperbolic sine of the specified angle.
        /// </summary>
        [ActionAttr("Sinh_DescriptionKey")]
        public static double Sinh([ActionParam("Sinh_value_desc")] double value)
        {
            return System.Math.Sinh(DegToRad(value));
        }

        /// <summary>
        /// Returns the tangent of the specified angle.
        /// </summary>
        [ActionAttr("Tan_DescriptionKey")]
        public static double Tan([ActionParam("Tan_value_desc")] double value)
        {
            // The degree-to-radian conversion is inexact, so Tan(90) gives a very large finite
            // number rather than infinity.
            return System.Math.Tan(DegToRad(value));
        }

        /// <summary>
        /// Returns the hyperbolic tangent of the specified angle.
        /// </summary>
        [ActionAttr("Tanh_DescriptionKey")]
        public static double Tanh([ActionParam("Tanh_value_desc")] double value)
        {
            return System.Math.Tanh(DegToRad(value));
        }

        /// <summary>
        /// Represents the ratio of the circumference of a circle to its diameter, specified by the constant pi.
        /// </summary>
        [ActionAttr("PI_DescriptionKey")]
        public static double PI()
        {
            return System.Math.PI;
        }

        /// <summary>
        /// Represents the base of natural logarithms, specified by the constant, e.
        /// </summary>
        [ActionAttr("E_DescriptionKey")]
        public static double E()
        {
            return System.Math.E;
        }

        /// <summary>
        /// Returns the square root of the specified number.
        /// </summary>
        [ActionAttr("Sqrt_DescriptionKey")]
        public static double Sqrt([ActionParam("Sqrt_value_desc")] double value)
        {
            // A negative value gives NaN.
            return System.Math.Sqrt(value);
        }

        #endregion

        // Functions @end
    }
}
