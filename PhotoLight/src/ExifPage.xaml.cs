/*
 * Lists the EXIF fields of the photo held by App, one line of text each in the Fields panel, all
 * built once in the constructor. Show turns a null or zero value into "Not available". The GPS
 * lines first convert degrees, minutes and seconds into signed decimal degrees.
 */
using System.Windows;
using System.Windows.Controls;
using ExifLib;
using Microsoft.Phone.Controls;

namespace PhotoLight
{
    /// <summary>The EXIF fields of the photo App holds; "Not available" where one is absent.</summary>
    public partial class ExifPage : PhoneApplicationPage
    {
        public ExifPage()
        {
            InitializeComponent();
            // App.ExifInfo must already be set, as MainPage's chooser handler does before it
            // navigates on. If it is null, reading its first field throws.
            JpegInfo info = (Application.Current as App).ExifInfo;
            Show("Date and time", info.DateTime);
            Show("Description", info.Description);
            Show("Make", info.Make);
            Show("Software", info.Software);
            Show("User comment", info.UserComment);
            Show("Width", info.Width);
            Show("Height", info.Height);
            Show("File size (KB)", info.FileSize / 1024);
            Show("Exposure time", info.ExposureTime);
            Show("F number", info.FNumber);
            Show("Flash", info.Flash);
            Show("X resolution", info.XResolution);
            Show("Y resolution", info.YResolution);
            // South and west count as negative.
            Show("GPS latitude", (info.GpsLatitudeRef == ExifGpsLatitudeRef.South ? -1 : 1) * (info.GpsLatitude[0] + info.GpsLatitude[1] / 60 + info.GpsLatitude[2] / 3600));
            // Both GPS lines turn degrees, minutes and seconds into decimal degrees. For example,
            // 122°15'36" west gives -(122 + 15/60 + 36/3600) = -122.26. A coordinate of exactly 0
            // then shows as not available.
            Show("GPS longitude", (info.GpsLongitudeRef == ExifGpsLongitudeRef.West ? -1 : 1) * (info.GpsLongitude[0] + info.GpsLongitude[1] / 60 + info.GpsLongitude[2] / 3600));
        }

        /// <summary>A missing text, or a number that is zero, is not available.</summary>
        private void Show(string field, object value)
        {
            // Zero counts as absent only when it is boxed as an int or a double, because Equals
            // also matches the type. A zero long or float would be shown as 0.
            bool absent = value == null || value.Equals(0) || value.Equals(0.0);
            Fields.Children.Add(new TextBlock { Text = field + ": " + (absent ? "Not available" : value.ToString()) });
        }
    }
}
