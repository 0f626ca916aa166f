/*
 * Checks the image filters, the RGB/HSV conversion, per-filter undo and channel clamping on tiny
 * bitmaps built in memory. Each test fills a bitmap with one packed ARGB colour through Picture
 * and Argb, changes a pixel or two, runs one filter and compares the exact integers that come
 * back. Pixels are indexed row by row, so in a 5x5 bitmap index 12 is the centre that GetPixel(2,
 * 2) reads.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PhotoLightLib;
using Xunit;

public class LibraryTests
{
    /// <summary>
    /// Returns a width by height bitmap in which every pixel holds the same packed ARGB int.
    /// </summary>
    internal static WriteableBitmap Picture(int width, int height, int argb)
    {
        var bmp = new WriteableBitmap(width, height);
        for (int i = 0; i < bmp.Pixels.Length; i++) bmp.Pixels[i] = argb;
        return bmp;
    }

    /// <summary>
    /// Packs four 0-255 channels into one int the way Pixels stores them; an alpha of 128 or more
    /// lands in the sign bit, so those colours are negative ints.
    /// </summary>
    static int Argb(int a, int r, int g, int b) { return (a << 24) | (r << 16) | (g << 8) | b; }

    [Fact]
    public void GrayscaleWeighsTheChannelsAndKeepsAlpha()
    {
        // Alpha 200 must come through unchanged, while the three colour channels of this orange
        // collapse to one grey level of 152.
        var bmp = new GrayscaleFilter().Apply(Picture(1, 1, Argb(200, 255, 128, 0)));
        Assert.Equal(Argb(200, 152, 152, 152), bmp.Pixels[0]);
    }

    [Fact]
    public void BrightnessAddsDiffAndClamps()
    {
        // Diff is added to each channel and the sum is clamped: 230 + 40 = 270 becomes 255, 10
        // becomes 50 and 0 becomes 40.
        var bmp = new BrightnessFilter { Diff = 40 }.Apply(Picture(1, 1, Argb(255, 230, 10, 0)));
        Assert.Equal(Argb(255, 255, 50, 40), bmp.Pixels[0]);
    }

    [Fact]
    public void ContrastPushesAwayFromMidGrey()
    {
        var bmp = Picture(2, 1, Argb(255, 200, 100, 128));
        bmp.Pixels[1] = Argb(255, 128, 128, 128);
        // Apply changes the bitmap passed in, because the assertions read bmp and not a returned
        // value. A channel at 128 stays put, 100 drops to 65, and 200 is pushed past the top and
        // clamps to 255.
        new ContrastFilter { Diff = 50 }.Apply(bmp);
        Assert.Equal(Argb(255, 255, 65, 128), bmp.Pixels[0]);
        Assert.Equal(Argb(255, 128, 128, 128), bmp.Pixels[1]);
    }

    [Fact]
    public void BlurSpreadsALonePixelWithTheGaussianKernel()
    {
        var bmp = Picture(5, 5, Argb(255, 0, 0, 0));
        bmp.Pixels[12] = Argb(255, 255, 255, 255);
        bmp = new BlurFilter().Apply(bmp);
        // Expected values are the kernel weights times 255 over their sum 273, in integer
        // division: the centre weight 41 gives 38, the neighbour weight 26 gives 24 and the corner
        // weight 1 gives 0.
        Assert.Equal(41 * 255 / 273, bmp.GetPixel(2, 2).R);
        Assert.Equal(26 * 255 / 273, bmp.GetPixel(1, 2).R);
        Assert.Equal(1 * 255 / 273, bmp.GetPixel(0, 0).R);
    }

    [Fact]
    public void EmbossKeepsFlatAreasAndLightsEdges()
    {
        var bmp = Picture(3, 3, Argb(255, 100, 100, 100));
        var flat = new EmbossFilter().Apply(bmp);
        // A uniform area keeps its value, and blackening the left column drives the centre's red
        // to 255.
        Assert.Equal(Argb(255, 100, 100, 100), flat.Pixels[4]);
        bmp.Pixels[0] = bmp.Pixels[3] = bmp.Pixels[6] = Argb(255, 0, 0, 0);
        Assert.Equal(255, new EmbossFilter().Apply(bmp).GetPixel(1, 1).R);
    }

    [Fact]
    public void NoiseAveragesEachPixelWithItsNeighbours()
    {
        var bmp = Picture(5, 5, Argb(255, 0, 0, 0));
        bmp.Pixels[12] = Argb(255, 255, 255, 255);
        bmp = new NoiseFilter().Apply(bmp);
        // A 3x3 average spreads 255 as 255 / 9 = 28 to every pixel whose window holds the white
        // centre; the corner's window misses it and stays 0.
        for (int y = 1; y <= 3; y++)
            for (int x = 1; x <= 3; x++)
                Assert.Equal(28, bmp.GetPixel(x, y).G);
        Assert.Equal(0, bmp.GetPixel(0, 0).G);
    }

    [Fact]
    public void SharpenDividesItsKernelBySum()
    {
        var bmp = Picture(5, 5, Argb(255, 100, 100, 100));
        bmp.Pixels[12] = Argb(255, 150, 150, 150);
        bmp = new SharpenFilter().Apply(bmp);
        // The flat 100 area keeps 100 at the corner, while the brighter centre rises to 183 and
        // its right neighbour dips to 94.
        Assert.Equal(183, bmp.GetPixel(2, 2).B);
        Assert.Equal(94, bmp.GetPixel(3, 2).B);
        Assert.Equal(100, bmp.GetPixel(0, 0).B);
    }

    [Fact]
    public void ResizeScalesByRatioAndTruncates()
    {
        var bmp = new ResizeFilter { Ratio = 0.5f }.Apply(Picture(101, 51, Argb(255, 9, 9, 9)));
        // 101 x 0.5 = 50.5 and 51 x 0.5 = 25.5 are truncated to 50 and 25.
        Assert.Equal(50, bmp.PixelWidth);
        Assert.Equal(25, bmp.PixelHeight);
        Assert.Equal(Argb(255, 9, 9, 9), bmp.Pixels[0]);
    }

    [Fact]
    public void RotateTurnsAQuarterClockwise()
    {
        var bmp = Picture(4, 3, 0);
        bmp.Pixels[0] = 7;
        bmp = new RotateFilter().Apply(bmp);
        Assert.Equal(3, bmp.PixelWidth);
        Assert.Equal(4, bmp.PixelHeight);
        // Turned clockwise, the top-left pixel of the 4x3 picture becomes the top-right pixel of
        // the 3x4 result, which is index 2.
        Assert.Equal(7, bmp.Pixels[2]);
    }

    [Fact]
    public void AutoStretchesValueOntoTheFullRange()
    {
        var bmp = Picture(2, 1, Argb(255, 64, 32, 0));
        bmp.Pixels[1] = Argb(128, 191, 191, 191);
        // Each pixel's largest channel, 64 and 191, is stretched to 0 and 255, so the pixels turn
        // black and white and alpha 128 is kept. A picture with one value throughout has no range
        // to stretch and comes back unchanged.
        new AutoFilter().Apply(bmp);
        Assert.Equal(Argb(255, 0, 0, 0), bmp.Pixels[0]);
        Assert.Equal(Argb(128, 255, 255, 255), bmp.Pixels[1]);
        var flat = Picture(2, 2, Argb(255, 90, 40, 10));
        new AutoFilter().Apply(flat);
        Assert.Equal(Argb(255, 90, 40, 10), flat.Pixels[3]);
    }

    [Fact]
    public void RgbToHsvAndBack()
    {
        HSVSpace hsv = new RGBSpace { R = 255, G = 128, B = 0 }.ConvertToHSV();
        // With red the largest channel and blue the smallest, hue is 60 x 128 / 255 = 30.1 to one
        // decimal place; the round trip must give back the exact bytes.
        Assert.Equal(30.1, hsv.H, 1);
        Assert.Equal(1, hsv.S);
        Assert.Equal(1, hsv.V);
        RGBSpace rgb = hsv.ConvertToRGB();
        Assert.Equal((255, 128, 0), (rgb.R, rgb.G, rgb.B));
    }

    [Fact]
    public void UndoGivesBackThePixelsBeforeTheLastApply()
    {
        var filter = new GrayscaleFilter();
        // Undo returns null before any Apply. After an Apply it returns the pixels from before
        // that Apply, and for a rotation it returns the earlier 4x3 size even when it is given
        // null.
        Assert.Null(filter.Undo(null));
        var bmp = Picture(1, 1, Argb(255, 255, 128, 0));
        filter.Apply(bmp);
        Assert.Equal(Argb(255, 255, 128, 0), filter.Undo(bmp).Pixels[0]);
        var rotate = new RotateFilter();
        rotate.Apply(Picture(4, 3, 5));
        Assert.Equal(4, rotate.Undo(null).PixelWidth);
    }

    [Fact]
    public void ColorBoundariesClampEachChannel()
    {
        // The arguments are alpha, red, green and blue; 300 clamps to 255, -5 clamps to 0, and
        // values already in range pass through.
        Color c = new GrayscaleFilter().ColorBoundaries(7, 300, -5, 128);
        Assert.Equal((7, 255, 0, 128), (c.A, c.R, c.G, c.B));
    }

    [Fact]
    public void HsvRules()
    {
        // A grey has no hue or saturation, and black (all channels zero by default) has no
        // saturation or value. Hue 360 wraps round to the same colour as hue 0.
        HSVSpace grey = new RGBSpace { R = 90, G = 90, B = 90 }.ConvertToHSV();
        Assert.Equal((0.0, 0.0), (grey.H, grey.S));
        HSVSpace black = new RGBSpace().ConvertToHSV();
        Assert.Equal((0.0, 0.0), (black.S, black.V));
        RGBSpace full = new HSVSpace { H = 360, S = 1, V = 1 }.ConvertToRGB();
        RGBSpace zero = new HSVSpace { H = 0, S = 1, V = 1 }.ConvertToRGB();
        Assert.Equal((zero.R, zero.G, zero.B), (full.R, full.G, full.B));
    }
}
