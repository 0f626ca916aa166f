/*
 * Edits a photo in two layers. A reduced preview held by the App object changes at once, while the
 * matching full-size work waits until Apply or crop. Filter buttons filter the preview, keep a
 * one-step backup and queue the filter in listOfFilters; rotation, contrast, brightness and resize
 * are kept as pending values. Apply and ApplyCrop start a BackgroundWorker whose DoWork posts each
 * pending step back to the dispatcher against _app.LoadedPhoto, and the completion handler then
 * re-reads size and dimensions from _app. Pinch and drag share TotalImageScale and ImagePosition,
 * and DragDelta is detached and re-attached as panels open and close. While isApplying is true,
 * every tool button except load does nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Coding4Fun.Phone.Controls;
using System.Windows.Threading;
using ExifLib;
using Microsoft.Phone.Tasks;

namespace PhotoLight
{
    public partial class PhotoEditPage : PhoneApplicationPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared application object holding the preview (SmallerBitmap), the full-size photo
        /// (LoadedPhoto) and the size and dimension values this page shows; nearly every edit here
        /// reads or replaces those members.
        /// </summary>
        private App _app;
        /// <summary>
        /// Placeholder values shown until a photo's values are copied in from _app; where the page
        /// builds Dimensions itself it uses width + "x" + height.
        /// </summary>
        private string dimensions = "0x0";
        private string size = "0 KB";
        private DispatcherTimer timer;
        /// <summary>
        /// Copy of the preview taken just before the latest filter, for a single undo step. Undo,
        /// Apply, crop, a successful save and LoadImage all set it to null, so at most one step can
        /// be undone from it.
        /// </summary>
        private WriteableBitmap backupBitmap;
        /// <summary>
        /// Guard flag for Apply, crop and undo; set through IsApplying so that bound UI sees the
        /// change.
        /// </summary>
        private bool isApplying;
        private int height;
        private int width;
        /// <summary>
        /// Zoom limits for TotalImageScale. Both bounds are exclusive in UpdateImage, so the scale
        /// never reaches exactly 2.5 or 0.8.
        /// </summary>
        private double maxScale = 2.5;
        private double minScale = 0.8;
        /// <summary>
        /// Rotation still owed to the full photo, in steps of 90, while the preview is already
        /// turned. It wraps to 0 after four taps, and Apply and ApplyCrop reset it after rotating
        /// LoadedPhoto.
        /// </summary>
        private int rotatedDegree;
        /// <summary>
        /// Code of the filter behind backupBitmap, 1 to 7, or 0 when there is no step to undo. Undo
        /// only tests whether it is above 0.
        /// </summary>
        private byte lastEdited;
        /// <summary>
        /// Pending slider values kept for Apply; 0 means no change, and Apply then skips that step.
        /// </summary>
        private double ContrastVal;
        private double BrightnessVal;
        /// <summary>
        /// rotatedDegree as it stood when the latest filter was applied, so undo can bring the
        /// pending rotation back in line with the restored preview.
        /// </summary>
        private int oldrotation;
        private AppSettings appSettings;
        private int[] stateView = new int[10];
        private System.ComponentModel.BackgroundWorker backgroundWorker;
        /// <summary>
        /// Crop frame mode: true drags the frame, false resizes it. It starts false.
        /// </summary>
        private bool isMove;
        /// <summary>
        /// Set by rotation, slider moves, filters and crop. Together with listOfFilters and crop
        /// mode, it decides whether back and load ask for confirmation.
        /// </summary>
        private bool unsaved;
        /// <summary>
        /// Resize factor, slider percent / 100. Any value other than 1 makes Apply resize the full
        /// photo to ImageWidth x ImageHeight.
        /// </summary>
        private float ratio = 1;
        /// <summary>
        /// Holds the crop frame and the optional guide cells; SetPicture rebuilds it, and move mode
        /// shifts it as a whole.
        /// </summary>
        private Grid innerGrid = new Grid();
        private Rectangle rect;
        /// <summary>
        /// Accumulated move of the crop frame in pixels, clamped in rect_ManipulationDelta and
        /// reset by SetPicture.
        /// </summary>
        private int trX;
        private int trY;
        /// <summary>
        /// Current zoom and pan written into LoadedImage's CompositeTransform; pinch and drag both
        /// update them, so each gesture continues from the last state.
        /// </summary>
        private double TotalImageScale = 1;
        private Point ImagePosition = new Point(0, 0);
        /// <summary>
        /// Latest name prompt, kept so the back key can close it while it is open.
        /// </summary>
        private InputPrompt prompt;
        /// <summary>
        /// A single chooser for the page's lifetime; its Completed handler is attached once, in the
        /// constructor.
        /// </summary>
        private PhotoChooserTask photoChooserTask = new PhotoChooserTask();

        /// <summary>
        /// Bindable properties: each setter raises PropertyChanged through Notify, and the
        /// constructor makes this page the DataContext of LayoutRoot.
        /// </summary>
        public bool IsApplying
        {
            get { return isApplying; }
            set { isApplying = value; Notify("IsApplying"); }
        }

        public int ImageHeight
        {
            get { return height; }
            set { height = value; Notify("ImageHeight"); }
        }

        public int ImageWidth
        {
            get { return width; }
            set { width = value; Notify("ImageWidth"); }
        }

        public string Dimensions
        {
            get { return dimensions; }
            set { dimensions = value; Notify("Dimensions"); }
        }

        public string Size
        {
            get { return size; }
            set { size = value; Notify("Size"); }
        }

        /// <summary>
        /// Finger positions from the previous pinch event and the DistanceRatio last seen;
        /// OnPinchDelta turns them into changes per event.
        /// </summary>
        private Point _oldFinger1, _oldFinger2;
        private double _oldScaleFactor;

        public PhotoEditPage()
        {
            InitializeComponent();
            
            rotatedDegree = 0;
            _app = Application.Current as App;
            appSettings = new AppSettings();
            listOfFilters = new List<FiltersEnum>();
            photoChooserTask.Completed += new EventHandler<PhotoResult>(photoChooserTask_Completed);
            // The tool panel side follows the left-hand preference until a landscape orientation
            // overrides it.
            if(appSettings.LeftHandSetting)
                ToolsGrid.HorizontalAlignment = HorizontalAlignment.Left;
            else
                ToolsGrid.HorizontalAlignment = HorizontalAlignment.Right;
            LayoutRoot.DataContext = this;
            // Without a preview, every tool button guarded by the SmallerBitmap null check does
            // nothing, and only loading a new photo still works.
            if (_app.SmallerBitmap != null)
            {
                LoadedImage.Source = _app.SmallerBitmap;
                Size = _app.Size;
                Dimensions = _app.Dimensions;
                ImageHeight = _app.Height;
                ImageWidth = _app.Width;
            }
            else
            {
                MessageBox.Show("Photo was not loaded correctly. Please go back and try again.");
            }
            if (ReviewBugger.IsTimeForReview())
            {
                ReviewBugger.PromptUser();
            }
        }

        /// <summary>
        /// The back key first closes an open name prompt and stays on the page. Otherwise, with
        /// queued filters, the unsaved flag or crop mode showing, it asks for confirmation;
        /// choosing Cancel sets e.Cancel before the base call, so the page stays.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            if (prompt != null && prompt.IsOpen == true)
            {
                prompt.Hide();
                e.Cancel = true;
            }
            else if (listOfFilters.Count > 0 || unsaved == true || CropGrid.Visibility == Visibility.Visible)
            {
                var confirmResult = MessageBox.Show(
                        "You haven't saved the applied changes. Are you sure you wish to exit?",
                        "Unsaved changes",
                        MessageBoxButton.OKCancel);

                if (confirmResult == MessageBoxResult.Cancel)
                {
                    //cancel the event
                    e.Cancel = true;
                }
            }

            base.OnBackKeyPress(e);

        }

        /// <summary>
        /// Runs on every navigation away, including the move to the EXIF page, and has _app delete
        /// its backup photo.
        /// </summary>
        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            _app.DeleteBackupPhoto();
            base.OnNavigatingFrom(e);
        }

        /// <summary>
        /// Records both touch points relative to LoadedImage and resets the last ratio to 1,
        /// because DistanceRatio is measured from the start of each pinch.
        /// </summary>
        void OnPinchStarted(object s, PinchStartedGestureEventArgs e)
        {
            _oldFinger1 = e.GetPosition(LoadedImage, 0);
            _oldFinger2 = e.GetPosition(LoadedImage, 1);
            _oldScaleFactor = 1;

        }

        /// <summary>
        /// DistanceRatio is cumulative, so dividing by the previous ratio gives this event's own
        /// factor: ratios 1.2 then 1.5 give factors 1.2 and 1.25, whose product is 1.5. The pan
        /// delta moves the image so the points under the fingers stay under them.
        /// </summary>
        void OnPinchDelta(object s, PinchGestureEventArgs e)
        {
            double _scaleFactor = e.DistanceRatio / _oldScaleFactor;
            Point _currentFinger1 = e.GetPosition(LoadedImage, 0);
            Point _currentFinger2 = e.GetPosition(LoadedImage, 1);
            Point _translationDelta = GetTranslationDelta(_currentFinger1, _currentFinger2, _oldFinger1, _oldFinger2, ImagePosition, _scaleFactor);

            _oldFinger1 = _currentFinger1;
            _oldFinger2 = _currentFinger2;
            _oldScaleFactor = e.DistanceRatio;
            UpdateImage(_scaleFactor, _translationDelta);
        }

        /// <summary>
        /// Applies a zoom step only when the new total scale stays strictly between minScale and
        /// maxScale; a rejected step changes neither zoom nor pan. For example, 2.4 x 1.1 = 2.64 is
        /// dropped. An accepted scale still applies when its pan falls outside the bounds below.
        /// </summary>
        private void UpdateImage(double scaleFactor, Point delta)
        {
            double ImageScale = TotalImageScale * scaleFactor;
            CompositeTransform transform = (CompositeTransform)LoadedImage.RenderTransform;
            if ((ImageScale < maxScale) && (ImageScale > minScale))
            {
                TotalImageScale *= scaleFactor;
                transform.ScaleX = TotalImageScale;
                transform.ScaleY = TotalImageScale;
                // Pinch pan bounds: X must stay between minus two thirds of the scaled width and
                // 200, and Y between minus one third of the scaled height and 300. For a 480 px
                // wide image at scale 1.5, X must stay above -480.
                if ((ImagePosition.X + delta.X > -(LoadedImage.Width * 2 * TotalImageScale) / 3)
                    && (ImagePosition.X + delta.X < (200))
                    && ((ImagePosition.Y + delta.Y > -(LoadedImage.Height * TotalImageScale) / 3))
                    && ((ImagePosition.Y + delta.Y < (300))))
                {
                    ImagePosition = new Point((ImagePosition.X + delta.X), (ImagePosition.Y + delta.Y));
                    transform.TranslateX = ImagePosition.X;
                    transform.TranslateY = ImagePosition.Y;
                }
            }
        }

        /// <summary>
        /// Zoom that recentres the image at (0,0) whenever the scale is accepted. Crop_Click sets
        /// TotalImageScale to 1 and passes 1, so 1 x 1 = 1 passes the range test and clears both
        /// zoom and pan.
        /// </summary>
        private void UpdateImage(double scaleFactor)
        {
            double ImageScale = TotalImageScale * scaleFactor;
            CompositeTransform transform = (CompositeTransform)LoadedImage.RenderTransform;
            if ((ImageScale < maxScale) && (ImageScale > minScale))
            {
                TotalImageScale *= scaleFactor;
                transform.ScaleX = TotalImageScale;
                transform.ScaleY = TotalImageScale;
                ImagePosition = new Point(0, 0);
                transform.TranslateX = ImagePosition.X;
                transform.TranslateY = ImagePosition.Y;
            }
        }

        /// <summary>
        /// For each finger, scales the offset from its old position to the image origin by
        /// scaleFactor and re-anchors it at the finger's new position. It averages the two results
        /// and returns them as a change from currentPosition. With a finger resting at (100,100),
        /// origin (0,0) and factor 2, that finger alone gives (-100,-100).
        /// </summary>
        Point GetTranslationDelta(Point currentFinger1, Point currentFinger2,
                Point oldFinger1, Point oldFinger2,
                Point currentPosition, double scaleFactor)
        {
            Point newPos1 = new Point(currentFinger1.X + (currentPosition.X - oldFinger1.X) * scaleFactor,
                                      currentFinger1.Y + (currentPosition.Y - oldFinger1.Y) * scaleFactor);
            Point newPos2 = new Point(currentFinger2.X + (currentPosition.X - oldFinger2.X) * scaleFactor,
                                      currentFinger2.Y + (currentPosition.Y - oldFinger2.Y) * scaleFactor);

            Point newPos = new Point((newPos1.X + newPos2.X) / 2, (newPos1.Y + newPos2.Y) / 2);

            return new Point(newPos.X - currentPosition.X, newPos.Y - currentPosition.Y);
        }

        /// <summary>
        /// Lays the page out for the new orientation. Landscape makes the image area 800x480 and
        /// puts the tools at the top, on the side of the turn; portrait makes it 480x800 with the
        /// tools at the bottom, on the left-hand preference's side. While the crop frame is shown,
        /// the image area keeps the size SetPicture gave it.
        /// </summary>
        private void PhoneApplicationPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            SupportedOrientations = SupportedPageOrientation.Portrait | SupportedPageOrientation.Landscape;
            if (e.Orientation == PageOrientation.LandscapeLeft)
            {
                if (CropGrid.Visibility == Visibility.Collapsed)
                {
                    ImageGrid.Width = 800;
                    ImageGrid.Height = 480;
                }
                ToolsGrid.Margin = new Thickness(0, 0, 0, 0);

                ContrastGrid.Margin = new Thickness(72, 0, 72, 0);
                BrightnessGrid.Margin = new Thickness(72, 0, 72, 0);
                ResizeGrid.Margin = new Thickness(72, 0, 72, 0);
                InfoGrid.Margin = new Thickness(72, 0, 72, 0);
                ToolsGrid.VerticalAlignment = VerticalAlignment.Top;
                ToolsGrid.HorizontalAlignment = HorizontalAlignment.Left;

            }
            else if (e.Orientation == PageOrientation.LandscapeRight)
            {
                if (CropGrid.Visibility == Visibility.Collapsed)
                {
                    ImageGrid.Width = 800;
                    ImageGrid.Height = 480;
                }
                ToolsGrid.Margin = new Thickness(0, 0, 0, 0);

                ContrastGrid.Margin = new Thickness(72, 0, 72, 0);
                BrightnessGrid.Margin = new Thickness(72, 0, 72, 0);
                ResizeGrid.Margin = new Thickness(72, 0, 72, 0);
                InfoGrid.Margin = new Thickness(72, 0, 72, 0);
                ToolsGrid.VerticalAlignment = VerticalAlignment.Top;
                ToolsGrid.HorizontalAlignment = HorizontalAlignment.Right;
            }
            else if (e.Orientation == PageOrientation.Portrait || e.Orientation == PageOrientation.PortraitUp)
            {
                if (CropGrid.Visibility == Visibility.Collapsed)
                {
                    ImageGrid.Width = 480;
                    ImageGrid.Height = 800;
                }
                InfoGrid.Margin = new Thickness(0, 0, 0, 0);
                ToolsGrid.Margin = new Thickness(0, 0, 0, 182);
                ContrastGrid.Margin = new Thickness(0, 0, 0, 72);
                BrightnessGrid.Margin = new Thickness(0, 0, 0, 72);
                ResizeGrid.Margin = new Thickness(0, 0, 0, 72);
                ToolsGrid.VerticalAlignment = VerticalAlignment.Bottom;

                if (appSettings.LeftHandSetting == true)
                {
                    ToolsGrid.HorizontalAlignment = HorizontalAlignment.Left;
                }
                else
                {
                    ToolsGrid.HorizontalAlignment = HorizontalAlignment.Right;
                }
            }
            else
            {
                // Any other reported orientation restricts the page to portrait only.
                SupportedOrientations = SupportedPageOrientation.Portrait;
            }

        }

        /// <summary>
        /// Pans by the drag's change only if the result stays inside the bounds. Here the Y limit
        /// is minus two thirds of the scaled height, while the pinch path uses one third.
        /// </summary>
        private void DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            CompositeTransform transform = (CompositeTransform)LoadedImage.RenderTransform;
            if ((ImagePosition.X + e.HorizontalChange > -(LoadedImage.Width * 2 * TotalImageScale) / 3)
            && (ImagePosition.X + e.HorizontalChange < (200))
            && ((ImagePosition.Y + e.VerticalChange > -(LoadedImage.Height * TotalImageScale * 2) / 3))
            && ((ImagePosition.Y + e.VerticalChange < (300))))
            {
                ImagePosition = new Point((ImagePosition.X + e.HorizontalChange), (ImagePosition.Y + e.VerticalChange));
                transform.TranslateX = ImagePosition.X;
                transform.TranslateY = ImagePosition.Y;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property; with no subscriber it does nothing.
        /// </summary>
        public void Notify(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Rotates only the preview, by 90 degrees, and records the turn for Apply. Four taps bring
        /// rotatedDegree to 360, which resets it to 0 and clears unsaved; every turn also sets the
        /// image area to 480x800.
        /// </summary>
        private void rotateButton_Click(object sender, RoutedEventArgs e)
        {
            if (_app.SmallerBitmap != null && isApplying != true)
            {
                _app.SmallerBitmap = _app.SmallerBitmap.Rotate(90);
                ImageGrid.Width = 480;
                ImageGrid.Height = 800;
                LoadedImage.Source = null;
                LoadedImage.Source = _app.SmallerBitmap;
                rotatedDegree = rotatedDegree + 90;
                unsaved = true;
                if (rotatedDegree % 360 == 0)
                {
                    rotatedDegree = 0;
                    unsaved = false;
                }
            }
        }

        /// <summary>
        /// Filter button pattern: back up the preview, record the code and rotation for undo, queue
        /// the filter for Apply, then filter the preview. Grayscale has no duplicate check, unlike
        /// the other filters, so it can be queued more than once.
        /// </summary>
        private void grayscaleButton_Click(object sender, RoutedEventArgs e)
        {
            if (_app.SmallerBitmap != null && isApplying != true)
            {
                backupBitmap = _app.SmallerBitmap.Clone();
                lastEdited = 1;
                listOfFilters.Add(FiltersEnum.Grayscale);
                oldrotation = rotatedDegree;
                _app.SmallerBitmap = Filters.ToGrayscale(_app.SmallerBitmap);
                // Clearing Source first makes the Image take the bitmap even if the same instance
                // is assigned again, since setting a dependency property to its current value is
                // ignored.
                LoadedImage.Source = null;
                LoadedImage.Source = _app.SmallerBitmap;
                unsaved = true;
            }
        }

        /// <summary>
        /// Carries every pending edit over to the full-size photo and then rebuilds the preview and
        /// info from _app.
        /// </summary>
        private void applyButton_Click(object sender, RoutedEventArgs e)
        {
            if (_app.SmallerBitmap != null && isApplying != true)
            {
                // Raised before any work, so repeated taps and the other tools are ignored until
                // the completion handler clears it.
                IsApplying = true;
                backgroundWorker = new System.ComponentModel.BackgroundWorker();
                // _app.LoadPhoto and _app.SaveOldPhoto run here, on the UI thread, before the
                // worker starts. The undo fallback later calls _app.LoadOldPhoto.
                _app.LoadPhoto();
                _app.SaveOldPhoto();
                // DoWork only checks which steps are pending; each step is posted back to the UI
                // thread with BeginInvoke, so the bitmap work runs there. They are posted in this
                // order: resize, rotation, contrast, brightness, then the queued filters, oldest
                // first.
                backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(
                    (s, de) =>
                    {
                        if (ratio != 1)
                        {
                            Dispatcher.BeginInvoke(() =>
                            {
                                // The target size is ImageWidth x ImageHeight, as set by the
                                // slider or by a typed width or height; the slider then returns to
                                // 100.
                                _app.LoadedPhoto = _app.LoadedPhoto.Resize(ImageWidth, ImageHeight, WriteableBitmapExtensions.Interpolation.Bilinear);
                                ratio = 1;
                                ResizeSuperSlider.Value = 100;
                            });
                        }
                        if (rotatedDegree % 360 != 0)
                        {
                            Dispatcher.BeginInvoke(() =>
                            {
                                _app.LoadedPhoto = _app.LoadedPhoto.Rotate(rotatedDegree);
                                rotatedDegree = 0;
                            });
                        }
                        if (ContrastVal != 0)
                        {
                            Dispatcher.BeginInvoke(() =>
                            {
                                // Unlike the preview call in ContrastSuperSlider_ValueChanged,
                                // this one passes true and discards the return value.
                                Filters.ChangeContrast(_app.LoadedPhoto, (float)ContrastVal, true);
                                ContrastSuperSlider.Value = 0;
                                ContrastVal = 0;
                            });
                        }
                        if (BrightnessVal != 0)
                        {
                            Dispatcher.BeginInvoke(() =>
                            {
                                Filters.ChangeBrightness(_app.LoadedPhoto, (float)BrightnessVal, true);
                                BrightnessSuperSlider.Value = 0;
                                BrightnessVal = 0;
                            });
                        }
                        // Each filter leaves the queue as its step is posted, so the loop ends
                        // with the list empty.
                        while (listOfFilters.Count != 0)
                        {
                            FiltersEnum temp = listOfFilters[0];
                            listOfFilters.RemoveAt(0);
                            if(temp == FiltersEnum.Grayscale)
                                Dispatcher.BeginInvoke(() =>
                                {
                                    _app.LoadedPhoto = Filters.ToGrayscale(_app.LoadedPhoto);
                                });
                            if (temp == FiltersEnum.Sharpen)
                                Dispatcher.BeginInvoke(() =>
                                {
                                    _app.LoadedPhoto = Filters.Sharpen(_app.LoadedPhoto);
                                });
                            if (temp == FiltersEnum.NoiseRemove)
                                Dispatcher.BeginInvoke(() =>
                                {
                                    _app.LoadedPhoto = Filters.RemoveNoise(_app.LoadedPhoto);
                                });
                            if (temp == FiltersEnum.Emboss)
                                Dispatcher.BeginInvoke(() =>
                                {
                                    _app.LoadedPhoto = Filters.Emboss(_app.LoadedPhoto);
                                });
                            if (temp == FiltersEnum.Sepia)
                                Dispatcher.BeginInvoke(() =>
                                {
                                    _app.LoadedPhoto = Filters.Sepia(_app.LoadedPhoto);
                                });
                            if(temp == FiltersEnum.Pligra)
                                Dispatcher.BeginInvoke(() =>
                                {
                                    _app.LoadedPhoto = Filters.Pligra(_app.LoadedPhoto);
                                });
                            if(temp == FiltersEnum.F1989)
                                Dispatcher.BeginInvoke(() =>
                                {
                                    _app.LoadedPhoto = Filters.Filter1989(_app.LoadedPhoto);
                                });
                            if(temp == FiltersEnum.Invert)
                                Dispatcher.BeginInvoke(() =>
                                {
                                    _app.LoadedPhoto = Filters.Invert(_app.LoadedPhoto);
                                });
                            if(temp == FiltersEnum.Blur)
                                Dispatcher.BeginInvoke(() =>
                                {
                                    _app.LoadedPhoto = Filters.Blur(_app.LoadedPhoto);
                                });
                        }
                    }
                    );
                // The completion step is posted after all the steps above. It reads size and
                // dimensions from _app after Analyze and SavePhoto, and clears backupBitmap and
                // lastEdited, so the next undo takes the LoadOldPhoto path.
                backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(
                    (s, de) =>
                    {
                        Dispatcher.BeginInvoke(() =>
                        {
                            backupBitmap = null;
                            lastEdited = 0;
                            _app.Analyze();
                            _app.SavePhoto();
                            listOfFilters.Clear();
                            Size = _app.Size;
                            ImageHeight = _app.Height;
                            ImageWidth = _app.Width;
                            Dimensions = _app.Dimensions;
                            LoadedImage.Source = null;
                            LoadedImage.Source = _app.SmallerBitmap;
                            ContrastGrid.Visibility = Visibility.Collapsed;
                            BrightnessGrid.Visibility = Visibility.Collapsed;
                            ResizeGrid.Visibility = Visibility.Collapsed;
                            // Removing before adding leaves exactly one DragDelta handler whether
                            // or not one was attached, because removing an unattached delegate
                            // does nothing. The same pair appears wherever pan is restored.
                            GestureListener helper = GestureService.GetGestureListener(LoadedImage);
                            helper.DragDelta -= new EventHandler<DragDeltaGestureEventArgs>(DragDelta);
                            helper.DragDelta += new EventHandler<DragDeltaGestureEventArgs>(DragDelta);
                            GC.Collect();
                            IsApplying = false;
                        });
                    }
                    );
                backgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Asks first when unsaved work exists. Both branches open the page's chooser, whose
        /// handler the constructor attaches, and a second Show while it is open throws, which is
        /// reported instead.
        /// </summary>
        private void loadButton_Click(object sender, EventArgs e)
        {
            if (listOfFilters.Count > 0 || unsaved == true || CropGrid.Visibility == Visibility.Visible)
            { 
                var confirmResult = MessageBox.Show(
                        "You haven't saved the applied changes. Are you sure you wish to load a new photo?",
                        "Unsaved changes",
                        MessageBoxButton.OKCancel);

                if (confirmResult == MessageBoxResult.OK)
                {
                    try
                    {
                        photoChooserTask.Show();
                    }
                    catch
                    {
                        MessageBox.Show("Cannot open chooser twice. Please be patient.");
                    }
                }
            }
            else {
                try
                {
                    photoChooserTask.Show();
                }
                catch
                {
                    MessageBox.Show("Cannot open chooser twice. Please be patient.");
                }
            }
        }

        /// <summary>
        /// Only an OK result loads a photo; a cancelled chooser leaves the current edit untouched.
        /// </summary>
        private void photoChooserTask_Completed(object sender, PhotoResult e)
        {
            if (e.TaskResult == Microsoft.Phone.Tasks.TaskResult.OK)
            {
                // The EXIF reader consumes the stream, so its width and height size the bitmap,
                // and the stream is rewound to 0 before decoding.
                _app.ExifInfo = ExifReader.ReadJpeg(e.ChosenPhoto, e.OriginalFileName);
                int width = _app.ExifInfo.Width;
                int height = _app.ExifInfo.Height;
                WriteableBitmap btm = new WriteableBitmap(width, height);
                e.ChosenPhoto.Position = 0;
                unsaved = false;
                // When the performance setting is on or memory is short, SetSource decodes the
                // photo; otherwise LoadJpeg decodes into the bitmap sized from the EXIF values.
                if (appSettings.PerformanceSetting == true || _app.hasEnoughMemory == false)
                {
                    btm.SetSource(e.ChosenPhoto);
                }
                else
                {
                    btm.LoadJpeg(e.ChosenPhoto);
                }
                e.ChosenPhoto.Dispose();
                // LoadImage makes the decoded bitmap the new base photo and resets the filter
                // queue and the undo backup.
                LoadImage(btm);
                if (_app.SmallerBitmap != null)
                {
                    LoadedImage.Source = _app.SmallerBitmap;
                    _app.DeleteBackupPhoto();
                }
                else
                {
                    MessageBox.Show("Photo was not loaded correctly. Please go back and try again.");
                }
            }
        }

        /// <summary>
        /// Makes b the photo being edited: _app analyses and saves it, the page copies the new size
        /// and dimensions, and the full-size bitmap is then released from _app.LoadedPhoto.
        /// Rotation, slider values and ratio are left as they were. A null b does nothing.
        /// </summary>
        private void LoadImage(WriteableBitmap b)
        {
            if (b != null)
            {
                _app.LoadedPhoto = b;
                _app.Analyze();
                listOfFilters = new List<FiltersEnum>();
                // Clears only the local parameter; the bitmap stays reachable through
                // _app.LoadedPhoto until that is set to null below.
                b = null;
                backupBitmap = null;
                lastEdited = 0;
                _app.SavePhoto();
                Size = _app.Size;
                Dimensions = _app.Dimensions;
                ImageHeight = _app.Height;
                ImageWidth = _app.Width;
                _app.LoadedPhoto = null;
                _app.DeleteBackupPhoto();
                GC.Collect();
            }
        }
        /// <summary>
        /// Hides the tool and info panels and asks for a file name; prompt_Completed does the
        /// saving and brings the panels back. Each tap builds a new prompt and stores it in prompt
        /// for the back key.
        /// </summary>
        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            if (_app.SmallerBitmap != null && isApplying != true)
            {
                InfoGrid.Visibility = Visibility.Collapsed;
                ToolsGrid.Visibility = Visibility.Collapsed;
                prompt = new InputPrompt();
                prompt.Message = "Type in a name for the photo:";
                prompt.Foreground = new SolidColorBrush(Colors.White);
                prompt.Background = new SolidColorBrush(Colors.DarkGray);
                // Buttons 0 and 1 of the prompt are restyled to white with black text.
                prompt.ActionPopUpButtons[0].Background = new SolidColorBrush(Colors.White);
                prompt.ActionPopUpButtons[0].Foreground = new SolidColorBrush(Colors.Black);
                prompt.ActionPopUpButtons[0].BorderBrush = new SolidColorBrush(Colors.White);
                prompt.ActionPopUpButtons[1].Background = new SolidColorBrush(Colors.White);
                prompt.ActionPopUpButtons[1].Foreground = new SolidColorBrush(Colors.Black);
                prompt.ActionPopUpButtons[1].BorderBrush = new SolidColorBrush(Colors.White);
                prompt.Completed += new EventHandler<PopUpEventArgs<string, PopUpResult>>(prompt_Completed);
                try
                {
                    prompt.Show();
                }
                catch
                {
                    MessageBox.Show("Cannot show prompt twice. Please be patient.");
                }
            }
        }

        /// <summary>
        /// The toast hides after 2 s, and the timer brings the panels back after 4 s. On failure
        /// the timer is stopped and the panels are restored at once, with the queued filters kept.
        /// A cancelled prompt saves nothing and restores the panels at once.
        /// </summary>
        private void prompt_Completed(object sender, PopUpEventArgs<string, PopUpResult> e)
        {
            if (e.PopUpResult != PopUpResult.Ok)
            {
                InfoGrid.Visibility = Visibility.Visible;
                ToolsGrid.Visibility = Visibility.Visible;
                return;
            }
            ToastPrompt toast = new ToastPrompt();
            timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 4);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
            toast.MillisecondsUntilHidden = 2000;
            toast.Foreground = new SolidColorBrush(Colors.White);
            toast.FontSize = 30;
            toast.Message = "Photo saved!";
            try
            {
                // After a successful save, the queue and backup are cleared, so a later undo takes
                // the LoadOldPhoto path.
                _app.SavePhotoToLibrary(e.Result);
                unsaved = false;
                listOfFilters.Clear();
                backupBitmap = null;
                toast.Show();
            }
            catch
            {
                MessageBox.Show("Saving failed. Try again.");
                InfoGrid.Visibility = Visibility.Visible;
                ToolsGrid.Visibility = Visibility.Visible;
                timer.Stop();
            }
        }

        /// <summary>
        /// Runs once: it restores the panels hidden by saveButton_Click and stops the timer.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            InfoGrid.Visibility = Visibility.Visible;
            ToolsGrid.Visibility = Visibility.Visible;
            timer.Stop();
        }

        /// <summary>
        /// Toggles the contrast panel. Opening it closes the brightness and resize panels and
        /// detaches DragDelta, so the photo cannot be panned while the slider shows; closing it
        /// attaches exactly one handler again.
        /// </summary>
        private void Contrast_Click(object sender, EventArgs e)
        {
            if (_app.SmallerBitmap != null && isApplying != true)
            {
                if (ContrastGrid.Visibility == Visibility.Collapsed)
                {
                    ContrastGrid.Visibility = Visibility.Visible;
                    BrightnessGrid.Visibility = Visibility.Collapsed;
                    ResizeGrid.Visibility = Visibility.Collapsed;
                    ToolsGrid.Visibility = Visibility.Visible;
                    var helper = GestureService.GetGestureListener(LoadedImage);
                    helper.DragDelta -= new EventHandler<DragDeltaGestureEventArgs>(DragDelta);
                }
                else
                {
                    ContrastGrid.Visibility = Visibility.Collapsed;
                    ToolsGrid.Visibility = Visibility.Visible;
                    var helper = GestureService.GetGestureListener(LoadedImage);
                    helper.DragDelta -= new EventHandler<DragDeltaGestureEventArgs>(DragDelta);
                    helper.DragDelta += new EventHandler<DragDeltaGestureEventArgs>(DragDelta);
                }
            }
        }

        /// <summary>
        /// On every move, previews contrast from _app.SmallerBitmap without reassigning it, and
        /// keeps the value for Apply. unsaved follows only this slider, so moving it back to 0
        /// clears the flag; queued filters are still caught by the listOfFilters checks on back and
        /// load.
        /// </summary>
        private void ContrastSuperSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LoadedImage.Source = Filters.ChangeContrast(_app.SmallerBitmap, (float)e.NewValue);
            ContrastVal = e.NewValue;
            if (ContrastVal != 0)
            {
                unsaved = true;
            }
            else
            {
                unsaved = false;
            }
        }

        /// <summary>
        /// Same toggle as Contrast_Click, for the brightness panel.
        /// </summary>
        private void Brightness_Click(object sender, EventArgs e)
        {
            if (_app.SmallerBitmap != null && isApplying != true)
            {
                if (BrightnessGrid.Visibility == Visibility.Collapsed)
                {
                    BrightnessGrid.Visibility = Visibility.Visible;
                    ContrastGrid.Visibility = Visibility.Collapsed;
                    ResizeGrid.Visibility = Visibility.Collapsed;
                    ToolsGrid.Visibility = Visibility.Visible;
                    var helper = GestureService.GetGestureListener(LoadedImage);
                    helper.DragDelta -= new EventHandler<DragDeltaGestureEventArgs>(DragDelta);
                }
                else
                {
                    BrightnessGrid.Visibility = Visibility.Collapsed;
                    ToolsGrid.Visibility = Visibility.Visible;
                    var helper = GestureService.GetGestureListener(LoadedImage);
                    helper.DragDelta -= new EventHandler<DragDeltaGestureEventArgs>(DragDelta);
                    helper.DragDelta += new EventHandler<DragDeltaGestureEventArgs>(DragDelta);
                }
            }
        }

        /// <summary>
        /// Same preview scheme as the contrast slider, using ChangeBrightness and BrightnessVal.
        /// </summary>
        private void BrightnessSuperSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LoadedImage.Source = Filters.ChangeBrightness(_app.SmallerBitmap, (float)e.NewValue);
            BrightnessVal = e.NewValue;
            if (BrightnessVal != 0)
            {
                unsaved = true;
            }
            else
            {
                unsaved = false;
            }
        }

        /// <summary>
        /// The slider value is a percentage of the photo's size: 50 on a 3000x2000 photo gives
        /// 1500x1000. Only values below 100 mark the page unsaved.
        /// </summary>
        private void ResizeSuperSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            CalculateDimensions((float)(ResizeSuperSlider.Value / 100));
            if (ResizeSuperSlider.Value < 100)
            {
                unsaved = true;
            }
            else
            {
                unsaved = false;
            }
        }

        /// <summary>
        /// Stores the factor for Apply and scales both sides of the photo by it, truncating: 0.333
        /// on 1000 px gives 333.
        /// </summary>
        private void CalculateDimensions(float _ratio)
        {
            ratio = _ratio;
            ImageHeight = (int)(_app.Height * ratio);
            ImageWidth = (int)(_app.Width * ratio);
            Dimensions = ImageWidth + "x" + ImageHeight;
        }

        private void Resize_Click(object sender, EventArgs e)
        {
            if (_app.SmallerBitmap != null && isApplying != true)
            {
                if (ResizeGrid.Visibility == Visibility.Collapsed)
                {
                    BrightnessGrid.Visibility = Visibility.Collapsed;
                    ContrastGrid.Visibility = Visibility.Collapsed;
                    ResizeGrid.Visibility = Visibility.Visible;
                    ToolsGrid.Visibility = Visibility.Visible;
                    var helper = GestureService.GetGestureListener(LoadedImage);
                    helper.DragDelta -= new EventHandler<DragDeltaGestureEventArgs>(DragDelta);
                }
                else
                {
                    ResizeGrid.Visibility = Visibility.Collapsed;
                    ToolsGrid.Visibility = Visibility.Visible;
                    var helper = GestureService.GetGestureListener(LoadedImage);
                    helper.DragDelta -= new EventHandler<DragDeltaGestureEventArgs>(DragDelta);
                    helper.DragDelta += new EventHandler<DragDeltaGestureEventArgs>(DragDelta);
                }
            }
        }

        /// <summary>
        /// An entered width sets ratio = original / entered, and the slider then shows 100 / ratio;
        /// its ValueChanged sets ratio anew, so the height follows the typed width itself. For
        /// example, 2000 px wide typed as 1000 puts the slider at 50, and a 1500 px height becomes
        /// 750. Zero and unparsable text are ignored.
        /// </summary>
        private void width_LostFocus(object sender, RoutedEventArgs e)
        {
            double temp;
            bool isDouble = Double.TryParse(EnteredWidth.Text, out temp);
            if (isDouble == true && temp != 0)
            {
                ratio = (float)(_app.Width / temp);
                ResizeSuperSlider.Value = (int)((Math.Pow(ratio, -1)) * 100);
                ImageWidth = (int)temp;
                // The height comes from the typed width, not from the rounded slider value, so the
                // aspect ratio holds. Typing the photo's own width gives ratio 1 and the slider at
                // 100, so Apply skips the resize.
                ImageHeight = (int)(_app.Height * temp / _app.Width);
                //if image becomes 0, make it 1.
                if (ImageHeight == 0)
                {
                    ImageHeight = 1;
                }
                Dimensions = ImageWidth + "x" + ImageHeight;
            }
        }

        /// <summary>
        /// Mirror of width_LostFocus, driven by height. A 2000x1500 photo typed to a height of 500
        /// gives ratio 3 and the slider at 33, and the width becomes (int)(2000 x 500 / 1500) =
        /// 666. A width that truncates to 0 is raised to 1.
        /// </summary>
        private void height_LostFocus(object sender, RoutedEventArgs e)
        {
            double temp;
            bool isDouble = Double.TryParse(EnteredHeight.Text, out temp);
            if (isDouble == true && temp != 0)
            {
                ratio = (float)(_app.Height / temp);
                ResizeSuperSlider.Value = (int)((Math.Pow(ratio, -1)) * 100);
                ImageHeight = (int)temp;
                ImageWidth = (int)(_app.Width * temp / _app.Height);
                //if image becomes 0, make it 1.
                if (ImageWidth == 0)
                {
                    ImageWidth = 1;
                }
                Dimensions = ImageWidth + "x" + ImageHeight;
            }
        }

        /// <summary>
        /// Takes one undo step, chosen on the worker thread and carried out on the UI thread. With
        /// a backup from the latest filter, the preview, rotation and queue go back one step. With
        /// an empty queue, _app.LoadOldPhoto is asked for an earlier photo; Apply and crop call
        /// SaveOldPhoto before they work. Any other case, such as a second undo after a filter,
        /// only shows a message.
        /// </summary>
        private void undoButton_Click(object sender, RoutedEventArgs e)
        {
            if (_app.SmallerBitmap != null && isApplying != true)
            {
                IsApplying = true;
                var backgroundWorker = new System.ComponentModel.BackgroundWorker();
                backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(
                    (s, de) =>
                    {
                        if (backupBitmap != null && lastEdited > 0)
                        {
                            Dispatcher.BeginInvoke(() =>
                            {
                                // The last queued filter is the one backupBitmap was taken for,
                                // because each filter button queues and backs up together.
                                listOfFilters.RemoveAt(listOfFilters.Count - 1);
                                lastEdited = 0;
                                _app.SmallerBitmap = backupBitmap.Clone();
                                rotatedDegree = oldrotation;
                                backupBitmap = null;
                                LoadedImage.Source = null;
                                LoadedImage.Source = _app.SmallerBitmap;
                            });
                        }
                        else if (listOfFilters.Count == 0)
                        {
                            Dispatcher.BeginInvoke(() =>
                            {
                                if (_app.LoadOldPhoto() == true)
                                {
                                    // LoadImage resets the queue and backup and analyses the
                                    // restored photo; rotation is cleared only when a preview
                                    // results.
                                    LoadImage(_app.LoadedPhoto);
                                    if (_app.SmallerBitmap != null)
                                    {
                                        LoadedImage.Source = _app.SmallerBitmap;
                                        rotatedDegree = 0;
                                    }
                                }
                                else
                                {
                                    MessageBox.Show("Unable to undo anymore.", "Unable to undo", MessageBoxButton.OK);
                                }
                            });
                        }
                        else
                        {
                            Dispatcher.BeginInvoke(() =>
                            {
                                MessageBox.Show("Unable to undo anymore.", "Unable to undo", MessageBoxButton.OK);
                            });
                        };
                    }
                    );
                backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(
                    (s, de) =>
                    {
                        // Clears the busy flag once DoWork returns; the undo steps themselves were
                        // posted to the dispatcher.
                        IsApplying = false;
                    }
                    );
                backgroundWorker.RunWorkerAsync();
            }

        }

        /// <summary>
        /// Filters shown on the preview but not yet on the full photo, in the order they were
        /// tapped; Apply replays them and empties the list. Grayscale is the only filter that can
        /// appear more than once, and a non-empty list counts as unsaved work.
        /// </summary>
        private List<FiltersEnum> listOfFilters;

        /// <summary>
        /// Follows the grayscale pattern; a second sharpen is refused until Apply or a save has
        /// emptied the queue.
        /// </summary>
        private void sharpenButton_Click(object sender, EventArgs e)
        {
            if (_app.SmallerBitmap != null && isApplying != true)
            {
                if (listOfFilters.Contains(FiltersEnum.Sharpen) == false)
                {
                    backupBitmap = _app.SmallerBitmap.Clone();
                    lastEdited = 2;
                    listOfFilters.Add(FiltersEnum.Sharpen);
                    oldrotation = rotatedDegree;
                    _app.SmallerBitmap = Filters.Sharpen(_app.SmallerBitmap);
                    LoadedImage.Source = null;
                    LoadedImage.Source = _app.SmallerBitmap;
                    unsaved = true;
                }
                else
                {
                    MessageBox.Show("Please apply filter to original photo first. Then you can sharpen more!");
                }
            }
        }

        /// <summary>
        /// Same pattern for noise removal, with the same one-per-queue rule.
        /// </summary>
        private void noiseRemoveButton_Click(object sender, EventArgs e)
        {
            if (_app.SmallerBitmap != null && isApplying != true)
            {
                if (listOfFilters.Contains(FiltersEnum.NoiseRemove) == false)
                {
                    backupBitmap = _app.SmallerBitmap.Clone();
                    lastEdited = 3;
                    listOfFilters.Add(FiltersEnum.NoiseRemove);
                    oldrotation = rotatedDegree;
                    _app.SmallerBitmap = Filters.RemoveNoise(_app.SmallerBitmap);
                    LoadedImage.Source = null;
                    LoadedImage.Source = _app.SmallerBitmap;
                    unsaved = true;
                }
                else
                {
                    MessageBox.Show("Please apply filter to original photo first. Then you can try removing noise again!");
                }
            }
        }

        /// <summary>
        /// Same pattern for emboss.
        /// </summary>
        private void embossButton_Click(object sender, EventArgs e)
        {
            if (_app.SmallerBitmap != null && isApplying != true)
            {
                if (listOfFilters.Contains(FiltersEnum.Emboss) == false)
                {
                    backupBitmap = _app.SmallerBitmap.Clone();
                    lastEdited = 4;
                    listOfFilters.Add(FiltersEnum.Emboss);
                    oldrotation = rotatedDegree;
                    _app.SmallerBitmap = Filters.Emboss(_app.SmallerBitmap);
                    LoadedImage.Source = null;
                    LoadedImage.Source = _app.SmallerBitmap;
                    unsaved = true;
                }
                else
                {
                    MessageBox.Show("Please apply the filter to original photo first.");
                }
            }
        }

        /// <summary>
        /// Same pattern for sepia.
        /// </summary>
        private void sepiaButton_Click(object sender, EventArgs e)
        {
            if (_app.SmallerBitmap != null && isApplying != true)
            {
                if (listOfFilters.Contains(FiltersEnum.Sepia) == false)
                {
                    backupBitmap = _app.SmallerBitmap.Clone();
                    lastEdited = 5;
                    listOfFilters.Add(FiltersEnum.Sepia);
                    oldrotation = rotatedDegree;
                    _app.SmallerBitmap = Filters.Sepia(_app.SmallerBitmap);
                    LoadedImage.Source = null;
                    LoadedImage.Source = _app.SmallerBitmap;
                    unsaved = true;
                }
                else
                {
                    MessageBox.Show("Please apply the filter to original photo first.");
                }
            }
        }

        /// <summary>
        /// Same pattern for invert.
        /// </summary>
        private void invertButton_Click(object sender, EventArgs e)
        {
            if (_app.SmallerBitmap != null && isApplying != true)
            {
                if (listOfFilters.Contains(FiltersEnum.Invert) == false)
                {
                    backupBitmap = _app.SmallerBitmap.Clone();
                    lastEdited = 6;
                    listOfFilters.Add(FiltersEnum.Invert);
                    oldrotation = rotatedDegree;
                    _app.SmallerBitmap = Filters.Invert(_app.SmallerBitmap);
                    LoadedImage.Source = null;
                    LoadedImage.Source = _app.SmallerBitmap;
                    unsaved = true;
                }
                else
                {
                    MessageBox.Show("Please apply the filter to original photo first.");
                }
            }
        }

        /// <summary>
        /// Same pattern for blur.
        /// </summary>
        private void blurButton_Click(object sender, EventArgs e)
        {
            if (_app.SmallerBitmap != null && isApplying != true)
            {
                if (listOfFilters.Contains(FiltersEnum.Blur) == false)
                {
                    backupBitmap = _app.SmallerBitmap.Clone();
                    lastEdited = 7;
                    listOfFilters.Add(FiltersEnum.Blur);
                    oldrotation = rotatedDegree;
                    _app.SmallerBitmap = Filters.Blur(_app.SmallerBitmap);
                    LoadedImage.Source = null;
                    LoadedImage.Source = _app.SmallerBitmap;
                    unsaved = true;
                }
                else
                {
                    MessageBox.Show("Please apply the filter to original photo first.");
                }
            }
        }

        /// <summary>
        /// Opens the EXIF page; leaving triggers OnNavigatingFrom, which deletes the backup photo.
        /// </summary>
        private void exifButton_Click(object sender, RoutedEventArgs e)
        {
            if (_app.SmallerBitmap != null && isApplying != true)
            {
                NavigationService.Navigate(new Uri("/ExifPage.xaml", UriKind.Relative));
            }
        }

        /// <summary>
        /// Enters crop mode. It hides the tools and the app bar, resets zoom and pan so the frame
        /// matches the unscaled image, detaches drag and pinch so touches reach only the frame, and
        /// builds the frame in SetPicture.
        /// </summary>
        private void Crop_Click(object sender, EventArgs e)
        {
            if (_app.SmallerBitmap != null && isApplying != true)
            {
                ToolsGrid.Visibility = Visibility.Collapsed;
                this.ApplicationBar.IsVisible = false;
                //Reset picture
                TotalImageScale = 1;
                UpdateImage(1);
                var helper = GestureService.GetGestureListener(LoadedImage);
                helper.DragDelta -= new EventHandler<DragDeltaGestureEventArgs>(DragDelta);
                helper.PinchStarted -= new EventHandler<PinchStartedGestureEventArgs>(OnPinchStarted);
                helper.PinchDelta -= new EventHandler<PinchGestureEventArgs>(OnPinchDelta);
                CropGrid.Visibility = Visibility.Visible;
                ContrastGrid.Visibility = Visibility.Collapsed;
                BrightnessGrid.Visibility = Visibility.Collapsed;
                ResizeGrid.Visibility = Visibility.Collapsed;
                SetPicture();
            }
        }

        /// <summary>
        /// Builds the crop frame over the image. The image's rendered size is written back as its
        /// fixed Width and Height, so the frame, ImageGrid and the ratios in rect_ManipulationDelta
        /// and ApplyCrop all use the size on screen. The frame starts covering the whole image and
        /// cannot grow past it, because its MaxWidth and MaxHeight equal that size.
        /// </summary>
        private void SetPicture()
        {
            LoadedImage.Height = LoadedImage.ActualHeight;
            LoadedImage.Width = LoadedImage.ActualWidth;

            rect = new Rectangle();
            rect.Opacity = 0.5;
            rect.Fill = new SolidColorBrush(Colors.White);
            rect.Height = LoadedImage.Height;
            rect.MaxHeight = LoadedImage.Height;
            rect.MaxWidth = LoadedImage.Width;
            rect.Width = LoadedImage.Width;
            rect.Stroke = Application.Current.Resources["PhoneSubtleBrush"] as SolidColorBrush;
            rect.StrokeThickness = 2;
            rect.Margin = LoadedImage.Margin;
            rect.ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>(rect_ManipulationDelta);
            innerGrid = new Grid();
            trX = trY = 0;
            // With the grid setting on, nine bordered cells draw guide lines at thirds over the
            // frame.
            if (appSettings.CroppingGridSetting == true)
            {
                innerGrid.ColumnDefinitions.Add(new ColumnDefinition());
                innerGrid.ColumnDefinitions.Add(new ColumnDefinition());
                innerGrid.ColumnDefinitions.Add(new ColumnDefinition());
                innerGrid.RowDefinitions.Add(new RowDefinition());
                innerGrid.RowDefinitions.Add(new RowDefinition());
                innerGrid.RowDefinitions.Add(new RowDefinition());
                for (int row = 0; row < 3; row++)
                {
                    for (int col = 0; col < 3; col++)
                    {
                        var border = new Border();
                        border.BorderThickness = new Thickness(1);
                        border.BorderBrush = Application.Current.Resources["PhoneSubtleBrush"] as SolidColorBrush;
                        innerGrid.Children.Add(border);
                        Grid.SetRow(border, row);
                        Grid.SetColumn(border, col);
                    }
                }
            }
            innerGrid.Children.Add(rect);
            innerGrid.Visibility = Visibility.Visible;
            Grid.SetColumn(rect, 0);
            Grid.SetRow(rect, 0);
            Grid.SetColumnSpan(rect, 3);
            Grid.SetRowSpan(rect, 3);
            // Binding innerGrid's size to the frame's size makes the guide cells follow the frame
            // when it is resized.
            Binding widthBinding = new Binding("Width");
            widthBinding.Source = rect;
            innerGrid.SetBinding(Grid.WidthProperty, widthBinding);
            
            Binding heightBinding = new Binding("Height");
            heightBinding.Source = rect;
            innerGrid.SetBinding(Grid.HeightProperty, heightBinding);
            
            // ImageGrid takes the image's size, so the gaps worked out while dragging are image
            // size minus frame size.
            ImageGrid.Children.Add(innerGrid);
            ImageGrid.Height = LoadedImage.Height;
            ImageGrid.Width = LoadedImage.Width;
        }

        /// <summary>
        /// Moves or resizes the crop frame, depending on isMove. p is the frame's top-left corner
        /// in ImageGrid coordinates, and the gaps are the room left between frame and image on each
        /// axis.
        /// </summary>
        private void rect_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            GeneralTransform transform = ((Rectangle)sender).TransformToVisual(ImageGrid);
            Point p = transform.Transform(new Point(0, 0));
            int heightGap = (int)(ImageGrid.Height - (((Rectangle)sender).Height));
            int widthGap = (int)(ImageGrid.Width - ((Rectangle)sender).Width);
            Rectangle originSender = (Rectangle)sender;
            if (isMove == true)
            {
                TranslateTransform tr = new TranslateTransform();
                // Move mode adds up the drag and clamps the total to half the gap either way. A
                // 300 px frame in a 480 px area gives widthGap 180 and a range of -90 to 90;
                // integer division makes an odd gap of 181 give 90.
                trX += (int)e.DeltaManipulation.Translation.X;
                trY += (int)e.DeltaManipulation.Translation.Y;

                //Here we cap it off on the sides depending on over what grid it'll go through.
                if (trY < -heightGap / 2)
                {
                    trY = -heightGap / 2;
                }
                else if (trY > heightGap / 2)
                {
                    trY = heightGap / 2;
                }
                if (trX < -widthGap / 2)
                {
                    trX = -widthGap / 2;
                }
                else if (trX > widthGap / 2)
                {
                    trX = widthGap / 2;
                }

                tr.X = trX;
                tr.Y = trY;
                innerGrid.RenderTransform = tr;
            }
            else
            {
                // Resize mode: while the frame's left or top edge lies within the image, the drag
                // changes that side's size; once the edge has passed out of the image on either
                // side, the frame shrinks by the overflow instead. Each change applies only if it
                // leaves more than 60 px.
                if (p.X >= 0)
                {
                    if (p.X <= widthGap)
                    {
                        try
                        {
                            // A drag to the right (positive X) narrows the frame, and a drag to
                            // the left widens it, up to MaxWidth.
                            if ((originSender.Width - (int)e.DeltaManipulation.Translation.X) > 60)
                            {
                                originSender.Width -= (int)e.DeltaManipulation.Translation.X;
                            }
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        try
                        {
                            if ((originSender.Width - (p.X - widthGap)) > 60)
                            {
                                originSender.Width -= (p.X - widthGap);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    try
                    {
                        if ((originSender.Width - Math.Abs(p.X)) > 60)
                        {
                            originSender.Width -= Math.Abs(p.X);
                        }
                    }
                    catch
                    {
                    }
                }

                if (p.Y >= 0)
                {
                    if (p.Y <= heightGap)
                    {
                        try
                        {
                            if ((originSender.Height - (int)e.DeltaManipulation.Translation.Y) > 60)
                            {
                                originSender.Height -= (int)e.DeltaManipulation.Translation.Y;
                            }
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        try
                        {
                            if ((originSender.Height - (p.Y - heightGap)) > 60)
                            {
                                originSender.Height -= (p.Y - heightGap);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    try
                    {
                        if ((originSender.Height - Math.Abs(p.Y)) > 60)
                        {
                            originSender.Height -= Math.Abs(p.Y);
                        }
                    }
                    catch
                    {
                    }
                }
            // Converts the frame size to photo pixels for the readout: a 3000 px wide photo shown
            // 480 px wide gives a factor of 6.25, so a 240 px frame reads 1500. This runs only in
            // resize mode.
            double height = _app.Height;
            double width = _app.Width;
            double widthRatio = width / LoadedImage.ActualWidth;
            double heightRatio = height / LoadedImage.ActualHeight;
            ImageWidth = (int)((rect.Width) * widthRatio);
            ImageHeight = (int)((rect.Height) * heightRatio);
            Dimensions = ImageWidth + "x" + ImageHeight;
            }
            
        }

        private void applyCropButton_Click(object sender, RoutedEventArgs e)
        {
            ApplyCrop();
        }

        /// <summary>
        /// Cancelling restores the default image and image area sizes, re-attaches pan and pinch,
        /// shows the uncropped dimensions again, and removes the frame.
        /// </summary>
        private void cancelCropButton_Click(object sender, RoutedEventArgs e)
        {
            LoadedImage.Height = 800;
            LoadedImage.Width = 480;
            ImageGrid.Height = 800;
            ImageGrid.Width = 480;
            this.ApplicationBar.IsVisible = true;
            var helper = GestureService.GetGestureListener(LoadedImage);
            helper.DragDelta -= new EventHandler<DragDeltaGestureEventArgs>(DragDelta);
            helper.DragDelta += new EventHandler<DragDeltaGestureEventArgs>(DragDelta);
            helper.PinchStarted += new EventHandler<PinchStartedGestureEventArgs>(OnPinchStarted);
            helper.PinchDelta += new EventHandler<PinchGestureEventArgs>(OnPinchDelta);
            ImageWidth = _app.Width;
            ImageHeight = _app.Height;
            Dimensions = ImageWidth + "x" + ImageHeight;
            ImageGrid.Children.Remove(innerGrid);
            innerGrid = null;
            ImageGrid.Children.Remove(rect);
            rect = null;
            ToolsGrid.Visibility = Visibility.Visible;
            CropGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Switches the frame to resize mode; each mode button disables itself and enables the
        /// other.
        /// </summary>
        private void resizeCropButton_Click(object sender, RoutedEventArgs e)
        {
            isMove = false;
            resizeCropButton.IsEnabled = false;
            moveCropButton.IsEnabled = true;
        }

        private void moveCropButton_Click(object sender, RoutedEventArgs e)
        {
            isMove = true;
            moveCropButton.IsEnabled = false;
            resizeCropButton.IsEnabled = true;
        }

        /// <summary>
        /// Crops the full photo to the frame. As in Apply, LoadPhoto and SaveOldPhoto run first,
        /// and the pending rotation is posted before the crop, so the crop coordinates refer to the
        /// rotated photo, as the preview does.
        /// </summary>
        private void ApplyCrop()
        {
            IsApplying = true;
            backgroundWorker = new System.ComponentModel.BackgroundWorker();
            _app.LoadPhoto();
            _app.SaveOldPhoto();
            backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(
                (s, de) =>
                {
                    if (rotatedDegree % 360 != 0)
                    {
                        Dispatcher.BeginInvoke(() =>
                        {
                            _app.LoadedPhoto = _app.LoadedPhoto.Rotate(rotatedDegree);
                            rotatedDegree = 0;
                        });
                    }
                    Dispatcher.BeginInvoke(() =>
                    {
                        // The frame's offset inside LoadedImage and its size are scaled by photo
                        // pixels per displayed pixel. A 3000x2000 photo shown at 480x320 gives
                        // 6.25 on both axes, so a 240x160 frame at (48,32) crops 1500x1000 pixels
                        // starting at (300,200).
                        int height = _app.LoadedPhoto.PixelHeight;
                        int width = _app.LoadedPhoto.PixelWidth;
                        double widthRatio = width / LoadedImage.ActualWidth;
                        double heightRatio = height / LoadedImage.ActualHeight;
                        GeneralTransform transform = rect.TransformToVisual(LoadedImage);
                        Point p = transform.Transform(new Point(0, 0));
                        double x = p.X;
                        double y = p.Y;
                        int localX = (int)(x * widthRatio);
                        int localY = (int)(y * heightRatio);
                        Filters.ApplyCrop(localX, localY, (int)((rect.Width) * widthRatio), (int)((rect.Height) * heightRatio));
                    }
                        );
                }
                );
            // After cropping, the preview is rebuilt, the single-step backup is dropped, gestures
            // are re-attached and the frame is removed. The page then returns to the default
            // 480x800 layout, and Apply replays the queued filters on the cropped photo.
            backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(
                (s, de) =>
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        backupBitmap = null;
                        lastEdited = 0;
                        _app.Analyze();
                        _app.SavePhoto();
                        Size = _app.Size;
                        ImageHeight = _app.Height;
                        ImageWidth = _app.Width;
                        Dimensions = _app.Dimensions;
                        LoadedImage.Source = null;
                        LoadedImage.Source = _app.SmallerBitmap;
                        _app.LoadedPhoto = null;
                        GC.Collect();
                        this.ApplicationBar.IsVisible = true;
                        var helper = GestureService.GetGestureListener(LoadedImage);
                        helper.DragDelta -= new EventHandler<DragDeltaGestureEventArgs>(DragDelta);
                        helper.DragDelta += new EventHandler<DragDeltaGestureEventArgs>(DragDelta);
                        helper.PinchStarted += new EventHandler<PinchStartedGestureEventArgs>(OnPinchStarted);
                        helper.PinchDelta += new EventHandler<PinchGestureEventArgs>(OnPinchDelta);
                        ImageGrid.Children.Remove(innerGrid);
                        innerGrid = null;
                        ImageGrid.Children.Remove(rect);
                        rect = null;
                        unsaved = true;
                        CropGrid.Visibility = Visibility.Collapsed;
                        ToolsGrid.Visibility = Visibility.Visible;
                        // Cleared before the replay below, because applyButton_Click returns at
                        // once while IsApplying is true.
                        IsApplying = false;
                        LoadedImage.Height = 800;
                        LoadedImage.Width = 480;
                        ImageGrid.Height = 800;
                        ImageGrid.Width = 480;
                        if (listOfFilters.Count > 0)
                            applyButton_Click(this, null);
                    });
                }
                );
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Opening the menu hides every tool panel, and the info panel unless the page is
        /// PortraitUp. Closing it brings the tools back and re-attaches one DragDelta handler
        /// unless crop mode or a slider panel is showing; since opening collapsed the slider
        /// panels, pan comes back even if one was open before.
        /// </summary>
        private void ApplicationBar_StateChanged(object sender, ApplicationBarStateChangedEventArgs e)
        {
            if (e.IsMenuVisible == true)
            {
                if (ContrastGrid.Visibility == Visibility.Visible)
                {
                    ContrastGrid.Visibility = Visibility.Collapsed;
                }
                if (BrightnessGrid.Visibility == Visibility.Visible)
                {
                    BrightnessGrid.Visibility = Visibility.Collapsed;
                }
                if (ResizeGrid.Visibility == Visibility.Visible)
                {
                    ResizeGrid.Visibility = Visibility.Collapsed;
                }
                ToolsGrid.Visibility = Visibility.Collapsed;
                if (Orientation != PageOrientation.PortraitUp)
                {
                    InfoGrid.Visibility = Visibility.Collapsed;
                }
            }
            else 
            {
                if (CropGrid.Visibility != Visibility.Visible
                    && ContrastGrid.Visibility != Visibility.Visible && BrightnessGrid.Visibility != Visibility.Visible
                    && ResizeGrid.Visibility != Visibility.Visible)
                {
                    ToolsGrid.Visibility = Visibility.Visible;
                    var helper = GestureService.GetGestureListener(LoadedImage);
                    helper.DragDelta -= new EventHandler<DragDeltaGestureEventArgs>(DragDelta);
                    helper.DragDelta += new EventHandler<DragDeltaGestureEventArgs>(DragDelta);
                }
                InfoGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Same filter pattern. It shares code 5 with sepia and 1989, which makes no difference to
        /// undo, because undo only tests for a code above 0.
        /// </summary>
        private void pligraButton_Click(object sender, EventArgs e)
        {
            if (_app.SmallerBitmap != null && isApplying != true)
            {
                if (listOfFilters.Contains(FiltersEnum.Pligra) == false)
                {
                    backupBitmap = _app.SmallerBitmap.Clone();
                    lastEdited = 5;
                    listOfFilters.Add(FiltersEnum.Pligra);
                    oldrotation = rotatedDegree;
                    _app.SmallerBitmap = Filters.Pligra(_app.SmallerBitmap);
                    LoadedImage.Source = null;
                    LoadedImage.Source = _app.SmallerBitmap;
                    unsaved = true;
                }
                else
                {
                    MessageBox.Show("Please apply the filter to original photo first.");
                }
            }
        }

        /// <summary>
        /// Same filter pattern for the 1989 filter, again stored with code 5.
        /// </summary>
        private void f1989Button_Click(object sender, EventArgs e)
        {
            if (_app.SmallerBitmap != null && isApplying != true)
            {
                if (listOfFilters.Contains(FiltersEnum.F1989) == false)
                {
                    backupBitmap = _app.SmallerBitmap.Clone();
                    lastEdited = 5;
                    listOfFilters.Add(FiltersEnum.F1989);
                    oldrotation = rotatedDegree;
                    _app.SmallerBitmap = Filters.Filter1989(_app.SmallerBitmap);
                    LoadedImage.Source = null;
                    LoadedImage.Source = _app.SmallerBitmap;
                    unsaved = true;
                }
                else
                {
                    MessageBox.Show("Please apply the filter to original photo first.");
                }
            }
        }
    }
}
