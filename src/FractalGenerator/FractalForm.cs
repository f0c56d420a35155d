using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Fractals;

namespace FractalGenerator
{
    /// <summary>
    /// The main window: renders the fractal set into an 800x600 picture and shows it fitted into
    /// the panel.
    /// </summary>
    public class FractalForm : System.Windows.Forms.Form
    {
        private const int IMAGE_WIDTH = 800;
        private const int IMAGE_HEIGHT = 600;
        // Width of the strips that are rendered between two refreshes of the picture
        private const int STRIP = 50;

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox pictureBox1;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        internal FractalSet fractal;
        internal Bitmap bitmap;

        /// <summary>
        /// args[0] may name a settings file, which is shown instead of the starting view.
        /// </summary>
        public FractalForm(string[] args)
        {
            InitializeComponent();

            // Opaque, since libgdiplus draws a bitmap that was cleared transparent as transparent after
            // Apply writes it
            bitmap = MyImage.NewImage(IMAGE_WIDTH, IMAGE_HEIGHT, Color.Black, Settings.DEFAULT_RESOLUTION, Settings.DEFAULT_RESOLUTION);
            fractal = NewFractal(Settings.GetString(Settings.KEY_FRACTAL_TYPE, Settings.KEY_MANDELBROT));
            if (args.Length > 0)
            {
                fractal.ReadSettings(args[0]);
                fractal.filename = args[0];
            }
            SetTitle();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1024, 24);
            this.menuStrip1.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlDark;
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 24);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1024, 640);
            this.panel1.TabIndex = 1;
            this.panel1.Resize += new System.EventHandler(this.panel1_Resize);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(8, 8);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(800, 600);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // FractalForm
            // 
            this.ClientSize = new System.Drawing.Size(1024, 664);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "FractalForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = Settings.FRACTAL_NAME_VERSION;
            this.Shown += new System.EventHandler(this.FractalForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// A set of the type that Settings.KEY_FRACTAL_TYPE names, at its starting view, with an
        /// index map of the image size.
        /// </summary>
        private FractalSet NewFractal(string type)
        {
            FractalSet set = type == Settings.KEY_JULIA ? (FractalSet)new Julia() : new Mandelbrot();
            set.indexMap = new IndexMap(IMAGE_WIDTH, IMAGE_HEIGHT);
            return set;
        }

        private void SetTitle()
        {
            Text = fractal.filename == "" ? Settings.FRACTAL_NAME_VERSION : Settings.FRACTAL_NAME_VERSION + " - " + Path.GetFileName(fractal.filename);
        }

        private void ShowPicture()
        {
            Util.FitPicture(panel1, pictureBox1, bitmap);
        }

        /// <summary>
        /// Computes the picture in vertical strips, showing each, and records it in the history.
        /// </summary>
        internal void Render()
        {
            Cursor = Cursors.WaitCursor;
            for (int left = 0; left < bitmap.Width; left += STRIP)
            {
                fractal.Apply(bitmap, left, Math.Min(STRIP, bitmap.Width - left), true, false);
                ShowPicture();
            }
            fractal.UpdateHistory(bitmap);
            Cursor = Cursors.Default;
        }

        void FractalForm_Shown(object sender, System.EventArgs e)
        {
            Render();
        }

        void panel1_Resize(object sender, System.EventArgs e)
        {
            ShowPicture();
        }
    } // Class
}
