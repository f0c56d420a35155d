namespace Quantize
{
    /// <summary>
    /// This class defines various small utility functions
    /// </summary>
    public sealed class Utility
    {
        private Utility()
        {
        }

        /// <summary>Clamps a value between a minimum and a maximum value.</summary>
        /// <param name="x">The value to test whether to clamp.</param>
        /// <param name="min">The minimum allowed value.</param>
        /// <param name="max">The maximum allowed value.</param>
        /// <returns>Returns x, if it's in the bounds of min and max. Otherwise, the closer one of min or max.</returns>
        public static double Clamp(double x, double min, double max)
        {
            if (x < min)
            {
                return min;
            }

            if (x > max)
            {
                return max;
            }

            return x;
        }

        /// <summary>Clamps a value between a minimum and a maximum value.</summary>
        /// <param name="x">The value to test whether to clamp.</param>
        /// <param name="min">The minimum allowed value.</param>
        /// <param name="max">The maximum allowed value.</param>
        /// <returns>Returns x, if it's in the bounds of min and max. Otherwise, the closer one of min or max.</returns>
        public static float Clamp(float x, float min, float max)
        {
            if (x < min)
            {
                return min;
            }

            if (x > max)
            {
                return max;
            }

            return x;
        }

        /// <summary>Clamps a value between a minimum and a maximum value.</summary>
        /// <param name="x">The value to test whether to clamp.</param>
        /// <param name="min">The minimum allowed value.</param>
        /// <param name="max">The maximum allowed value.</param>
        /// <returns>Returns x, if it's in the bounds of min and max. Otherwise, the closer one of min or max.</returns>
        public static int Clamp(int x, int min, int max)
        {
            if (x < min)
            {
                return min;
            }

            if (x > max)
            {
                return max;
            }

            return x;
        }

        /// <summary>
        /// Clamps a given value to within the range specified (inclusive)
        /// </summary>
        /// <param name="x">The value to clamp</param>
        /// <returns>Value of x after it's clamped so that 0 &lt;= x &lt;= 255.</returns>
        public static byte ClampToByte(double x)
        {
            // Values in range are truncated, not rounded, so 254.9 becomes 254; NaN fails both
            // tests and goes to the cast.
            if (x > 255)
            {
                return 255;
            }
            else if (x < 0)
            {
                return 0;
            }
            else
            {
                return (byte)x;
            }
        }

        /// <summary>
        /// Clamps a given value to within the range specified (inclusive)
        /// </summary>
        /// <param name="x">The value to clamp</param>
        /// <returns>Value of x after it's clamped so that 0 &lt;= x &lt;= 255.</returns>
        public static byte ClampToByte(float x)
        {
            if (x > 255)
            {
                return 255;
            }
            else if (x < 0)
            {
                return 0;
            }
            else
            {
                return (byte)x;
            }
        }

        /// <summary>
        /// Clamps a given value to within the range specified (inclusive)
        /// </summary>
        /// <param name="x">The value to clamp</param>
        /// <returns>Value of x after it's clamped so that 0 &lt;= x &lt;= 255.</returns>
        public static byte ClampToByte(int x)
        {
            if (x > 255)
            {
                return 255;
            }
            else if (x < 0)
            {
                return 0;
            }
            else
            {
                return (byte)x;
            }
        }

        /// <summary>Linearly interpolates between two values</summary>
        /// <param name="from">The floating-point value to start from when frac = 0.</param>
        /// <param name="to">The floating-point value to end at when frac = 1.</param>
        /// <param name="frac">The fractional position along the x-axis to sample at.</param>
        /// <returns>Returns from + frac * (to - from)</returns>
        public static float Lerp(float from, float to, float frac)
        {
            // frac is not clamped, so values outside 0..1 extrapolate past from or to.
            return from + (frac * (to - from));
        }

        /// <summary>Linearly interpolates between two values</summary>
        /// <param name="from">The floating-point value to start from when frac = 0.</param>
        /// <param name="to">The floating-point value to end at when frac = 1.</param>
        /// <param name="frac">The fractional position along the x-axis to sample at.</param>
        /// <returns>Returns from + frac * (to - from)</returns>
        public static double Lerp(double from, double to, double frac)
        {
            return from + (frac * (to - from));
        }

        public static System.Drawing.PointF Lerp(System.Drawing.PointF from, System.Drawing.PointF to, float frac)
        {
            return new System.Drawing.PointF(Utility.Lerp(from.X, to.X, frac), Utility.Lerp(from.Y, to.Y, frac));
        }

        /// <summary>
        /// Computes round(a*b/255) without division; e.g. 255*255 gives 255 and 128*128 gives 64.
        /// </summary>
        public static int FastScaleByteByByte(byte a, byte b)
        {
            int i = (a * b) + 128;
            int r = ((i >> 8) + i) >> 8;
            return (byte)r;
        }
    }
}
