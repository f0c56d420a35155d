/*
 * Tests small parts of the fractal program one at a time. These are gradient text that must reopen
 * in any culture, the GIF quantizer with and without dithering, and file associations in the
 * Windows registry. The rest are MyTrackbar's private step handlers reached by reflection,
 * MCGradient's count, colour and position rules, ColorSpaceConverter conversions and adjustments,
 * and the recent-files list. Helpers build a 4096-colour source and read raw palette indexes out
 * of an 8-bit picture, so quantizer output can be compared with its source pixel by pixel. The
 * registry test removes its keys in a finally block whether or not its checks pass.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Reflection;
using System.Threading;
using ColorSpace;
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
        // German culture writes a comma as the decimal separator, so saving under it shows whether
        // Save depends on the current culture. The finally block restores the thread's culture
        // even if Save throws.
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

        // The text is opened under the restored culture, so positions survive only if Save wrote
        // them in a culture-independent form.
        MCGradient opened = new MCGradient(saved);
        Assert.Equal(5, opened.Count);
        Assert.False(opened.Alternating);
        Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), opened.GetColor(2).ToArgb());
        Assert.Equal(0.3f, opened.GetPosition(2), 3);
        // The stored arrays hold MAX_COLORS entries, and every slot must match, not only the 5 in
        // use.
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
        // Locking with Format8bppIndexed reads the raw index bytes. Rows are Stride bytes apart,
        // which can be more than Width because of row padding, so each byte is at y * Stride + x.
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
                // The transparent column must map to palette entries with alpha 0 and every other
                // pixel to fully opaque ones.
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
        // Starting at column 8 skips the block column that holds the transparent pixels.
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
        // More dithering is expected to bring block averages closer to the source: level 8 beats
        // 4, and 4 beats 0.
        Assert.True(BlockError(src, 8) < BlockError(src, 4));
        Assert.True(BlockError(src, 4) < BlockError(src, 0));
    }

    [Fact]
    public void AssociationIsWrittenToTheRegistryAndCheckedBack()
    {
        // A made-up extension and program ID are used, and both keys are removed in the finally
        // block.
        const string ext = ".fgtest";
        const string progId = "FractalGenerator.Test";
        AssociationManager am = new AssociationManager();
        try
        {
            // CheckAssociation lists the extensions not bound to the given program ID. Before
            // Associate the extension is listed, and FileAssociationInfo throws RegistryException
            // because no key exists for it yet.
            Assert.Equal(new[] { ext }, am.CheckAssociation(progId, ext));
            Assert.Throws<RegistryException>(() => new FileAssociationInfo(ext).ProgID);

            // The command text is stored as the default value of progId\shell\open\command, where
            // the test reads it back.
            am.Associate(progId, "fractal \"%1\"", ext);
            Assert.Empty(am.CheckAssociation(progId, ext));
            Assert.Equal(new[] { ext }, am.CheckAssociation("Other", ext));
            Assert.True(new ProgramAssociationInfo(progId).Exists);
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(progId + @"\shell\open\command"))
                Assert.Equal("fractal \"%1\"", key.GetValue(""));

            // The overload taking an array of extensions rebinds the same extension to another
            // program ID.
            am.Associate("Other", new[] { ext });
            Assert.Equal("Other", new FileAssociationInfo(ext).ProgID);
        }
        finally
        {
            // DeleteSubKeyTree with false does not throw for a missing key, so cleanup works even
            // if the test failed before creating the keys.
            Registry.ClassesRoot.DeleteSubKeyTree(ext, false);
            Registry.ClassesRoot.DeleteSubKeyTree(progId, false);
        }
    }

    private static void Step(MyTrackbar tb, string handler)
    {
        // The step handlers are private, so they are found by name and invoked with a null sender
        // and EventArgs.Empty.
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
        // From 3, two clicks up stop at Maximum 4. After the timer tick, two clicks down end at
        // Minimum 2.
        Assert.Equal(4, tb.Value);
        Step(tb, "timer2_Tick");
        Step(tb, "pictureBox2_Click");
        Step(tb, "pictureBox2_Click");
        Assert.Equal(2, tb.Value);
        // The five handler calls are expected to raise ValueChanged only three times.
        Assert.Equal(3, changes);
    }

    [Fact]
    public void GradientCountAlternatingColoursAndPositionsFollowTheirRules()
    {
        MCGradient g = new MCGradient();
        g.Count = 0;
        g.Count = 1;
        g.Count = MCGradient.MAX_COLORS + 1;
        // Counts of 0, 1 and MAX_COLORS + 1 are each expected to be refused, leaving the default 8
        // colours.
        Assert.Equal(8, g.Count);
        // With 8 colours the visible positions are evenly spaced: 0, 1/7 and so on up to 1.
        Assert.Equal(0f, g.GetPosition(0));
        Assert.Equal(1f / 7f, g.GetPosition(1), 5);
        Assert.Equal(1f, g.GetPosition(7));

        g.SetColor(2, Color.FromArgb(100, 1, 2, 3));
        // SetColor drops the alpha of 100 and stores the colour opaque.
        Assert.Equal(Color.FromArgb(1, 2, 3).ToArgb(), g.GetColor(2).ToArgb());
        g.SetPosition(2, 0.5f);
        Assert.Equal(0.5f, g.GetPosition(2));
        // The visible position 0.5 is stored in POSITIONS scaled by 7 / 19, so GetPosition and the
        // raw array differ.
        Assert.Equal(0.5f * 7f / 19f, g.POSITIONS[2], 5);

        g.Alternating = true;
        // With Alternating on, setting visible colour 4 paints every even slot of COLORS, and
        // visible colour 5 reads the colour in slot 1.
        g.SetColor(4, Color.Red);
        for (int i = 0; i < MCGradient.MAX_COLORS; i += 2)
            Assert.Equal(Color.Red.ToArgb(), g.COLORS[i].ToArgb());
        Assert.Equal(g.COLORS[1].ToArgb(), g.GetColor(5).ToArgb());

        float before = g.GetPosition(3);
        // A seeded Random gives the same sequence each time. Visible position 3 is expected to
        // stay put, the stored ends stay 0 and 1, and the slots between them must not decrease.
        g.RandomPositions(new Random(1));
        Assert.Equal(before, g.GetPosition(3));
        Assert.Equal(0f, g.POSITIONS[0]);
        Assert.Equal(1f, g.POSITIONS[MCGradient.MAX_COLORS - 1]);
        for (int i = 1; i < MCGradient.MAX_COLORS; i++)
            Assert.InRange(g.POSITIONS[i], g.POSITIONS[i - 1], 1f);
    }

    private static HSL Hsl(Color c)
    {
        return ColorSpaceConverter.RGB2HSL(c);
    }

    [Fact]
    public void ColourSpacesConvertAndAdjust()
    {
        Color orange = Color.FromArgb(255, 153, 0);
        HSL hsl = Hsl(orange);
        // Orange 255, 153, 0 has hue 36 degrees, which is 0.1 of a turn. L comes out as 1, so L
        // follows the brightest channel, as brightness does in HSB, rather than the midpoint of
        // max and min.
        Assert.Equal(0.1, hsl.H, 9);
        Assert.Equal(1, hsl.S, 9);
        Assert.Equal(1, hsl.L, 9);
        Assert.Equal(orange.ToArgb(), ColorSpaceConverter.HSL2RGB(hsl).ToArgb());
        // A hue outside 0 to 1, whether above or below, is expected to give black.
        hsl.H = 1.5;
        Assert.Equal(Color.Black.ToArgb(), ColorSpaceConverter.HSL2RGB(hsl).ToArgb());
        Assert.Equal(Color.Black.ToArgb(), ColorSpaceConverter.SetHue(Color.Red, -0.1).ToArgb());

        CMYK cmyk = ColorSpaceConverter.RGB2CMYK(Color.Red);
        // Red has no cyan and no black but full magenta and yellow; pure black is all K.
        Assert.Equal(new[] { 0.0, 1, 1, 0 }, new[] { cmyk.C, cmyk.M, cmyk.Y, cmyk.K });
        Assert.Equal(1, ColorSpaceConverter.RGB2CMYK(Color.Black).K);
        Assert.Equal(Color.FromArgb(64, 128, 191).ToArgb(), ColorSpaceConverter.CMYK2RGB(ColorSpaceConverter.RGB2CMYK(64, 128, 191)).ToArgb());
        // Adjusting folds K into the other inks: each becomes c + K * (1 - c). That gives C = 0.5
        // + 0.5 * 0.5 = 0.75, M = Y = 0.5 and K = 0.
        CMYK adjusted = ColorSpaceConverter.CMYK2CMYK_Adjusted(new CMYK(0.5, 0, 0, 0.5));
        Assert.Equal(new[] { 0.75, 0.5, 0.5, 0 }, new[] { adjusted.C, adjusted.M, adjusted.Y, adjusted.K });

        LAB white = ColorSpaceConverter.RGB2Lab(Color.White);
        Assert.Equal(100, white.L, 1);
        Assert.Equal(0, white.A, 1);
        Assert.Equal(0, white.B, 1);
        Color back = ColorSpaceConverter.Lab2RGB(ColorSpaceConverter.RGB2Lab(Color.FromArgb(40, 120, 200)));
        // A round trip through Lab may be off by one in each channel because of rounding.
        Assert.InRange(back.R, 39, 40);
        Assert.InRange(back.G, 119, 120);
        Assert.InRange(back.B, 199, 200);
        Assert.Equal(70, ColorSpaceConverter.RGB2Lab(Color.Yellow).B);

        // Brightness 0.5 scales red's 255 to 128, whether set or modified.
        Assert.Equal(Color.FromArgb(128, 0, 0).ToArgb(), ColorSpaceConverter.SetBrightness(Color.Red, 0.5).ToArgb());
        Assert.Equal(Color.FromArgb(128, 0, 0).ToArgb(), ColorSpaceConverter.ModifyBrightness(Color.Red, 0.5).ToArgb());
        // Saturation 0 at full brightness gives white, and halving it gives 255, 128, 128.
        Assert.Equal(Color.FromArgb(255, 255, 255).ToArgb(), ColorSpaceConverter.SetSaturation(Color.Red, 0).ToArgb());
        Assert.Equal(Color.FromArgb(255, 128, 128).ToArgb(), ColorSpaceConverter.ModifySaturation(Color.Red, 0.5).ToArgb());
        Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), ColorSpaceConverter.SetHue(Color.Red, 1.0 / 3.0).ToArgb());
        // ModifyHue scales the hue by its factor: 0.1 * 2 = 0.2.
        Assert.Equal(0.2, Hsl(ColorSpaceConverter.ModifyHue(orange, 2)).H, 2);
    }

    [Fact]
    public void RecentFilesHoldNoDuplicatesAndDropTheOldest()
    {
        // The list holds at most 2 files, oldest first.
        MostRecentFiles files = new MostRecentFiles(2);
        files.Add(new MostRecentFile("/a/One.fractal"));
        files.Add(new MostRecentFile("/a/one.FRACTAL"));
        // Names that differ only in case count as one file, so the second add leaves a single
        // entry.
        Assert.Equal(1, files.Count);
        files.Add(new MostRecentFile("/a/two.fractal"));
        files.Add(new MostRecentFile("/a/three.fractal"));
        // Adding a third distinct file pushes out the first one, leaving two and three in the
        // order they were added.
        Assert.Equal(new[] { "/a/two.fractal", "/a/three.fractal" }, Array.ConvertAll(files.GetFileList(), f => f.FileName));
        // GetIndex and Remove match names without regard to case; three is at index 1, after two.
        Assert.Equal(1, files.GetIndex("/A/THREE.fractal"));
        files.Remove("/A/Two.Fractal");
        Assert.Equal(new[] { "/a/three.fractal" }, Array.ConvertAll(files.GetFileList(), f => f.FileName));
    }
}
