// Stand-ins for the libraries beside the phone's own: the Windows Phone Toolkit's GestureService and
// GestureListener; Coding4Fun's InputPrompt, ToastPrompt and SuperSlider; the map control's Map and
// Pushpin, and GeoCoordinate; XNA's MediaLibrary (pictures go to a folder); ExifLib's ExifReader and
// JpegInfo, handed on to MetadataExtractor; and IsolatedStorageSettings, kept in .NET's real isolated
// storage. The last lines give the namespaces that the pages import but take nothing from.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using MetadataExtractor.Formats.Jpeg;

namespace Microsoft.Phone.Controls
{
    public class DragDeltaGestureEventArgs : EventArgs
    {
        public double HorizontalChange { get; internal set; }
        public double VerticalChange { get; internal set; }
    }

    /// <summary>Two fingers, at points given in the coordinates of the element the gesture is on.</summary>
    public class MultiTouchGestureEventArgs : EventArgs
    {
        internal UIElement Source;
        internal Point[] Fingers;

        public Point GetPosition(UIElement relativeTo, int index)
        {
            var pointer = new System.Windows.Input.MouseEventArgs { Source = Source, Point = Fingers[index] };
            return pointer.GetPosition(relativeTo);
        }
    }

    public class PinchStartedGestureEventArgs : MultiTouchGestureEventArgs { }

    public class PinchGestureEventArgs : MultiTouchGestureEventArgs
    {
        /// <summary>The distance between the fingers over what it was when the pinch started.</summary>
        public double DistanceRatio { get; internal set; }
    }

    public class GestureListener : DependencyObject
    {
        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;
        public event EventHandler<PinchStartedGestureEventArgs> PinchStarted;
        public event EventHandler<PinchGestureEventArgs> PinchDelta;

        internal void Drag(double dx, double dy)
        {
            if (DragDelta != null)
                DragDelta(this, new DragDeltaGestureEventArgs { HorizontalChange = dx, VerticalChange = dy });
        }

        /// <summary>Two fingers start 100 apart around the element's centre and end ratio times as far apart.</summary>
        internal void Pinch(FrameworkElement element, double ratio)
        {
            double cx = element.ActualWidth / 2, cy = element.ActualHeight / 2;
            if (PinchStarted != null)
                PinchStarted(this, new PinchStartedGestureEventArgs { Source = element, Fingers = new[] { new Point(cx - 50, cy), new Point(cx + 50, cy) } });
            if (PinchDelta != null)
                PinchDelta(this, new PinchGestureEventArgs { Source = element, DistanceRatio = ratio, Fingers = new[] { new Point(cx - 50 * ratio, cy), new Point(cx + 50 * ratio, cy) } });
        }
    }

    public static class GestureService
    {
        public static readonly DependencyProperty GestureListenerProperty = DependencyProperty.RegisterAttached("GestureListener", typeof(GestureListener), typeof(GestureService), new PropertyMetadata(null));

        public static GestureListener GetGestureListener(DependencyObject obj)
        {
            var listener = (GestureListener)obj.GetValue(GestureListenerProperty);
            if (listener == null)
            {
                listener = new GestureListener();
                obj.SetValue(GestureListenerProperty, listener);
            }
            return listener;
        }
    }
}

namespace Microsoft.Phone.Controls.Maps
{
    [ContentProperty("Children")]
    public class Map : Control
    {
        public Map() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; private set; }
        public System.Device.Location.GeoCoordinate Center { get; set; }

        /// <summary>
        /// zoomLevel is ignored in this stub, unlike the phone's Map, whose SetView also sets the
        /// zoom level.
        /// </summary>
        public void SetView(System.Device.Location.GeoCoordinate center, double zoomLevel)
        {
            Center = center;
        }

        internal override IEnumerable<UIElement> LogicalChildren { get { return Children; } }
    }

    public class Pushpin : ContentControl
    {
        public System.Device.Location.GeoCoordinate Location { get; set; }
    }
}

namespace System.Device.Location
{
    /// <summary>A place on the map; the stand-in map draws nothing, so nothing reads it back.</summary>
    public class GeoCoordinate
    {
        /// <summary>
        /// Both arguments are dropped in this stub, unlike System.Device.Location's GeoCoordinate,
        /// which keeps them as Latitude and Longitude and throws ArgumentOutOfRangeException for
        /// values outside their ranges.
        /// </summary>
        public GeoCoordinate(double latitude, double longitude) { }
    }
}

namespace Coding4Fun.Phone.Controls
{
    public enum PopUpResult { Ok, Cancelled }

    public class PopUpEventArgs<T, TPopUpResult> : EventArgs
    {
        public T Result { get; internal set; }
        public TPopUpResult PopUpResult { get; internal set; }
    }

    /// <summary>Asks for a line of text; while it is open, the host's next line is its answer.</summary>
    public class InputPrompt : Control
    {
        /// <summary>The prompt now open, if any.</summary>
        internal static InputPrompt Open;

        public string Title { get; set; }
        public string Message { get; set; }
        public bool IsOpen { get; private set; }
        public List<Button> ActionPopUpButtons { get; } = new List<Button> { new Button { Content = "ok" }, new Button { Content = "cancel" } };
        public event EventHandler<PopUpEventArgs<string, PopUpResult>> Completed;

        public void Show()
        {
            if (Open != null)
                throw new InvalidOperationException("A prompt is open already.");
            IsOpen = true;
            Open = this;
            PhoneIO.Say("InputPrompt: " + (Title == null ? "" : Title + ": ") + Message + " (type the text, or back)");
        }

        public void Hide()
        {
            IsOpen = false;
            Open = null;
        }

        /// <summary>The text given with OK, or no text with the cancel button.</summary>
        internal void Answer(string text, PopUpResult result = PopUpResult.Ok)
        {
            Hide();
            if (Completed != null)
                Completed(this, new PopUpEventArgs<string, PopUpResult> { Result = text, PopUpResult = result });
        }
    }

    public class ToastPrompt : Control
    {
        public string Message { get; set; }
        public int MillisecondsUntilHidden { get; set; }
        /// <summary>
        /// In this stub the toast is only printed, and MillisecondsUntilHidden is never read.
        /// </summary>
        public void Show() { PhoneIO.Say("ToastPrompt: " + Message); }
    }

    public class SuperSlider : Slider { }
}

namespace Microsoft.Xna.Framework.Media
{
    /// <summary>The phone's pictures: a folder, named by the host.</summary>
    public class MediaLibrary : IDisposable
    {
        internal static string PicturesFolder = System.IO.Directory.GetCurrentDirectory();

        /// <summary>Writes NAME.jpg; a null or empty name is refused, as the phone does.</summary>
        public void SavePicture(string name, byte[] imageBuffer)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("A picture needs a name.", "name");
            string path = Path.Combine(PicturesFolder, name + ".jpg");
            File.WriteAllBytes(path, imageBuffer);
            PhoneIO.Say("MediaLibrary: saved " + path);
        }

        public void SavePicture(string name, Stream source)
        {
            var buffer = new MemoryStream();
            source.CopyTo(buffer);
            SavePicture(name, buffer.ToArray());
        }

        public void Dispose() { }
    }
}

namespace ExifLib
{
    /// <summary>What a JPEG says of itself; width and height come from its frame, so a photo without EXIF has them too.</summary>
    public class JpegInfo
    {
        public int FileSize;
        public int Width, Height;
        public string DateTime, Description, Make, Software, UserComment;
        public double ExposureTime, FNumber, XResolution, YResolution;
        public int Flash;
        public double[] GpsLatitude = new double[3], GpsLongitude = new double[3];
        public ExifGpsLatitudeRef GpsLatitudeRef;
        public ExifGpsLongitudeRef GpsLongitudeRef;
    }

    public enum ExifGpsLatitudeRef { Unknown, North, South }
    public enum ExifGpsLongitudeRef { Unknown, East, West }

    public static class ExifReader
    {
        public static JpegInfo ReadJpeg(Stream stream, string fileName)
        {
            stream.Position = 0;
            var info = new JpegInfo { FileSize = (int)stream.Length };
            var directories = ImageMetadataReader.ReadMetadata(stream);
            var frame = directories.OfType<JpegDirectory>().FirstOrDefault();
            var ifd0 = directories.OfType<ExifIfd0Directory>().FirstOrDefault();
            var sub = directories.OfType<ExifSubIfdDirectory>().FirstOrDefault();
            var gps = directories.OfType<GpsDirectory>().FirstOrDefault();
            if (frame != null)
            {
                info.Width = frame.GetImageWidth();
                info.Height = frame.GetImageHeight();
            }
            if (ifd0 != null)
            {
                info.DateTime = ifd0.GetString(ExifDirectoryBase.TagDateTime);
                info.Description = ifd0.GetString(ExifDirectoryBase.TagImageDescription);
                info.Make = ifd0.GetString(ExifDirectoryBase.TagMake);
                info.Software = ifd0.GetString(ExifDirectoryBase.TagSoftware);
                info.XResolution = Number(ifd0, ExifDirectoryBase.TagXResolution);
                info.YResolution = Number(ifd0, ExifDirectoryBase.TagYResolution);
            }
            if (sub != null)
            {
                info.UserComment = sub.GetDescription(ExifDirectoryBase.TagUserComment);
                info.ExposureTime = Number(sub, ExifDirectoryBase.TagExposureTime);
                info.FNumber = Number(sub, ExifDirectoryBase.TagFNumber);
                info.Flash = (int)Number(sub, ExifDirectoryBase.TagFlash);
            }
            if (gps != null)
            {
                info.GpsLatitude = Degrees(gps, GpsDirectory.TagLatitude);
                info.GpsLongitude = Degrees(gps, GpsDirectory.TagLongitude);
                string latitudeRef = gps.GetString(GpsDirectory.TagLatitudeRef), longitudeRef = gps.GetString(GpsDirectory.TagLongitudeRef);
                info.GpsLatitudeRef = latitudeRef == "N" ? ExifGpsLatitudeRef.North : latitudeRef == "S" ? ExifGpsLatitudeRef.South : ExifGpsLatitudeRef.Unknown;
                info.GpsLongitudeRef = longitudeRef == "E" ? ExifGpsLongitudeRef.East : longitudeRef == "W" ? ExifGpsLongitudeRef.West : ExifGpsLongitudeRef.Unknown;
            }
            stream.Position = 0;
            return info;
        }

        private static double Number(MetadataExtractor.Directory directory, int tag)
        {
            double value;
            return directory.TryGetDouble(tag, out value) ? value : 0;
        }

        /// <summary>Degrees, minutes and seconds; zeros where the photo has none.</summary>
        private static double[] Degrees(MetadataExtractor.Directory directory, int tag)
        {
            Rational[] parts = directory.GetRationalArray(tag);
            return parts == null || parts.Length != 3 ? new double[3] : parts.Select(p => p.ToDouble()).ToArray();
        }
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>The app's settings, kept as lines of key, type and value in the app's isolated storage.</summary>
    public class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null)
                {
                    applicationSettings = new IsolatedStorageSettings();
                    using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                        if (store.FileExists(FileName))
                            using (var reader = new StreamReader(store.OpenFile(FileName, FileMode.Open)))
                                for (string line; (line = reader.ReadLine()) != null;)
                                {
                                    string[] parts = line.Split('\t');
                                    // Each value is read back from text with Convert.ChangeType,
                                    // so only types it can convert, such as numbers, booleans and
                                    // strings, come back after a reload. The phone's settings
                                    // serialize any data-contract type.
                                    applicationSettings.values[parts[0]] = Convert.ChangeType(parts[2], Type.GetType(parts[1]), CultureInfo.InvariantCulture);
                                }
                }
                return applicationSettings;
            }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool Contains(string key) { return values.ContainsKey(key); }

        public void Save()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.CreateFile(FileName)))
                foreach (var pair in values)
                    writer.WriteLine(pair.Key + "\t" + pair.Value.GetType().FullName + "\t" + Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
        }
    }
}

namespace Microsoft.Devices { public static class PlaceholderForImports { } }
namespace System.Windows.Ink { public static class PlaceholderForImports { } }
namespace System.Windows.Documents { public static class PlaceholderForImports { } }
namespace System.Windows.Media.Animation { public static class PlaceholderForImports { } }
namespace System.Windows.Resources { public static class PlaceholderForImports { } }
