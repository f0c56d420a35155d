using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Reflection;
using System.Threading;
using Controls;
using FileAssociation;
using Filters;
using FractalGenerator;
using Microsoft.Win32;
using Xunit;

public class PartsTests
{
    [Fact]
    public void GradientSavedIsOpenedTheSameInAnyCulture()
    {
        MCGradient g = new MCGradient();
        g.Count = 5;
        g.SetColor(2, Color.FromArgb(10, 20, 30));
        g.SetPosition(2, 0.3f);
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        string saved;
        try
        {
            saved = g.Save();
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }

        MCGradient opened = new MCGradient(saved);
        Assert.Equal(5, opened.Count);
        Assert.False(opened.Alternating);
        Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), opened.GetColor(2).ToArgb());
        Assert.Equal(0.3f, opened.GetPosition(2), 3);
        for (int i = 0; i < MCGradient.MAX_COLORS; i++)
        {
            Assert.Equal(g.COLORS[i].ToArgb(), opened.COLORS[i].ToArgb());
            Assert.Equal(g.POSITIONS[i], opened.POSITIONS[i], 3);
        }
    }

    // A picture of 4096 colours whose left column is transparent
    private static Bitmap ManyColours()
    {
        Bitmap bm = new Bitmap(64, 64, PixelFormat.Format32bppArgb);
        for (int x = 0; x < 64; x++)
            for (int y = 0; y < 64; y++)
                bm.SetPixel(x, y, Color.FromArgb(x == 0 ? 0 : 255, x * 4, y * 4, 255 - x * 2));
        return bm;
    }

    private static byte[,] Indices(Bitmap bm)
    {
        byte[,] result = new byte[bm.Width, bm.Height];
        BitmapData data = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
        for (int y = 0; y < bm.Height; y++)
            for (int x = 0; x < bm.Width; x++)
                result[x, y] = System.Runtime.InteropServices.Marshal.ReadByte(data.Scan0, y * data.Stride + x);
        bm.UnlockBits(data);
        return result;
    }

    [Theory]
    [InlineData(0)]
    [InlineData(8)]
    public void GifQualityGivesAnIndexedPictureThatKeepsTransparency(int dithering)
    {
        Bitmap src = ManyColours();
        Bitmap gif = new GIFQuality(128, dithering).Apply(src);
        Assert.Equal(PixelFormat.Format8bppIndexed, gif.PixelFormat);
        Color[] palette = gif.Palette.Entries;
        byte[,] indices = Indices(gif);
        double error = 0;
        for (int x = 0; x < 64; x++)
        {
            for (int y = 0; y < 64; y++)
            {
                Color c = palette[indices[x, y]];
                Assert.Equal(x == 0 ? 0 : 255, c.A);
                if (x > 0)
                    error += Math.Abs(c.R - x * 4) + Math.Abs(c.G - y * 4);
            }
        }
        // Each colour stays near its source
        Assert.InRange(error / (63 * 64), 0, 24);
    }

    // How far the 8x8 block averages of the quantized picture are from the source's
    private static double BlockError(Bitmap src, int dithering)
    {
        Quantize.OctreeQuantizer quantizer = new Quantize.OctreeQuantizer(8, 8);
        quantizer.DitherLevel = dithering;
        Bitmap gif = quantizer.Quantize(src);
        Color[] palette = gif.Palette.Entries;
        byte[,] indices = Indices(gif);
        double error = 0;
        for (int bx = 8; bx < 64; bx += 8)
        {
            for (int by = 0; by < 64; by += 8)
            {
                double diff = 0;
                for (int x = bx; x < bx + 8; x++)
                    for (int y = by; y < by + 8; y++)
                        diff += palette[indices[x, y]].R - src.GetPixel(x, y).R;
                error += Math.Abs(diff / 64);
            }
        }
        return error;
    }

    [Fact]
    public void DitheringKeepsBlockAveragesCloser()
    {
        Bitmap src = ManyColours();
        Assert.True(BlockError(src, 8) < BlockError(src, 4));
        Assert.True(BlockError(src, 4) < BlockError(src, 0));
    }

    [Fact]
    public void AssociationIsWrittenToTheRegistryAndCheckedBack()
    {
        const string ext = ".fgtest";
        const string progId = "FractalGenerator.Test";
        AssociationManager am = new AssociationManager();
        try
        {
            Assert.Equal(new[] { ext }, am.CheckAssociation(progId, ext));
            Assert.Throws<RegistryException>(() => new FileAssociationInfo(ext).ProgID);

            am.Associate(progId, "fractal \"%1\"", ext);
            Assert.Empty(am.CheckAssociation(progId, ext));
            Assert.Equal(new[] { ext }, am.CheckAssociation("Other", ext));
            Assert.True(new ProgramAssociationInfo(progId).Exists);
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(progId + @"\shell\open\command"))
                Assert.Equal("fractal \"%1\"", key.GetValue(""));

            am.Associate("Other", new[] { ext });
            Assert.Equal("Other", new FileAssociationInfo(ext).ProgID);
        }
        finally
        {
            Registry.ClassesRoot.DeleteSubKeyTree(ext, false);
            Registry.ClassesRoot.DeleteSubKeyTree(progId, false);
        }
    }

    private static void Step(MyTrackbar tb, string handler)
    {
        typeof(MyTrackbar).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tb, new object[] { null, EventArgs.Empty });
    }

    [Fact]
    public void TrackbarStepsStopAtItsEnds()
    {
        MyTrackbar tb = new MyTrackbar();
        tb.Minimum = 2;
        tb.Maximum = 4;
        tb.Value = 3;
        int changes = 0;
        tb.ValueChanged += delegate { changes++; };
        Step(tb, "pictureBox1_Click");
        Step(tb, "pictureBox1_Click");
        Assert.Equal(4, tb.Value);
        Step(tb, "timer2_Tick");
        Step(tb, "pictureBox2_Click");
        Step(tb, "pictureBox2_Click");
        Assert.Equal(2, tb.Value);
        Assert.Equal(3, changes);
    }
}
