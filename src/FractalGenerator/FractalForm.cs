/*
 * The main window of the fractal program: it holds one FractalSet and one Bitmap and turns menu,
 * trackbar, gradient-editor and mouse actions into changes of that set. Zooming, switching type,
 * opening a place and changing iterations call Render, which computes the picture anew and stores
 * it in the set's history for Back and Forward; hue, style and gradient edits only call Recolor.
 * UpdateControls copies the set's values into the controls with the updating flag raised, so their
 * change handlers don't feed them back. Recent files and the fractal type are kept through
 * Settings, favourites are settings files in a folder under application data, and the settings
 * extension is registered with the shell at start.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Controls;
using FileAssociation;
using Filters;
using Fractals;

namespace FractalGenerator
{
    /// <summary>
    /// The main window: renders the fractal set into an 800x600 picture and shows it fitted into
    /// the panel.
    /// </summary>
    public class FractalForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Size of the bitmap and of every index map made by NewFractal; ToImage scales mouse
        /// points from the fitted picture box to this size.
        /// </summary>
        private const int IMAGE_WIDTH = 800;
        private const int IMAGE_HEIGHT = 600;
        // Width of the strips that are rendered between two refreshes of the picture
        private const int STRIP = 50;
        /// <summary>
        /// Used for the save dialog filter, the favourite file names and the shell association, so
        /// all three agree.
        /// </summary>
        private const string FRACTAL_EXTENSION = ".fractal";
        private const string PROG_ID = "FractalGenerator.Settings";
        /// <summary>
        /// With MaxCount 4 the keys are "Recent File 0" to "Recent File 3"; ShowRecentFiles writes
        /// them and the constructor reads them back.
        /// </summary>
        private const string KEY_RECENT_FILE = "Recent File ";
        /// <summary>
        /// Passed to MyImage.Save with every image save, whatever the format.
        /// </summary>
        private const int JPEG_QUALITY = 90;

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openColorsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openLocationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveImageToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator recentFilesSeparator;
        internal System.Windows.Forms.ToolStripMenuItem favoritesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addToFavoritesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem registerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoomOutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem backToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem forwardToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fractalToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mandelbrotToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem juliaToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem colorsToolStripMenuItem;
        /// <summary>
        /// The four colour-style items carry their FractalColorMode in Tag; UpdateControls and
        /// styleToolStripMenuItem_Click read it from there.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem hueToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem hue3DToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem gradientToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem gradient3DToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem randomColorsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem randomPositionsToolStripMenuItem;
        internal System.Windows.Forms.ToolStripMenuItem randomGradientToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem resetPositionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem alternatingToolStripMenuItem;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label lblHue;
        internal Controls.MyTrackbar trackHue;
        private System.Windows.Forms.Label lblIterations;
        private Controls.MyTrackbar trackIterations;
        private System.Windows.Forms.Label lblColors;
        internal Controls.MyTrackbar trackColors;
        private System.Windows.Forms.Label lblGradient;
        internal Controls.ColorBlendPicker colorBlendPicker1;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Replaced by ChooseFractal, which disposes the set it replaces.
        /// </summary>
        internal FractalSet fractal;
        /// <summary>
        /// Replaced by Back with a clone of a history entry, after the old one is disposed.
        /// </summary>
        internal Bitmap bitmap;

        // Where a drag on the picture started, and the rubber band shown while dragging
        private Point dragStart;
        /// <summary>
        /// True from a left button press on the picture until the matching release.
        /// </summary>
        private bool dragging = false;
        /// <summary>
        /// In picture-box coordinates, not image pixels; Rectangle.Empty means no band is drawn.
        /// </summary>
        private Rectangle band = Rectangle.Empty;
        // Set while the controls are made to show the fractal's values, so they change nothing
        private bool updating = false;
        /// <summary>
        /// One generator shared by the three random gradient commands.
        /// </summary>
        private Random random = new Random();

        internal MostRecentFiles recentFiles = new MostRecentFiles(4);
        /// <summary>
        /// ApplicationData\&lt;FRACTAL_NAME&gt;\Favorites; AddToFavorites creates it when needed.
        /// </summary>
        internal string favoritesFolder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Settings.FRACTAL_NAME), "Favorites");

        /// <summary>
        /// args[0] may name a settings file, which is shown instead of the starting view.
        /// </summary>
        public FractalForm(string[] args)
        {
            InitializeComponent();

            // Opaque, since libgdiplus keeps drawing a bitmap that was cleared transparent as
            // transparent after Apply writes it
            bitmap = MyImage.NewImage(IMAGE_WIDTH, IMAGE_HEIGHT, Color.Black, Settings.DEFAULT_RESOLUTION, Settings.DEFAULT_RESOLUTION);
            // Any stored type other than the Julia key gives a Mandelbrot set, see NewFractal.
            fractal = NewFractal(Settings.GetString(Settings.KEY_FRACTAL_TYPE, Settings.KEY_MANDELBROT));
            // A file that GetSettings can't parse is ignored without a message and the starting
            // view is kept.
            if (args.Length > 0 && FractalSet.GetSettings(args[0]) != null)
            {
                fractal.ReadSettings(args[0]);
                // The file named on the command line becomes the current file for the title and
                // Save, but is not added to the recent list.
                fractal.filename = args[0];
            }
            SetTitle();
            UpdateControls();
            // Key i is read for each slot up to MaxCount; empty slots are skipped.
            for (int i = 0; i < recentFiles.MaxCount; i++)
            {
                string file = Settings.GetString(KEY_RECENT_FILE + i.ToString());
                if (file != null)
                {
                    recentFiles.Add(new MostRecentFile(file));
                }
            }
            ShowRecentFiles();
            LoadFavorites();
            // Runs on every start; nothing is drawn yet, since the first Render waits for the
            // Shown event.
            Associate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Menus and items appear in the order of the NewMenu and NewItem calls.
        /// recentFilesSeparator must stay the last fixed item of File, because ShowRecentFiles
        /// removes everything after it; the first two items of Favorites are likewise kept by
        /// LoadFavorites.
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.fileToolStripMenuItem = NewMenu("&File");
            this.openToolStripMenuItem = NewItem(fileToolStripMenuItem, "&Open...", Keys.Control | Keys.O, this.openToolStripMenuItem_Click);
            this.openColorsToolStripMenuItem = NewItem(fileToolStripMenuItem, "Open &Colors...", Keys.None, this.openColorsToolStripMenuItem_Click);
            this.openLocationToolStripMenuItem = NewItem(fileToolStripMenuItem, "Open &Location...", Keys.None, this.openLocationToolStripMenuItem_Click);
            this.saveToolStripMenuItem = NewItem(fileToolStripMenuItem, "&Save", Keys.Control | Keys.S, this.saveToolStripMenuItem_Click);
            this.saveAsToolStripMenuItem = NewItem(fileToolStripMenuItem, "Save &As...", Keys.None, this.saveAsToolStripMenuItem_Click);
            this.saveImageToolStripMenuItem = NewItem(fileToolStripMenuItem, "Save &Image...", Keys.None, this.saveImageToolStripMenuItem_Click);
            this.recentFilesSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.fileToolStripMenuItem.DropDownItems.Add(this.recentFilesSeparator);
            this.viewToolStripMenuItem = NewMenu("&View");
            this.zoomOutToolStripMenuItem = NewItem(viewToolStripMenuItem, "Zoom &Out", Keys.None, this.zoomOutToolStripMenuItem_Click);
            this.backToolStripMenuItem = NewItem(viewToolStripMenuItem, "&Back", Keys.Control | Keys.Z, this.backToolStripMenuItem_Click);
            this.forwardToolStripMenuItem = NewItem(viewToolStripMenuItem, "&Forward", Keys.Control | Keys.Y, this.forwardToolStripMenuItem_Click);
            this.fractalToolStripMenuItem = NewMenu("F&ractal");
            this.mandelbrotToolStripMenuItem = NewItem(fractalToolStripMenuItem, Settings.KEY_MANDELBROT, Keys.None, this.fractalTypeToolStripMenuItem_Click);
            this.juliaToolStripMenuItem = NewItem(fractalToolStripMenuItem, Settings.KEY_JULIA, Keys.None, this.fractalTypeToolStripMenuItem_Click);
            this.colorsToolStripMenuItem = NewMenu("&Colors");
            this.hueToolStripMenuItem = NewItem(colorsToolStripMenuItem, "&Hue", Keys.None, this.styleToolStripMenuItem_Click);
            this.hue3DToolStripMenuItem = NewItem(colorsToolStripMenuItem, "Hue &3D", Keys.None, this.styleToolStripMenuItem_Click);
            this.gradientToolStripMenuItem = NewItem(colorsToolStripMenuItem, "&Gradient", Keys.None, this.styleToolStripMenuItem_Click);
            this.gradient3DToolStripMenuItem = NewItem(colorsToolStripMenuItem, "Gradient 3&D", Keys.None, this.styleToolStripMenuItem_Click);
            this.colorsToolStripMenuItem.DropDownItems.Add(new ToolStripSeparator());
            this.randomColorsToolStripMenuItem = NewItem(colorsToolStripMenuItem, "Random &Colors", Keys.None, this.randomColorsToolStripMenuItem_Click);
            this.randomPositionsToolStripMenuItem = NewItem(colorsToolStripMenuItem, "Random &Positions", Keys.None, this.randomPositionsToolStripMenuItem_Click);
            this.randomGradientToolStripMenuItem = NewItem(colorsToolStripMenuItem, "&Random Gradient", Keys.None, this.randomGradientToolStripMenuItem_Click);
            this.resetPositionsToolStripMenuItem = NewItem(colorsToolStripMenuItem, "R&eset Positions", Keys.None, this.resetPositionsToolStripMenuItem_Click);
            this.alternatingToolStripMenuItem = NewItem(colorsToolStripMenuItem, "&Alternating", Keys.None, this.alternatingToolStripMenuItem_Click);
            this.hueToolStripMenuItem.Tag = FractalColorMode.Hue;
            this.hue3DToolStripMenuItem.Tag = FractalColorMode.Hue3D;
            this.gradientToolStripMenuItem.Tag = FractalColorMode.Gradient;
            this.favoritesToolStripMenuItem = NewMenu("F&avorites");
            this.addToFavoritesToolStripMenuItem = NewItem(favoritesToolStripMenuItem, "&Add to Favorites", Keys.None, this.addToFavoritesToolStripMenuItem_Click);
            this.favoritesToolStripMenuItem.DropDownItems.Add(new ToolStripSeparator());
            this.helpToolStripMenuItem = NewMenu("&Help");
            this.registerToolStripMenuItem = NewItem(helpToolStripMenuItem, "&Register...", Keys.None, this.registerToolStripMenuItem_Click);
            this.gradient3DToolStripMenuItem.Tag = FractalColorMode.Gradient3D;
            this.panel2 = new System.Windows.Forms.Panel();
            this.lblHue = new System.Windows.Forms.Label();
            this.trackHue = new Controls.MyTrackbar();
            this.lblIterations = new System.Windows.Forms.Label();
            this.trackIterations = new Controls.MyTrackbar();
            this.lblColors = new System.Windows.Forms.Label();
            this.trackColors = new Controls.MyTrackbar();
            this.lblGradient = new System.Windows.Forms.Label();
            this.colorBlendPicker1 = new Controls.ColorBlendPicker();
            this.panel2.SuspendLayout();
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
            this.pictureBox1.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox1_Paint);
            this.pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDown);
            this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseMove);
            this.pictureBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseUp);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.lblHue);
            this.panel2.Controls.Add(this.trackHue);
            this.panel2.Controls.Add(this.lblIterations);
            this.panel2.Controls.Add(this.trackIterations);
            this.panel2.Controls.Add(this.lblColors);
            this.panel2.Controls.Add(this.trackColors);
            this.panel2.Controls.Add(this.lblGradient);
            this.panel2.Controls.Add(this.colorBlendPicker1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel2.Location = new System.Drawing.Point(816, 24);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(336, 616);
            this.panel2.TabIndex = 2;
            // 
            // lblHue
            // 
            this.lblHue.AutoSize = true;
            this.lblHue.Location = new System.Drawing.Point(8, 12);
            this.lblHue.Name = "lblHue";
            this.lblHue.Text = "Hue";
            // 
            // trackHue
            // 
            this.trackHue.Location = new System.Drawing.Point(8, 32);
            this.trackHue.Maximum = 360;
            this.trackHue.Name = "trackHue";
            this.trackHue.Size = new System.Drawing.Size(316, 24);
            this.trackHue.TabIndex = 0;
            this.trackHue.ValueChanged += new System.EventHandler(this.trackHue_ValueChanged);
            // 
            // lblIterations
            // 
            this.lblIterations.AutoSize = true;
            this.lblIterations.Location = new System.Drawing.Point(8, 68);
            this.lblIterations.Name = "lblIterations";
            this.lblIterations.Text = "Iterations";
            // 
            // trackIterations
            // 
            this.trackIterations.Location = new System.Drawing.Point(8, 88);
            this.trackIterations.Maximum = 4096;
            this.trackIterations.Minimum = 16;
            this.trackIterations.Name = "trackIterations";
            this.trackIterations.Size = new System.Drawing.Size(316, 24);
            this.trackIterations.TabIndex = 1;
            this.trackIterations.SliderMouseUp += new System.EventHandler(this.trackIterations_SliderMouseUp);
            // 
            // lblColors
            // 
            this.lblColors.AutoSize = true;
            this.lblColors.Location = new System.Drawing.Point(8, 124);
            this.lblColors.Name = "lblColors";
            this.lblColors.Text = "Colors";
            // 
            // trackColors
            // 
            this.trackColors.Location = new System.Drawing.Point(8, 144);
            this.trackColors.Maximum = MCGradient.MAX_COLORS;
            this.trackColors.Minimum = MCGradient.MIN_COLORS;
            this.trackColors.Name = "trackColors";
            this.trackColors.Size = new System.Drawing.Size(316, 24);
            this.trackColors.TabIndex = 2;
            this.trackColors.ValueChanged += new System.EventHandler(this.trackColors_ValueChanged);
            // 
            // lblGradient
            // 
            this.lblGradient.AutoSize = true;
            this.lblGradient.Location = new System.Drawing.Point(8, 180);
            this.lblGradient.Name = "lblGradient";
            this.lblGradient.Text = "Gradient";
            // 
            // colorBlendPicker1
            // 
            this.colorBlendPicker1.Language = Settings.GetInt32(Settings.KEY_LANGUAGE, Settings.LANGUAGE);
            this.colorBlendPicker1.Location = new System.Drawing.Point(8, 200);
            this.colorBlendPicker1.Name = "colorBlendPicker1";
            this.colorBlendPicker1.Size = new System.Drawing.Size(316, 52);
            this.colorBlendPicker1.TabIndex = 3;
            this.colorBlendPicker1.ColorChanged += new System.EventHandler(this.colorBlendPicker1_ColorChanged);
            this.colorBlendPicker1.PositionChanged += new System.EventHandler(this.colorBlendPicker1_PositionChanged);
            // 
            // FractalForm
            // 
            this.ClientSize = new System.Drawing.Size(1152, 640);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "FractalForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = Settings.FRACTAL_NAME_VERSION;
            this.Load += new System.EventHandler(this.FractalForm_Load);
            this.Shown += new System.EventHandler(this.FractalForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Appends to menuStrip1, so menuStrip1 must be created before the first call.
        /// </summary>
        private ToolStripMenuItem NewMenu(string text)
        {
            ToolStripMenuItem menu = new ToolStripMenuItem(text);
            this.menuStrip1.Items.Add(menu);
            return menu;
        }

        /// <summary>
        /// Keys.None gives the item no shortcut.
        /// </summary>
        private ToolStripMenuItem NewItem(ToolStripMenuItem menu, string text, Keys shortcut, EventHandler click)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text, null, click);
            item.ShortcutKeys = shortcut;
            menu.DropDownItems.Add(item);
            return item;
        }

        /// <summary>
        /// A set of the type that Settings.KEY_FRACTAL_TYPE names, at its starting view, with an
        /// index map of the image size.
        /// </summary>
        private FractalSet NewFractal(string type)
        {
            // Only an exact match with the Julia key chooses Julia, so an unknown stored string
            // falls back to Mandelbrot.
            FractalSet set = type == Settings.KEY_JULIA ? (FractalSet)new Julia() : new Mandelbrot();
            // Recolor colours the whole bitmap from this map, so it must match the bitmap's size.
            set.indexMap = new IndexMap(IMAGE_WIDTH, IMAGE_HEIGHT);
            return set;
        }

        /// <summary>
        /// Shows the fractal's values in the menu checks, the trackbars and the gradient editor.
        /// </summary>
        private void UpdateControls()
        {
            mandelbrotToolStripMenuItem.Checked = fractal is Mandelbrot;
            juliaToolStripMenuItem.Checked = fractal is Julia;
            foreach (ToolStripMenuItem item in new ToolStripMenuItem[] { hueToolStripMenuItem, hue3DToolStripMenuItem, gradientToolStripMenuItem, gradient3DToolStripMenuItem })
            {
                item.Checked = (FractalColorMode)item.Tag == fractal.Style;
            }
            alternatingToolStripMenuItem.Checked = fractal.linearGradient.Alternating;

            // Setting the trackbars below raises their ValueChanged events; the flag makes
            // trackHue_ValueChanged and trackColors_ValueChanged do nothing meanwhile.
            updating = true;
            // The cast truncates, so a hue of 123.7 shows as 123.
            trackHue.Value = (int)fractal.H;
            // trackIterations acts only on SliderMouseUp, so setting its value here never starts a
            // render.
            trackIterations.Value = fractal.Iterations;
            trackColors.Value = fractal.linearGradient.Count;
            MCGradient gradient = fractal.linearGradient;
            // The stop count is set first so that the picker has a slot for each SetColor below.
            colorBlendPicker1.Count = gradient.Count;
            for (int i = 0; i < gradient.Count; i++)
            {
                colorBlendPicker1.SetColor(i, gradient.GetColor(i), gradient.GetPosition(i));
            }
            // Redraws the picker with the stops just copied into it.
            colorBlendPicker1.Invalidate();
            updating = false;
        }

        /// <summary>
        /// Colours the picture again from the complete index map, without iterating.
        /// </summary>
        internal void Recolor(bool gradientChanged)
        {
            // Gradient edits rebuild the colour map first; hue and style changes colour with the
            // map as it is.
            if (gradientChanged)
            {
                fractal.CreateColorMap();
            }
            fractal.Apply(bitmap, 0, bitmap.Width, true, false);
            // Refresh paints at once, so the recoloured picture appears before the handler
            // returns.
            pictureBox1.Refresh();
        }

        private void GradientChanged()
        {
            // The controls are refreshed first so the picker and the colour count show the
            // gradient just changed.
            UpdateControls();
            Recolor(true);
        }

        private void SetTitle()
        {
            // An empty filename means the view has not been saved or opened from a file.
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
            // The bitmap is computed in strips of STRIP columns: at 800 wide that is 16 strips,
            // and at 820 the last one would be 820-800=20 columns wide.
            for (int left = 0; left < bitmap.Width; left += STRIP)
            {
                fractal.Apply(bitmap, left, Math.Min(STRIP, bitmap.Width - left), false, true);
                // Refitting after each strip shows the picture growing from left to right.
                ShowPicture();
            }
            // Only the finished picture is stored in the history.
            fractal.UpdateHistory(bitmap);
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// A point of the fitted picture as a pixel of the image.
        /// </summary>
        private Point ToImage(Point p)
        {
            // Integer arithmetic truncates: with the box shown at 400x300, the point (200,150)
            // becomes (200*800/400, 150*600/300) = (400,300).
            return new Point(p.X * bitmap.Width / pictureBox1.Width, p.Y * bitmap.Height / pictureBox1.Height);
        }

        /// <summary>
        /// Zooms to the rectangle between two image pixels; where it has no size, centres the view
        /// on the pixel and zooms in.
        /// </summary>
        internal void ZoomTo(Point p1, Point p2)
        {
            // A click without dragging gives two equal points and lands here, and so does a drag
            // that is purely horizontal or vertical; the view is centred on p2.
            if (p1.X == p2.X || p1.Y == p2.Y)
            {
                fractal.Select(p2.X, p2.Y);
                fractal.ZoomIn();
            }
            else
            {
                // Taking the minimum and maximum of both corners lets a drag go in any direction.
                fractal.Zoom(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y));
            }
            Render();
        }

        internal void ZoomOut()
        {
            fractal.ZoomOut();
            Render();
        }

        /// <summary>
        /// Shows a copy of the stored picture count steps back (or forward), with its view, without
        /// rendering; where there is none the picture stays.
        /// </summary>
        internal void Back(int count)
        {
            // FractalSet.Back falls back to the oldest entry past the newest one
            if (count > 0 && (fractal.hisIndex + 1 >= FractalSet.MAX_HIS || fractal.history[fractal.hisIndex + 1] == null))
            {
                // Going forward past the newest stored picture does nothing.
                return;
            }
            // A null result leaves the picture and controls as they are.
            Bitmap bm = fractal.Back(count);
            if (bm != null)
            {
                // The old picture is disposed before being replaced, and the history's bitmap is
                // passed to MyImage.Clone rather than shown itself.
                bitmap.Dispose();
                bitmap = MyImage.Clone(bm);
                ShowPicture();
                // The stored view may have other values, so the controls are refreshed.
                UpdateControls();
            }
        }

        /// <summary>
        /// Changes to the set that type names, with the current colours, at its starting view; the
        /// choice is kept for the next start.
        /// </summary>
        internal void ChooseFractal(string type)
        {
            FractalSet old = fractal;
            fractal = NewFractal(type);
            // Mode 2 takes only style and gradient from the old set, so the new set keeps its own
            // starting view.
            fractal.ReadSettings(old.CreateSettings(type), 2);
            // The old set is disposed only after its settings have been read out.
            old.Dispose();
            Settings.SetString(Settings.KEY_FRACTAL_TYPE, type);
            SetTitle();
            UpdateControls();
            Render();
        }

        /// <summary>
        /// Reads a settings file: all of it (mode 0), which also makes it the current file, only its
        /// place and parameters (mode 1) or only its style and gradient (mode 2).
        /// </summary>
        internal void OpenSettings(string path, int mode)
        {
            FractalSettings settings = FractalSet.GetSettings(path);
            // A file that can't be read as settings leaves everything unchanged after the warning.
            if (settings == null)
            {
                MessageBox.Show(this, path + " is not a fractal settings file.", Settings.FRACTAL_NAME_VERSION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            fractal.ReadSettings(settings, mode);
            // Only a full load makes the file current and adds it to the recent files.
            if (mode == 0)
            {
                fractal.filename = path;
                SetTitle();
                AddRecentFile(path);
            }
            UpdateControls();
            // Mode 2 changes only colours, so the existing index map is recoloured; modes 0 and 1
            // change place or parameters and need a full render.
            if (mode == 2)
            {
                Recolor(false);
            }
            else
            {
                Render();
            }
        }

        private void OpenPicked(int mode)
        {
            string path = Util.OpenFile(fractal.filename, false);
            // An empty path opens nothing.
            if (path != "")
            {
                OpenSettings(path, mode);
            }
        }

        internal void SaveSettings(string path)
        {
            // An error in writing reaches the caller before the title and recent files change.
            fractal.SaveSettings(path);
            fractal.filename = path;
            SetTitle();
            AddRecentFile(path);
        }

        /// <summary>
        /// Writes the picture in the format that the last three letters of the extension name; an
        /// error in writing is passed on.
        /// </summary>
        internal void SaveImage(string path)
        {
            GIFQuality quality = new GIFQuality();
            string extension = Path.GetExtension(path);
            // The last three characters of the extension pick the format: ".png" gives "png", and
            // an empty extension gives "" because the start index is held at 0.
            MyImage.Save(bitmap, path, extension.Substring(Math.Max(0, extension.Length - 3)), JPEG_QUALITY, quality.Threshold, quality.Dithering);
        }

        private void AddRecentFile(string path)
        {
            recentFiles.Add(new MostRecentFile(path));
            ShowRecentFiles();
        }

        /// <summary>
        /// Lists the recent files, newest first, at the end of the File menu, and keeps them in the
        /// settings.
        /// </summary>
        private void ShowRecentFiles()
        {
            // Recent entries are the items after the separator; everything there is removed and
            // rebuilt.
            int first = fileToolStripMenuItem.DropDownItems.IndexOf(recentFilesSeparator) + 1;
            while (fileToolStripMenuItem.DropDownItems.Count > first)
            {
                fileToolStripMenuItem.DropDownItems.RemoveAt(first);
            }
            MostRecentFile[] files = recentFiles.GetFileList();
            // The array is walked from its end, and the label numbers count up from 1: with three
            // files, files[2] is listed first as "1" and files[0] last as "3".
            for (int i = files.Length - 1; i >= 0; i--)
            {
                ToolStripMenuItem item = new ToolStripMenuItem((files.Length - i).ToString() + " " + files[i].FileName, null, this.recentFileToolStripMenuItem_Click);
                // The full path goes into Tag for recentFileToolStripMenuItem_Click.
                item.Tag = files[i].FileName;
                fileToolStripMenuItem.DropDownItems.Add(item);
            }
            // The separator is hidden while the list is empty.
            recentFilesSeparator.Visible = files.Length > 0;

            // Slots beyond the list are deleted so that removed entries don't come back at the
            // next start.
            for (int i = 0; i < recentFiles.MaxCount; i++)
            {
                if (i < files.Length)
                {
                    Settings.SetString(KEY_RECENT_FILE + i.ToString(), files[i].FileName);
                }
                else
                {
                    Settings.Delete(KEY_RECENT_FILE + i.ToString());
                }
            }
        }

        /// <summary>
        /// Lists every settings file of the favourites folder by its name.
        /// </summary>
        private void LoadFavorites()
        {
            // Keeps "Add to Favorites" and its separator, the first two items, and drops the old
            // favourites.
            while (favoritesToolStripMenuItem.DropDownItems.Count > 2)
            {
                favoritesToolStripMenuItem.DropDownItems.RemoveAt(2);
            }
            if (!Directory.Exists(favoritesFolder))
            {
                return;
            }
            string[] files = Directory.GetFiles(favoritesFolder);
            // Sorted by path, which sets the order of the menu entries.
            Array.Sort(files);
            foreach (string path in files)
            {
                // Files that are not settings files are skipped; the menu text is the name stored
                // in the settings, not the file name.
                FractalSettings settings = FractalSet.GetSettings(path);
                if (settings != null)
                {
                    ToolStripMenuItem item = new ToolStripMenuItem(settings.Name, null, this.favoriteToolStripMenuItem_Click);
                    // The parsed settings travel in Tag, so a click reads no file.
                    item.Tag = new Favorite(settings, path);
                    favoritesToolStripMenuItem.DropDownItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Saves the view into the favourites folder under the current file's name, else as
        /// "Favorite" and the first free number.
        /// </summary>
        internal void AddToFavorites()
        {
            // Does nothing when the folder already exists.
            Directory.CreateDirectory(favoritesFolder);
            string name = Path.GetFileNameWithoutExtension(fractal.filename);
            // Runs only when there is no current file: n counts up from 1 until Favorite<n> with
            // the extension is not in the folder, e.g. Favorite3 when Favorite1 and Favorite2
            // exist.
            for (int n = 1; name == ""; n++)
            {
                if (!File.Exists(Path.Combine(favoritesFolder, "Favorite" + n.ToString() + FRACTAL_EXTENSION)))
                {
                    name = "Favorite" + n.ToString();
                }
            }
            // The name is passed along as well as being used for the file name.
            fractal.SaveSettings(Path.Combine(favoritesFolder, name + FRACTAL_EXTENSION), name);
            // Rebuilt so the new favourite appears in the menu.
            LoadFavorites();
        }

        /// <summary>
        /// Makes the settings files open with this program; a registry failure is passed over.
        /// </summary>
        private void Associate()
        {
            // Any exception, for example from registry access, is swallowed and the program runs
            // without the association.
            try
            {
                AssociationManager manager = new AssociationManager();
                // Only the extensions that CheckAssociation returns are associated; with none
                // returned the registry is left alone.
                string[] extensions = manager.CheckAssociation(PROG_ID, FRACTAL_EXTENSION);
                if (extensions.Length > 0)
                {
                    // The quotes keep paths with spaces whole, so the opened file arrives as one
                    // args[0].
                    manager.Associate(PROG_ID, "\"" + Application.ExecutablePath + "\" \"%1\"", extensions);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Asks for the name and key; FormSignUp stores them when they are valid.
        /// </summary>
        private void ShowRegistration()
        {
            // The dialog uses the stored language, falling back to Settings.LANGUAGE.
            using (FormSignUp form = new FormSignUp(Settings.GetInt32(Settings.KEY_LANGUAGE, Settings.LANGUAGE)))
            {
                // The stored name and key are filled in so that they can be corrected.
                form.Naam = Settings.GetString(Settings.KEY_REGISTRATIONNAME, "");
                form.Code = Settings.GetString(Settings.KEY_REGISTRATIONKEY, "");
                form.ShowDialog(this);
            }
        }

        void FractalForm_Load(object sender, System.EventArgs e)
        {
            // Asked for at load only when the stored key, or "" when none is stored, does not pass
            // ValidRegKey.
            if (!new Registration().ValidRegKey(Settings.GetString(Settings.KEY_REGISTRATIONKEY, "")))
            {
                ShowRegistration();
            }
        }

        void FractalForm_Shown(object sender, System.EventArgs e)
        {
            // The first render waits until the window is visible so that the strips can be seen
            // being drawn.
            Render();
        }

        void panel1_Resize(object sender, System.EventArgs e)
        {
            // Refits the picture to the new panel size without rendering.
            ShowPicture();
        }

        void pictureBox1_MouseDown(object sender, MouseEventArgs e)
        {
            // A right click zooms out at once; a left press starts a drag.
            if (e.Button == MouseButtons.Right)
            {
                ZoomOut();
            }
            else if (e.Button == MouseButtons.Left)
            {
                dragging = true;
                dragStart = e.Location;
            }
        }

        void pictureBox1_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragging)
            {
                // The band is normalised so that a drag up or to the left still gives a positive
                // size; Invalidate makes pictureBox1_Paint draw it.
                band = Rectangle.FromLTRB(Math.Min(dragStart.X, e.X), Math.Min(dragStart.Y, e.Y), Math.Max(dragStart.X, e.X), Math.Max(dragStart.Y, e.Y));
                pictureBox1.Invalidate();
            }
        }

        void pictureBox1_MouseUp(object sender, MouseEventArgs e)
        {
            if (dragging && e.Button == MouseButtons.Left)
            {
                dragging = false;
                // The band is cleared before zooming so it isn't drawn over the new picture.
                band = Rectangle.Empty;
                // Both ends are scaled from picture-box coordinates to image pixels before
                // zooming.
                ZoomTo(ToImage(dragStart), ToImage(e.Location));
            }
        }

        void pictureBox1_Paint(object sender, PaintEventArgs e)
        {
            if (band != Rectangle.Empty)
            {
                // A dashed white outline drawn over the picture while dragging.
                using (Pen pen = new Pen(Color.White))
                {
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    e.Graphics.DrawRectangle(pen, band);
                }
            }
        }

        void zoomOutToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            ZoomOut();
        }

        void backToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // Count -1 steps one picture back in the history.
            Back(-1);
        }

        void forwardToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // Count 1 steps one picture forward; Back ignores it at the newest entry.
            Back(1);
        }

        void fractalTypeToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            string type = ((ToolStripMenuItem)sender).Text;
            // The item's text is the type key, and a click on the type already shown does nothing.
            if (!((ToolStripMenuItem)sender).Checked)
            {
                ChooseFractal(type);
            }
        }

        void styleToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // The style comes from the item's Tag; the gradient stays as it is, so the colour map
            // is not rebuilt.
            fractal.Style = (FractalColorMode)((ToolStripMenuItem)sender).Tag;
            UpdateControls();
            Recolor(false);
        }

        void randomColorsToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            fractal.linearGradient.RandomColors(random);
            GradientChanged();
        }

        void randomPositionsToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            fractal.linearGradient.RandomPositions(random);
            fractal.linearGradient.Count = fractal.linearGradient.Count;
            GradientChanged();
        }

        void randomGradientToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            fractal.linearGradient.RandomValues(random);
            GradientChanged();
        }

        void resetPositionsToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            fractal.linearGradient.ResetPositions();
            GradientChanged();
        }

        void alternatingToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            fractal.linearGradient.Alternating = !fractal.linearGradient.Alternating;
            GradientChanged();
        }

        void trackHue_ValueChanged(object sender, System.EventArgs e)
        {
            // Ignored while UpdateControls sets the value.
            if (!updating)
            {
                fractal.H = trackHue.Value;
                Recolor(false);
            }
        }

        void trackIterations_SliderMouseUp(object sender, System.EventArgs e)
        {
            // Iterations change only when the slider is released and the value really differs,
            // since each change needs a full render.
            if (fractal.Iterations != trackIterations.Value)
            {
                fractal.Iterations = trackIterations.Value;
                Render();
            }
        }

        void trackColors_ValueChanged(object sender, System.EventArgs e)
        {
            // Ignored while UpdateControls sets the value; GradientChanged then refills the picker
            // with the new count.
            if (!updating)
            {
                fractal.linearGradient.Count = trackColors.Value;
                GradientChanged();
            }
        }

        void colorBlendPicker1_ColorChanged(object sender, System.EventArgs e)
        {
            int p1 = colorBlendPicker1.P1;
            int p2 = colorBlendPicker1.P2;
            // P2 of -1 means a single stop changed.
            if (p2 == -1)
            {
                fractal.linearGradient.SetColor(p1, colorBlendPicker1.GetColor(p1));
            }
            else
            {
                // A drag passed a neighbour: the two stops swapped colours, and the passed one took
                // the dragged one's place
                fractal.linearGradient.SetColor(p1, colorBlendPicker1.GetColor(p1), p2, colorBlendPicker1.GetColor(p2));
                // The passed stop also takes the position that the picker now gives it.
                fractal.linearGradient.SetPosition(p2, colorBlendPicker1.GetPosition(p2));
            }
            GradientChanged();
        }

        void colorBlendPicker1_PositionChanged(object sender, System.EventArgs e)
        {
            // Only the moved stop's position is copied; the picker already shows it, so
            // UpdateControls isn't needed, but the colour map is rebuilt.
            fractal.linearGradient.SetPosition(colorBlendPicker1.P1, colorBlendPicker1.GetPosition(colorBlendPicker1.P1));
            Recolor(true);
        }

        void openToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // Mode 0 reads the whole file; the colours item uses mode 2 and the location item mode
            // 1.
            OpenPicked(0);
        }

        void openColorsToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            OpenPicked(2);
        }

        void openLocationToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            OpenPicked(1);
        }

        void saveToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // Without a current file, Save acts as Save As.
            if (fractal.filename == "")
            {
                saveAsToolStripMenuItem_Click(sender, e);
            }
            else
            {
                SaveSettings(fractal.filename);
            }
        }

        void saveAsToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            using (SaveFileDialog sd = new SaveFileDialog())
            {
                sd.Filter = "Fractal (*" + FRACTAL_EXTENSION + ")|*" + FRACTAL_EXTENSION + "|All Files (*.*)|*.*";
                sd.DefaultExt = FRACTAL_EXTENSION;
                // The dialog starts at the current file, if any.
                sd.FileName = fractal.filename;
                if (sd.ShowDialog(this) == DialogResult.OK)
                {
                    SaveSettings(sd.FileName);
                }
            }
        }

        void saveImageToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            using (SaveFileDialog sd = new SaveFileDialog())
            {
                sd.Filter = "PNG (*.png)|*.png|JPEG (*.jpg)|*.jpg|GIF (*.gif)|*.gif|TIFF (*.tif)|*.tif|BMP (*.bmp)|*.bmp";
                // SaveFileDialog adds ".png" to a name typed without an extension.
                sd.DefaultExt = "png";
                // Offers the settings file's name without its extension as the image name.
                sd.FileName = Path.GetFileNameWithoutExtension(fractal.filename);
                if (sd.ShowDialog(this) == DialogResult.OK)
                {
                    try
                    {
                        SaveImage(sd.FileName);
                    }
                    catch (Exception ex)
                    {
                        // A failed write is reported in a warning and nothing else changes.
                        MessageBox.Show(this, sd.FileName + " could not be saved: " + ex.Message, Settings.FRACTAL_NAME_VERSION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }

        void recentFileToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            string path = (string)((ToolStripMenuItem)sender).Tag;
            // A recent file that no longer exists is dropped from the list, and the list is saved,
            // before the warning.
            if (File.Exists(path))
            {
                OpenSettings(path, 0);
            }
            else
            {
                recentFiles.Remove(path);
                ShowRecentFiles();
                MessageBox.Show(this, path + " no longer exists.", Settings.FRACTAL_NAME_VERSION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        void registerToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            ShowRegistration();
        }

        void addToFavoritesToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            AddToFavorites();
        }

        void favoriteToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            Favorite favorite = (Favorite)((ToolStripMenuItem)sender).Tag;
            // Mode 0 loads the whole favourite, but its file is not made current, so the title and
            // Save keep the previous file.
            fractal.ReadSettings(favorite.settings, 0);
            UpdateControls();
            Render();
        }
    } // Class
}
