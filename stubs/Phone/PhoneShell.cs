// Stand-in for Microsoft.Phone: the page and frame with navigation and the back stack, orientation,
// Pivot, ApplicationBar, SystemTray and ProgressIndicator, ShellTile, the tasks (PhotoChooserTask,
// CameraCaptureTask, MarketplaceReviewTask) and DeviceStatus. Tasks ask on the host's input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation
{
    /// <summary>
    /// Navigation, pages, the pivot, the application bar, tiles and the photo tasks, run on the
    /// host's dispatcher. Navigate queues Open, which builds the page named by the .xaml's x:Class,
    /// lets the current page cancel, and pushes that page onto BackStack. BackKey lets the page see
    /// the key first, then closes any open InputPrompt, and otherwise goes back, returning false
    /// when the stack is empty. A chooser asks the host for a path within the pictures folder and
    /// raises Completed later, on the dispatcher.
    /// </summary>
    public enum NavigationMode { New, Back }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationMode NavigationMode { get; internal set; }
    }

    public class NavigatingCancelEventArgs : CancelEventArgs
    {
        public NavigationMode NavigationMode { get; internal set; }
    }

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; internal set; }
    }

    public class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }
        public bool Navigate(Uri source) { return frame.Navigate(source); }
    }
}

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation { Portrait = 1, Landscape = 2, PortraitUp = 5, LandscapeLeft = 18, LandscapeRight = 34 }
    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    public class OrientationChangedEventArgs : EventArgs
    {
        public PageOrientation Orientation { get; internal set; }
    }

    public class PhoneApplicationPage : Page
    {
        public PhoneApplicationPage()
        {
            Orientation = PageOrientation.PortraitUp;
            SupportedOrientations = SupportedPageOrientation.Portrait;
        }

        public IApplicationBar ApplicationBar { get; set; }
        public PageOrientation Orientation { get; set; }
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected virtual void OnBackKeyPress(CancelEventArgs e) { }
        internal void BackKeyPress(CancelEventArgs e) { OnBackKeyPress(e); }

        internal Size ScreenSize
        {
            // The screen is always 480 by 800, turned to 800 by 480 when the orientation has the
            // Landscape bit, whatever the device.
            get { return (Orientation & PageOrientation.Landscape) != 0 ? new Size(800, 480) : new Size(480, 800); }
        }

        /// <summary>The phone is turned; a page that does not support the new side stays as it is.</summary>
        internal bool Turn(PageOrientation orientation)
        {
            bool landscape = (orientation & PageOrientation.Landscape) != 0;
            if ((SupportedOrientations & (landscape ? SupportedPageOrientation.Landscape : SupportedPageOrientation.Portrait)) == 0)
                return false;
            Orientation = orientation;
            if (OrientationChanged != null)
                OrientationChanged(this, new OrientationChangedEventArgs { Orientation = orientation });
            return true;
        }
    }

    /// <summary>Shows one page at a time and keeps the back stack. Pages are found by their .xaml's x:Class.</summary>
    public class PhoneApplicationFrame : ContentControl
    {
        internal readonly Stack<Page> BackStack = new Stack<Page>();

        internal PhoneApplicationPage CurrentPage { get { return Content as PhoneApplicationPage; } }

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => Open(source));
            return true;
        }

        internal void Open(Uri source)
        {
            var doc = XamlLoader.Read(Application.Current.GetType().Assembly, source.OriginalString);
            if (doc == null)
                throw new InvalidOperationException("No page at " + source);
            Page current = CurrentPage;
            if (current != null)
            {
                var leaving = new NavigatingCancelEventArgs { NavigationMode = NavigationMode.New };
                current.NavigatingFrom(leaving);
                if (leaving.Cancel)
                    return;
            }
            string className = (string)doc.Root.Attribute(System.Xml.Linq.XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml"));
            var page = (Page)Activator.CreateInstance(Application.Current.GetType().Assembly.GetType(className));
            page.NavigationService = new NavigationService(this);
            string query = source.OriginalString.Contains('?') ? source.OriginalString.Substring(source.OriginalString.IndexOf('?') + 1) : "";
            page.NavigationContext = new NavigationContext
            {
                QueryString = query.Split('&').Where(p => p.Contains('=')).ToDictionary(p => p.Split('=')[0], p => Uri.UnescapeDataString(p.Split('=')[1]))
            };
            if (current != null)
                BackStack.Push(current);
            Content = page;
            page.NavigatedTo(new NavigationEventArgs { NavigationMode = NavigationMode.New });
        }

        public void GoBack()
        {
            Page current = CurrentPage;
            var leaving = new NavigatingCancelEventArgs { NavigationMode = NavigationMode.Back };
            current.NavigatingFrom(leaving);
            if (leaving.Cancel)
                return;
            Page previous = BackStack.Pop();
            Content = previous;
            previous.NavigatedTo(new NavigationEventArgs { NavigationMode = NavigationMode.Back });
        }

        /// <summary>The Back key: the page or an open prompt may cancel it; with nothing to go back to, the app closes (false).</summary>
        internal bool BackKey()
        {
            var e = new CancelEventArgs();
            CurrentPage.BackKeyPress(e);
            if (Coding4Fun.Phone.Controls.InputPrompt.Open != null)
            {
                // An open prompt closes itself on Back, after the page has seen the key.
                Coding4Fun.Phone.Controls.InputPrompt.Open.Hide();
                e.Cancel = true;
            }
            if (e.Cancel)
                return true;
            if (BackStack.Count == 0)
                return false;
            GoBack();
            return true;
        }
    }

    [ContentProperty("Content")]
    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    /// <summary>Pages of a pivot; only the selected one is shown.</summary>
    [ContentProperty("Items")]
    public class Pivot : Control
    {
        private int selectedIndex;

        public Pivot() { Items = new UIElementCollection(this); }

        public UIElementCollection Items { get; private set; }
        public object Title { get; set; }
        public bool IsLocked { get; set; }
        public event SelectionChangedEventHandler SelectionChanged;

        public object SelectedItem { get { return Items.ElementAtOrDefault(selectedIndex); } }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value == selectedIndex)
                    return;
                selectedIndex = value;
                // The event is raised with empty SelectionChangedEventArgs in this stub, whereas
                // the phone's Pivot fills AddedItems and RemovedItems with the new and former
                // items.
                if (SelectionChanged != null)
                    SelectionChanged(this, new SelectionChangedEventArgs());
            }
        }

        internal override IEnumerable<UIElement> LogicalChildren { get { return Items; } }
    }
}

namespace Microsoft.Phone.Shell
{
    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
    }

    public class ApplicationBarStateChangedEventArgs : EventArgs
    {
        public bool IsMenuVisible { get; internal set; }
    }

    [ContentProperty("Buttons")]
    public class ApplicationBar : IApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
        public event EventHandler<ApplicationBarStateChangedEventArgs> StateChanged;

        internal bool IsMenuOpen { get; private set; }

        internal void SetMenu(bool open)
        {
            IsMenuOpen = open;
            if (StateChanged != null)
                StateChanged(this, new ApplicationBarStateChangedEventArgs { IsMenuVisible = open });
        }
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public event EventHandler Click;
        internal void RaiseClick() { if (Click != null) Click(this, EventArgs.Empty); }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public class ProgressIndicator : DependencyObject
    {
        public bool IsVisible { get; set; }
        public bool IsIndeterminate { get; set; }
        public string Text { get; set; }
    }

    public static class SystemTray
    {
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), new PropertyMetadata(true));
        public static readonly DependencyProperty ProgressIndicatorProperty = DependencyProperty.RegisterAttached("ProgressIndicator", typeof(ProgressIndicator), typeof(SystemTray), new PropertyMetadata(null));
        public static void SetIsVisible(DependencyObject element, bool isVisible) { element.SetValue(IsVisibleProperty, isVisible); }
        public static void SetProgressIndicator(DependencyObject element, ProgressIndicator progressIndicator) { element.SetValue(ProgressIndicatorProperty, progressIndicator); }
    }

    public abstract class ShellTileData { }

    public class StandardTileData : ShellTileData
    {
        public Uri BackBackgroundImage { get; set; }
        public string BackTitle { get; set; }
    }

    /// <summary>The app's primary tile; Update prints what it shows.</summary>
    public class ShellTile
    {
        public static IEnumerable<ShellTile> ActiveTiles { get; } = new[] { new ShellTile() };

        public void Update(ShellTileData data)
        {
            // The cast throws for any tile data other than StandardTileData.
            var standard = (StandardTileData)data;
            PhoneIO.Say("ShellTile: back of the tile shows \"" + standard.BackTitle + "\" over " + standard.BackBackgroundImage);
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { None, OK, Cancel }

    public class TaskEventArgs : EventArgs
    {
        public TaskResult TaskResult { get; internal set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public Stream ChosenPhoto { get; internal set; }
        public string OriginalFileName { get; internal set; }
    }

    /// <summary>Asks for a JPEG's path, relative to the pictures folder or whole; an empty line cancels.
    /// The answer comes back on the UI thread after Show returns; Show throws while a question is open.</summary>
    public abstract class ChooserBase<TTaskEventArgs> where TTaskEventArgs : TaskEventArgs
    {
        private bool open;
        public event EventHandler<TTaskEventArgs> Completed;

        public void Show()
        {
            if (open)
                throw new InvalidOperationException("Navigation is not allowed when the task is not in the foreground.");
            open = true;
            System.Windows.Threading.Dispatcher.Current.BeginInvoke(() =>
            {
                string path = PhoneIO.Ask(GetType().Name + ": path of a JPEG (an empty line cancels)?");
                open = false;
                var result = new PhotoResult { TaskResult = TaskResult.Cancel };
                if (!string.IsNullOrWhiteSpace(path))
                {
                    string full = Path.Combine(Microsoft.Xna.Framework.Media.MediaLibrary.PicturesFolder, path.Trim());
                    if (File.Exists(full))
                        result = new PhotoResult { TaskResult = TaskResult.OK, ChosenPhoto = new MemoryStream(File.ReadAllBytes(full)), OriginalFileName = full };
                    else
                        PhoneIO.Say(GetType().Name + ": no picture at " + full);
                }
                if (Completed != null)
                    Completed(this, (TTaskEventArgs)(TaskEventArgs)result);
            });
        }
    }

    public class PhotoChooserTask : ChooserBase<PhotoResult> { }
    public class CameraCaptureTask : ChooserBase<PhotoResult> { }

    public class MarketplaceReviewTask
    {
        public void Show() { PhoneIO.Say("MarketplaceReviewTask: the store would open on the app's review page."); }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
        /// <summary>The memory this machine lets the app use.</summary>
        public static long ApplicationMemoryUsageLimit { get { return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes; } }
    }
}
