/*
 * Adjusts and converts System.Drawing colors through a hue/saturation/lightness triple, CMYK and
 * CIE L*a*b*, all as static methods that keep no state. Each Set/Modify method decodes the color
 * with RGB2HSL, changes one component and re-encodes it with HSL2RGB, so the HSL meaning below
 * governs them all. In that triple, L is the largest RGB channel divided by 255 and S is (max -
 * min) / max. The CMYK and Lab pairs convert in both directions, and Round is the rounding helper
 * HSL2RGB uses.
 */
using System;
using System.Drawing;
using FractalGenerator;

namespace ColorSpace
{
    /// <summary>
    /// Converts colors from on color space to another and 
    /// you can adjust hue, Saturation and brightness of a color.
    /// </summary>
    public class ColorSpaceConverter
    {

        /// <summary>
        /// Used as a plain 0 in the CMYK and Lab code, for both the zero CMY components and the
        /// lower bound of L.
        /// </summary>
        protected const double BLACK = 0;
        /// <summary>
        /// Upper cap for the Lab b component in RGB2Lab.
        /// </summary>
        protected const double YELLOW = 70;

        #region Public Methods
        #region ColorSpace
        /// <summary>
        /// changes the brightness of a color (gray scale) preserving its original hue
        /// 0=dark(black), 1=light(white), 0.5=middle(orginal color)
        /// </summary>
        public static Color SetBrightness(Color c, double brightness)
        {
            HSL hsl = RGB2HSL(c);
            // L is the max channel / 255 here, so 1 gives a max channel of 255 and 0 gives black.
            // Values above 1 push the channels past 255, and Color.FromArgb throws on those.
            hsl.L = brightness;
            return HSL2RGB(hsl);
        }

        /// <summary>
        /// multiplies the brightness of a color by a factor
        /// 1=no change, values above 1 result in lighter colors, below 1 in darker ones
        /// </summary>
        public static Color ModifyBrightness(Color c, double brightness)
        {
            HSL hsl = RGB2HSL(c);
            // A factor that takes L above 1 gives channels above 255, and Color.FromArgb then
            // throws.
            hsl.L *= brightness;
            return HSL2RGB(hsl);
        }

        /// <summary>
        /// changes the Saturation of a color to a fixed value
        /// 0=no Saturation (gray), 1=full Saturation
        /// </summary>
        public static Color SetSaturation(Color c, double Saturation)
        {
            HSL hsl = RGB2HSL(c);
            hsl.S = Saturation;
            return HSL2RGB(hsl);
        }

        /// <summary>
        /// multiplies the Saturation of a color by a factor
        /// 1=no change, values above 1 result in more pure colors, below 1 in grayer ones
        /// </summary>
        public static Color ModifySaturation(Color c, double Saturation)
        {
            HSL hsl = RGB2HSL(c);
            hsl.S *= Saturation;
            return HSL2RGB(hsl);
        }

        /// <summary>
        /// changes the hue of a color to a fixed value
        /// which describes the type of color: red, orange, yellow...
        /// </summary>
        public static Color SetHue(Color c, double Hue)
        {
            HSL hsl = RGB2HSL(c);
            hsl.H = Hue;
            return HSL2RGB(hsl);
        }

        /// <summary>
        /// multiplies the hue of a color by a factor
        /// 1=no change
        /// </summary>
        public static Color ModifyHue(Color c, double Hue)
        {
            HSL hsl = RGB2HSL(c);
            // H lies in [0,1], so a factor that lifts H above 1 reaches the last branch of HSL2RGB
            // and gives black.
            hsl.H *= Hue;
            return HSL2RGB(hsl);
        }

        /// <summary>
        /// Rebuilds RGB from H split into six equal sectors. In each sector one channel is L (the
        /// max), one is min, and the third ramps linearly. The factor 1530 is 6 * 255, so the ramp
        /// covers the full (L - min) span across one sixth of H. Example: H=0.1, S=1, L=1 gives
        /// L=255, min=0 and hueFactor=1, so v=Round(0.1*1530)=153 and the result is (255,153,0).
        /// </summary>
        public static Color HSL2RGB(HSL hsl)
        {
            int L = Round(hsl.L * 255);
            int v;
            // Smallest channel. At S=0 it equals L, so hueFactor becomes 0 and every sector
            // returns gray (L,L,L).
            int min = Round((1.0 - hsl.S) * (hsl.L / 1) * 255);
            double hueFactor = (double)(L - min) / 255;

            if (hsl.H < 0)
            {
                // Negative H yields black, as H above 1 does below.
                return Color.FromArgb(0, 0, 0);
            }
            else if (hsl.H <= 1.0 / 6.0)
            {
                v = Round((hsl.H - 0.0) * hueFactor * 1530F + min);
                return Color.FromArgb(L, v, min);
            }
            else if (hsl.H <= 1.0 / 3.0)
            {
                v = Round(-((hsl.H - (1.0 / 6.0)) * hueFactor) * 1530F + L);
                return Color.FromArgb(v, L, min);
            }
            else if (hsl.H <= 1.0 / 2.0)
            {
                v = Round((hsl.H - (1.0 / 3.0)) * hueFactor * 1530F + min);
                return Color.FromArgb(min, L, v);
            }
            else if (hsl.H <= 2.0 / 3.0)
            {
                v = Round(-((hsl.H - (1.0 / 2.0)) * hueFactor) * 1530F + L);
                return Color.FromArgb(min, v, L);
            }
            else if (hsl.H <= 5.0 / 6.0)
            {
                v = Round((hsl.H - (2.0 / 3.0)) * hueFactor * 1530F + min);
                return Color.FromArgb(v, min, L);
            }
            else if (hsl.H <= 1.0)
            {
                v = Round(-((hsl.H - (5.0 / 6.0)) * hueFactor) * 1530F + L);
                return Color.FromArgb(L, min, v);
            }
            else
            {
                // H above 1 yields black.
                return Color.FromArgb(0, 0, 0);
            }

        }

        /// <summary>
        /// Computes max (h) and min (l) of the channels and stores L = max/255 and S =
        /// (max-min)/max. H is the usual 60-degree-sector hue divided by 360. Example: (255,153,0)
        /// has n=255 and scale=60/255, so H=(60/255*153)/360=0.1, the inverse of the HSL2RGB
        /// example.
        /// </summary>
        public static HSL RGB2HSL(Color c)
        {
            HSL hsl = new HSL();

            int h, l;

            // Orders R and G first. B then replaces the max or the min only if it lies outside
            // that pair.
            if (c.R > c.G)
            {
                h = c.R;
                l = c.G;
            }
            else
            {
                h = c.G;
                l = c.R;
            }

            if (c.B > h)
            {
                h = c.B;
            }
            else if (c.B < l)
            {
                l = c.B;
            }

            int n = h - l;

            hsl.L = (double)h / 255;

            // Black has max 0, which would divide by zero, so its saturation is set to 0.
            if (h == 0)
            {
                hsl.S = 0;
            }
            else
            {
                hsl.S = (double)n / h;
            }
            double scale;
            // For grays n is 0, and a zero scale makes the hue come out 0 instead of dividing by
            // zero.
            if (n == 0)
            {
                scale = 0;
            }
            else
            {
                scale = 60.0 / n;
            }

            // Ties go to R, then G, because this chain tests R first.
            if (h == c.R)
            {
                if (c.G < c.B)
                {
                    // When B exceeds G with red the max, the offset is negative, so 360 is added
                    // to keep H in [5/6, 1]. Example: (255,0,128) gives (360-30.1)/360 ≈ 0.916.
                    hsl.H = (360.0 + scale * (c.G - c.B)) / 360.0;
                }
                else
                {
                    hsl.H = (0.0 + scale * (c.G - c.B)) / 360.0;
                }
            }
            else if (h == c.G)
            {
                hsl.H = (120.0 + scale * (c.B - c.R)) / 360.0;
            }
            else if (h == c.B)
            {
                hsl.H = (240.0 + scale * (c.R - c.G)) / 360.0;
            }
            else
            {
                hsl.H = 0;
            }

            return hsl;
        }
        #endregion ColorSpace
        #region CMYK

        public static CMYK RGB2CMYK(Color c)
        {
            return RGB2CMYK(c.R, c.G, c.B);
        }

        /// <summary>
        /// K is the smallest of the inverted channels, and C, M and Y are rescaled to the range
        /// left after removing K. Example: (255,0,0) gives C=0, M=1, Y=1, K=0.
        /// </summary>
        public static CMYK RGB2CMYK(int red, int green, int blue)
        {
            double c = (255 - red) / 255.0;
            double m = (255 - green) / 255.0;
            double y = (255 - blue) / 255.0;

            double k = Math.Min(c, Math.Min(m, y));

            // Pure black (all channels 0) would make 1-k zero in the division below, so it returns
            // K=1 with zero C, M and Y.
            if (k == 1)
            {
                return new CMYK(BLACK, BLACK, BLACK, 1);
            }

            return new CMYK((c - k) / (1 - k), (m - k) / (1 - k), (y - k) / (1 - k), k);
        }

        public static Color CMYK2RGB(CMYK cmyk)
        {
            // Convert.ToInt32 rounds half to even before each channel goes to FromArgb.
            int red = Convert.ToInt32((1.0 - cmyk.C) * (1.0 - cmyk.K) * 255.0);
            int green = Convert.ToInt32((1.0 - cmyk.M) * (1.0 - cmyk.K) * 255.0);
            int blue = Convert.ToInt32((1.0 - cmyk.Y) * (1.0 - cmyk.K) * 255.0);
            return Color.FromArgb(red, green, blue);
        }

        /// <summary>
        /// Folds K into C, M and Y and returns K=0. Example: C=0.5, K=0.5 gives 1-(0.5*0.5)=0.75.
        /// </summary>
        public static CMYK CMYK2CMYK_Adjusted(CMYK cmyk)
        {
            double c = 1.0 - (1.0 - cmyk.C) * (1.0 - cmyk.K);
            double m = 1.0 - (1.0 - cmyk.M) * (1.0 - cmyk.K);
            double y = 1.0 - (1.0 - cmyk.Y) * (1.0 - cmyk.K);
            return new CMYK(c, m, y, BLACK);
        }
        #endregion CMYK

        #region Lab Space
        #region To Lab values

        /// <summary>
        /// Lab space with values in the range:
        /// L=[0,100]
        /// A=[-128,127]
        /// B=[-128,127]
        /// </summary>
        /// <param name="c">Color</param>
        /// <returns>Lab values</returns>
        public static LAB RGB2Lab(Color c)
        {
            return RGB2Lab(c.R, c.G, c.B);
        }

        /// <summary>
        /// Takes channels in the 0..255 range and applies the linear RGB-to-XYZ matrix directly to
        /// them.
        /// </summary>
        public static LAB RGB2Lab(double R, double G, double B)
        {
            double X = +(0.412453 * R)
                      + (0.357580 * G)
                      + (0.180423 * B);

            double Y = +(0.212671 * R)
                      + (0.715160 * G)
                      + (0.072169 * B);

            double Z = +(0.019334 * R)
                      + (0.119193 * G)
                      + (0.950227 * B);



            // Each divisor is 255 times the sum of its matrix row, so white (255,255,255)
            // normalizes to X=Y=Z=1. That yields L=100 and a=b=0.
            X /= 242.36628;
            Y /= 255;
            Z /= 277.63227;

            double fX, fY, fZ, L;
            // Standard CIE L*a*b* piecewise function. Above 0.008856 the cube root is used. Below
            // it, the linear segment 7.787*t + 16/116 is used, and 16/116 is 0.13793103448275862.
            if (Y > 0.008856)
            {
                fY = Math.Pow(Y, 1.0 / 3.0);
                L = 116 * fY - 16;

            }
            else
            {
                fY = 7.787 * Y + 0.13793103448275862;
                L = 903.3 * Y;
            }

            if (X > 0.008856)
            {
                fX = Math.Pow(X, 1.0 / 3.0);
            }
            else
            {
                fX = 7.787 * X + 0.13793103448275862;
            }

            if (Z > 0.008856)
            {
                fZ = Math.Pow(Z, 1.0 / 3.0);
            }
            else
            {
                fZ = 7.787 * Z + 0.13793103448275862;
            }

            double a = 500 * (fX - fY);
            double b = 200 * (fY - fZ);



            if (L < BLACK)
            {
                a *= Math.Exp((L - BLACK) / BLACK);
                b *= Math.Exp((L - BLACK) / BLACK);
                L = BLACK;
            }
            // The b component is capped at YELLOW, so any value above 70 is returned as 70.
            if (b > YELLOW)
            {
                b = YELLOW;
            }
            return new LAB(L, a, b);
        }

        #endregion To Lab values 

        #region CieL*a*b* to CGB

        /// <summary>
        /// convert a given Lab valuse to RGB
        /// </summary>
        /// <param name="Lab">Lab values</param>
        /// <returns>RGB values</returns>
        public static Color Lab2RGB(LAB Lab)
        {
            return Lab2RGB(Lab.L, Lab.A, Lab.B);
        }
        /// <summary>
        /// Lab spcae to RGB
        /// </summary>
        /// <param name="L">L in range [0,100]</param>
        /// <param name="a">a in range [-128,127]</param>
        /// <param name="b">b in range [-128,127]</param>
        /// <returns>[0,255]</returns>
        public static Color Lab2RGB(double L, double a, double b)
        {
            double X;
            double Y;
            double Z;
            double fY = Math.Pow((L + 16.0) / 116.0, 3.0);


            // For dark L the cubic gives a Y below the threshold, so the linear segment L/903.3 is
            // used instead.
            if (fY < 0.008856)
                fY = L / 903.3;
            Y = fY;

            if (fY > 0.008856)
                fY = Math.Pow(fY, 1.0 / 3.0);
            else
                fY = 7.787 * fY + 0.13793103448275862;

            double fX = a / 500.0 + fY;
            // 0.206893 is the cube root of 0.008856, the same split point seen from the f side.
            if (fX > 0.206893)
                X = Math.Pow(fX, 3.00000);
            else
                X = (fX - 0.13793103448275862) / 7.787;

            double fZ = fY - b / 200.0;
            if (fZ > 0.206893)
                Z = Math.Pow(fZ, 3.00000);
            else
                Z = (fZ - 0.13793103448275862) / 7.787;


            X *= 242.36628;
            Y *= 255;
            Z *= 277.63227;

            double r = +(3.240479 * X) 
                      - (1.537150 * Y)
                      - (0.498535 * Z);

            double g = -(0.969256 * X)
                      + (1.875992 * Y)
                      + (0.041556 * Z);

            double bl = +(0.055648 * X)
                       - (0.204043 * Y)
                       + (1.057311 * Z);

            return Color.FromArgb(
                        r < 0 ? 0 : r > 0xff ? 0xff : (int)r,
                        g < 0 ? 0 : g > 0xff ? 0xff : (int)g,
                        bl < 0 ? 0 : bl > 0xff ? 0xff : (int)bl);
        }
        #endregion CieL*a*b* to CGB
        #endregion Lab Space



        #endregion public methods


        /// <summary>
        /// Truncates toward zero, then adds 1 when the fraction is at least 0.5, so 2.5 gives 3.
        /// For negative values the difference is never at least 0.5, so they truncate toward zero.
        /// </summary>
        public static int Round(double val)
        {
            int valFloor = (int)val;
            if (val - valFloor >= 0.5)
            {
                return valFloor + 1;
            }
            return valFloor;
        }
    }
}
