/*
 * Draws and edits a color blend: a horizontal strip with fixed end swatches (index 0 and count -
 * 1) and inner stops at normalized positions 0 to 1. Each inner stop is marked by an arrow above
 * and a line in the 0–100 ruler below. The parallel colors and positions arrays, count, trackMode
 * and p1/p2 are shared by painting and the mouse handlers. MouseDown hit-tests an arrow and starts
 * a drag, and MouseMove moves the dragged stop, swapping it past neighbors to keep stops ordered.
 * MouseUp ends the drag; for a click that did not start on an arrow, it nudges the nearest stop or
 * opens the color dialog for a swatch.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Controls
{
    public class ColorBlendPicker : Control
    {
        /// <summary>
        /// Upper bound for Count and the fixed length of both arrays; it is also used as the pixel
        /// offset of the "100" ruler label.
        /// </summary>
        private const int MAX_COUNT = 20;

        private Container components = null;
        
        /// <summary>
        /// Index of the stop most recently dragged, nudged or recolored; exposed read-only through
        /// P1.
        /// </summary>
        private int p1;

        private Bitmap arrow;
        private Panel panel1;
        private Label lblPosition;
        public event EventHandler ColorChanged;
        public event EventHandler PositionChanged;

        private int count = 10;
        /// <summary>
        /// Index of the neighbor the dragged stop swapped with on the current mouse move, or -1;
        /// MouseMove resets it on every call.
        /// </summary>
        private int p2 = -1;

        /// <summary>
        /// Sized for the maximum so Count can grow without reallocating; only the first count entries
        /// are shown.
        /// </summary>
        private Color[] colors = new Color[MAX_COUNT];
        /// <summary>
        /// Normalized 0..1 offsets parallel to colors; entries 0 and count - 1 are never drawn or
        /// hit-tested by position because the end swatches sit at fixed places.
        /// </summary>
        public float[] positions = new float[MAX_COUNT];
        private Font font6 = new System.Drawing.Font("Microsoft Sans Serif", 6.75f );
        /// <summary>
        /// Index of the arrow being dragged, or -1 when no drag is active; set in MouseDown,
        /// shifted when the stop swaps with a neighbor, reset in MouseUp.
        /// </summary>
        private int trackMode = -1;
        /// <summary>
        /// A single color dialog is reused for every swatch click and disposed with the control.
        /// </summary>
        private AdobeColorPicker.frmColorPicker dlg = new AdobeColorPicker.frmColorPicker(Color.Black);

        public ColorBlendPicker()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Double-buffered user painting with repaint on resize keeps the strip from flickering
            // while a stop is dragged.
            SetStyle(ControlStyles.UserPaint |
                ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);

            for (int i = 0; i < MAX_COUNT; i++)
            {
                // Default colors alternate white and light gray so adjacent stops are
                // distinguishable before real colors are set.
                colors[i] = ( i % 2 == 0) ? Color.White : Color.LightGray;
            }

            this.arrow = FractalGenerator.MyImage.FromResource( "FractalGenerator.Resources.Slider.arrow.png" );
            for (int i = 0; i < arrow.Width; i++)
            {
                for (int j = 0; j < arrow.Height; j++)
                {
                    Color color = arrow.GetPixel(i, j);
                    // Opaque pure red pixels in the arrow image act as a key color and are
                    // replaced with the system control color, so the arrow blends with the
                    // background.
                    if (color.R == 255 && color.G == 0 && color.B == 0 && color.A == 255)
                        arrow.SetPixel(i, j, System.Drawing.SystemColors.Control);
                }
            }
        }

        [DefaultValue(2)]
        public int Count
        {
            get { return count; }
            set
            {
                // Values outside 1..MAX_COUNT are ignored and the old count stays.
                if (value > 0 && value <= MAX_COUNT)
                {
                    count = value;
                    Invalidate();
                }
            }
        }

        public int P1
        {
            get { return p1; }
        }

        public int P2
        {
            get { return p2; }
        }

        /// <summary>
        /// Stores a stop's color with alpha forced to 255, plus its position. The index is checked
        /// against MAX_COUNT, not count, so stops beyond the visible count can be preset; no
        /// repaint is requested here.
        /// </summary>
        public void SetColor(int index, Color color, float position)
        {
            if (index >= 0 && index < MAX_COUNT)
            {
                colors[index] = Color.FromArgb(255, color);
                positions[index] = position;
            }
        }

        /// <summary>
        /// Returns the color made opaque, or white for an index outside 0..MAX_COUNT - 1;
        /// GetPosition likewise returns 0 out of range.
        /// </summary>
        public Color GetColor(int index)
        {
            if (index >= 0 && index < MAX_COUNT)
            {
                return Color.FromArgb(255, colors[index]);
            }
            return Color.White;
        }

        public float GetPosition(int index)
        {
            if (index >= 0 && index < MAX_COUNT)
            {
                return positions[index];
            }
            return 0;
        }

        protected override void Dispose( bool disposing )
        {
            if(disposing)
            {
                if (arrow!=null) arrow.Dispose();
                dlg.Dispose();
                font6.Dispose();

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }



	#region 设计器生成的代码
	/// <summary>
	/// 设计器支持所需的方法 - 不要使用代码编辑器修改
	/// 此方法的内容。
	/// </summary>
	private void InitializeComponent() {
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblPosition = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.lblPosition);
            this.panel1.Location = new System.Drawing.Point(64, 8);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(28, 20);
            this.panel1.TabIndex = 0;
            this.panel1.Visible = false;
            // 
            // lblPosition
            // 
            this.lblPosition.AutoSize = true;
            this.lblPosition.Location = new System.Drawing.Point(3, 3);
            this.lblPosition.Name = "lblPosition";
            this.lblPosition.Size = new System.Drawing.Size(20, 13);
            this.lblPosition.TabIndex = 0;
            this.lblPosition.Text = "0.00";
            // 
            // ColorBlendPicker
            // 
            this.Controls.Add(this.panel1);
            this.Name = "ColorBlendPicker";
            this.Size = new System.Drawing.Size(392, 52);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ColorBlendPicker_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ColorBlendPicker_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ColorBlendPicker_MouseUp);
            this.SizeChanged += new System.EventHandler(this.ColorBlendPicker_SizeChanged);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Write-only; the value is only forwarded to the color dialog.
        /// </summary>
        public int Language
        {
            set
            {
                dlg.Language = value;
            }
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            // Any exception while drawing is caught and ignored, so a failed paint just leaves the
            // rest of the frame undrawn.
            try
            {
                Graphics g = pe.Graphics;
                Rectangle r = ClientRectangle;
                float h = this.arrow.Height;
                float w = this.arrow.Width;
                float x = 0;
                // Layout: h is the arrow height, the top band of height h holds arrows, the swatch
                // band below is d = Height - 2h tall, and the ruler fills the bottom h. A stop at
                // position p is centred at x = X + d + (Width - 2d) * p, between the two end
                // squares. For example, a 392 x 52 control with a 10-pixel arrow gives d = 32, and
                // p = 0.5 lands at 32 + 328 * 0.5 = 196.
                float d = r.Height - 2 * h;

                g.FillRectangle(Brushes.White, r.X, h+d,r.Width-1,d);
                SolidBrush brush = new SolidBrush(Color.White);
                brush.Color = this.colors[0];
                // End swatches are d x d squares flush with each edge, showing colors[0] and
                // colors[count - 1].
                g.FillRectangle(brush, r.X, h, d, d);
                brush.Color = this.colors[count - 1];
                g.FillRectangle(brush, r.Right-d, h, d, d);

                Pen pen = new Pen(Color.FromArgb(127, 157, 185));

                g.DrawString("0", font6, Brushes.Black, r.X + 1, r.Bottom - h + 1);
                g.DrawString("100", font6, Brushes.Black, r.Right - MAX_COUNT, r.Bottom - h + 1);

                // Twenty-one ticks split the span between the end squares into 20 steps of 5%.
                // Even ticks are h/2 tall and odd ones h/4, while the middle tick (i = 10) is full
                // height with a "50" label.
                for (int i = 0; i <= MAX_COUNT; i++)
                {
                    x = r.X + d + i * (r.Width - 2 * d) / 20;
                    if (i % 2 == 0)
                    {
                        if (i == 10)
                        {
                            g.DrawLine(Pens.Black, x, r.Bottom - h, x, r.Bottom);
                            g.DrawString("50", font6, Brushes.Black, x + 1, r.Bottom - h + 1);
                        }
                        else
                            g.DrawLine(Pens.Black, x, r.Bottom - h / 2, x, r.Bottom);
                    }
                    else
                        g.DrawLine(Pens.Black, x, r.Bottom - h / 4, x, r.Bottom);
                }

                // Only inner stops are drawn here: a 10-pixel-wide swatch centred on the stop, its
                // arrow in the top band and an orange-red marker in the ruler.
                for (int i = 1; i < count - 1; i++)
                {
                    x = r.X + d + (r.Width - 2 * d) * positions[i];
                    brush.Color = colors[i];
                    g.FillRectangle(brush, x - 5, h, 10, d);

                if (i >0 && i < count - 1)
                {
                    g.DrawImage(this.arrow, x - w / 2, r.Y, w, h);
                    g.DrawLine(Pens.OrangeRed, x, r.Bottom - h, x, r.Bottom);
                }
                }

                // Outlines are drawn last so they lie over the swatches.
                g.DrawRectangle(pen, r.X, h, r.Width - 1, d);
                g.DrawRectangle(pen, r.X, h, r.Width - 1, r.Height-h-1);
                pen.Dispose();
                brush.Dispose();
            }
            catch
            {
            }
        }

        private void ColorBlendPicker_SizeChanged(object sender, System.EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// Returns the inner stop horizontally closest to eX, but only when eY is in the arrow band
        /// or the ruler; otherwise it returns -1. Two stops have no inner stop (-1), and with three
        /// the only inner stop is 1. The best distance is stored truncated to int, so after a 3.7
        /// stored as 3, a later stop at 3.5 does not win; exact ties keep the lower index.
        /// </summary>
        private int GetNearest(int eX, int eY)
        {
            Rectangle r = ClientRectangle;
            float h = this.arrow.Height;
            float w = this.arrow.Width;
            try
            {
                if (eY < h || eY > r.Bottom - h)
                {
                    if (count == 2) return -1;
                    if (count == 3) return 1;

                    float x = 0;
                    float d = r.Height - 2 * h;
                    int index = -1;
                    int n = 1000000;

                    for (int i = 1; i < count - 1; i++)
                    {
                        x = r.X + d + (r.Width - 2 * d) * positions[i];
                        if (Math.Abs(x - eX) < n)
                        {
                            index = i;
                            n = (int)Math.Abs(x - eX);
                        }
                    }
                    return index;
                }
            }
            catch
            {
            }
            return -1;
        }

        /// <summary>
        /// Hit test for dragging: returns the first inner stop whose arrow width, centred on the
        /// stop, contains eX while eY is in the arrow band or ruler, else -1. Unlike GetNearest it
        /// needs a direct hit.
        /// </summary>
        private int GetIndex(int eX, int eY)
        {
            Rectangle r = ClientRectangle;
            float h = arrow.Height;
            float w = arrow.Width;
            try
            {
                if (eY < h || eY > r.Bottom - h)
                {
                    float x = 0;
                    float d = r.Height - 2 * h;
                    for (int i = 1; i < count - 1; i++)
                    {
                        x = r.X + d + (r.Width - 2 * d) * positions[i];
                        if (eX >= x - w / 2 && eX <= x + w / 2)
                        {
                            return i;
                        }
                    }
                }
            }
            catch
            {
            }
            return -1;
        }

        /// <summary>
        /// Acts only when no drag was started (trackMode == -1), that is, when the press missed
        /// every arrow. The drag state, mouse capture and position popup are reset in every case.
        /// </summary>
        private void ColorBlendPicker_MouseUp(object sender, MouseEventArgs e)
        {
            Rectangle r = ClientRectangle;
            float h = arrow.Height;
            float w = arrow.Width;
            try
            {
                if (trackMode == -1)
                {
                    if (e.Y < h || e.Y > r.Bottom - h) // => 箭头
                    {
                        // A click in the arrow band or ruler that missed the arrows moves the
                        // nearest inner stop one pixel toward the click; with d = 32 and width
                        // 392, one pixel is 1/328 ≈ 0.003 of the range.
                        int nearest = GetNearest(e.X, e.Y);
                        if (nearest != -1)
                        {
                            p1 = nearest;
                            float d = r.Height - 2 * h;
                            float eX = r.X + d + (r.Width - 2 * d) * positions[p1];
                            float position = positions[p1];
                            if (e.X > eX)
                                position = (eX + 1 - r.X - d) / (r.Width - 2 * d);
                            else
                                position = (eX - 1 - r.X - d) / (r.Width - 2 * d);

                            if (positions[p1] != position)
                            {
                                positions[p1] = position;
                                Invalidate();
                                PositionChanged(this, new EventArgs());
                            }
                        }
                    }
                    else  // => 颜色块
                    {
                        float d = r.Height - 2 * h;
                        int index = -1;
                        // Clicks in the swatch band pick the left end square, the right end
                        // square, or an inner swatch within 5 pixels of its centre, checked in
                        // that order; otherwise nothing opens.
                        if (e.X >= r.X && e.X <= r.X + d)
                        {
                            index = 0;
                        }
                        else if (e.X >= r.Right - d && e.X <= r.Right)
                        {
                            index = count - 1;
                        }
                        else
                        {
                            for (int i = 1; i < count - 1; i++)
                            {
                                float x = r.X + d + (r.Width - 2 * d) * positions[i];
                                if (e.X >= x - 5 && e.X <= x + 5)
                                {
                                    index = i;
                                    break;
                                }
                            }
                        }

                        if (index >= 0 && index < count)
                        {
                            p1 = index;
                            dlg.PrimaryColor = colors[p1];
                            try
                            {
                                // The new color is kept only when the dialog returns OK;
                                // exceptions from the dialog are swallowed.
                                if (dlg.ShowDialog() == DialogResult.OK)
                                {
                                    colors[p1] = dlg.PrimaryColor;

                                    this.Invalidate();

                                    ColorChanged(this, new EventArgs());
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            trackMode = -1;
            Capture = false;
            panel1.Visible = false;
        }

        private void ColorBlendPicker_MouseMove(object sender, MouseEventArgs e)
        {
            Rectangle r = ClientRectangle;
            float h = this.arrow.Height;
            float w = this.arrow.Width;
            try
            {
                p2 = -1;
                if (trackMode == -1)
                {
                    int i = GetIndex(e.X, e.Y);
                    if (i == -1)
                    {
                        Cursor = Cursors.Default;
                    }
                    else
                    {
                        Cursor = Cursors.Hand;
                    }
                }
                else
                {
                    // Only inner stops can be dragged, and only while the cursor is horizontally
                    // inside the control. The position is clamped to 0..1, so with X = 0, d = 32
                    // and width 392, a cursor at 380 gives 348 / 328, clamped to 1.
                    if (trackMode > 0 && trackMode < count - 1 && e.X > r.X && e.X < r.Right)
                    {
                        p1 = trackMode;
                        float d = r.Height - 2 * h;
                        float position = Math.Min(1, Math.Max(0, (e.X - r.X - d) / (r.Width - 2 * d)));

                        // Crossing the previous stop swaps the two colors and copies that
                        // neighbor's position into the current slot, keeping positions sorted
                        // while the dragged color continues as p1 - 1. The p1 > 1 test keeps the
                        // left end swatch out of any swap; at most one swap happens per mouse
                        // move.
                        if (p1 > 1 && position < positions[p1 - 1])
                        {
                            Color c = colors[p1 - 1];
                            colors[p1 - 1] = colors[p1];
                            colors[p1] = c;
                            positions[p1] = positions[p1 - 1];

                            trackMode--;
                            p1--;
                            p2 = p1 + 1;
                            if (ColorChanged != null) ColorChanged(this, new EventArgs());
                        }
                        else if (p1 < count - 2 && position > positions[p1 + 1])
                        {
                            Color c = colors[p1 + 1];
                            colors[p1 + 1] = colors[p1];
                            colors[p1] = c;
                            positions[p1] = positions[p1 + 1];

                            trackMode++;
                            p1++;
                            p2 = p1 - 1;
                            if (ColorChanged != null) ColorChanged(this, new EventArgs());
                        }

                        // The label shows the whole percent, so 0.456 becomes 45. The popup sits
                        // 16 pixels right of the cursor, or to its left past 90% so it stays
                        // inside the control. Refresh repaints synchronously so the strip follows
                        // the drag.
                        if (positions[p1] != position)
                        {
                            positions[p1] = position;
                            lblPosition.Text = ((int)(position * 100)).ToString();
                            panel1.Location = new Point(position > 0.9f ? e.X - panel1.Width - 16 : e.X + 16, ClientRectangle.Y);
                            Refresh();

                            PositionChanged(this, new EventArgs());
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// A press on an arrow starts a drag: capturing the mouse keeps move and up events arriving
        /// when the cursor leaves the control, and the popup shows the stop's current percentage.
        /// </summary>
        private void ColorBlendPicker_MouseDown(object sender, MouseEventArgs e)
        {
            trackMode = GetIndex(e.X, e.Y);
            if (trackMode == -1)
            {
                Cursor = Cursors.Default;
                panel1.Visible = false;
            }
            else
            {
                Capture = true;
                Cursor = Cursors.Hand;
                lblPosition.Text = ((int)(positions[trackMode] * 100)).ToString();
                panel1.Location = new Point(positions[trackMode] > 0.9f ? e.X - panel1.Width - 16 : e.X + 16, ClientRectangle.Y);
                panel1.Visible = true;
            }
        }
    }
}
