using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;
using ExifLib;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Xna.Framework.Media;

namespace PhotoLight
{
    /// <summary>
    /// The application, and the store of the photo being edited. The full photo is kept in
    /// isolated storage between applies; after a load only the preview stays in memory.
    /// </summary>
    public partial class App : Application
    {
        private const string PhotoFile = "photo.bin";
        private const string OldPhotoFile = "oldphoto.bin";

        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>The full-size photo while it is being worked on, else null.</summary>
        public WriteableBitmap LoadedPhoto { get; set; }

        /// <summary>The preview, fitted into the page's 480x800 image area.</summary>
        public WriteableBitmap SmallerBitmap { get; set; }

        public JpegInfo ExifInfo { get; set; }
        public string Size { get; private set; }
        public string Dimensions { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>False on a phone whose memory limit is that of a low-memory phone (150 MB or less).</summary>
        public bool hasEnoughMemory;

        /// <summary>What a page opened with id=token edits: the photo App holds, and its EXIF.</summary>
        public WriteableBitmap globalImage { get { return Read(PhotoFile); } }
        public JpegInfo globalInfo { get { return ExifInfo; } }

        public App()
        {
            InitializeComponent();
            hasEnoughMemory = DeviceStatus.ApplicationMemoryUsageLimit > 150L * 1024 * 1024;
            RootFrame = new PhoneApplicationFrame();
            RootVisual = RootFrame;
        }

        /// <summary>Brings the stored full photo back into LoadedPhoto.</summary>
        public void LoadPhoto()
        {
            LoadedPhoto = Read(PhotoFile);
        }

        public void SavePhoto()
        {
            Write(PhotoFile, LoadedPhoto);
        }

        /// <summary>Keeps the copy that an undo after an apply goes back to.</summary>
        public void SaveOldPhoto()
        {
            Write(OldPhotoFile, LoadedPhoto);
        }

        /// <summary>Brings the undo copy into LoadedPhoto; false when there is none.</summary>
        public bool LoadOldPhoto()
        {
            WriteableBitmap old = Read(OldPhotoFile);
            if (old == null)
                return false;
            LoadedPhoto = old;
            return true;
        }

        public void DeleteBackupPhoto()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(OldPhotoFile))
                    store.DeleteFile(OldPhotoFile);
            }
        }

        /// <summary>
        /// Makes the preview from LoadedPhoto, scaled down to fit 480x800 with its aspect kept, and
        /// sets the full photo's figures; Size is what it takes as a JPEG.
        /// </summary>
        public void Analyze()
        {
            Width = LoadedPhoto.PixelWidth;
            Height = LoadedPhoto.PixelHeight;
            double scale = Math.Min(1, Math.Min(480.0 / Width, 800.0 / Height));
            SmallerBitmap = LoadedPhoto.Resize(Math.Max(1, (int)(Width * scale)), Math.Max(1, (int)(Height * scale)), WriteableBitmapExtensions.Interpolation.Bilinear);
            Dimensions = Width + "x" + Height;
            using (MemoryStream stream = new MemoryStream())
            {
                LoadedPhoto.SaveJpeg(stream, Width, Height, 0, 95);
                Size = (stream.Length / 1024.0).ToString("F") + " KB";
            }
        }

        /// <summary>Saves the stored full photo as a JPEG into the media library; throws when that fails.</summary>
        public void SavePhotoToLibrary(string name)
        {
            WriteableBitmap photo = Read(PhotoFile);
            using (MemoryStream stream = new MemoryStream())
            using (MediaLibrary library = new MediaLibrary())
            {
                photo.SaveJpeg(stream, photo.PixelWidth, photo.PixelHeight, 0, 95);
                stream.Position = 0;
                library.SavePicture(name, stream);
            }
        }

        /// <summary>A stored photo is its width, its height and its pixels, so nothing is lost between applies.</summary>
        private static void Write(string file, WriteableBitmap photo)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (BinaryWriter writer = new BinaryWriter(store.CreateFile(file)))
            {
                writer.Write(photo.PixelWidth);
                writer.Write(photo.PixelHeight);
                writer.Write(MemoryMarshal.AsBytes(photo.Pixels.AsSpan()));
            }
        }

        private static WriteableBitmap Read(string file)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(file))
                    return null;
                using (BinaryReader reader = new BinaryReader(store.OpenFile(file, FileMode.Open)))
                {
                    WriteableBitmap photo = new WriteableBitmap(reader.ReadInt32(), reader.ReadInt32());
                    reader.BaseStream.ReadExactly(MemoryMarshal.AsBytes(photo.Pixels.AsSpan()));
                    return photo;
                }
            }
        }
    }
}
