using System;
using System.Drawing;
using System.Globalization;

namespace Filters
{
    /// <summary>
    /// Text forms of the values that MCGradient.Save writes and MCGradient.Open reads back;
    /// numbers use the invariant culture.
    /// </summary>
    public sealed class FilterIO
    {
        /// <summary>
        /// Reads "R,G,B", as written by SaveColor.
        /// </summary>
        public static Color StringToColor(string s)
        {
            string[] rgb = s.Split(',');
            return Color.FromArgb(int.Parse(rgb[0], NumberFormatInfo.InvariantInfo),
                int.Parse(rgb[1], NumberFormatInfo.InvariantInfo), int.Parse(rgb[2], NumberFormatInfo.InvariantInfo));
        }

        public string SaveColor(Color color)
        {
            return color.R.ToString() + "," + color.G.ToString() + "," + color.B.ToString();
        }

        public string SaveFloat(float value, int decimals)
        {
            return value.ToString("F" + decimals.ToString(), NumberFormatInfo.InvariantInfo);
        }
    }
}
