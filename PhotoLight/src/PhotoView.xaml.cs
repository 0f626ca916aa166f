/*
 * Runs a photo editing page. An image comes from the library, the camera, or the App object, and
 * is wrapped in a PhotoManager. Edit handlers call into that manager and show its result in the
 * photo element. The size, contrast and brightness sliders and a crop rectangle drawn by dragging
 * are only previewed until Apply makes them real edits. Each edit bumps a change counter and
 * clears the saved flag, which Undo and the Back prompt read, and saving writes to the media
 * library under a name the user enters. A per-frame handler draws the crop rectangle, a touch
 * handler unlocks the pivot, and a background worker refreshes the app tile.
 */
using System;
using System.Linq;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using System.Windows.Media.Imaging;
using ExifLib;
using Coding4Fun.Phone.Controls;
using System.Device.Location;

namespace PhotoLight
{
    public partial class PhotoView : PhoneApplicationPage
    {
        /// <summary>
        /// Built anew by LoadImage for each loaded image; every edit handler checks it for null, so
        /// before the first load the edit commands do nothing.
        /// </summary>
        private PhotoManager pm;
        private string id = string.Empty;
        private ProgressIndicator bar = new ProgressIndicator();
        /// <summary>
        /// True after a load or a successful save, false after any applied edit; OnNavigatingFrom
        /// and Undo read it.
        /// </summary>
        private bool photosaved = true;
        private System.ComponentModel.BackgroundWorker tileSetter = new System.ComponentModel.BackgroundWorker();
        /// <summary>
        /// Contrast and brightness levels already applied to the image; Apply passes only the
        /// slider's distance from these, then moves them up to the slider value.
        /// </summary>
        private int oldContrast;
        private int oldBrigthness;
        private int contrDiff;
        private int brightDiff;
        private bool imageReturned = true;
        private WriteableBitmap source;
        private BitmapImage bitmapImage;
        private PhotoChooserTask photoChooser = new PhotoChooserTask();
        private CameraCaptureTask cameraCapture = new CameraCaptureTask();
        /// <summary>
        /// Edits counted since the last load; Undo steps back only while this is above zero.
        /// </summary>
        private int changesMade = 0;
        private double widthRatio = 1.0;
        private double heightRatio = 1.0;
        private JpegInfo info;
        private double originalImageWidth;
        private double originalImageHeight;
        /// <summary>
        /// p1 is where a crop drag began and p2 follows the finger, both in the photo element's
        /// coordinates.
        /// </summary>
        private Point p1, p2, p3;
        private bool cropping = false, moving = false;
        /// <summary>
        /// Kept so OnNavigatingFrom can remove the same delegate instance from the static
        /// Touch.FrameReported event, which an inline lambda alone would not allow.
        /// </summary>
        private TouchFrameEventHandler touchFrameReported;

        public PhotoView()
        {
            InitializeComponent();
            photoChooser.Completed += new EventHandler<PhotoResult>(PhotoChosenTask_Completed);
            cameraCapture.Completed += new EventHandler<PhotoResult>(CameraChooserTask_Completed);
            CompositionTarget.Rendering += new EventHandler(CompositionTarget_Rendering);
            // The sliders and the photo lock the pivot when a manipulation starts, so a drag on
            // them can't switch pivot pages. When the primary touch point lifts over any of these
            // four elements, the pivot is unlocked again. Any exception from the check is dropped
            // and the lock stays as it was.
            Touch.FrameReported += touchFrameReported = (s, e) =>
            {
                try
                {
                    if (e.GetPrimaryTouchPoint(Dimensions).Action == TouchAction.Up
                        || e.GetPrimaryTouchPoint(Brightness).Action == TouchAction.Up
                        || e.GetPrimaryTouchPoint(Contrast).Action == TouchAction.Up
                        || e.GetPrimaryTouchPoint(this.photo).Action == TouchAction.Up)
                    {
                        locPivot.IsLocked = false;
                    }
                }
                catch (Exception)
                {
                }
            };
            // Dispatcher.BeginInvoke only queues the tile update, so DoWork returns at once and
            // the worker reports idle before the tile file is written.
            tileSetter.DoWork += (s, e) => Dispatcher.BeginInvoke(() => tileSetter_DoWork(s, e));
        }

        //the worker's DoWork posts this to the UI thread, the one where the photo's bitmap can be
        //read. it updates the last seen photo tile.
        private void tileSetter_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The shell loads tile images from isolated storage only under /Shared/ShellContent;
            // CreateFile replaces the previous tile image each time.
            using (IsolatedStorageFile isStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream targetStream = isStore.CreateFile("/Shared/ShellContent/tile.png"))
                {
                    // Encodes the current bitmap at 173 by 173 pixels, with no orientation change,
                    // at quality 100.
                    pm.GetBitmap().SaveJpeg(targetStream, 173, 173, 0, 100);
                }
            }
            var tileData = new StandardTileData
            {
                BackBackgroundImage = new Uri("isostore:/Shared/ShellContent/tile.png", UriKind.Absolute),
                BackTitle = "Last photo"
            };
            // ActiveTiles always lists the application's primary tile first, so this gives the
            // app's own tile a back face with the new image and title.
            var tile = ShellTile.ActiveTiles.First();
            tile.Update(tileData);
        }
        
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // Runs every frame but moves the rectangle only while a drag is in progress. The
            // top-left corner takes the smaller coordinate on each axis, so a drag in any
            // direction works. For example, p1 (120, 80) and p2 (40, 200) give left 40, top 80,
            // width 80 and height 120.
            if (cropping)
            {
                double left;
                if (p1.X < p2.X)
                    left = p1.X;
                else left = p2.X;

                double top;
                if (p1.Y < p2.Y)
                    top = p1.Y;
                else top = p2.Y;

                rectGrid.SetValue(Canvas.LeftProperty, left);
                rectGrid.SetValue(Canvas.TopProperty, top);
                rect.SetValue(Canvas.LeftProperty, left);
                rect.SetValue(Canvas.TopProperty, top);
                rect.Width = (int)(Math.Abs(p2.X - p1.X));
                rect.Height = (int)(Math.Abs(p2.Y - p1.Y));
            }
        }

        //displays a library chooser in which the user can select a photo.
        private void ShowLibrary()
        {
            photoChooser.Show();
        }

        //the PhotoChosen handler, called after the user has selected a photo from the library
        //and proceeds to load it into the app for editing.
        private void PhotoChosenTask_Completed(object sender, PhotoResult e)
        {
            if (e.TaskResult == TaskResult.OK)
            {
                // The stream is rewound before the EXIF read and again before decoding, since each
                // read leaves it past the start.
                e.ChosenPhoto.Position = 0;
                info = ExifLib.ExifReader.ReadJpeg(e.ChosenPhoto, e.OriginalFileName);
                var width = info.Width;
                var height = info.Height;
                // The bitmap is sized from the EXIF width and height, and LoadJpeg then decodes
                // the stream into it.
                WriteableBitmap wb = new WriteableBitmap(width, height);
                e.ChosenPhoto.Position = 0;
                wb.LoadJpeg(e.ChosenPhoto);
                e.ChosenPhoto.Dispose();
                // A freshly loaded image has nothing to save or undo.
                photosaved = true;
                changesMade = 0;
                LoadImage(wb);
            }
            else if(e.TaskResult == TaskResult.Cancel || e.TaskResult == TaskResult.None)
            {
                // After a cancel, clearing id leaves the page showing whatever image it already
                // had.
                id = string.Empty;
                imageReturned = false;
            }
        }

        //displays the native camera task, so the user can take a photo, which is subsequently loaded for editing too.
        private void ShowCamera()
        {
            // A failure to open the camera is shown to the user rather than thrown.
            try
            {
                cameraCapture.Show();
            }
            catch
            {
                MessageBox.Show("Couldn't load the camera.");
            }
        }

        //if a photo was taken, the CameraCaptureTask is completed and the resulting image is loaded
        private void CameraChooserTask_Completed(object sender, PhotoResult e)
        {
            // Same steps as the library path: rewind, read EXIF, rewind, decode, reset the saved
            // flag and change count, then LoadImage.
            if (e.TaskResult == TaskResult.OK)
            {
                e.ChosenPhoto.Position = 0;
                info = ExifLib.ExifReader.ReadJpeg(e.ChosenPhoto, e.OriginalFileName);
                var width = info.Width;
                var height = info.Height;
                WriteableBitmap wb = new WriteableBitmap(width, height);
                e.ChosenPhoto.Position = 0;
                wb.LoadJpeg(e.ChosenPhoto);
                e.ChosenPhoto.Dispose();
                photosaved = true;
                changesMade = 0;
                LoadImage(wb);
            }
            else if (e.TaskResult == TaskResult.Cancel || e.TaskResult == TaskResult.None)
            {
                id = string.Empty;
                imageReturned = false;
            }
        }

        private void Dimensions_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider works in percent and the manager takes a fraction, so 75 becomes 0.75.
            // Only the fraction is passed on here; the bitmap is resized in Apply.
            if (pm != null)
            {
                pm.CalculateDimensions((float)(Dimensions.Value / 100.0));
            }
        }

        private void calculateButton_Tap(object sender, GestureEventArgs e)
        {
            if (pm != null)
            {
                pm.CalculateSize();
            }
        }

        //when the save button is tapped, an input prompt (PoP-up) is displayed for the user to enter a name for the photo to be saved.
        private void saveButton_Tap(object sender, GestureEventArgs e)
        {
            if (pm != null)
            {
                try
                {
                    // The entered name is handled in InputTask_Completed; a failure to build or
                    // show the prompt is ignored.
                    InputPrompt inputTask = new InputPrompt();
                    inputTask.Completed += InputTask_Completed;
                    inputTask.Title = "Photo name";
                    inputTask.Message = "Enter photo name: ";
                    inputTask.Show();
                }
                catch { }
            }
        }

        //Bar button event handlers

        private void Load_Click(object sender, EventArgs e)
        {
            try
            {
                // Any exception from showing the chooser is dropped here; OnNavigatedTo reaches
                // ShowLibrary without this guard.
                ShowLibrary();
            }
            catch
            {
            }
        }

        private void Rotate_Click(object sender, EventArgs e)
        {
            if (pm != null)
            {
                // Each toolbar edit shows the tray progress bar, runs the edit on the UI thread,
                // hides the bar again and marks the photo unsaved.
                bar.IsVisible = true;
                RotateImage();
                bar.IsVisible = false;
                photosaved = false;
            }
        }

        private void Grayscale_Click(object sender, EventArgs e)
        {
            if (pm != null)
            {
                bar.IsVisible = true;
                GrayscaleImage();
                bar.IsVisible = false;
                photosaved = false;
            }
        }

        private void Undo_Click(object sender, EventArgs e)
        {
            if (pm != null)
            {
                bar.IsVisible = true;
                Undo();
                bar.IsVisible = false;
            }
        }

        private void Slider_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // Locks the pivot for the length of the drag; the touch handler set up in the
            // constructor unlocks it on release.
            this.locPivot.IsLocked = true;
        }
        
        private void locPivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The application bar holds the edit commands and is shown only on the first pivot
                // page.
                if(this.locPivot.SelectedIndex == 0)
                {
                    this.ApplicationBar.IsVisible = true;
                }
                else
                {
                    this.ApplicationBar.IsVisible = false;
                }
            }
            catch { }
        }

        private void sharpenButton_Click(object sender, EventArgs e)
        {
            if (pm != null)
            {
                bar.IsVisible = true;
                Sharpen();
                bar.IsVisible = false;
                photosaved = false;
            }
        }

        private void noiseRemoveButton_Click(object sender, EventArgs e)
        {
            if (pm != null)
            {
                bar.IsVisible = true;
                Noise();
                bar.IsVisible = false;
                photosaved = false;
            }
        }

        private void applyButton_Tap(object sender, GestureEventArgs e)
        {
            if (pm != null)
            {
                // Apply sets photosaved to false only for the adjustments it actually performs.
                bar.IsVisible = true;
                Apply();
                bar.IsVisible = false;
            }
        }

        /// <summary>
        /// A null result means the prompt gave no text, so nothing is saved; nor is anything saved
        /// when the prompt was cancelled. The tile is refreshed
        /// only when no refresh is already running, because RunWorkerAsync throws on a busy worker.
        /// </summary>
        private void InputTask_Completed(object sender, PopUpEventArgs<string,PopUpResult> e)
        {
            if (e.Result != null && e.PopUpResult == PopUpResult.Ok)
            {
                try
                {
                    bar.IsVisible = true;
                    bar.Text = "Applying and saving. Please wait.";
                    // If SavePhoto throws, the toast, the tile refresh and the saved flag are all
                    // skipped, and the error message is shown instead.
                    SavePhoto(e.Result);
                    ToastPrompt toast = new ToastPrompt
                    {
                        Message = "Photo saved!",
                        MillisecondsUntilHidden = 2000
                    };
                    if (!tileSetter.IsBusy)
                    {
                        tileSetter.RunWorkerAsync();
                    }
                    toast.Show();
                    photosaved = true;
                }
                catch
                {
                    MessageBox.Show("Error saving photo. Try again using a different name.");
                }
                finally
                {
                    // The progress bar is cleared whether the save worked or not.
                    bar.IsVisible = false;
                    bar.Text = string.Empty;
                }
            }
        }

        private void embossButton_Click(object sender, EventArgs e)
        {
            if (pm != null)
            {
                bar.IsVisible = true;
                Emboss();
                bar.IsVisible = false;
                photosaved = false;
            }
        }

        private void blurButton_Click(object sender, EventArgs e)
        {
            if (pm != null)
            {
                bar.IsVisible = true;
                Blur();
                bar.IsVisible = false;
                photosaved = false;
            }
        }

        private void photo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!moving)
            {
                // A touch-down starts a new crop selection at the touch point. Because p2 equals
                // p1, the rectangle starts at zero size when it becomes visible.
                p1 = e.GetPosition(photo);
                p2 = p1;
                rectGrid.Visibility = Visibility.Visible;
                cropping = true;
            }
        }

        private void photo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!moving)
            {
                // Fixes the final corner. Clearing cropping stops the per-frame redraw, so the
                // rectangle stays where it was last drawn.
                p2 = e.GetPosition(photo);
                cropping = false;
            }
        }

        private void photo_MouseMove(object sender, MouseEventArgs e)
        {
            if (!moving)
            {
                // Only p2 is updated; the rectangle is redrawn in CompositionTarget_Rendering.
                p2 = e.GetPosition(photo);
            }
        }

        private void photo_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            this.locPivot.IsLocked = true;
        }

        private void photo_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // CheckRotation queues its work on the dispatcher, so both calls run after this
            // handler returns.
            CheckRotation();
            CheckRotation();
        }

        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Only a Back navigation with unsaved edits asks for confirmation; other navigation
            // modes pass without a prompt.
            if (!photosaved && e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                MessageBoxResult r = MessageBox.Show("You haven't saved the changes. Are you sure you wish to exit?", "Unsaved changes", MessageBoxButton.OKCancel);
                if (r == MessageBoxResult.OK)
                {
                    base.OnNavigatingFrom(e);
                }
                else
                {
                    // Cancelling keeps the user on the page with the edits intact.
                    e.Cancel = true;
                }
            }
            // Leaving by Back ends the page, so it lets go of the static events that would keep it
            // alive and running.
            if (!e.Cancel && e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                // A new delegate wrapping the same method on this instance compares equal, so this
                // removes the handler added in the constructor.
                CompositionTarget.Rendering -= new EventHandler(CompositionTarget_Rendering);
                Touch.FrameReported -= touchFrameReported;
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The id in the query string picks the source: 1 opens the library chooser, 2 the
            // camera, and token loads the image and EXIF data held in the App object.
            if (NavigationContext.QueryString.ContainsKey("id"))
            {
                id = NavigationContext.QueryString["id"];
            }
            // Both the query string and id are cleared, so a later arrival at this page, such as
            // the return from a chooser, doesn't open a chooser again.
            NavigationContext.QueryString.Clear();
            if (id != string.Empty)
            {
                if (id == "1")
                {
                    ShowLibrary();
                }
                else if (id == "2")
                {
                    ShowCamera();
                }
                else if (id == "token")
                {
                    App app = (App)Application.Current;
                    if (app.globalImage != null)
                    {
                        info = app.globalInfo;
                        LoadImage(app.globalImage);
                    }
                }
            }
            //progress bar setup
            bar = new ProgressIndicator();
            // A new indicator is made and attached to the system tray on every arrival, and the
            // edit handlers use whichever one the field holds.
            bar.IsVisible = false;
            bar.IsIndeterminate = true;
            SystemTray.SetIsVisible(this, true);
            SystemTray.SetProgressIndicator(this, bar);
            id = string.Empty;
        }

        //apply changes made by (re)calling the PhotoManager methods
        private void Apply()
        {
            WriteableBitmap wbm = null;
            // Adjustments become real edits in a fixed order: resize, crop, contrast, then
            // brightness, each replacing the shown source. Resize runs only when the slider is
            // below 100, and the slider is reset to 100 afterwards.
            if (Dimensions.Value < 100)
            {
                wbm = pm.ApplyResize();
                Dimensions.Value = 100;
                photo.Source = wbm;
                photosaved = false;
            }

            // A crop exists only when the rectangle has a positive size. It is zeroed afterwards
            // so the same selection isn't applied twice.
            if (rect.Width>0 && rect.Height>0)
            {
                wbm = ApplyCrop();
                rect.Height = 0;
                rect.Width = 0;
                cropping = false;
                photo.Source = wbm;
                photosaved = false;
            }

            // Only the distance from the last applied level is passed. A slider at 30 with a
            // baseline of 10 applies 20 and moves the baseline to 30, so a second Apply adds
            // nothing.
            contrDiff = (int)Contrast.Value - oldContrast;
            if (contrDiff!=0)
            {
                ChangeContrast(contrDiff);
                oldContrast = (int)Contrast.Value;
                photosaved = false;
            }

            brightDiff = (int)Brightness.Value - oldBrigthness;
            if (brightDiff!=0)
            {
                ChangeBrightness(brightDiff);
                oldBrigthness = (int)Brightness.Value;
                photosaved = false;
            }
            // The counter goes up once per Apply, on top of any counts from the contrast and
            // brightness steps. The size figures are then recalculated at the reset slider value.
            changesMade++;
            pm.CalculateDimensions((float)(Dimensions.Value / 100.0));
            pm.CalculateSize();
        }

        private void LoadImage(WriteableBitmap img)
        {
            pm = null;
            pm = new PhotoManager(img);
            this.photo.Source = pm._bitmap;
            this.rectGrid.Visibility = Visibility.Collapsed;
            rect.Height = 0;
            rect.Width = 0;
            // All slider positions and applied baselines go back to neutral, so the first Apply on
            // the new image measures from zero.
            Dimensions.Value = 100;
            Contrast.Value = 0;
            Brightness.Value = 0;
            contrDiff = 0;
            brightDiff = 0;
            oldContrast = 0;
            oldBrigthness = 0;
            this.imageCanvas.DataContext = pm;
            // Needs info to be set already, and every caller assigns it first. The file size is
            // passed in whole kilobytes by integer division, so 250000 bytes gives 244.
            pm.CalculateSize(info.FileSize / 1024);
            SetExif();
            // Each load also refreshes the tile with the new image.
            if(!tileSetter.IsBusy)
            {
                tileSetter.RunWorkerAsync();
            } 
        }

        //shows the exif data, if there is any, shows the map view if GPS-related data is on it.
        private void SetExif()
        {
            // Coordinates are stored as degrees, minutes and seconds; 40, 30, 36 gives 40 + 0.5 +
            // 0.01 = 40.51.
            double latitude = info.GpsLatitude[0] + (info.GpsLatitude[1] / 60) + (info.GpsLatitude[2] / 3600);
            double longitude = info.GpsLongitude[0] + (info.GpsLongitude[1] / 60) + (info.GpsLongitude[2] / 3600);
            // South and west of the equator and the meridian count as negative.
            if (info.GpsLatitudeRef == ExifGpsLatitudeRef.South)
                latitude = -latitude;
            if (info.GpsLongitudeRef == ExifGpsLongitudeRef.West)
                longitude = -longitude;
            // Every field in bla first reads Not available, and only values present below
            // overwrite it, so nothing carries over from the previous photo.
            foreach (var b in bla.Children)
            {
                TextBlock tb = b as TextBlock;
                tb.Text = "Not available";
            }
            if (info.DateTime != null)
            {
                datetime.Text = info.DateTime;
            }
            if (info.Description != null)
            {
                description.Text = info.Description;
            }
            // Numeric tags count as missing when they are zero.
            if (info.ExposureTime.ToString() != null && info.ExposureTime != 0)
            {
                exposure.Text = info.ExposureTime.ToString();
            }
            if (info.FileSize.ToString() != null && info.FileSize != 0)
            {
                filesize.Text = (info.FileSize/1024).ToString() + " KB";
            }
            if (info.Flash.ToString() != null && info.Flash != 0)
            {
                flash.Text = info.Flash.ToString();
            }
            if (info.FNumber.ToString() != null && info.FNumber != 0)
            {
                fnumber.Text = info.FNumber.ToString();
            }
            if (latitude.ToString() != null && latitude != 0)
            {
                gpslatitude.Text = latitude.ToString();
            }
            if (longitude.ToString() != null && longitude != 0)
            {
                gpslongitude.Text = longitude.ToString();
            }
            if (info.Height.ToString() != null && info.Height != 0)
            {
                height.Text = info.Height.ToString();
            }
            if (info.Make != null)
            {
                make.Text = info.Make;
            }
            if (info.Software != null)
            {
                software.Text = info.Software;
            }
            if (info.UserComment != null)
            {
                usercomment.Text = info.UserComment;
            }
            if (info.Width.ToString() != null && info.Width != 0)
            {
                width.Text = info.Width.ToString();
            }
            if (info.XResolution.ToString() != null && info.XResolution != 0)
            {
                xresolution.Text = info.XResolution.ToString();
            }
            if (info.YResolution.ToString() != null && info.YResolution != 0)
            {
                yresolution.Text = info.YResolution.ToString();
            }
            // A position of exactly zero on both axes counts as no GPS data. The placeholder is
            // shown, and the scroll area takes the room the map would use.
            if (latitude == 0 && longitude == 0)
            {
                this.nomap.Visibility = Visibility.Visible;
                this.mapa.Visibility = Visibility.Collapsed;
                this.scr.Height = 540;
            }
            else
            {
                this.scr.Height = 340;
                this.mapa.Visibility = Visibility.Visible;
                this.nomap.Visibility = Visibility.Collapsed;
                // Old pins are removed before the map is centred at zoom level 12 and a single pin
                // is placed at the centre.
                mapa.Children.Clear();
                mapa.SetView(new GeoCoordinate(latitude, longitude), 12.0);
                Pushpin pp = new Pushpin();
                pp.Location = mapa.Center;
                mapa.Children.Add(pp);
            }
        }

        //used to determine current orientation so that the user can take photos to edit
        //while in landscape mode and still have the edit screen properly scaled.
        private void CheckRotation()
        {
            // The sizing runs later on the dispatcher, so it happens after the new source has had
            // a chance to change the photo's actual size.
            gridCanvas.Dispatcher.BeginInvoke(() =>
            {
                if (photo != null)
                {
                    var bitmap = photo.Source as BitmapSource;
                    if(bitmap != null)
                    {
                        // Landscape images, and portrait images at least 400 pixels wide, are
                        // drawn 400 wide; narrower portrait images keep their current actual
                        // width. The canvas height then follows the photo's rendered height.
                        if (bitmap.PixelWidth > bitmap.PixelHeight)
                        {
                            photo.Width = 400;
                            MainCanvas.Width = 400;
                        }
                        else if(bitmap.PixelWidth < 400)
                        {
                            photo.Width = photo.ActualWidth;
                            MainCanvas.Width = photo.ActualWidth;
                        }
                        else
                        {
                            photo.Width = 400;
                            MainCanvas.Width = 400;
                        }
                        MainCanvas.Height = photo.ActualHeight;
                        // Any crop selection is dropped, since its coordinates belong to the old
                        // layout.
                        rect.Width = rect.Height = 0;
                        rectGrid.Visibility = Visibility.Collapsed;
                        gridCanvas.Dispatcher.BeginInvoke(() =>
                        {
                            gridCanvas.UpdateLayout();
                        });
                        MainCanvas.Dispatcher.BeginInvoke(() =>
                        {
                            MainCanvas.UpdateLayout();
                        });
                        photo.Dispatcher.BeginInvoke(() =>
                        {
                            photo.UpdateLayout();
                        });
                    }
                }
            });
        }

        //performs the actual cropping on the PhotoManager object
        private WriteableBitmap ApplyCrop()
        {
            // The selection is in screen units over the displayed photo, so it is scaled by bitmap
            // size over displayed size. For example, a 1600-pixel-wide bitmap shown 400 wide gives
            // a ratio of 4, turning a left edge of 50 and a width of 100 into 200 and 400 pixels.
            originalImageHeight = pm.GetBitmap().PixelHeight;
            originalImageWidth = pm.GetBitmap().PixelWidth;
            widthRatio = originalImageWidth / photo.ActualWidth;
            heightRatio = originalImageHeight / photo.ActualHeight;
            double xLeft = (double)rect.GetValue(Canvas.LeftProperty);
            double yLeft = (double)rect.GetValue(Canvas.TopProperty);
            var realX = (int)(xLeft * widthRatio);
            var realY = (int)(yLeft * heightRatio);
            return pm.ApplyCrop(realX, realY, (int)(rect.Width * widthRatio), (int)(rect.Height * heightRatio));
        }

        private void SavePhoto(string name)
        {
            using (Microsoft.Xna.Framework.Media.MediaLibrary lib = new Microsoft.Xna.Framework.Media.MediaLibrary())
            {
                // Writes the manager's image buffer into the phone's picture library under the
                // given name; any exception reaches InputTask_Completed.
                lib.SavePicture(name, pm.GetImageBuffer());
            }
        }

        private void RotateImage()
        {
            if (pm != null)
            {
                // Each effect method replaces the shown source with the manager's result and
                // counts one change.
                photo.Source = pm.ApplyRotate();
                changesMade++;
                pm.CalculateDimensions();
            }
        }

        private void GrayscaleImage()
        {
            if (pm != null)
            {
                photo.Source = pm.ConvertToGrayscale();
                changesMade++;
            }
        }

        private void Undo()
        {
            try
            {
                // Steps back only when changes are counted and unsaved. It then resets the sliders
                // and baselines to neutral, so the next Apply starts from the restored image. With
                // nothing counted, the photo is marked saved.
                if (changesMade > 0 && photosaved == false)
                {
                    photo.Source = pm.GetLastBitmap();
                    changesMade--;
                    Dimensions.Value = 100;
                    Contrast.Value = 0;
                    if (oldContrast != 0)
                    {
                        oldContrast = 0;
                    }
                    if (oldBrigthness != 0)
                    {
                        oldBrigthness = 0;
                    }
                    Brightness.Value = 0;
                }
                else if(changesMade == 0)
                {
                    photosaved = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// diff is the signed change from the last applied contrast, as worked out in Apply.
        /// </summary>
        private void ChangeContrast(int diff)
        {
            if (pm != null)
            {
                photo.Source = pm.ApplyContrast(diff);
                changesMade++;
            }
        }

        /// <summary>
        /// diff is the signed change from the last applied brightness, as worked out in Apply.
        /// </summary>
        private void ChangeBrightness(int diff)
        {           
            if (pm != null)
            {
                photo.Source = pm.ApplyBrigthness(diff);
                changesMade++;
            }
        }

        private void Sharpen()
        {
            if (pm != null)
            {
                photo.Source = pm.ApplySharpen();
                changesMade++;
                pm.CalculateDimensions();
            }
        }

        private void Noise()
        {
            if (pm != null)
            {
                photo.Source = pm.ApplyNoise();
                changesMade++;
                pm.CalculateDimensions();
            }
        }

        private void Emboss()
        {
            if (pm != null)
            {
                photo.Source = pm.ApplyEmboss();
                changesMade++;
                pm.CalculateDimensions();
            }
        }

        private void Blur()
        {
            if (pm != null)
            {
                photo.Source = pm.ApplyGaussianBlur();
                changesMade++;
                pm.CalculateDimensions();
            }
        }
    }
}
