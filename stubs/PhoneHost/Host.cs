// Stand-in for the phone itself: starts App as the phone does, opens the page that
// Properties/WMAppManifest.xml names, and drives the pages by typed commands, one a line. Everything
// runs on this one UI thread; after each command, what the app posted runs before the next is read.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Media;
using SkiaSharp;

namespace PhoneHost
{
    public class Host
    {
        public const string Help = @"Commands:
  tap NAME|TEXT          tap an element by name, a button by its text, or an app bar button or menu item by its text
  slide NAME VALUE       set a slider
  type NAME TEXT         type into a text box (it then loses focus)
  drag NAME DX DY        drag on an element
  pinch NAME RATIO       pinch on an element, the fingers ending RATIO times as far apart
  press|move|release NAME X Y   touch an element at a point in its own coordinates
  frame DX DY            manipulate the crop frame
  pivot N                pick a pivot page
  menu open|close        open or close the app bar menu
  turn portrait|landscapeleft|landscaperight
  back                   the Back key
  open URI               open a page by its URI, as from a tile
  show                   print the page's elements and the app bar
  png NAME FILE          save the image an element shows as PNG
  quit";

        private PhoneApplicationFrame frame;

        /// <summary>Set when the app has closed, by Back or because it stopped.</summary>
        public bool Closed { get; private set; }

        /// <summary>Set when a fault of the app stopped it.</summary>
        public bool Stopped { get; private set; }

        public Host(string picturesFolder, TextReader input, TextWriter output)
        {
            PhoneIO.In = input;
            PhoneIO.Out = output;
            MediaLibrary.PicturesFolder = Path.GetFullPath(picturesFolder);
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            InputPrompt.Open = null;
        }

        private PhoneApplicationPage Page { get { return frame.CurrentPage; } }

        /// <summary>Starts App and opens the start page that the app's manifest names.</summary>
        public void Start(Type appType)
        {
            // The phone gives every app a Shared/ShellContent folder in isolated storage; this
            // host has to make it before App starts.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                store.CreateDirectory("Shared/ShellContent");
            var app = (Application)Activator.CreateInstance(appType);
            frame = (PhoneApplicationFrame)app.RootVisual;
            using (var manifest = appType.Assembly.GetManifestResourceStream("WMAppManifest.xml"))
            {
                string start = XDocument.Load(manifest).Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
                Guard(() => frame.Open(new Uri("/" + start, UriKind.Relative)));
            }
        }

        /// <summary>Reads commands until quit, the end of input, or the app closes.</summary>
        public int Loop()
        {
            string line;
            while (!Closed && (line = PhoneIO.In.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                    break;
                Run(line);
            }
            return Stopped ? 1 : 0;
        }

        /// <summary>Runs one command, then everything the app posted in answer.</summary>
        public void Run(string line)
        {
            InputPrompt prompt = InputPrompt.Open;
            if (prompt != null && line.Trim() == "tap cancel")
                Guard(() => prompt.Answer(null, PopUpResult.Cancelled));
            else if (prompt != null && line.Trim() != "back")
                Guard(() => prompt.Answer(line));
            else if (line.Trim() != "")
                Guard(() => Command(line.Trim().Split(' ').Where(w => w != "").ToArray()));
        }

        /// <summary>Runs the action and the UI thread's work. A fault of the app closes it, as on the phone.</summary>
        private void Guard(Action action)
        {
            try
            {
                Dispatcher.Current.UiThread = Thread.CurrentThread;
                Dispatcher.Current.Pump();
                action();
                Dispatcher.Current.Pump();
            }
            catch (HostException e)
            {
                PhoneIO.Say(e.Message);
            }
            catch (Exception e)
            {
                PhoneIO.Say("The app stopped: " + e);
                Closed = Stopped = true;
            }
            finally
            {
                Dispatcher.Current.UiThread = null;
            }
        }

        private class HostException : Exception
        {
            public HostException(string message) : base(message) { }
        }

        private void Command(string[] w)
        {
            string rest = string.Join(" ", w.Skip(1));
            switch (w[0])
            {
                case "tap": Tap(rest); break;
                case "slide": Find<Slider>(w[1]).Value = Number(w[2]); break;
                case "type":
                    var box = Find<TextBox>(w[1]);
                    box.Text = string.Join(" ", w.Skip(2));
                    box.RaiseLostFocus();
                    break;
                case "drag": GestureService.GetGestureListener(Find<FrameworkElement>(w[1])).Drag(Number(w[2]), Number(w[3])); break;
                case "pinch": GestureService.GetGestureListener(Find<FrameworkElement>(w[1])).Pinch(Find<FrameworkElement>(w[1]), Number(w[2])); break;
                case "press":
                case "move":
                case "release":
                    var point = new Point(Number(w[2]), Number(w[3]));
                    if (w[0] == "release")
                    {
                        // The finger reaches the point, and a frame is drawn, before it lifts.
                        Find<UIElement>(w[1]).RaisePointer("move", point);
                        Dispatcher.Current.Pump();
                    }
                    Find<UIElement>(w[1]).RaisePointer(w[0], point);
                    break;
                case "frame":
                    UIElement cropFrame = Tree(Page).FirstOrDefault(e => e.HasManipulationDelta && Layout.IsShown(e));
                    if (cropFrame == null)
                        throw new HostException("No crop frame is shown.");
                    cropFrame.RaiseManipulationDelta(new Point(Number(w[1]), Number(w[2])));
                    break;
                case "pivot":
                    var pivot = Tree(Page).OfType<Pivot>().First();
                    if (pivot.IsLocked)
                        throw new HostException("The pivot is locked.");
                    pivot.SelectedIndex = (int)Number(w[1]);
                    break;
                case "menu": Bar().SetMenu(w[1] == "open"); break;
                case "turn":
                    var side = w[1] == "portrait" ? PageOrientation.PortraitUp : (PageOrientation)Enum.Parse(typeof(PageOrientation), w[1], true);
                    if (!Page.Turn(side))
                        PhoneIO.Say("The page stays as it is: it does not support " + side + ".");
                    break;
                case "back":
                    if (!frame.BackKey())
                    {
                        PhoneIO.Say("The app closed.");
                        Closed = true;
                    }
                    break;
                case "open": frame.Open(new Uri(rest, UriKind.Relative)); break;
                case "show": Show(); break;
                case "png":
                    var image = Find<Image>(w[1]).Source as WriteableBitmap;
                    if (image == null)
                        throw new HostException(w[1] + " shows no picture.");
                    using (SKBitmap skia = image.ToSkia())
                    using (SKData png = skia.Encode(SKEncodedImageFormat.Png, 100))
                    using (FileStream file = File.Create(Path.Combine(MediaLibrary.PicturesFolder, w[2])))
                        png.SaveTo(file);
                    PhoneIO.Say("Saved " + Path.Combine(MediaLibrary.PicturesFolder, w[2]));
                    break;
                case "help": PhoneIO.Say(Help); break;
                default: throw new HostException("Unknown command; type help.");
            }
        }

        private static double Number(string text)
        {
            return double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
        }

        private ApplicationBar Bar()
        {
            var bar = Page.ApplicationBar as ApplicationBar;
            if (bar == null || !bar.IsVisible)
                throw new HostException("No app bar is shown.");
            return bar;
        }

        private static IEnumerable<UIElement> Tree(UIElement root)
        {
            yield return root;
            foreach (UIElement child in root.LogicalChildren)
                foreach (UIElement e in Tree(child))
                    yield return e;
        }

        private T Find<T>(string name) where T : class
        {
            var found = Page.FindName(name) as T;
            if (found == null)
                throw new HostException("No " + typeof(T).Name + " named " + name + " on this page.");
            if (found is UIElement && !Layout.IsShown(found as UIElement))
                throw new HostException(name + " is not shown.");
            return found;
        }

        /// <summary>An element by name, a button by its text, else the app bar's button or menu item of that text.</summary>
        private void Tap(string name)
        {
            var element = Page.FindName(name) as UIElement
                ?? Tree(Page).OfType<Button>().FirstOrDefault(b => Equals(b.Content, name) && Layout.IsShown(b));
            if (element != null)
            {
                if (!Layout.IsShown(element))
                    throw new HostException(name + " is not shown.");
                if (element is Control && !((Control)element).IsEnabled)
                    throw new HostException(name + " is not enabled.");
                element.RaiseTap();
                if (element is Button)
                    ((Button)element).RaiseClick();
                return;
            }
            ApplicationBar bar = Bar();
            var item = bar.Buttons.Cast<ApplicationBarMenuItem>().FirstOrDefault(b => b.Text == name);
            if (item == null)
            {
                item = bar.MenuItems.Cast<ApplicationBarMenuItem>().FirstOrDefault(b => b.Text == name);
                if (item == null)
                    throw new HostException("Nothing called " + name + " on this page.");
                if (!bar.IsMenuOpen)
                    bar.SetMenu(true);
                bar.SetMenu(false);
            }
            item.RaiseClick();
        }

        /// <summary>Prints the page's elements that show something, and the app bar.</summary>
        private void Show()
        {
            PhoneIO.Say("Page " + Page.GetType().Name + ", " + Page.Orientation);
            foreach (FrameworkElement e in Tree(Page).OfType<FrameworkElement>().Skip(1))
            {
                string text = null;
                if (e is TextBlock) text = "\"" + ((TextBlock)e).Text + "\"";
                else if (e is TextBox) text = "text box \"" + ((TextBox)e).Text + "\"";
                else if (e is Slider) text = "slider " + ((Slider)e).Value + " (" + ((Slider)e).Minimum + " to " + ((Slider)e).Maximum + ")";
                else if (e is Button) text = "button \"" + ((Button)e).Content + "\"" + (((Button)e).IsEnabled ? "" : " disabled");
                else if (e is Image) text = Describe((Image)e);
                else if (e.Name != null) text = e.GetType().Name;
                if (text == null)
                    continue;
                PhoneIO.Say("  " + (e.Name == null ? "" : e.Name + ": ") + text + (Layout.IsShown(e) ? "" : " (hidden)"));
            }
            var bar = Page.ApplicationBar as ApplicationBar;
            if (bar != null)
                PhoneIO.Say("  app bar" + (bar.IsVisible ? "" : " (hidden)") + (bar.IsMenuOpen ? " (menu open)" : "") + ": "
                    + string.Join(", ", bar.Buttons.Cast<ApplicationBarMenuItem>().Select(b => b.Text))
                    + "; menu: " + string.Join(", ", bar.MenuItems.Cast<ApplicationBarMenuItem>().Select(b => b.Text)));
        }

        private static string Describe(Image image)
        {
            var bitmap = image.Source as BitmapSource;
            if (bitmap == null)
                return "image, empty";
            string text = string.Format("image {0}x{1}, shown at {2:0}x{3:0}", bitmap.PixelWidth, bitmap.PixelHeight, image.ActualWidth, image.ActualHeight);
            var transform = image.RenderTransform as System.Windows.Media.CompositeTransform;
            if (transform != null)
                text += string.Format(", scale {0:0.##}, moved {1:0},{2:0}", transform.ScaleX, transform.TranslateX, transform.TranslateY);
            return text;
        }
    }
}
