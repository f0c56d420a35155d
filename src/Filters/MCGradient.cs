/*
 * Defines a color gradient of up to 20 stops and paints it with GDI+. Master arrays of 20 colors
 * and positions hold every stop. Private working arrays hold only the first Count stops, with
 * positions rescaled so the last active stop sits at 1. Only the Count setter rebuilds the working
 * arrays, so methods that change just the master arrays reassign Count afterwards. Alternating
 * mode copies the first two stop colors across all stops, and Save and Open convert the master
 * data, Count and the flag to and from a pipe-separated string.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace Filters
{
    public sealed class MCGradient
    {
        public static int MIN_COLORS = 2;
        public static int MAX_COLORS = 20;

        /// <summary>
        /// Master stop data, always 20 entries, including stops beyond Count; these arrays are what
        /// Save writes and Open fills.
        /// </summary>
        public Color[] COLORS = new Color[MAX_COLORS];
        public float[] POSITIONS = new float[MAX_COLORS];

        /// <summary>
        /// Working arrays of exactly Count entries, handed to the brush; they stay null until Count
        /// is first assigned.
        /// </summary>
        private Color[] colors;
        private float[] positions;
        private int count;

        private bool alternating;

        public void Init()
        {
            // The palette is mirrored around index 7 and again around index 14 (entries 14 to 19
            // repeat 0 to 5), so a larger Count keeps reflecting the same sequence.
            COLORS[0] = COLORS[14] = Color.FromArgb(192, 0, 0);
            COLORS[1] = COLORS[13] = COLORS[15] = Color.FromArgb(255, 128, 0);
            COLORS[2] = COLORS[12] = COLORS[16] = Color.FromArgb(255, 255, 0);
            COLORS[3] = COLORS[11] = COLORS[17] = Color.FromArgb(0, 255, 0);
            COLORS[4] = COLORS[10] = COLORS[18] = Color.FromArgb(0, 255, 128);
            COLORS[5] = COLORS[9] = COLORS[19] = Color.FromArgb(0, 255, 255);
            COLORS[6] = COLORS[8] = Color.FromArgb(0, 128, 255);
            COLORS[7] = Color.FromArgb(0, 0, 128);

            for (int i = 0; i < MAX_COLORS; i++) POSITIONS[i] = (float)i / (MAX_COLORS - 1);
            // With master spacing i/19 and Count 8, each working position is (i/19)/(7/19) = i/7,
            // so the eight stops are spread evenly from 0 to 1.
            Count = 8;
            Alternating = false;
        }

        public MCGradient Clone()
        {
            return new MCGradient(this);
        }

        public void Open(string file)
        {
            // An empty or blank string leaves the values set by Init untouched.
            if (file == string.Empty || file.Trim() == "") return;

            try
            {
                // The expected layout has 42 fields: 20 colors, 20 positions, Count and the flag.
                // A failing or missing field stops parsing silently, so earlier fields are already
                // updated and later ones keep their old values.
                string[] vals = file.Split('|');
                int n = 0;
                for (int i = 0; i < MAX_COLORS; i++) COLORS[i] = FilterIO.StringToColor(vals[n++]);
                for (int i = 0; i < MAX_COLORS; i++) POSITIONS[i] = float.Parse(vals[n++], NumberFormatInfo.InvariantInfo);
                // Count rebuilds the working arrays from the stops just read; if the flag is true,
                // Alternating then overwrites stops 2 onward.
                Count = int.Parse(vals[n++]);
                Alternating = bool.Parse(vals[n++]);
            }
            catch
            {
            }
        }

        public string Save()
        {
            FilterIO fio = new FilterIO();
            string s = "";
            char c = '|';
            try
            {
                // Writes fields in the same order Open reads them, with no separator after the
                // final flag.
                for (int i = 0; i < MAX_COLORS; i++)
                    s = s + fio.SaveColor(COLORS[i]) + c;
                for (int i = 0; i < MAX_COLORS; i++)
                    s = s + fio.SaveFloat(POSITIONS[i], 4) + c;
                s = s + Count.ToString() + c;
                s = s + Alternating.ToString();
            }
            catch
            {
            }
            return s;
        }

        // Constructors
        public MCGradient()
        {
            Init();
        }

        public MCGradient(string file)
        {
            Init();
            Open(file);
        }

        /// <summary>
        /// Copies each master entry into this instance's own arrays, so the copy and the source can
        /// then change independently.
        /// </summary>
        public MCGradient(MCGradient linearGradient)
        {
            for (int i = 0; i < MAX_COLORS; i++)
            {
                COLORS[i] = linearGradient.COLORS[i];
                POSITIONS[i] = linearGradient.POSITIONS[i];
            }
            // Count must come before Alternating, because the Alternating setter writes into the
            // working array, which only exists once Count has allocated it.
            Count = linearGradient.Count;
            Alternating = linearGradient.Alternating;
        }

        /// <summary>
        /// Rebuilds the working arrays from the first `value` stops. Values outside
        /// MIN_COLORS..MAX_COLORS are ignored, and the old Count is kept.
        /// </summary>
        public int Count
        {
            get
            {
                return count;
            }
            set
            {
                if ((value >= MIN_COLORS) && (value <= MAX_COLORS))
                {
                    count = value;
                    if (colors != null) colors = null;
                    if (positions != null) positions = null;
                    colors = new Color[count];
                    positions = new float[count];
                    for (int i = 0; i < count; i++)
                    {
                        colors[i] = COLORS[i];
                        // Each active position is divided by the last active master position.
                        // Example: master positions 0.2, 0.5 and 0.8 with Count 3 give 0.25, 0.625
                        // and 1.
                        positions[i] = POSITIONS[i] / POSITIONS[count - 1];
                    }
                    // GDI+ rejects an interpolation blend that does not start at 0 and end at 1,
                    // so the endpoints are pinned; here 0.25 becomes 0.
                    positions[0] = 0.0f;
                    positions[count - 1] = 1.0f;
                }
            }
        }

        public bool Alternating
        {
            get
            {
                return alternating;
            }
            set
            {
                // Turning the flag off only records it; stops overwritten by an earlier true are
                // not restored.
                alternating = value;

                if (alternating)
                {
                    // Even stops take stop 0's color and odd stops take stop 1's, giving A, B, A,
                    // B and so on; the working copy is then refreshed.
                    for (int i = 2; i < MAX_COLORS; i++)
                        COLORS[i] = (i % 2 == 0) ? COLORS[0] : COLORS[1];

                    for (int i = 0; i < count; i++)
                        colors[i] = COLORS[i];
                }
            }
        }

        public Color GetColor(int index)
        {
            try
            {
                // Active stops come from the working copy and stored stops up to 19 from the
                // master array. Any other index yields black, including a negative one, whose
                // array access throws.
                if (index < count) return colors[index];
                if (index < MAX_COLORS) return COLORS[index];
            }
            catch
            {
            }
            return Color.Black;
        }

        public void SetColor(int index, Color color)
        {
            try
            {
                // Rebuilding from R, G and B drops alpha, so stops set here are opaque.
                COLORS[index] = Color.FromArgb(color.R, color.G, color.B);
                // A stop past Count is only stored, for when Count grows.
                if (index < count) colors[index] = COLORS[index];

                if (alternating)
                {
                    // The index's parity picks which base color changes. Example: setting stop 5
                    // replaces stop 1 and with it every odd stop.
                    if (index % 2 == 0) COLORS[0] = COLORS[index];
                    else COLORS[1] = COLORS[index];
                    for (int i = 2; i < MAX_COLORS; i++)
                        COLORS[i] = (i % 2 == 0) ? COLORS[0] : COLORS[1];
                    for (int i = 0; i < count; i++)
                        colors[i] = COLORS[i];
                }
            }
            catch
            {
            }
        }

        public void SetColor(int index1, Color c1, int index2, Color c2)
        {
            try
            {
                // This overload keeps alpha. Both indices must be below Count, otherwise the
                // working-array write throws and the remaining steps are skipped silently.
                COLORS[index1] = c1;
                colors[index1] = COLORS[index1];

                COLORS[index2] = c2;
                colors[index2] = COLORS[index2];

                if (alternating)
                {
                    // If both indices have the same parity, the second color becomes that base
                    // color.
                    if (index1 % 2 == 0) COLORS[0] = COLORS[index1];
                    else COLORS[1] = COLORS[index1];

                    if (index2 % 2 == 0) COLORS[0] = COLORS[index2];
                    else COLORS[1] = COLORS[index2];

                    for (int i = 2; i < MAX_COLORS; i++)
                        COLORS[i] = (i % 2 == 0) ? COLORS[0] : COLORS[1];

                    for (int i = 0; i < count; i++)
                        colors[i] = COLORS[i];
                }
            }
            catch
            {
            }
        }

        public float GetPosition(int index)
        {
            try
            {
                // Stored stops beyond Count are divided by the same factor as active ones, so they
                // can exceed 1. Example: with default spacing and Count 8, stop 10 gives 10/7,
                // about 1.43.
                if (index < count) return positions[index];
                if (index < MAX_COLORS) return POSITIONS[index] / POSITIONS[count - 1];
            }
            catch
            {
            }
            return 0.0f;
        }

        public void SetPosition(int index, float position)     // 0,...,1;
        {
            try
            {
                // Takes a value on the 0 to 1 working scale and multiplies it back to the master
                // scale. An index at or beyond Count throws on the first write, so nothing
                // changes, and no ordering with neighbouring stops is enforced.
                positions[index] = position;
                POSITIONS[index] = positions[index] * POSITIONS[count - 1];
            }
            catch
            {
            }
        }

        public void ResetPositions()
        {
            try
            {
                for (int i = 0; i < MAX_COLORS; i++)
                    POSITIONS[i] = (float)i / (MAX_COLORS - 1);
                // Reassigning Count reruns its setter so the working positions pick up the reset
                // spacing.
                Count = count;
            }
            catch
            {
            }
        }

        public void RandomPositions(Random rand)
        {
            try
            {
                // Only the master positions change here; the working positions keep their old
                // values until Count is next assigned.
                POSITIONS[0] = 0.0f;
                POSITIONS[MAX_COLORS - 1] = 1.0f;

                bool prev = false;

                for (int i = 1; i < MAX_COLORS - 1; i++)
                {
                    // A stop that follows a zero gap always takes a regular gap, so two zero gaps
                    // never occur in a row.
                    if (prev)
                    {
                        POSITIONS[i] = POSITIONS[i - 1] + rand.Next((int)((1f - POSITIONS[i - 1]) * 1000)) / 5000f;
                        prev = false;
                        continue;
                    }

                    // From the third stop on, 34 of the 100 possible draws are divisible by 3, and
                    // then the stop reuses the previous position, which makes a hard color edge.
                    if (i > 1 && rand.Next(100) % 3 == 0)
                    {
                        prev = true;
                    }

                    // A gap is rand.Next(floor((1 - previous) * 1000)) / 5000, which is less than
                    // a fifth of the remaining distance, so positions never decrease and stay
                    // below 1. Example: from 0.5 the gap is 0 to 0.0998.
                    POSITIONS[i] = POSITIONS[i - 1] + (prev ? 0f : rand.Next((int)((1f - POSITIONS[i - 1]) * 1000)) / 5000f);
                }
            }
            catch
            {
            }
        }

        public void RandomColors()
        {
            RandomColors(new Random());
        }

        private Color GetRandomColor(Random rand)
        {
            // Each check returns its fixed color when its own draw is 0, which has a chance of
            // 1/n. If none hits, each channel is 32 times 0 to 8, and 256 is capped to 255.
            int i = rand.Next(20);
            if (i == 0) return Color.FromArgb(0, 0, 192);
            i = rand.Next(30);
            if (i == 0) return Color.FromArgb(192, 0, 0);
            i = rand.Next(50);
            if (i == 0) return Color.FromArgb(0, 192, 0);
            i = rand.Next(20);
            if (i == 0) return Color.Blue;
            i = rand.Next(30);
            if (i == 0) return Color.Red;
            i = rand.Next(30);
            if (i == 0) return Color.Yellow;
            i = rand.Next(50);
            if (i == 0) return Color.Green;
            i = rand.Next(50);
            if (i == 0) return Color.White;
            i = rand.Next(20);
            if (i == 0) return Color.FromArgb(0, 0, 128);
            i = rand.Next(30);
            if (i == 0) return Color.FromArgb(128, 0, 0);
            i = rand.Next(50);
            if (i == 0) return Color.FromArgb(0, 128, 0);
            i = rand.Next(20);
            if (i == 0) return Color.FromArgb(0, 0, 64);
            i = rand.Next(30);
            if (i == 0) return Color.FromArgb(64, 0, 0);
            i = rand.Next(50);
            if (i == 0) return Color.FromArgb(0, 64, 0);
            i = rand.Next(50);
            if (i == 0) return Color.FromArgb(0, 128, 255);
            i = rand.Next(50);
            if (i == 0) return Color.FromArgb(255, 128, 0);
            i = rand.Next(25);
            if (i == 0) return Color.Gold;
            i = rand.Next(25);
            if (i == 0) return Color.Goldenrod;
            i = rand.Next(25);
            if (i == 0) return Color.DarkGoldenrod;
            i = rand.Next(25);
            if (i == 0) return Color.DeepPink;
            i = rand.Next(25);
            if (i == 0) return Color.DeepSkyBlue;
            i = rand.Next(25);
            if (i == 0) return Color.HotPink;
            i = rand.Next(25);
            if (i == 0) return Color.DodgerBlue;
            i = rand.Next(25);
            if (i == 0) return Color.RoyalBlue;
            i = rand.Next(50);
            if (i == 0) return Color.ForestGreen;
            i = rand.Next(25);
            if (i == 0) return Color.Tomato;

            return Color.FromArgb(Math.Min(255, 32 * rand.Next(9)), Math.Min(255, 32 * rand.Next(9)), Math.Min(255, 32 * rand.Next(9)));
        }

        public void RandomColors(Random rand)
        {
            // Alternating mode draws only the two base colors, and reassigning Alternating spreads
            // them over all stops. Otherwise only the first Count stops are redrawn.
            if (alternating)
            {
                COLORS[0] = GetRandomColor(rand);
                COLORS[1] = GetRandomColor(rand);
                Alternating = true;
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    COLORS[i] = GetRandomColor(rand);
                }
            }
            // Reassigning Count rebuilds the working colors from the newly drawn master entries.
            Count = Count;
        }

        public void RandomValues(Random rand)
        {
            // Colors are drawn for the old Count, so if the new Count is larger, the extra stops
            // keep earlier colors unless alternating spreads the base pair. Alternating turns on
            // for 20 of the 100 draws, and Count ends between 12 and 20.
            RandomColors(rand);
            ResetPositions();
            Alternating = rand.Next(100) % 5 == 0;
            Count = 12 + rand.Next(9);
        }

        public Brush GetGradientBrush(RectangleF rect, float angle = 0.0f)
        {
            // The working arrays feed the blend, and InterpolationColors overrides the brush's
            // start and end colors. The caller must dispose the returned brush, as Draw does.
            ColorBlend blend = new ColorBlend(count);
            blend.Colors = colors;
            blend.Positions = positions;
            LinearGradientBrush br = new LinearGradientBrush(rect, colors[0], colors[count - 1], angle);
            br.InterpolationColors = blend;
            return br;
        }

        public Bitmap Apply(Bitmap srcImg)
        {
            // Paints the gradient over the whole copy; the source bitmap is left unmodified, and
            // the caller owns the returned one.
            Bitmap newImg = (Bitmap)srcImg.Clone();
            Graphics g = Graphics.FromImage(newImg);
            Draw(g, new RectangleF(0, 0, newImg.Width, newImg.Height));
            g.Dispose();
            g = null;
            return newImg;
        }

        public void Draw(Graphics g, RectangleF layoutRectangle)
        {
            Draw(g, layoutRectangle, null, 0.0f);
        }

        public void Draw(Graphics g, RectangleF layoutRectangle, GraphicsPath layoutGraphicsPath, float rotationAngle)
        {
            // The brush spans the layout rectangle even when a path is given, so the path only
            // limits which part of that gradient is painted.
            Brush br = GetGradientBrush(layoutRectangle, rotationAngle);
            if (layoutGraphicsPath == null)
                g.FillRectangle(br, layoutRectangle);
            else
                g.FillPath(br, layoutGraphicsPath);
            br.Dispose();
            br = null;
        }
    }
}
