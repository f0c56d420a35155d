using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Fractals;
using FractalGenerator;
using Xunit;

public class FormTests
{
    // Shows the main window and waits for its first render
    internal static FractalForm Start(params string[] args)
    {
        FractalForm form = new FractalForm(args);
        form.Show();
        DateTime end = DateTime.Now.AddSeconds(60);
        while (form.fractal.hisIndex < 0 && DateTime.Now < end)
            Application.DoEvents();
        return form;
    }

    internal static string TempFile(string extension)
    {
        return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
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
        saved.SaveSettings(path);

        Settings.SetString(Settings.KEY_FRACTAL_TYPE, Settings.KEY_MANDELBROT);
        using (FractalForm form = Start(path))
        {
            Assert.Equal(path, form.fractal.filename);
            Assert.Contains(Path.GetFileName(path), form.Text);
            Bitmap expected = FractalTests.Render(saved, 800, 600);
            for (int x = 0; x < 800; x += 80)
                for (int y = 0; y < 600; y += 60)
                    Assert.Equal(expected.GetPixel(x, y), form.bitmap.GetPixel(x, y));
        }
        File.Delete(path);
    }
}
