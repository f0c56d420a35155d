/*
 * Checks the fractal sets end to end. Render gives a set a black bitmap and a fresh IndexMap sized
 * to it, and Apply fills both; the tests then read back pixels and iteration indexes. Other tests
 * fill indexMap by hand and set mapComplete so that Apply colours chosen index values, and they
 * compare each colouring style with colours built through ColorSpaceConverter. Navigation (Select,
 * Zoom, ZoomIn, ZoomOut), the Back and UpdateHistory undo list and the .fractal settings file are
 * checked through the set's public fields. The assembly attribute makes xUnit run every test in
 * this assembly one after another.
 */
using System;
using System.Drawing;
using System.IO;
using ColorSpace;
using Fractals;
using FractalGenerator;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FractalTests
{
    // Renders the set into a width x height picture through Apply, filling its index map
    internal static Bitmap Render(FractalSet set, int width, int height)
    {
        Bitmap bm = MyImage.NewImage(width, height, Color.Black, 96, 96);
        // The map must have the picture's size, because the tests read indexMap[x, y] at pixel
        // coordinates after Apply has filled it.
        set.indexMap = new IndexMap(width, height);
        return set.Apply(bm, 0, width, true, false);
    }

    [Fact]
    public void MandelbrotIsBlackInsideAndColouredOutside()
    {
        Mandelbrot m = new Mandelbrot();
        // At 0.05 plane units per pixel, the 80 x 60 picture spans 4 x 3 units. The centre column
        // 40 then sits at -2.75 + 40 * 0.05 = -0.75.
        m.Scale = 0.05;
        Bitmap bm = Render(m, 80, 60);
        // (55, 30) is the point 0 of the plane, (0, 0) is -2.75 - 1.5i
        Assert.Equal(Color.Black.ToArgb(), bm.GetPixel(55, 30).ToArgb());
        Assert.NotEqual(Color.Black.ToArgb(), bm.GetPixel(0, 0).ToArgb());
        // A point that never escapes is expected to store exactly Iterations in the map, while the
        // far corner escapes within the first few steps.
        Assert.Equal(m.Iterations, m.indexMap.indexMap[55, 30]);
        Assert.InRange(m.indexMap.indexMap[0, 0], 0, 3);
    }

    [Fact]
    public void JuliaIsBlackInsideAndColouredOutside()
    {
        Julia j = new Julia();
        j.Scale = 0.05;
        Bitmap bm = Render(j, 80, 60);
        // Pixel (40, 30) is the picture's centre, which the default Julia view places inside the
        // set.
        Assert.Equal(Color.Black.ToArgb(), bm.GetPixel(40, 30).ToArgb());
        Assert.NotEqual(Color.Black.ToArgb(), bm.GetPixel(0, 0).ToArgb());
        // The constant decides: with c = 0 the set is the unit disc
        j.RealC = 0;
        j.ImgC = 0;
        bm = Render(j, 80, 60);
        // With c = 0 each step squares z, so |z| stays bounded only up to 1. At 0.05 per pixel, 19
        // pixels right of centre is 0.95 and inside, and 21 pixels is 1.05 and outside.
        Assert.Equal(Color.Black.ToArgb(), bm.GetPixel(40 + 19, 30).ToArgb());
        Assert.NotEqual(Color.Black.ToArgb(), bm.GetPixel(40 + 21, 30).ToArgb());
    }

    [Fact]
    public void IndexJustUnderMaxIterIsColouredInGradientMode()
    {
        Mandelbrot m = new Mandelbrot();
        m.Style = FractalColorMode.Gradient;
        Bitmap bm = MyImage.NewImage(2, 1, Color.White, 96, 96);
        m.indexMap = new IndexMap(2, 1);
        // Iterations - 0.5 is just below the limit and must still get a gradient colour, while
        // exactly Iterations marks an inside point and is painted black.
        m.indexMap.indexMap[0, 0] = m.Iterations - 0.5;
        m.indexMap.indexMap[1, 0] = m.Iterations;
        // The map is filled by hand, so it is flagged complete before Apply colours it.
        m.mapComplete = true;
        m.Apply(bm, 0, 2, true, false);
        // The expected colour is the last palette entry, crColors[Iterations - 1], with no blend
        // beyond it.
        Assert.Equal(m.crColors[m.Iterations - 1].ToArgb(), bm.GetPixel(0, 0).ToArgb());
        Assert.Equal(Color.Black.ToArgb(), bm.GetPixel(1, 0).ToArgb());
    }

    [Fact]
    public void SelectZoomInZoomOutAndZoomMoveTheView()
    {
        Mandelbrot m = new Mandelbrot();
        m.Scale = 0.05;
        Render(m, 80, 60);
        // Column 60 is 20 pixels right of the centre column 40, and 20 * 0.05 = 1 moves the real
        // centre from -0.75 to 0.25. Row 30 is the middle row, so the imaginary centre stays 0.
        m.Select(60, 30);
        Assert.Equal(0.25, m.RealCenter, 9);
        Assert.Equal(0, m.ImgCenter, 9);
        // ZoomIn halves the scale to 0.025 and ZoomOut doubles it back to 0.05.
        m.ZoomIn();
        Assert.Equal(0.025, m.Scale, 9);
        m.ZoomOut();
        Assert.Equal(0.05, m.Scale, 9);

        // -0.75..1.25 by -0.75..0: the wider side sets the scale
        m.Zoom(20, 15, 60, 30);
        // After Select the left edge is 0.25 - 40 * 0.05 = -1.75 and the top is -1.5, and the
        // centre is the midpoint of the ranges above. The real side needs 2 / 80 = 0.025 per pixel
        // against 0.75 / 60 = 0.0125 for the imaginary side, so 0.025 is taken.
        Assert.Equal(0.25, m.RealCenter, 9);
        Assert.Equal(-0.375, m.ImgCenter, 9);
        Assert.Equal(0.025, m.Scale, 9);
        // A selection of zero width is expected to leave the scale at 0.025, although its 40-pixel
        // height alone would give 40 * 0.025 / 60, about 0.0167.
        m.Zoom(10, 10, 10, 50);
        Assert.Equal(0.025, m.Scale, 9);
    }

    /// <summary>
    /// Each history entry is marked by the RealCenter it was stored with, so the tests can tell
    /// entries apart by that one number.
    /// </summary>
    private static void Step(FractalSet set, Bitmap bm, double center)
    {
        set.RealCenter = center;
        set.UpdateHistory(bm);
    }

    [Fact]
    public void HistoryStepsBackAndForwardAndDropsRedoOnANewStep()
    {
        Mandelbrot m = new Mandelbrot();
        Bitmap bm = Render(m, 4, 4);
        for (int i = 0; i < 3; i++)
            Step(m, bm, i);
        // Three steps stored centres 0, 1 and 2 at indexes 0 to 2. Back(-1) moves one entry
        // towards the oldest, returns non-null and restores that entry's centre.
        Assert.NotNull(m.Back(-1));
        Assert.Equal(1, m.RealCenter);
        m.Back(-1);
        // A further step back from the oldest entry stays on index 0 and still returns non-null.
        Assert.NotNull(m.Back(-1));
        Assert.Equal(0, m.hisIndex);
        Assert.Equal(0, m.RealCenter);
        m.Back(1);
        Assert.Equal(1, m.RealCenter);
        // After a history move the set reports its map as complete.
        Assert.True(m.mapComplete);

        // A new step taken from index 1 goes to index 2, replacing the entry that Back(1) could
        // have returned to, and nothing is stored after it.
        Step(m, bm, 10);
        Assert.Equal(2, m.hisIndex);
        Assert.Equal(10, m.history[2].settings.RealCenter);
        Assert.Null(m.history[3]);
    }

    [Fact]
    public void HistoryKeepsTheNewestHundredSteps()
    {
        Mandelbrot m = new Mandelbrot();
        Bitmap bm = Render(m, 4, 4);
        // MAX_HIS + 1 steps store centres 0 to MAX_HIS, one more than the history holds.
        for (int i = 0; i <= FractalSet.MAX_HIS; i++)
            Step(m, bm, i);
        Assert.Equal(FractalSet.MAX_HIS - 1, m.hisIndex);
        // The oldest entry, centre 0, is dropped and the rest move down one slot. Slot 0 then
        // holds centre 1, and the last slot, MAX_HIS - 1, holds the newest.
        Assert.Equal(1, m.history[0].settings.RealCenter);
        Assert.Equal(FractalSet.MAX_HIS, m.history[FractalSet.MAX_HIS - 1].settings.RealCenter);
    }

    /// <summary>
    /// H, S and L are fractions from 0 to 1, so the Hue test writes 180 degrees as 0.5.
    /// </summary>
    private static HSL Hsl(double h, double s, double l)
    {
        HSL hsl = new HSL();
        hsl.H = h;
        hsl.S = s;
        hsl.L = l;
        return hsl;
    }

    [Fact]
    public void EachStyleColoursAnIndexByItsRule()
    {
        Mandelbrot m = new Mandelbrot();
        m.H = 90;
        Bitmap bm = MyImage.NewImage(3, 1, Color.White, 96, 96);
        m.indexMap = new IndexMap(3, 1);
        // Pixel 0 holds Iterations and stays black in every style. Pixels 1 and 2 share size 3.2,
        // so the 3D styles darken both by the same amount.
        m.indexMap.indexMap[0, 0] = m.Iterations;
        m.indexMap.indexMap[1, 0] = 128;
        m.indexMap.indexMap[2, 0] = 10.25;
        m.indexMap.sizeMap[1, 0] = 3.2;
        m.indexMap.sizeMap[2, 0] = 3.2;
        m.mapComplete = true;

        // Hue: 90 degrees plus a quarter turn for index 128 of 512 is 180 degrees
        m.Style = FractalColorMode.Hue;
        m.Apply(bm, 0, 3, true, false);
        Assert.Equal(Color.Black.ToArgb(), bm.GetPixel(0, 0).ToArgb());
        // Hue mode is expected to use saturation and luminance 0.9.
        Assert.Equal(ColorSpaceConverter.HSL2RGB(Hsl(0.5, 0.9, 0.9)).ToArgb(), bm.GetPixel(1, 0).ToArgb());
        // 3D: luminance 1 - 1.6 / size
        m.Style = FractalColorMode.Hue3D;
        m.Apply(bm, 0, 3, true, false);
        Assert.Equal(Color.Black.ToArgb(), bm.GetPixel(0, 0).ToArgb());
        // With size 3.2 the luminance is 1 - 1.6 / 3.2 = 0.5, while hue and saturation stay as in
        // Hue mode.
        Assert.Equal(ColorSpaceConverter.HSL2RGB(Hsl(0.5, 0.9, 0.5)).ToArgb(), bm.GetPixel(1, 0).ToArgb());

        // Gradient: index 10.25 mixes 75% of colour 10 with 25% of colour 11
        m.Style = FractalColorMode.Gradient;
        m.Apply(bm, 0, 3, true, false);
        Color c10 = m.crColors[10], c11 = m.crColors[11];
        // The expected colour mixes each channel separately and truncates it with the int cast.
        Color mixed = Color.FromArgb((int)(0.75 * c10.R + 0.25 * c11.R), (int)(0.75 * c10.G + 0.25 * c11.G), (int)(0.75 * c10.B + 0.25 * c11.B));
        Assert.Equal(mixed.ToArgb(), bm.GetPixel(2, 0).ToArgb());
        Assert.Equal(Color.Black.ToArgb(), bm.GetPixel(0, 0).ToArgb());
        m.Style = FractalColorMode.Gradient3D;
        m.Apply(bm, 0, 3, true, false);
        // Gradient3D keeps the mixed colour's hue and saturation and sets its luminance from size
        // 3.2, again 1 - 1.6 / 3.2 = 0.5.
        HSL hsl = ColorSpaceConverter.RGB2HSL(mixed);
        hsl.L = 0.5;
        Assert.Equal(ColorSpaceConverter.HSL2RGB(hsl).ToArgb(), bm.GetPixel(2, 0).ToArgb());
    }

    [Fact]
    public void SettingsFileKeepsTheWholeView()
    {
        Julia j = new Julia();
        j.RealC = 0.25;
        j.ImgC = -0.5;
        j.RealCenter = 0.125;
        j.ImgCenter = -0.375;
        j.Scale = 0.0001;
        j.Iterations = 300;
        j.H = 45;
        j.Style = FractalColorMode.Hue3D;
        j.linearGradient.Count = 12;
        j.linearGradient.SetColor(11, Color.Teal);
        string path = FormTests.TempFile(".fractal");
        // SaveSettings writes the whole view under the name Teal. GetSettings reads it back into a
        // FractalSettings before the file is deleted.
        j.SaveSettings(path, "Teal");

        FractalSettings settings = FractalSet.GetSettings(path);
        File.Delete(path);
        Assert.Equal("Teal", settings.Name);
        Julia read = new Julia();
        read.ReadSettings(settings, 0);
        // The gradients are compared through CreateSettings. The changed stop 11 is also checked
        // directly, so a gradient left at its defaults cannot pass.
        Assert.Equal(j.CreateSettings("Teal").Gradient, read.CreateSettings("Teal").Gradient);
        Assert.Equal(Color.Teal.ToArgb(), read.linearGradient.GetColor(11).ToArgb());
        // Boxed values compare by type as well as value, so Iterations is written as the int 300
        // and H as the double 45.0.
        Assert.Equal(new object[] { 0.25, -0.5, 0.125, -0.375, 0.0001, 300, 45.0, FractalColorMode.Hue3D },
            new object[] { read.RealC, read.ImgC, read.RealCenter, read.ImgCenter, read.Scale, read.Iterations, read.H, read.Style });

        // Mode 1 takes the place and parameters, mode 2 the style and gradient
        Julia location = new Julia();
        location.ReadSettings(settings, 1);
        // Defaults that a mode does not copy show through: Style Hue and 8 gradient colours here,
        // and scale 0.005 and 512 iterations in mode 2 below.
        Assert.Equal(0.0001, location.Scale);
        Assert.Equal(0.25, location.RealC);
        Assert.Equal(FractalColorMode.Hue, location.Style);
        Assert.Equal(8, location.linearGradient.Count);
        Julia colours = new Julia();
        colours.ReadSettings(settings, 2);
        Assert.Equal(FractalColorMode.Hue3D, colours.Style);
        Assert.Equal(12, colours.linearGradient.Count);
        Assert.Equal(0.005, colours.Scale);
        Assert.Equal(512, colours.Iterations);
        // crColors is expected to hold one colour per iteration, 512 for the default Iterations.
        Assert.Equal(512, colours.crColors.Length);

        // The file was deleted above, and GetSettings is expected to return null for a missing
        // file rather than throw.
        Assert.Null(FractalSet.GetSettings(path));
    }
}
