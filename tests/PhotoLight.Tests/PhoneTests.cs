/*
 * Drives the phone app end to end through the PhoneHost Host. Each test starts the app with a
 * queue of answers, sends typed commands such as taps, slides, pinches, drags and page opens, and
 * then reads the app's fields, the named controls on the current page and everything the host
 * printed. The answers are read in order, one per line, whenever the app asks for a photo, a
 * confirmation or a name. The pictures are written once into a temp folder and shared by all
 * tests, while each test gets its own host and output.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PhoneHost;
using PhotoLight;
using Xunit;

/// <summary>The jobs, run as a person runs them: typed commands to the host that plays the phone.</summary>
public class PhoneTests
{
    /// <summary>
    /// A static initialiser builds this, so the folder and its pictures are written once, before
    /// the first test, and are reused by every test.
    /// </summary>
    static readonly string Pictures = MakePictures();
    Host host;
    /// <summary>
    /// Collects everything the host prints; Said reads it back, and Run uses it as the failure
    /// message.
    /// </summary>
    StringWriter output = new StringWriter();

    /// <summary>
    /// xUnit makes a new instance for each test, so every test calls FreshPhone first and starts
    /// with empty output.
    /// </summary>
    public PhoneTests() { AppTests.FreshPhone(); }

    /// <summary>photo.jpg is 40x30, red on the left half and blue on the right; other.jpg is 20x10.</summary>
    static string MakePictures()
    {
        // The folder name is fixed and reused between runs; File.Create and the overwriting Copy
        // replace whatever an earlier run left there.
        string folder = Path.Combine(Path.GetTempPath(), "photolight-tests");
        Directory.CreateDirectory(folder);
        var photo = new WriteableBitmap(40, 30);
        // Columns 0-19 of each 40-pixel row are opaque red and columns 20-39 are opaque blue;
        // unchecked lets the colour literals become negative ints.
        for (int i = 0; i < photo.Pixels.Length; i++)
            photo.Pixels[i] = i % 40 < 20 ? unchecked((int)0xFFFF0000) : unchecked((int)0xFF0000FF);
        using (var file = File.Create(Path.Combine(folder, "photo.jpg")))
            photo.SaveJpeg(file, 40, 30, 0, 100);
        // other.jpg is the same bitmap saved at 20x10, and the load test tells the two photos
        // apart by that size.
        using (var file = File.Create(Path.Combine(folder, "other.jpg")))
            photo.SaveJpeg(file, 20, 10, 0, 100);
        // gps.jpg comes from the test output folder and carries the make and GPS fields that the
        // EXIF tests expect.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "gps.jpg"), Path.Combine(folder, "gps.jpg"), true);
        return folder;
    }

    /// <summary>Starts the phone; the answers are what the person types when the app asks.</summary>
    void Start(params string[] answers)
    {
        // The trailing newline ends the last answer, so even a single empty answer is a whole line
        // the reader returns as an empty string.
        host = new Host(Pictures, new StringReader(string.Join("\n", answers) + "\n"), output);
        host.Start(typeof(App));
    }

    void Run(params string[] lines)
    {
        foreach (string line in lines)
            host.Run(line);
        // A command that stops the host fails the test here, with all the output so far as the
        // message.
        Assert.False(host.Stopped, Said);
    }

    static App TheApp { get { return (App)Application.Current; } }
    /// <summary>
    /// The page is read afresh from the root frame on every use, so Named and Shown always look at
    /// the page left by the last command.
    /// </summary>
    static PhoneApplicationPage Page { get { return (PhoneApplicationPage)TheApp.RootFrame.Content; } }
    static T Named<T>(string name) { return (T)Page.FindName(name); }
    static WriteableBitmap Shown(string image) { return (WriteableBitmap)Named<Image>(image).Source; }
    string Said { get { return output.ToString(); } }

    [Fact]
    public void StartPicksAPhotoAndOpensTheEditor()
    {
        // An empty first answer leaves the app on MainPage; the second answer goes to the photo
        // chooser that the tap opens.
        Start("", "photo.jpg");
        Assert.IsType<MainPage>(Page);
        Run("tap choose a photo");
        Assert.IsType<PhotoEditPage>(Page);
        // The preview of the 40x30 photo is 40 wide and the app reports height 30, and LoadedPhoto
        // is null once the editor holds the photo.
        Assert.Equal((40, 30), (TheApp.SmallerBitmap.PixelWidth, TheApp.Height));
        Assert.Null(TheApp.LoadedPhoto);
    }

    [Fact]
    public void EditorShowsThePhotoAndHonoursTheLeftHandSetting()
    {
        Start("photo.jpg");
        Run("show");
        Assert.Contains("\"40x30\"", Said);
        Assert.Matches("\"[0-9.]+ KB\"", Said);
        Assert.Equal(HorizontalAlignment.Right, Named<Grid>("ToolsGrid").HorizontalAlignment);
        // The setting is stored before the second Start so that the new editor reads it; its only
        // answer is empty, so no photo is loaded and the not-loaded message appears.
        System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["LeftHandSetting"] = true;
        Start("");
        Run("open /PhotoEditPage.xaml");
        Assert.Equal(HorizontalAlignment.Left, Named<Grid>("ToolsGrid").HorizontalAlignment);
        Assert.Contains("Photo was not loaded correctly", Said);
    }

    [Fact]
    public void PinchStaysWithinItsScaleAndDragWithinItsBounds()
    {
        Start("photo.jpg");
        var transform = (CompositeTransform)Named<Image>("LoadedImage").RenderTransform;
        // After pinches of 2 and then 1.5 the scale is 2. A drag of 10 moves TranslateX by exactly
        // 10, and then a drag of 500 and a pinch of 0.3 leave both values as they were.
        Run("pinch LoadedImage 2", "pinch LoadedImage 1.5");
        Assert.Equal(2, transform.ScaleX, 3);
        double x = transform.TranslateX;
        Run("drag LoadedImage 10 20");
        Assert.Equal(x + 10, transform.TranslateX, 3);
        Run("drag LoadedImage 500 0", "pinch LoadedImage 0.3");
        Assert.Equal((x + 10, 2.0), (transform.TranslateX, transform.ScaleX));
    }

    [Fact]
    public void TurningLaysThePanelsOut()
    {
        Start("photo.jpg");
        Run("turn landscaperight");
        // Landscape right widens the image area to 800, sets the contrast panel 72 in from the
        // left and keeps the tools on the right; portrait brings back width 480, with the tools at
        // the bottom and 182 up.
        Assert.Equal((800.0, 72.0, HorizontalAlignment.Right), (Named<Grid>("ImageGrid").Width, Named<Grid>("ContrastGrid").Margin.Left, Named<Grid>("ToolsGrid").HorizontalAlignment));
        Run("turn portrait");
        Assert.Equal((480.0, 182.0, VerticalAlignment.Bottom), (Named<Grid>("ImageGrid").Width, Named<Grid>("ToolsGrid").Margin.Bottom, Named<Grid>("ToolsGrid").VerticalAlignment));
    }

    [Fact]
    public void RotationReachesTheFullPhotoAndFourTurnsCancelOut()
    {
        Start("photo.jpg");
        WriteableBitmap before = TheApp.globalImage;
        // Four quarter turns make a full turn, so the full photo must match the original; one more
        // turn must equal a 90 degree rotation, and the preview becomes 30 wide.
        Run("tap rotate", "tap rotate", "tap rotate", "tap rotate", "tap apply");
        Assert.Equal(before.Pixels, TheApp.globalImage.Pixels);
        Run("tap rotate", "tap apply");
        Assert.Equal(before.Rotate(90).Pixels, TheApp.globalImage.Pixels);
        Assert.Equal(30, Shown("LoadedImage").PixelWidth);
    }

    [Fact]
    public void QueuedFiltersReachTheFullPhotoInOrderOncePerBatch()
    {
        Start("photo.jpg");
        WriteableBitmap before = TheApp.globalImage;
        // The second sepia is refused with the message, so the expected chain applies each queued
        // filter once, in tap order, to the full photo.
        Run("tap grayscale", "tap sepia", "tap blur", "tap emboss", "tap sepia");
        Assert.Contains("Please apply the filter to original photo first.", Said);
        Run("tap apply");
        WriteableBitmap expected = Filters.Emboss(Filters.Blur(Filters.Sepia(Filters.ToGrayscale(before))));
        Assert.Equal(expected.Pixels, TheApp.globalImage.Pixels);
        Run("tap sepia");
        // The whole output holds the message only once: after apply the queue is empty and sepia
        // may be queued again.
        Assert.Single(Said.Split("Please apply").Skip(1));
    }

    [Fact]
    public void SlidersPreviewFromTheUnchangedPreview()
    {
        Start("photo.jpg");
        int[] preview = (int[])TheApp.SmallerBitmap.Pixels.Clone();
        // Each slider move previews from the untouched SmallerBitmap, so moving to 50 and then 20
        // shows contrast 20 alone, not both moves.
        Run("tap contrast", "slide ContrastSuperSlider 50", "slide ContrastSuperSlider 20");
        Assert.Equal(preview, TheApp.SmallerBitmap.Pixels);
        Assert.Equal(Filters.ChangeContrast(TheApp.SmallerBitmap, 20).Pixels, Shown("LoadedImage").Pixels);
        // Switching to brightness hides the contrast panel, and the preview shows brightness -30
        // alone, without the earlier contrast.
        Run("tap brightness", "slide BrightnessSuperSlider -30");
        Assert.Equal(Visibility.Collapsed, Named<Grid>("ContrastGrid").Visibility);
        Assert.Equal(Filters.ChangeBrightness(TheApp.SmallerBitmap, -30).Pixels, Shown("LoadedImage").Pixels);
    }

    [Fact]
    public void ResizeBySliderOrByATypedSide()
    {
        Start("photo.jpg");
        // 25 percent of 40x30 is 10x7.5, which shows as 10x7.
        Run("tap resize", "slide ResizeSuperSlider 25", "show");
        Assert.Contains("\"10x7\"", Said);
        // A width of 20 gives a height of 15 at the photo's 40:30 ratio and sets the slider to 50
        // percent; a height that is not a number, or is 0, changes nothing.
        Run("type EnteredWidth 20", "type EnteredHeight abc", "type EnteredHeight 0");
        Assert.Equal(("20x15", 50.0), (Page.GetType().GetProperty("Dimensions").GetValue(Page), Named<Slider>("ResizeSuperSlider").Value));
        // A height of 6 gives a width of 6 x 40 / 30 = 8.
        Run("type EnteredHeight 6");
        Assert.Equal("8x6", Page.GetType().GetProperty("Dimensions").GetValue(Page));
        Run("tap apply");
        // Apply resizes the full photo, not only the preview.
        Assert.Equal((8, 6), (TheApp.Width, TheApp.Height));
    }

    [Fact]
    public void ApplyReplaysResizeRotationContrastBrightnessThenFilters()
    {
        Start("photo.jpg");
        WriteableBitmap before = TheApp.globalImage;
        Run("tap invert", "tap rotate", "tap brightness", "slide BrightnessSuperSlider 40", "tap contrast", "slide ContrastSuperSlider 30");
        Run("tap resize", "slide ResizeSuperSlider 50", "tap apply", "show");
        // The replay order is a bilinear resize to half, a quarter turn, contrast 30, brightness
        // 40 and then the queued invert. The turned half-size photo is 15x20, and every slider
        // returns to its start.
        WriteableBitmap expected = before.Resize(20, 15, WriteableBitmapExtensions.Interpolation.Bilinear).Rotate(90);
        expected = Filters.Invert(Filters.ChangeBrightness(Filters.ChangeContrast(expected, 30), 40));
        Assert.Equal(expected.Pixels, TheApp.globalImage.Pixels);
        Assert.Contains("\"15x20\"", Said);
        Assert.Equal((0.0, 0.0, 100.0), (Named<Slider>("ContrastSuperSlider").Value, Named<Slider>("BrightnessSuperSlider").Value, Named<Slider>("ResizeSuperSlider").Value));
    }

    [Fact]
    public void UndoStepsBackFromTheQueueThenFromTheLastApply()
    {
        Start("photo.jpg");
        WriteableBitmap before = TheApp.globalImage;
        int[] preview = (int[])TheApp.SmallerBitmap.Pixels.Clone();
        // Undo first removes the queued sharpen and leaves the untouched preview. After an apply
        // it restores the full photo once, and a second undo has nothing left and says so.
        Run("tap sharpen", "tap undo");
        Assert.Equal(preview, Shown("LoadedImage").Pixels);
        Run("tap invert", "tap apply", "tap undo");
        Assert.Equal(before.Pixels, TheApp.globalImage.Pixels);
        Assert.DoesNotContain("Unable to undo", Said);
        Run("tap undo");
        Assert.Contains("Unable to undo anymore.", Said);
    }

    [Fact]
    public void LoadAnotherPhotoAsksFirstWhenChangesAreUnsaved()
    {
        // The answers are photo.jpg at start, cancel for the first confirmation, ok for the
        // second, and then other.jpg for the picker.
        Start("photo.jpg", "cancel", "ok", "other.jpg");
        // The queued grayscale counts as an unsaved change, so load asks first, and cancel keeps
        // the 40-wide photo.
        Run("tap grayscale", "tap load");
        Assert.Contains("Are you sure you wish to load a new photo?", Said);
        Assert.Equal(40, TheApp.Width);
        Run("tap load");
        Assert.Equal((20, 10), (TheApp.Width, Shown("LoadedImage").PixelHeight));
    }

    [Fact]
    public void SaveWritesTheFullPhotoOrSaysItFailed()
    {
        Start("photo.jpg");
        // Cancelling the name prompt reports no failure and leaves the tools visible; an empty
        // name fails, and a real name saves.
        Run("tap save", "tap cancel");
        Assert.Equal((false, Visibility.Visible), (Said.Contains("Saving failed"), Named<Grid>("ToolsGrid").Visibility));
        Run("tap save", "");
        Assert.Contains("Saving failed. Try again.", Said);
        Assert.Equal(Visibility.Visible, Named<Grid>("ToolsGrid").Visibility);
        Run("tap save", "first");
        Assert.Contains("ToastPrompt: Photo saved!", Said);
        Assert.Equal(Visibility.Collapsed, Named<Grid>("ToolsGrid").Visibility);
        ExifLib.JpegInfo saved;
        // ExifLib reads the saved file to check that it holds the full 40x30 photo.
        using (var file = File.OpenRead(Path.Combine(Pictures, "first.jpg")))
            saved = ExifLib.ExifReader.ReadJpeg(file, "first.jpg");
        Assert.Equal((40, 30), (saved.Width, saved.Height));
    }

    [Fact]
    public void CropCutsTheFramedRegionAndCancelRestores()
    {
        Start("photo.jpg");
        // A frame command far outside the picture still leaves the size at 40x30, and the app bar
        // stays hidden while cropping.
        Run("tap crop", "frame 1000 1000");
        Assert.Equal((false, "40x30"), (Page.ApplicationBar.IsVisible, Page.GetType().GetProperty("Dimensions").GetValue(Page)));
        Run("tap cancel crop");
        // Cancelling brings back the app bar, hides the crop panel and sets the image height back
        // to 800.
        Assert.Equal((true, Visibility.Collapsed, 800.0), (Page.ApplicationBar.IsVisible, Named<Grid>("CropGrid").Visibility, Named<Image>("LoadedImage").Height));
        Run("tap invert", "tap crop", "frame 240 0", "tap move frame", "frame 500 0", "tap apply crop");
        WriteableBitmap full = TheApp.globalImage;
        Assert.Equal((20, 30), (full.PixelWidth, full.PixelHeight));
        // Inverting blue (0, 0, 255) gives (255, 255, 0), so high red and low blue at the centre
        // show that the right half was kept and that the invert queued before cropping reached it.
        Assert.True(full.GetPixel(10, 15).R > 200 && full.GetPixel(10, 15).B < 60, "the queued invert reaches the cropped blue half");
    }

    [Fact]
    public void ExifPageShowsTheLoadedPhotosFields()
    {
        Start("gps.jpg");
        Run("tap exif", "show");
        Assert.IsType<ExifPage>(Page);
        // Fields that the file lacks read Not available.
        Assert.Contains("\"Make: TestCam\"", Said);
        Assert.Contains("\"Description: Not available\"", Said);
        Assert.Contains("\"GPS latitude: -48.5\"", Said);
        Assert.Contains("\"GPS longitude: -2.25\"", Said);
    }

    [Fact]
    public void BackClosesThePromptThenAsksAboutUnsavedChanges()
    {
        // Back first closes the open save prompt without using an answer. With a queued sepia,
        // back asks and cancel stays on the editor; the next back's ok returns to MainPage.
        Start("photo.jpg", "cancel", "ok");
        Run("tap save", "back");
        Assert.Null(InputPrompt.Open);
        Assert.IsType<PhotoEditPage>(Page);
        Run("tap sepia", "back");
        Assert.IsType<PhotoEditPage>(Page);
        Run("back");
        Assert.IsType<MainPage>(Page);
    }

    [Fact]
    public void TheMenuHidesThePanelsAndBringsTheToolsBack()
    {
        Start("photo.jpg");
        Run("tap contrast", "menu open");
        Assert.Equal((Visibility.Collapsed, Visibility.Collapsed, Visibility.Visible), (Named<Grid>("ContrastGrid").Visibility, Named<Grid>("ToolsGrid").Visibility, Named<Grid>("InfoGrid").Visibility));
        Run("menu close");
        Assert.Equal(Visibility.Visible, Named<Grid>("ToolsGrid").Visibility);
    }

    /// <summary>
    /// PhotoView keeps its photo, size and dimensions in the PhotoManager bound to imageCanvas, and
    /// the tests below read them there.
    /// </summary>
    PhotoManager Manager { get { return (PhotoManager)Named<Grid>("imageCanvas").DataContext; } }

    [Fact]
    public void PhotoViewOpensFromTheLibraryCameraOrToken()
    {
        // After the startup answer, the empty answer leaves id=1 without a photo, and gps.jpg
        // answers the camera that id=2 opens.
        Start("photo.jpg", "", "gps.jpg", "photo.jpg");
        Run("open /PhotoView.xaml?id=1");
        Assert.Null(Named<Image>("photo").Source);
        Run("open /PhotoView.xaml?id=2", "show");
        Assert.Contains("CameraCaptureTask", Said);
        // The manager keeps the photo's own 16x12 size while the image shows it at 400x300.
        Assert.Equal((16, 12, 400, 300), (Manager.Width, Manager.Height, Shown("photo").PixelWidth, Shown("photo").PixelHeight));
        Assert.Contains("\"16x12\"", Said);
        Run("open /PhotoView.xaml?id=token");
        Assert.Equal(40, Manager.Width);
        // Opening id=1 again keeps the 40-wide photo loaded through the token.
        Run("open /PhotoView.xaml?id=1");
        Assert.Equal(40, Manager.Width);
    }

    [Fact]
    public void AppBarFiltersChangeThePhoto()
    {
        Start("photo.jpg", "photo.jpg");
        Run("open /PhotoView.xaml?id=1", "tap rotate", "tap grayscale");
        WriteableBitmap bitmap = Manager.GetBitmap();
        Assert.Equal(30, bitmap.PixelWidth);
        // Equal green and blue bytes in every pixel show that grayscale reached the whole rotated
        // photo; each further filter must then change the pixels.
        Assert.True(bitmap.Pixels.All(p => (p & 0xFF) == (p >> 8 & 0xFF)));
        foreach (string filter in new[] { "sharpen", "remove noise", "emboss", "blur" })
        {
            int[] earlier = Manager.GetBitmap().Pixels;
            Run("tap " + filter);
            Assert.NotEqual(earlier, Manager.GetBitmap().Pixels);
        }
    }

    [Fact]
    public void ApplyResizesCropsAndAdjustsByTheSlidersMoves()
    {
        Start("photo.jpg", "photo.jpg");
        Run("open /PhotoView.xaml?id=1", "slide Dimensions 50", "tap apply");
        // Dimensions at 50 halves 40x30 to 20x15.
        Assert.Equal((20, 15), (Manager.GetBitmap().PixelWidth, Manager.GetBitmap().PixelHeight));
        // The press, move and release frame a region; the crop keeps 10x15 pixels, half the width,
        // taken from the blue right half.
        Run("press photo 200 0", "move photo 300 100", "release photo 400 300", "tap apply");
        Assert.Equal((10, 15), (Manager.GetBitmap().PixelWidth, Manager.GetBitmap().PixelHeight));
        Assert.True(Manager.GetBitmap().GetPixel(5, 7).B > 200);
        WriteableBitmap before = Manager.GetBitmap().Clone();
        Run("slide Contrast 30", "tap apply", "slide Contrast 20", "tap apply");
        // Slider values are absolute, so moving Contrast from 30 to 20 applies 20 - 30 = -10 on
        // top of the first 30.
        Assert.Equal(Filters.ChangeContrast(Filters.ChangeContrast(before, 30), -10).Pixels, Manager.GetBitmap().Pixels);
    }

    [Fact]
    public void UndoGoesThreeStepsBackButNotAfterASave()
    {
        Start("photo.jpg", "photo.jpg");
        // Three of the four turns are undone, which leaves one quarter turn and a width of 30.
        Run("open /PhotoView.xaml?id=1", "tap rotate", "tap rotate", "tap rotate", "tap rotate", "tap undo", "tap undo", "tap undo");
        Assert.Equal(30, Manager.GetBitmap().PixelWidth);
        // After a save, undo no longer reaches back past the grayscale, so every pixel stays grey.
        Run("tap undo", "tap grayscale", "tap save", "saved", "tap undo");
        Assert.True(Manager.GetBitmap().Pixels.All(p => (p & 0xFF) == (p >> 8 & 0xFF)));
    }

    [Fact]
    public void CalculateGivesTheResizedPhotosSize()
    {
        Start("photo.jpg", "photo.jpg");
        Run("open /PhotoView.xaml?id=1", "slide Dimensions 50", "tap calculate size");
        var stream = new MemoryStream();
        // The expected size is the length of a quality-95 JPEG of the 20x15 photo, in KB with two
        // decimals.
        Manager.GetBitmap().SaveJpeg(stream, 20, 15, 0, 95);
        Assert.Equal(((stream.Length / 1024.0).ToString("F") + " KB", "20x15"), (Manager.Size, Manager.Dimension));
    }

    [Fact]
    public void SaveWritesThePhotoAndUpdatesTheTileOrAsksForAnotherName()
    {
        Start("photo.jpg", "photo.jpg");
        // A named save writes second.jpg, shows a toast and updates the back of the tile; an empty
        // name gives the error instead.
        Run("open /PhotoView.xaml?id=1", "tap save", "second");
        Assert.True(File.Exists(Path.Combine(Pictures, "second.jpg")));
        Assert.Contains("ToastPrompt: Photo saved!", Said);
        Assert.Contains("ShellTile: back of the tile shows \"Last photo\"", Said);
        Run("tap save", "");
        Assert.Contains("Error saving photo. Try again using a different name.", Said);
    }

    [Fact]
    public void ExifPageShowsEachFieldAndAMapPinForGps()
    {
        Start("photo.jpg", "photo.jpg", "gps.jpg");
        Run("open /PhotoView.xaml?id=1", "pivot 1");
        // photo.jpg has no make and no GPS, so the no-map text shows. After loading gps.jpg the
        // fields fill in and the map holds one child.
        Assert.Equal(("Not available", Visibility.Visible), (Named<TextBlock>("make").Text, Named<TextBlock>("nomap").Visibility));
        Run("pivot 0", "tap load", "pivot 1");
        var map = Named<Microsoft.Phone.Controls.Maps.Map>("mapa");
        Assert.Equal(("TestCam", "-48.5", "-2.25", Visibility.Visible, 1), (Named<TextBlock>("make").Text, Named<TextBlock>("gpslatitude").Text, Named<TextBlock>("gpslongitude").Text, map.Visibility, map.Children.Count));
    }

    [Fact]
    public void BackWithUnsavedChangesAsksFirst()
    {
        Start("photo.jpg", "photo.jpg", "cancel", "ok");
        // Rotation is an unsaved change: the first back asks and cancel stays on PhotoView, and
        // the second back's ok returns to the editor.
        Run("open /PhotoView.xaml?id=1", "tap rotate", "back");
        var view = Assert.IsType<PhotoView>(Page);
        Run("back");
        Assert.IsType<PhotoEditPage>(Page);
        foreach (Type events in new[] { typeof(CompositionTarget), typeof(Touch) })
        {
            // CompositionTarget and Touch each keep their handlers in a single non-public static
            // delegate field, and the page that was left must not be the target of any of them.
            var handlers = (Delegate)events.GetFields(BindingFlags.NonPublic | BindingFlags.Static).Single(f => typeof(Delegate).IsAssignableFrom(f.FieldType)).GetValue(null);
            Assert.DoesNotContain(view, (handlers == null ? new Delegate[0] : handlers.GetInvocationList()).Select(d => d.Target));
        }
    }

    [Fact]
    public void AppBarOnTheFirstPivotPageAndThePivotLockedWhileDragging()
    {
        Start("photo.jpg", "photo.jpg");
        Run("open /PhotoView.xaml?id=1", "pivot 1");
        Assert.False(Page.ApplicationBar.IsVisible);
        // The app bar shows only on the first pivot page. Holding the Brightness control locks the
        // pivot, and after the release it moves to page 1.
        Run("pivot 0", "press Brightness 5 5", "pivot 1");
        Assert.Contains("The pivot is locked.", Said);
        Run("release Brightness 5 5", "pivot 1");
        Assert.Equal(1, Named<Pivot>("locPivot").SelectedIndex);
    }
}
