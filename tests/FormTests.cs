/*
 * Drives the main window through its members. Start opens it, dismisses the registration window
 * through Answer and pumps messages until the first render is in the history. AssertShows then
 * checks the displayed bitmap against a fresh render of the same settings. Several tests write
 * Mandelbrot to the persisted fractal-type setting before starting, and the test that switches to
 * Julia writes it back in a finally block. Each test deletes the temporary files and favourites it
 * creates.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using Controls;
using System.Windows.Forms;
using Fractals;
using FractalGenerator;
using Xunit;

public class FormTests
{
    // Presses a button of the dialog
    internal static void Press(Form dialog, string text)
    {
        // Clicks each direct child button whose text matches exactly; if none matches, nothing
        // happens.
        foreach (Control c in dialog.Controls)
            if (c is Button && c.Text == text)
                ((Button)c).PerformClick();
    }

    // Shows the main window, skips the registration that it asks for, and waits for its first
    // render
    internal static FractalForm Start(params string[] args)
    {
        FractalForm form = new FractalForm(args);
        // The timer is armed before Show, so the registration window is answered whenever messages
        // are pumped while it is open.
        Func<string> registration = Answer(f => Press(f, "Skip"));
        form.Show();
        Assert.Equal("Registration", registration());
        DateTime end = DateTime.Now.AddSeconds(60);
        // hisIndex stays negative until the first view enters the history. After 60 seconds the
        // form is returned anyway, and later assertions fail.
        while (form.fractal.hisIndex < 0 && DateTime.Now < end)
            Application.DoEvents();
        return form;
    }

    // Answers the next window that opens over the main window, and tells its title
    internal static Func<string> Answer(Action<Form> answer)
    {
        string title = null;
        // A Windows Forms timer ticks on the UI thread only while messages are pumped, for example
        // inside a modal dialog or Application.DoEvents, so it can work on forms directly.
        Timer timer = new Timer();
        timer.Interval = 100;
        timer.Tick += delegate
        {
            foreach (Form f in Application.OpenForms)
            {
                // The first visible form other than the main window is answered, and the timer
                // stops first so it is answered only once.
                if (!(f is FractalForm) && f.Visible)
                {
                    timer.Stop();
                    title = f.Text;
                    answer(f);
                    return;
                }
            }
        };
        timer.Start();
        // The returned function stops the timer and gives the title, or null if no window was
        // answered.
        return delegate { timer.Stop(); return title; };
    }

    internal static string TempFile(string extension)
    {
        // A new GUID in the 32-digit N format makes the name unique; no file is created here.
        return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
    }

    // The form shows what a render of its fractal's settings gives
    internal static void AssertShows(FractalForm form)
    {
        // A separate set of the same type (Mandelbrot for anything that is not Julia) reads the
        // form's settings with mode 0, the mode the tests use to open a whole view.
        FractalSet set = form.fractal is Julia ? (FractalSet)new Julia() : new Mandelbrot();
        set.ReadSettings(form.fractal.CreateSettings("view"), 0);
        // The saved gradient keeps four decimals, so the live one is copied
        set.linearGradient = form.fractal.linearGradient.Clone();
        set.CreateColorMap();
        Bitmap expected = FractalTests.Render(set, 800, 600);
        // Samples every 40th pixel each way, 20 columns by 15 rows, so the form's bitmap must be
        // at least 800 by 600.
        for (int x = 0; x < 800; x += 40)
            for (int y = 0; y < 600; y += 40)
                Assert.Equal(expected.GetPixel(x, y), form.bitmap.GetPixel(x, y));
    }

    [Fact]
    public void StartedWithASettingsFileShowsItsView()
    {
        Mandelbrot saved = new Mandelbrot();
        saved.RealCenter = -0.1;
        saved.ImgCenter = 0.9;
        saved.Scale = 0.0005;
        saved.Style = FractalColorMode.Gradient;
        string path = TempFile(".fractal");
        // The view is saved before the window exists and is passed as its command-line argument.
        saved.SaveSettings(path);

        Settings.SetString(Settings.KEY_FRACTAL_TYPE, Settings.KEY_MANDELBROT);
        using (FractalForm form = Start(path))
        {
            Assert.Equal(path, form.fractal.filename);
            Assert.Contains(Path.GetFileName(path), form.Text);
            Assert.Equal(0.9, form.fractal.ImgCenter);
            AssertShows(form);
        }
        File.Delete(path);
    }

    [Fact]
    public void ZoomsAreStepsOfTheHistory()
    {
        Settings.SetString(Settings.KEY_FRACTAL_TYPE, Settings.KEY_MANDELBROT);
        using (FractalForm form = Start())
        {
            Bitmap first = MyImage.Clone(form.bitmap);
            // A click at pixel 600 moves the centre 200 pixels right and halves the scale
            form.ZoomTo(new Point(600, 300), new Point(600, 300));
            // -0.75 + 200 * 0.005 = 0.25, and 0.005 / 2 = 0.0025.
            Assert.Equal(0.25, form.fractal.RealCenter, 9);
            Assert.Equal(0.0025, form.fractal.Scale, 9);
            AssertShows(form);
            // A drag from the right bottom to the left top, a quarter of the picture wide
            form.ZoomTo(new Point(600, 450), new Point(400, 300));
            // The rectangle's centre (500, 375) is 100 pixels right of and 75 below the picture's
            // centre. That gives 0.25 + 100 * 0.0025 = 0.5 and 0 + 75 * 0.0025 = 0.1875, and its
            // 200-pixel width, a quarter of 800, gives 0.0025 / 4.
            Assert.Equal(0.5, form.fractal.RealCenter, 9);
            Assert.Equal(0.1875, form.fractal.ImgCenter, 9);
            Assert.Equal(0.000625, form.fractal.Scale, 9);

            // Two steps back return to the first view, and the form shows a different bitmap
            // object from the one held in history[0].
            form.Back(-1);
            form.Back(-1);
            Assert.Equal(0.005, form.fractal.Scale, 9);
            Assert.Equal(first.GetPixel(700, 100), form.bitmap.GetPixel(700, 100));
            Assert.NotSame(form.fractal.history[0].bm, form.bitmap);

            form.Back(1);
            Assert.Equal(0.0025, form.fractal.Scale, 9);
            // The history holds three views, so the second forward step leaves the newest one in
            // place.
            form.Back(1);
            form.Back(1);
            Assert.Equal(0.000625, form.fractal.Scale, 9);
            // ZoomOut doubles the scale: 0.000625 * 2 = 0.00125.
            form.ZoomOut();
            Assert.Equal(0.00125, form.fractal.Scale, 9);
            AssertShows(form);
        }
    }

    [Fact]
    public void ChosenFractalIsKeptForTheNextStart()
    {
        using (FractalForm form = Start())
        {
            form.fractal.Style = FractalColorMode.Gradient3D;
            // Switching type keeps the colour style, but the Julia starts at its own view, centred
            // at 0.
            form.ChooseFractal(Settings.KEY_JULIA);
            Assert.IsType<Julia>(form.fractal);
            Assert.Equal(FractalColorMode.Gradient3D, form.fractal.Style);
            Assert.Equal(0, form.fractal.RealCenter);
        }
        try
        {
            // The window is constructed without Show, which is enough to read the saved fractal
            // type.
            using (FractalForm form = new FractalForm(new string[0]))
                Assert.IsType<Julia>(form.fractal);
        }
        finally
        {
            // Restores Mandelbrot for the other tests whatever the outcome.
            Settings.SetString(Settings.KEY_FRACTAL_TYPE, Settings.KEY_MANDELBROT);
        }
    }

    [Fact]
    public void RecolouringFromTheIndexMapMatchesAFullRender()
    {
        using (FractalForm form = Start())
        {
            // Moving the hue slider sets H on the fractal and changes the picture.
            form.trackHue.Value = 200;
            Assert.Equal(200, form.fractal.H);
            AssertShows(form);

            form.fractal.Style = FractalColorMode.Gradient;
            form.fractal.linearGradient.SetColor(3, Color.Blue);
            // The picture is rebuilt from the index map, which must be complete, and must equal a
            // full render.
            form.Recolor(true);
            Assert.True(form.fractal.mapComplete);
            AssertShows(form);
        }
    }

    private static void Mouse(ColorBlendPicker picker, string handler, int x)
    {
        // Calls a private mouse handler of the picker by reflection, with the picker as sender and
        // a left-button event at (x, 5).
        typeof(ColorBlendPicker).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(picker, new object[] { picker, new MouseEventArgs(MouseButtons.Left, 1, x, 5, 0) });
    }

    [Fact]
    public void GradientEditorAndMenusChangeThePicture()
    {
        using (FractalForm form = Start())
        {
            form.fractal.Style = FractalColorMode.Gradient;
            Filters.MCGradient gradient = form.fractal.linearGradient;
            Color first = gradient.GetColor(1), second = gradient.GetColor(2);
            // Drag stop 1 (at 1/7) to 0.35, past stop 2 (at 2/7); the bar's ends are 32 pixels in
            ColorBlendPicker picker = form.colorBlendPicker1;
            // 1/7 of the 252-pixel bar is 36, so the press is at x 68; the move and the release
            // are at 32 + 88 = 120.
            Mouse(picker, "ColorBlendPicker_MouseDown", 32 + 252 / 7);
            Mouse(picker, "ColorBlendPicker_MouseMove", 32 + (int)(252 * 0.35));
            Mouse(picker, "ColorBlendPicker_MouseUp", 32 + (int)(252 * 0.35));
            Assert.Equal(second.ToArgb(), gradient.GetColor(1).ToArgb());
            Assert.Equal(first.ToArgb(), gradient.GetColor(2).ToArgb());
            Assert.Equal(2 / 7f, gradient.GetPosition(1), 4);
            // Pixel 88 of 252 is about 0.349, hence the two-decimal tolerance.
            Assert.Equal(0.35f, gradient.GetPosition(2), 2);
            AssertShows(form);

            // A random gradient must be mirrored by the editor and by the colour-count slider.
            form.randomGradientToolStripMenuItem.PerformClick();
            Assert.Equal(gradient.Count, picker.Count);
            Assert.Equal(gradient.Count, form.trackColors.Value);
            for (int i = 0; i < gradient.Count; i++)
            {
                Assert.Equal(gradient.GetColor(i).ToArgb(), picker.GetColor(i).ToArgb());
                Assert.Equal(gradient.GetPosition(i), picker.GetPosition(i));
            }
            AssertShows(form);

            // Setting the colour-count slider resizes the gradient to 5 stops.
            form.trackColors.Value = 5;
            Assert.Equal(5, gradient.Count);
            AssertShows(form);
            form.Render();
            // After rendering, one step back returns to the 8-stop view, and the slider and editor
            // follow it.
            form.Back(-1);
            Assert.Equal(8, form.fractal.linearGradient.Count);
            Assert.Equal(8, form.trackColors.Value);
            Assert.Equal(8, picker.Count);

            // With Alternating on, a drag of stop 1 (at 1/5) past stop 2 (at 2/5) swaps the two
            // colours on every stop, and the editor shows the gradient's colours
            gradient = form.fractal.linearGradient;
            gradient.ResetPositions();
            gradient.Alternating = true;
            form.trackColors.Value = 6;
            // With 6 evenly spaced stops, stop 1 is at 32 + 252 / 5 = 82, and the drag ends at the
            // bar's middle, 32 + 126 = 158.
            Mouse(picker, "ColorBlendPicker_MouseDown", 32 + 252 / 5);
            Mouse(picker, "ColorBlendPicker_MouseMove", 32 + 252 / 2);
            Mouse(picker, "ColorBlendPicker_MouseUp", 32 + 252 / 2);
            for (int i = 0; i < gradient.Count; i++)
                Assert.Equal(gradient.GetColor(i).ToArgb(), picker.GetColor(i).ToArgb());
        }
    }

    [Fact]
    public void SavedViewOpensAgainAndIsListedAsRecent()
    {
        string path = TempFile(".fractal");
        string text = TempFile(".txt");
        File.WriteAllText(text, "not a view");
        Settings.SetString(Settings.KEY_FRACTAL_TYPE, Settings.KEY_MANDELBROT);
        using (FractalForm form = Start())
        {
            // A click at (100, 100) halves the start scale to 0.0025, the value checked after
            // reopening.
            form.ZoomTo(new Point(100, 100), new Point(100, 100));
            form.fractal.Style = FractalColorMode.Gradient3D;
            form.SaveSettings(path);
            Assert.Equal(path, form.recentFiles.GetFileList()[form.recentFiles.Count - 1].FileName);
        }
        try
        {
            using (FractalForm form = Start())
            {
                // The recent-files list is kept across starts.
                Assert.True(form.recentFiles.Contains(path));
                // Mode 0 restores the whole view, the style included.
                form.OpenSettings(path, 0);
                Assert.Equal(FractalColorMode.Gradient3D, form.fractal.Style);
                Assert.Equal(0.0025, form.fractal.Scale, 9);
                Assert.Contains(Path.GetFileName(path), form.Text);
                AssertShows(form);

                // Opening a file that is not a view brings up a message titled
                // Settings.FRACTAL_NAME_VERSION. It is closed, and the view and the file name stay
                // as they were.
                Func<string> message = Answer(f => f.Close());
                form.OpenSettings(text, 0);
                Assert.Equal(Settings.FRACTAL_NAME_VERSION, message());
                Assert.Equal(0.0025, form.fractal.Scale, 9);
                Assert.Equal(path, form.fractal.filename);
            }
        }
        finally
        {
            File.Delete(path);
            File.Delete(text);
        }
    }

    [Fact]
    public void OpenColorsAndOpenLocationChangeOnlyTheirPart()
    {
        Mandelbrot saved = new Mandelbrot();
        saved.RealCenter = 0.3;
        saved.Scale = 0.001;
        saved.Style = FractalColorMode.Gradient;
        saved.linearGradient.SetColor(0, Color.Blue);
        string path = TempFile(".fractal");
        saved.SaveSettings(path);
        using (FractalForm form = Start())
        {
            // Mode 2 takes only the style and the gradient: the scale stays at the start value
            // 0.005 and no file name is recorded.
            form.OpenSettings(path, 2);
            Assert.Equal(FractalColorMode.Gradient, form.fractal.Style);
            Assert.Equal(Color.Blue.ToArgb(), form.fractal.linearGradient.GetColor(0).ToArgb());
            Assert.Equal(0.005, form.fractal.Scale, 9);
            Assert.Equal("", form.fractal.filename);
            AssertShows(form);

            form.fractal.Style = FractalColorMode.Hue;
            // Mode 1 takes only the centre and the scale, so the Hue style set just before is
            // kept.
            form.OpenSettings(path, 1);
            Assert.Equal(FractalColorMode.Hue, form.fractal.Style);
            Assert.Equal(0.3, form.fractal.RealCenter, 9);
            Assert.Equal(0.001, form.fractal.Scale, 9);
            AssertShows(form);
        }
        File.Delete(path);
    }

    [Fact]
    public void FavoriteIsListedAtTheNextStartAndShowsItsView()
    {
        string added = null;
        try
        {
            using (FractalForm form = Start())
            {
                // ZoomOut from the start scale 0.005 gives 0.01, the value checked after the
                // favourite is opened again.
                form.ZoomOut();
                string[] before = Directory.Exists(form.favoritesFolder) ? Directory.GetFiles(form.favoritesFolder) : new string[0];
                form.AddToFavorites();
                // The new favourite is the one file missing from the listing taken before
                // AddToFavorites.
                added = Array.Find(Directory.GetFiles(form.favoritesFolder), f => Array.IndexOf(before, f) < 0);
                Assert.StartsWith("Favorite", Path.GetFileName(added));
            }
            using (FractalForm form = Start())
            {
                ToolStripItem item = null;
                // The next start lists each favourite in the menu by its file name without
                // extension.
                foreach (ToolStripItem i in form.favoritesToolStripMenuItem.DropDownItems)
                    if (i.Text == Path.GetFileNameWithoutExtension(added))
                        item = i;
                item.PerformClick();
                Assert.Equal(0.01, form.fractal.Scale, 9);
                AssertShows(form);
            }
        }
        finally
        {
            if (added != null)
                File.Delete(added);
        }
    }
}
