/*
 * Checks the picture helpers of MyImage and Util and the form's SaveImage. A form from
 * FormTests.Start saves its current render in each format. The file is read back and compared on
 * size, two sample pixels and the encoder's format Guid. Other tests build small bitmaps with
 * NewImage and check cloning, indexed cloning of a GIF, thumbnails, smart scaling, grayscale
 * detection, clearing, picture fitting and drawing at a set opacity.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using FractalGenerator;
using Xunit;

public class ImageTests
{
    [Theory]
    [InlineData(".png")]
    [InlineData(".jpeg")]
    [InlineData(".gif")]
    [InlineData(".tiff")]
    [InlineData(".bmp")]
    public void PictureIsSavedInEachFormat(string extension)
    {
        string path = FormTests.TempFile(extension);
        using (FractalForm form = FormTests.Start())
        {
            // A folder that does not exist is an error, not a silent success
            Assert.ThrowsAny<Exception>(() => form.SaveImage(Path.Combine(path, "picture" + extension)));
            form.SaveImage(path);
            Color inside = form.bitmap.GetPixel(700, 300);
            Color outside = form.bitmap.GetPixel(10, 10);
            // The form's picture is 800 x 600, and the two pixels taken from the form are compared
            // with the same pixels in the file.
            using (Bitmap read = new Bitmap(path))
            {
                Assert.Equal(new Size(800, 600), read.Size);
                Color[] expected = { inside, outside };
                Color[] actual = { read.GetPixel(700, 300), read.GetPixel(10, 10) };
                for (int i = 0; i < 2; i++)
                {
                    // Red and green may differ by up to 24 to allow for lossy JPEG and GIF's
                    // limited palette; blue and alpha are not compared.
                    Assert.InRange(actual[i].R, expected[i].R - 24, expected[i].R + 24);
                    Assert.InRange(actual[i].G, expected[i].G - 24, expected[i].G + 24);
                }
                ImageFormat[] formats = { ImageFormat.Png, ImageFormat.Jpeg, ImageFormat.Gif, ImageFormat.Tiff, ImageFormat.Bmp };
                // The extension's position in the second array picks the expected format from the
                // first, and RawFormat.Guid shows which encoder wrote the file.
                Assert.Equal(formats[Array.IndexOf(new[] { ".png", ".jpeg", ".gif", ".tiff", ".bmp" }, extension)].Guid, read.RawFormat.Guid);
            }
        }
        File.Delete(path);
    }

    [Fact]
    public void CloneIndexedKeepsPixelsAndPalette()
    {
        Bitmap src = MyImage.NewImage(40, 30, Color.Orange, 96, 96);
        src.SetPixel(3, 4, Color.Red);
        string path = FormTests.TempFile(".gif");
        MyImage.Save(src, path, "gif", 0, 128, 0);
        Bitmap gif = new Bitmap(path);
        // CloneIndexed is expected to give an 8-bit indexed copy with the GIF's palette and every
        // pixel unchanged, including the single red pixel.
        Bitmap clone = MyImage.CloneIndexed(gif);
        File.Delete(path);
        Assert.Equal(Color.Red.ToArgb(), clone.GetPixel(3, 4).ToArgb());
        Assert.Equal(PixelFormat.Format8bppIndexed, clone.PixelFormat);
        Assert.Equal(gif.Palette.Entries, clone.Palette.Entries);
        for (int x = 0; x < 40; x++)
            for (int y = 0; y < 30; y++)
                Assert.Equal(gif.GetPixel(x, y), clone.GetPixel(x, y));
    }

    [Fact]
    public void ImageHelpersCopyScaleAndClear()
    {
        Bitmap wide = MyImage.NewImage(200, 100, Color.Blue, 180, 180);
        wide.SetPixel(150, 50, Color.Red);
        Bitmap clone = MyImage.Clone(wide);
        Assert.Equal(Color.Red.ToArgb(), clone.GetPixel(150, 50).ToArgb());
        // The clone keeps both the pixels and the 180 dpi resolution of its source.
        Assert.Equal(180, clone.HorizontalResolution);

        // A thumbnail keeps the aspect; a smart scale covers the target and crops the rest
        Assert.Equal(new Size(50, 25), MyImage.CreateThumbnail(wide, 50, 50).Size);
        Assert.Equal(new Size(200, 100), MyImage.CreateThumbnail(wide, 400, 400).Size);
        // ScaleSmart covers 50 x 50 by the narrower side, a factor of 0.5, which gives 100 x 50
        // before the extra width is cropped; the sampled pixel lies in the blue area.
        Bitmap scaled = MyImage.ScaleSmart(wide, 50, 50);
        Assert.Equal(new Size(50, 50), scaled.Size);
        Assert.Equal(Color.Blue.ToArgb(), scaled.GetPixel(5, 45).ToArgb());

        Bitmap gray = MyImage.NewGrayscaleImage(4, 4);
        Assert.True(MyImage.IsGrayscale(gray));
        Assert.False(MyImage.IsGrayscale(wide));
        // An 8-bit picture whose palette has only 16 entries, grey as far as they go
        ColorPalette palette = new Bitmap(1, 1, PixelFormat.Format4bppIndexed).Palette;
        for (int i = 0; i < 16; i++)
            palette.Entries[i] = Color.FromArgb(i, i, i);
        gray.Palette = palette;
        // A 16-entry palette is expected to fail the grayscale check even though each entry is
        // grey.
        Assert.False(MyImage.IsGrayscale(gray));

        MyImage.Clear(wide, new Rectangle(10, 20, 5, 5), Color.Lime);
        // Rectangle(10, 20, 5, 5) covers x 10 to 14, so x 14 is cleared and x 15 keeps its colour.
        Assert.Equal(Color.Lime.ToArgb(), wide.GetPixel(14, 24).ToArgb());
        Assert.Equal(Color.Blue.ToArgb(), wide.GetPixel(15, 24).ToArgb());
        // This rectangle runs past the 200-pixel width, and the test expects it to leave the
        // picture untouched rather than clear the part that fits.
        MyImage.Clear(wide, new Rectangle(190, 0, 50, 5), Color.Lime);
        Assert.Equal(Color.Blue.ToArgb(), wide.GetPixel(195, 2).ToArgb());
    }

    [Fact]
    public void FitPictureAndOpacityFollowTheirRules()
    {
        // Fitted within the margins, centred, never enlarged
        Assert.Equal(new RectangleF(0, 25, 200, 100), FractalGenerator.Util.FitPicture(new Rectangle(0, 0, 200, 150), 400, 200, 0));
        // The 400 x 200 case above is halved to 200 x 100 and centred at (150 - 100) / 2 = 25.
        // Here 80 x 60 fits within the margin of 8, keeps its size and is centred at (200 - 80) /
        // 2 = 60 and (150 - 60) / 2 = 45.
        Assert.Equal(new RectangleF(60, 45, 80, 60), FractalGenerator.Util.FitPicture(new Rectangle(0, 0, 200, 150), 80, 60, 8));
        // With margins of 8, a 10 x 10 area leaves no room, and the whole area is expected back.
        Assert.Equal(new RectangleF(0, 0, 10, 10), FractalGenerator.Util.FitPicture(new Rectangle(0, 0, 10, 10), 80, 60, 8));

        Bitmap target = MyImage.NewImage(4, 4, Color.White, 96, 96);
        using (Graphics g = Graphics.FromImage(target))
            g.DrawImage(MyImage.NewImage(4, 4, Color.Black, 96, 96), new Rectangle(0, 0, 4, 4), 0, 0, 4, 4, GraphicsUnit.Pixel, FractalGenerator.Util.GetImageAttributes(50));
        // Black drawn over white at opacity 50 should give a mid grey near 127.
        Assert.InRange(target.GetPixel(2, 2).R, 120, 135);
    }
}
