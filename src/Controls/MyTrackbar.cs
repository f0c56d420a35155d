/*
 * Wraps a slider with a read-only text box showing its value and two small picture buttons that
 * step it by one, auto-repeating while held. Value, Minimum and Maximum pass straight through to
 * the slider, while Divider and Multiplier only change how the value is displayed. ValueChanged is
 * re-raised on every slider change. SliderMouseUp fires when the slider or a held button is
 * released and the value differs from the one last reported.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Controls
{
    public class MyTrackbar : System.Windows.Forms.UserControl
    {
        public event System.EventHandler ValueChanged;
        public event System.EventHandler SliderMouseUp;

        private System.Windows.Forms.TextBox txtValue;
        private MySlider mySlider;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Timer timer2;
        private System.ComponentModel.IContainer components;

        public MyTrackbar()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MyTrackbar));
            this.txtValue = new System.Windows.Forms.TextBox();
            this.mySlider = new Controls.MySlider();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // txtValue
            // 
            this.txtValue.ForeColor = System.Drawing.SystemColors.WindowText;
            this.txtValue.Location = new System.Drawing.Point(256, 0);
            this.txtValue.Name = "txtValue";
            this.txtValue.ReadOnly = true;
            this.txtValue.Size = new System.Drawing.Size(44, 20);
            this.txtValue.TabIndex = 1;
            this.txtValue.TabStop = false;
            // 
            // mySlider
            // 
            this.mySlider.Location = new System.Drawing.Point(0, 4);
            this.mySlider.Name = "mySlider";
            this.mySlider.Size = new System.Drawing.Size(252, 20);
            this.mySlider.TabIndex = 2;
            this.mySlider.ValueChanged += new System.EventHandler(this.mySlider_ValueChanged);
            this.mySlider.MouseUp += new System.Windows.Forms.MouseEventHandler(this.mySlider_MouseUp);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(288, 1);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(10, 9);
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            this.pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDown);
            this.pictureBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseUp);
            // 
            // pictureBox2
            // 
            this.pictureBox2.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new System.Drawing.Point(288, 10);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(10, 9);
            this.pictureBox2.TabIndex = 4;
            this.pictureBox2.TabStop = false;
            this.pictureBox2.Click += new System.EventHandler(this.pictureBox2_Click);
            this.pictureBox2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox2_MouseDown);
            this.pictureBox2.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox2_MouseUp);
            // 
            // timer1
            // 
            this.timer1.Interval = 400;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // timer2
            // 
            this.timer2.Interval = 400;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // MyTrackbar
            // 
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.mySlider);
            this.Controls.Add(this.txtValue);
            this.Name = "MyTrackbar";
            this.Size = new System.Drawing.Size(309, 24);
            this.Load += new System.EventHandler(this.MyTrackbar_Load);
            this.SizeChanged += new System.EventHandler(this.MyTrackbar_SizeChanged);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        [ DefaultValue( 0) ]
        public int Value
        {
            get
            {
                return this.mySlider.Value;
            }
            set
            {
                this.mySlider.Value = value;
            }
        }

        [ DefaultValue( 0 ) ]
        public int Minimum
        {
            get
            {
                return this.mySlider.Minimum;
            }
            set
            {
                this.mySlider.Minimum = value;
            }
        }

        [ DefaultValue( 100 ) ]
        public int Maximum
        {
            get
            {
                return this.mySlider.Maximum;
            }
            set
            {
                this.mySlider.Maximum = value;
            }
        }

        /// <summary>
        /// Display scaling: with div == 1 the text is mul * Value; otherwise it is Value / div with
        /// one decimal and mul is ignored. For example, Value 25 shows "2.5" with div 10, and "125"
        /// with div 1 and mul 5.
        /// </summary>
        private int div = 1;
        private int mul = 1;

        [ DefaultValue( 1 ) ]
        public int Divider
        {
            get
            {
                return div;
            }
            set
            {
                div = value;
                // Reruns the load handler so the text and the text-box width follow the new scale;
                // Multiplier does the same.
                MyTrackbar_Load(this, EventArgs.Empty);
            }
        }

        [ DefaultValue( 1 ) ]
        public int Multiplier
        {
            get
            {
                return mul;
            }
            set
            {
                mul = value;
                MyTrackbar_Load(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Last value reported through SliderMouseUp; starting at -1000 makes the first release
        /// report unless the value is exactly -1000.
        /// </summary>
        private int oldValue = -1000;
        private void mySlider_ValueChanged(object sender, System.EventArgs e)
        {
            this.txtValue.Text = div == 1 ? (mul * this.Value).ToString() : ((float)this.Value / div).ToString("F1");

            if (ValueChanged!=null)
                ValueChanged(this, new EventArgs());
        }

        private void MyTrackbar_Load(object sender, System.EventArgs e)
        {
            txtValue.Text = div == 1 ? (mul * this.Value).ToString() : ((float)this.Value / div).ToString("F1");
            ReSize();
        }


        private void pictureBox1_Click(object sender, System.EventArgs e)
        {
            mySlider.Value = mySlider.Value + 1;
        }

        private void pictureBox2_Click(object sender, System.EventArgs e)
        {
            mySlider.Value = mySlider.Value - 1;
        }

        
        private void mySlider_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            DoSliderMouseUp();
        }

        /// <summary>
        /// Pressing starts auto-repeat at 400 ms; the Click handler adds its own single step as
        /// well.
        /// </summary>
        private void pictureBox1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            timer1.Interval = 400;
            timer1.Enabled = true;
        }

        private void pictureBox1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only a release that ends an active repeat reports through DoSliderMouseUp.
            if (timer1.Enabled)
            {
                timer1.Enabled = false;
                DoSliderMouseUp();
            }
        }

        private void timer1_Tick(object sender, System.EventArgs e)
        {
            // Each tick shortens the interval to 4/5, down to 40 ms, so repeating speeds up: 400,
            // 320, 256, 204, 163 ms and so on.
            timer1.Interval = Math.Max(40, 4*timer1.Interval/5);
            mySlider.Value = mySlider.Value + 1;
        }

        private void pictureBox2_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            timer2.Interval = 400;
            timer2.Enabled = true;
        }

        private void pictureBox2_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (timer2.Enabled)
            {
                timer2.Enabled = false;
                DoSliderMouseUp();
            }
        }

        private void timer2_Tick(object sender, System.EventArgs e)
        {
            timer2.Interval = Math.Max(40, 4*timer2.Interval/5);
            mySlider.Value = mySlider.Value - 1;
        }

        private void MyTrackbar_SizeChanged(object sender, System.EventArgs e)
        {
            ReSize();
        }

        /// <summary>
        /// The text box is widened when Maximum reaches 1000 or mul exceeds 1, then the slider
        /// takes the remaining width (at least 28) and the text box and stacked buttons follow it.
        /// For width 309, Maximum 100, mul 1 and div 1, this gives text box 36, slider 271, text
        /// box at 273 and buttons at 298, inside its right end.
        /// </summary>
        private void ReSize()
        {
            if (Maximum < 1000 && mul <= 1)
                this.txtValue.Width = div == 1 ? 36 : 40;
            else
                this.txtValue.Width = div == 1 ? 42 : 46;

            this.mySlider.Width = Math.Max(28, this.ClientRectangle.Width - (2+this.txtValue.Width));
            this.txtValue.Left = this.mySlider.Left + this.mySlider.Width + 2;
            
            this.pictureBox1.Left = this.pictureBox2.Left = this.txtValue.Left + this.txtValue.Width - this.pictureBox1.Width - 1;
        }

        private void DoSliderMouseUp()
        {
            // Raised only when the value changed since the last report, so repeated releases at
            // the same value stay silent.
            if (SliderMouseUp!=null && mySlider.Value != oldValue)
            {
                oldValue = mySlider.Value;
                SliderMouseUp(this, new EventArgs());
            }
        }

    }
}
