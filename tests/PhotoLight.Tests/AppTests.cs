/*
 * Exercises the app's photo code without the phone UI: App's analysis of a loaded photo and its
 * undo copy in isolated storage, the per-pixel filters on one known pixel, PhotoManager's preview
 * size and undo depth, and ReviewBugger's count of app starts. Tests that touch isolated storage
 * or settings first call FreshPhone, which wipes both. Parallel runs are turned off because these
 * tests share that storage, the static settings and the static PhoneIO streams.
 */
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Windows.Media.Imaging;
using PhotoLight;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AppTests
{
    /// <summary>
    /// Packs four 0–255 channels into one ARGB int; an alpha of 128 or more sets the sign bit, so
    /// such values are negative.
    /// </summary>
    static int Argb(int a, int r, int g, int b) { return (a << 24) | (r << 16) | (g << 8) | b; }

    /// <summary>A phone as new: empty isolated storage and settings.</summary>
    internal static void FreshPhone()
    {
        using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            foreach (string file in store.GetFileNames("*"))
                store.DeleteFile(file);
        // Nulls the static field that caches the loaded settings, so the next use of
        // IsolatedStorageSettings reads the now empty storage instead of values left by an earlier
        // test.
        typeof(IsolatedStorageSettings).GetField("applicationSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    [Fact]
    public void AnalyzeFitsThePreviewAndMeasuresTheFullPhoto()
    {
        FreshPhone();
        var app = new App { LoadedPhoto = LibraryTests.Picture(1600, 1000, Argb(255, 10, 20, 30)) };
        app.Analyze();
        // The 1600x1000 photo is scaled to 480 wide, and its height follows the ratio: 1000 × 480
        // / 1600 = 300; Width, Height and Dimensions still give the full photo.
        Assert.Equal((480, 300), (app.SmallerBitmap.PixelWidth, app.SmallerBitmap.PixelHeight));
        Assert.Equal((1600, 1000, "1600x1000"), (app.Width, app.Height, app.Dimensions));
        Assert.EndsWith(" KB", app.Size);
        app.LoadedPhoto = LibraryTests.Picture(300, 200, 0);
        app.Analyze();
        // A 300-wide photo is narrower than 480, so the preview keeps its width and is not
        // enlarged.
        Assert.Equal(300, app.SmallerBitmap.PixelWidth);
    }

    [Fact]
    public void UndoCopyIsSavedBroughtBackAndDeleted()
    {
        FreshPhone();
        var app = new App();
        Assert.False(app.LoadOldPhoto());
        app.LoadedPhoto = LibraryTests.Picture(2, 2, 5);
        app.SavePhoto();
        app.SaveOldPhoto();
        app.LoadedPhoto = LibraryTests.Picture(3, 3, 6);
        app.SavePhoto();
        app.LoadPhoto();
        // Pixels[8] is the last of the 3x3 photo's nine pixels, showing that LoadPhoto brought
        // back the second photo that was saved.
        Assert.Equal(6, app.LoadedPhoto.Pixels[8]);
        Assert.True(app.LoadOldPhoto());
        // The undo copy is the 2x2 photo filled with 5, saved before the second photo replaced it.
        Assert.Equal((2, 5), (app.LoadedPhoto.PixelWidth, app.LoadedPhoto.Pixels[3]));
        app.DeleteBackupPhoto();
        Assert.False(app.LoadOldPhoto());
    }

    [Fact]
    public void OwnFiltersTransformKnownPixels()
    {
        var bmp = LibraryTests.Picture(1, 1, Argb(9, 100, 150, 200));
        // Alpha 9 passes through every filter; the sepia values match the common weights, e.g. red
        // 0.393·100 + 0.769·150 + 0.189·200 ≈ 192, and invert gives 255 − 100 = 155.
        Assert.Equal(Argb(9, 192, 171, 133), Filters.Sepia(bmp.Clone()).Pixels[0]);
        Assert.Equal(Argb(9, 155, 105, 55), Filters.Invert(bmp.Clone()).Pixels[0]);
        Assert.Equal(Argb(9, 103, 146, 200), Filters.Pligra(bmp.Clone()).Pixels[0]);
        Assert.Equal(Argb(9, 132, 144, 157), Filters.Filter1989(bmp.Clone()).Pixels[0]);
    }

    [Fact]
    public void PreviewCallsLeaveTheSourceAndInPlaceCallsChangeIt()
    {
        var bmp = LibraryTests.Picture(1, 1, Argb(255, 200, 200, 200));
        WriteableBitmap preview = Filters.ChangeBrightness(bmp, 40);
        // Brightness 40 adds 40 to each channel, 200 → 240, in a new bitmap, leaving bmp as it
        // was.
        Assert.Equal(Argb(255, 240, 240, 240), preview.Pixels[0]);
        Assert.Equal(Argb(255, 200, 200, 200), bmp.Pixels[0]);
        Filters.ChangeContrast(bmp, 50, true);
        // With true the contrast change is made in bmp itself, and 200 is pushed up to the 255
        // ceiling.
        Assert.Equal(Argb(255, 255, 255, 255), bmp.Pixels[0]);
    }

    [Fact]
    public void ApplyCropCutsAppsFullPhoto()
    {
        var app = new App { LoadedPhoto = LibraryTests.Picture(10, 8, 0) };
        // Index 3 × 10 + 4 = 34 is column 4, row 3; ApplyCrop gets no bitmap but cuts
        // app.LoadedPhoto, so a crop starting at 4,3 brings that pixel to index 0.
        app.LoadedPhoto.Pixels[3 * 10 + 4] = 42;
        Filters.ApplyCrop(4, 3, 5, 2);
        Assert.Equal((5, 2, 42), (app.LoadedPhoto.PixelWidth, app.LoadedPhoto.PixelHeight, app.LoadedPhoto.Pixels[0]));
    }

    [Fact]
    public void PhotoManagerFitsThePreviewAndKeepsThreeUndoSteps()
    {
        var pm = new PhotoManager(LibraryTests.Picture(1600, 1200, Argb(255, 1, 2, 3)));
        // Both previews keep the aspect ratio: 1600x1200 scaled by 0.25 gives 400x300, and 300x600
        // scaled by 0.7 gives 210x420.
        Assert.Equal((400, 300), (pm._bitmap.PixelWidth, pm._bitmap.PixelHeight));
        Assert.Equal("1600x1200", pm.Dimension);
        pm = new PhotoManager(LibraryTests.Picture(300, 600, 0));
        Assert.Equal((210, 420), (pm._bitmap.PixelWidth, pm._bitmap.PixelHeight));
        // After four rotations only three undo steps remain, so three GetLastBitmap calls go back
        // to the state after the first rotation, whose width is the photo's former height, 600; a
        // fourth undo fails.
        for (int i = 0; i < 4; i++)
            pm.ApplyRotate();
        pm.GetLastBitmap();
        pm.GetLastBitmap();
        pm.GetLastBitmap();
        Assert.Equal(600, pm.GetBitmap().PixelWidth);
        Assert.ThrowsAny<System.Exception>(() => pm.GetLastBitmap());
    }

    [Fact]
    public void ReviewBuggerAsksOnceAfterFiveStarts()
    {
        FreshPhone();
        // Starts one to four never ask; asking twice on each start checks that asking does not
        // itself count as a start.
        for (int start = 1; start < 5; start++)
        {
            new App();
            Assert.False(ReviewBugger.IsTimeForReview());
            Assert.False(ReviewBugger.IsTimeForReview());
        }
        new App();
        Assert.True(ReviewBugger.IsTimeForReview());
        // PromptUser reads its answer from PhoneIO, so it gets "cancel" here and writes to a
        // throwaway writer; after that prompt, later starts no longer ask.
        System.Windows.PhoneIO.In = new System.IO.StringReader("cancel\n");
        System.Windows.PhoneIO.Out = new System.IO.StringWriter();
        ReviewBugger.PromptUser();
        new App();
        Assert.False(ReviewBugger.IsTimeForReview());
    }
}
