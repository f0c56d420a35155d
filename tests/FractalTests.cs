using System;
using System.Drawing;
using System.IO;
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
        set.indexMap = new IndexMap(width, height);
        return set.Apply(bm, 0, width, true, false);
    }

    [Fact]
    public void MandelbrotIsBlackInsideAndColouredOutside()
    {
        Mandelbrot m = new Mandelbrot();
        m.Scale = 0.05;
        Bitmap bm = Render(m, 80, 60);
        // (55, 30) is the point 0 of the plane, (0, 0) is -2.75 - 1.5i
        Assert.Equal(Color.Black.ToArgb(), bm.GetPixel(55, 30).ToArgb());
        Assert.NotEqual(Color.Black.ToArgb(), bm.GetPixel(0, 0).ToArgb());
        Assert.Equal(m.Iterations, m.indexMap.indexMap[55, 30]);
        Assert.InRange(m.indexMap.indexMap[0, 0], 0, 3);
    }

    [Fact]
    public void JuliaIsBlackInsideAndColouredOutside()
    {
        Julia j = new Julia();
        j.Scale = 0.05;
        Bitmap bm = Render(j, 80, 60);
        Assert.Equal(Color.Black.ToArgb(), bm.GetPixel(40, 30).ToArgb());
        Assert.NotEqual(Color.Black.ToArgb(), bm.GetPixel(0, 0).ToArgb());
        // The constant decides: with c = 0 the set is the unit disc
        j.RealC = 0;
        j.ImgC = 0;
        bm = Render(j, 80, 60);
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
        m.indexMap.indexMap[0, 0] = m.Iterations - 0.5;
        m.indexMap.indexMap[1, 0] = m.Iterations;
        m.mapComplete = true;
        m.Apply(bm, 0, 2, true, false);
        Assert.Equal(m.crColors[m.Iterations - 1].ToArgb(), bm.GetPixel(0, 0).ToArgb());
        Assert.Equal(Color.Black.ToArgb(), bm.GetPixel(1, 0).ToArgb());
    }
}
