/*
 * Opens the photo chooser by itself when the page is first navigated to, and again from the
 * button. When a photo is picked, the handler reads its EXIF data and decodes it into a bitmap. It
 * then passes the bitmap through App for analysis and saving, and opens PhotoEditPage. ExifInfo
 * stays in App for the later pages, while LoadedPhoto holds the bitmap only during the analyze and
 * save calls.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using ExifLib;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace PhotoLight
{
    /// <summary>
    /// The start page: picks a photo with the photo chooser, loads it into App and opens
    /// PhotoEditPage, which expects App to hold it.
    /// </summary>
    public partial class MainPage : PhoneApplicationPage
    {
        private PhotoChooserTask photoChooserTask = new PhotoChooserTask();

        public MainPage()
        {
            InitializeComponent();
            photoChooserTask.Completed += new EventHandler<PhotoResult>(photoChooserTask_Completed);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Only a new navigation opens the chooser, so coming back to this page with Back does
            // not open it again.
            if (e.NavigationMode == NavigationMode.New)
            {
                photoChooserTask.Show();
            }
        }

        private void chooseButton_Click(object sender, RoutedEventArgs e)
        {
            // The chooser can be asked to show while it is still open, for example from a quick
            // second tap. Any exception from Show is caught and turned into this message.
            try
            {
                photoChooserTask.Show();
            }
            catch
            {
                MessageBox.Show("Cannot open chooser twice. Please be patient.");
            }
        }

        /// <summary>Loads the photo as PhotoEditPage's own chooser handler does.</summary>
        private void photoChooserTask_Completed(object sender, PhotoResult e)
        {
            // A cancelled or failed choice does nothing and leaves the page with its choose
            // button.
            if (e.TaskResult == TaskResult.OK)
            {
                App app = Application.Current as App;
                app.ExifInfo = ExifReader.ReadJpeg(e.ChosenPhoto, e.OriginalFileName);
                WriteableBitmap btm = new WriteableBitmap(app.ExifInfo.Width, app.ExifInfo.Height);
                // ReadJpeg has already read from the stream, so it is rewound here; without this,
                // decoding would start partway through the file.
                e.ChosenPhoto.Position = 0;
                if (new AppSettings().PerformanceSetting == true || app.hasEnoughMemory == false)
                {
                    btm.SetSource(e.ChosenPhoto);
                }
                else
                {
                    btm.LoadJpeg(e.ChosenPhoto);
                }
                // The stream is disposed once the bitmap has been decoded from it; it is not used
                // again.
                e.ChosenPhoto.Dispose();
                // App.LoadedPhoto holds the bitmap only for the Analyze and SavePhoto calls and is
                // cleared right after. The backup photo is then deleted before PhotoEditPage
                // opens.
                app.LoadedPhoto = btm;
                app.Analyze();
                app.SavePhoto();
                app.LoadedPhoto = null;
                app.DeleteBackupPhoto();
                NavigationService.Navigate(new Uri("/PhotoEditPage.xaml", UriKind.Relative));
            }
        }
    }
}
