// Stand-in for Silverlight's element tree as the phone runs it: UIElement and FrameworkElement with
// the layout figures the code reads (ActualWidth and ActualHeight, TransformToVisual), Binding,
// panels, controls, shapes, brushes, transforms, input events and MessageBox.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Markup
{
    /// <summary>Names the property that an element's XAML children go into.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }
}

namespace System.Windows
{
    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        /// <summary>
        /// No check is made here for a negative width or height, unlike Silverlight, whose Size
        /// constructor throws an ArgumentException for either.
        /// </summary>
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public enum Visibility { Visible, Collapsed }
    /// <summary>
    /// There is no Center member, unlike Silverlight, where Center is 1. The other members keep
    /// Silverlight's numbers, which Layout.Align depends on.
    /// </summary>
    public enum HorizontalAlignment { Left, Right = 2, Stretch }
    public enum VerticalAlignment { Top, Bottom = 2, Stretch }
    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { OK, Cancel }

    public class RoutedEventArgs : EventArgs { }
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T newValue) { NewValue = newValue; }
        public T NewValue { get; private set; }
    }
    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class SizeChangedEventArgs : RoutedEventArgs { }
    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public Transform RenderTransform { get; set; }
        public DependencyObject Parent { get; internal set; }

        public event EventHandler<GestureEventArgs> Tap;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseEventHandler MouseMove;
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;
        public event RoutedEventHandler LostFocus;

        internal virtual IEnumerable<UIElement> LogicalChildren { get { return Enumerable.Empty<UIElement>(); } }

        internal bool HasManipulationDelta { get { return ManipulationDelta != null; } }

        internal void RaiseTap() { if (Tap != null) Tap(this, new GestureEventArgs()); }
        internal void RaiseLostFocus() { if (LostFocus != null) LostFocus(this, new RoutedEventArgs()); }

        /// <summary>A press, move or release at a point given in this element's own coordinates.</summary>
        internal void RaisePointer(string what, Point point)
        {
            var e = new MouseButtonEventArgs { Source = this, Point = point };
            if (what == "press")
            {
                if (ManipulationStarted != null) ManipulationStarted(this, new ManipulationStartedEventArgs());
                if (MouseLeftButtonDown != null) MouseLeftButtonDown(this, e);
            }
            else if (what == "move")
            {
                if (MouseMove != null) MouseMove(this, e);
            }
            else
            {
                if (MouseLeftButtonUp != null) MouseLeftButtonUp(this, e);
                Touch.Report();
            }
        }

        internal void RaiseManipulationDelta(Point translation)
        {
            if (ManipulationDelta != null)
                ManipulationDelta(this, new ManipulationDeltaEventArgs { DeltaManipulation = new ManipulationDelta { Translation = translation } });
        }

        /// <summary>
        /// The result is only the offset between the two elements' origins, and any scale in a
        /// render transform is left out. Silverlight's result includes every transform between the
        /// two elements.
        /// </summary>
        public GeneralTransform TransformToVisual(UIElement visual)
        {
            Point from = Layout.Origin(this), to = Layout.Origin(visual);
            return new OffsetTransform { X = from.X - to.X, Y = from.Y - to.Y };
        }

        /// <summary>
        /// This does nothing here, unlike Silverlight, where it runs a layout pass at once. In this
        /// stub, sizes are computed whenever they are read.
        /// </summary>
        public void UpdateLayout() { }
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));

        private readonly List<BindingExpression> bindings = new List<BindingExpression>();
        private object dataContext;
        private Size shownSize;

        public string Name { get; set; }
        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public double MaxWidth { get; set; } = double.PositiveInfinity;
        public double MaxHeight { get; set; } = double.PositiveInfinity;
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        /// <summary>
        /// This is computed from this stub's Layout each time it is read, rather than taken from a
        /// finished layout pass as in Silverlight.
        /// </summary>
        public double ActualWidth { get { return Layout.Measure(this).Width; } }
        public double ActualHeight { get { return Layout.Measure(this).Height; } }

        public event SizeChangedEventHandler SizeChanged;

        /// <summary>Inherited from the parent unless set here; setting it updates the bindings below.</summary>
        public object DataContext
        {
            get
            {
                if (dataContext != null) return dataContext;
                var parent = Parent as FrameworkElement;
                return parent == null ? null : parent.DataContext;
            }
            set { dataContext = value; RefreshBindings(); }
        }

        public void SetBinding(DependencyProperty dp, Binding binding)
        {
            var expression = new BindingExpression(this, dp, binding);
            bindings.Add(expression);
            expression.Refresh();
        }

        internal void RefreshBindings()
        {
            foreach (BindingExpression b in bindings)
                b.Refresh();
            foreach (FrameworkElement child in LogicalChildren.OfType<FrameworkElement>())
                child.RefreshBindings();
        }

        public object FindName(string name)
        {
            DependencyObject node = this;
            while (!(node is Page) && node is UIElement && ((UIElement)node).Parent != null)
                node = ((UIElement)node).Parent;
            object found;
            return XamlLoader.Names(node).TryGetValue(name, out found) ? found : null;
        }

        /// <summary>One layout pass: raises SizeChanged where the shown size has changed; true if any did.</summary>
        internal bool LayoutPass()
        {
            bool raised = false;
            Size now = Layout.Measure(this);
            if (!now.Equals(shownSize))
            {
                shownSize = now;
                if (SizeChanged != null)
                {
                    SizeChanged(this, new SizeChangedEventArgs());
                    raised = true;
                }
            }
            foreach (FrameworkElement child in LogicalChildren.OfType<FrameworkElement>().ToList())
                raised |= child.LayoutPass();
            return raised;
        }
    }

    /// <summary>Where elements stand: each is placed by its alignment and margin in its parent, by
    /// Canvas.Left and Top in a Canvas, and moved by its translate transform.</summary>
    internal static class Layout
    {
        internal static Size Measure(FrameworkElement e)
        {
            Size space = Space(e);
            var image = e as Image;
            var bitmap = image == null ? null : image.Source as System.Windows.Media.Imaging.BitmapSource;
            if (image != null)
            {
                if (bitmap == null || bitmap.PixelWidth == 0 || bitmap.PixelHeight == 0)
                    return new Size(0, 0);
                double scale = Math.Min(space.Width / bitmap.PixelWidth, space.Height / bitmap.PixelHeight);
                if (double.IsInfinity(scale))
                    scale = 1;
                return new Size(bitmap.PixelWidth * scale, bitmap.PixelHeight * scale);
            }
            // An element with no Width or Height set, inside a Canvas, StackPanel or ScrollViewer,
            // measures 0 by 0 here. For example, a TextBlock in a StackPanel has an ActualWidth of
            // 0, whereas Silverlight measures its text.
            return new Size(double.IsInfinity(space.Width) ? 0 : space.Width, double.IsInfinity(space.Height) ? 0 : space.Height);
        }

        /// <summary>The room an element has: its own Width and Height, else what its parent gives it.</summary>
        private static Size Space(FrameworkElement e)
        {
            var page = e as Microsoft.Phone.Controls.PhoneApplicationPage;
            if (page != null)
                return page.ScreenSize;
            var parent = e.Parent as FrameworkElement;
            bool free = parent == null || parent is Canvas || parent is StackPanel || parent is ScrollViewer;
            Size outer = free ? new Size(double.PositiveInfinity, double.PositiveInfinity) : Measure(parent);
            double w = !double.IsNaN(e.Width) ? e.Width
                : e.HorizontalAlignment == HorizontalAlignment.Stretch || e is Image ? outer.Width - e.Margin.Left - e.Margin.Right : double.PositiveInfinity;
            double h = !double.IsNaN(e.Height) ? e.Height
                : e.VerticalAlignment == VerticalAlignment.Stretch || e is Image ? outer.Height - e.Margin.Top - e.Margin.Bottom : double.PositiveInfinity;
            return new Size(Math.Min(w, e.MaxWidth), Math.Min(h, e.MaxHeight));
        }

        internal static Point Origin(UIElement e)
        {
            var element = e as FrameworkElement;
            var parent = e.Parent as FrameworkElement;
            if (element == null || parent == null)
                return new Point(0, 0);
            Point p = Origin(parent);
            Size size = Measure(element), room = Measure(parent);
            Thickness m = element.Margin;
            double x, y;
            if (parent is Canvas)
            {
                x = (double)element.GetValue(Canvas.LeftProperty) + m.Left;
                y = (double)element.GetValue(Canvas.TopProperty) + m.Top;
            }
            else
            {
                x = Align((int)element.HorizontalAlignment, room.Width, size.Width, m.Left, m.Right);
                y = Align((int)element.VerticalAlignment, room.Height, size.Height, m.Top, m.Bottom);
            }
            var translate = element.RenderTransform as TranslateTransform;
            var composite = element.RenderTransform as CompositeTransform;
            if (translate != null) { x += translate.X; y += translate.Y; }
            if (composite != null) { x += composite.TranslateX; y += composite.TranslateY; }
            return new Point(p.X + x, p.Y + y);
        }

        /// <summary>0 is left or top, 2 right or bottom, else centred.</summary>
        private static double Align(int alignment, double room, double size, double before, double after)
        {
            if (alignment == 0 || double.IsInfinity(room)) return before;
            if (alignment == 2) return room - after - size;
            return before + (room - before - after - size) / 2;
        }

        /// <summary>Shown when the element and all above it are visible, on the selected pivot page.</summary>
        internal static bool IsShown(UIElement e)
        {
            for (UIElement node = e; node != null; node = node.Parent as UIElement)
            {
                if (node.Visibility != Visibility.Visible)
                    return false;
                var pivot = node.Parent as Microsoft.Phone.Controls.Pivot;
                if (pivot != null && pivot.SelectedItem != node)
                    return false;
            }
            return true;
        }
    }

    /// <summary>The app declares no resources of its own, so what it finds are the phone's theme resources.</summary>
    public class ResourceDictionary
    {
        /// <summary>
        /// Only this one theme brush is known, so any other theme key gives null here. The phone's
        /// real theme supplies many more brushes.
        /// </summary>
        private static readonly Dictionary<object, object> Theme = new Dictionary<object, object>
        {
            { "PhoneSubtleBrush", new SolidColorBrush(Color.FromArgb(0x99, 0xFF, 0xFF, 0xFF)) },
        };

        public object this[object key]
        {
            get
            {
                object value;
                return Theme.TryGetValue(key, out value) ? value : null;
            }
        }
    }

    public class Application
    {
        public Application() { Current = this; Resources = new ResourceDictionary(); }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; private set; }
        public UIElement RootVisual { get; set; }

        /// <summary>Builds the component's element tree from the .xaml that the build embedded.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.LoadComponent(component, resourceLocator);
        }
    }

    /// <summary>Prints the message; with OK and Cancel, reads the answer, "cancel" or anything else for OK.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            PhoneIO.Say("MessageBox: " + (caption == "" ? "" : caption + ": ") + messageBoxText);
            if (button == MessageBoxButton.OK)
                return MessageBoxResult.OK;
            string answer = PhoneIO.Ask("  ok or cancel?");
            return answer != null && answer.Trim().ToLowerInvariant() == "cancel" ? MessageBoxResult.Cancel : MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Data
{
    public class Binding
    {
        public Binding(string path) { Path = path; }
        internal string Path;
        public object Source { get; set; }
    }

    /// <summary>Keeps one target property in step with its source's property, one way.</summary>
    internal class BindingExpression
    {
        private readonly FrameworkElement target;
        private readonly DependencyProperty property;
        private readonly Binding binding;
        private object source;

        internal BindingExpression(FrameworkElement target, DependencyProperty property, Binding binding)
        {
            this.target = target;
            this.property = property;
            this.binding = binding;
        }

        internal void Refresh()
        {
            object now = binding.Source ?? target.DataContext;
            if (now != source)
            {
                if (source is INotifyPropertyChanged) ((INotifyPropertyChanged)source).PropertyChanged -= OnSourceChanged;
                if (source is DependencyObject) ((DependencyObject)source).Changed -= OnChanged;
                source = now;
                if (source is INotifyPropertyChanged) ((INotifyPropertyChanged)source).PropertyChanged += OnSourceChanged;
                if (source is DependencyObject) ((DependencyObject)source).Changed += OnChanged;
            }
            Update();
        }

        private void OnSourceChanged(object sender, PropertyChangedEventArgs e) { OnChanged(e.PropertyName); }

        private void OnChanged(string name)
        {
            if (name == binding.Path)
                Update();
        }

        private void Update()
        {
            PropertyInfo from = source == null ? null : source.GetType().GetProperty(binding.Path);
            if (from == null)
                return;
            object value = from.GetValue(source);
            PropertyInfo to = target.GetType().GetProperty(property.Name);
            if (to == null)
                target.SetValue(property, value);
            else
                to.SetValue(target, to.PropertyType == typeof(string) && value != null ? value.ToString() : value);
        }
    }
}

namespace System.Windows.Media
{
    public enum Stretch { Uniform }

    public abstract class Brush : DependencyObject { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public abstract class GeneralTransform : DependencyObject
    {
        public abstract Point Transform(Point point);
    }

    public abstract class Transform : GeneralTransform { }

    internal class OffsetTransform : GeneralTransform
    {
        internal double X, Y;
        public override Point Transform(Point point) { return new Point(point.X + X, point.Y + Y); }
    }

    public class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
        public override Point Transform(Point point) { return new Point(point.X + X, point.Y + Y); }
    }

    public class CompositeTransform : Transform
    {
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double TranslateX { get; set; }
        public double TranslateY { get; set; }
        /// <summary>
        /// There is no rotation, skew or centre here, unlike Silverlight's CompositeTransform.
        /// Points are only scaled about the origin and then translated.
        /// </summary>
        public override Point Transform(Point point) { return new Point(point.X * ScaleX + TranslateX, point.Y * ScaleY + TranslateY); }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs { }

    public class MouseEventArgs : RoutedEventArgs
    {
        internal UIElement Source;
        internal Point Point;

        /// <summary>The point in the coordinates of relativeTo.</summary>
        public Point GetPosition(UIElement relativeTo)
        {
            // A null relativeTo throws here, because Layout.Origin reads its Parent. Silverlight
            // instead gives the position relative to the whole plug-in.
            Point from = Layout.Origin(Source), to = Layout.Origin(relativeTo);
            return new Point(Point.X + from.X - to.X, Point.Y + from.Y - to.Y);
        }
    }
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public class MouseButtonEventArgs : MouseEventArgs { }
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class ManipulationStartedEventArgs : RoutedEventArgs { }

    public class ManipulationDelta
    {
        public Point Translation { get; internal set; }
    }

    public class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public ManipulationDelta DeltaManipulation { get; internal set; }
    }

    public enum TouchAction { Up }

    public class TouchPoint
    {
        public TouchAction Action { get; internal set; }
    }

    /// <summary>A finger lifted.</summary>
    public class TouchFrameEventArgs : EventArgs
    {
        public TouchPoint GetPrimaryTouchPoint(UIElement relativeTo)
        {
            // The relativeTo argument is ignored and the action is always Up. Silverlight reports
            // the real touch point, whose action may also be Down or Move.
            return new TouchPoint { Action = TouchAction.Up };
        }
    }
    public delegate void TouchFrameEventHandler(object sender, TouchFrameEventArgs e);

    /// <summary>Reports each finger lifted anywhere on the screen.</summary>
    public static class Touch
    {
        /// <summary>
        /// This is raised only when a pointer is released, and always with a null sender.
        /// Silverlight raises FrameReported for every touch frame, including presses and moves.
        /// </summary>
        public static event TouchFrameEventHandler FrameReported;

        internal static void Report()
        {
            if (FrameReported != null)
                FrameReported(null, new TouchFrameEventArgs());
        }
    }
}

namespace System.Windows.Controls
{
    public class UIElementCollection : IEnumerable<UIElement>
    {
        private readonly List<UIElement> items = new List<UIElement>();
        private readonly UIElement owner;

        internal UIElementCollection(UIElement owner) { this.owner = owner; }

        public int Count { get { return items.Count; } }

        public void Add(UIElement element)
        {
            items.Add(element);
            element.Parent = owner;
            if (element is FrameworkElement)
                ((FrameworkElement)element).RefreshBindings();
        }

        public bool Remove(UIElement element)
        {
            if (element == null || !items.Remove(element))
                return false;
            element.Parent = null;
            return true;
        }

        public void Clear()
        {
            foreach (UIElement e in items.ToList())
                Remove(e);
        }

        public IEnumerator<UIElement> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; private set; }
        internal override IEnumerable<UIElement> LogicalChildren { get { return Children; } }
    }

    /// <summary>
    /// Children are not stacked here. Layout places each one in the panel as if it were alone, so
    /// all start at the same top edge. Silverlight lays them out one after another.
    /// </summary>
    public class StackPanel : Panel { }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
    }

    public class ColumnDefinition { }
    public class RowDefinition { }

    /// <summary>
    /// Row, column and span values are stored but Layout never reads them, so every child is placed
    /// across the whole grid. Silverlight puts each child in its own cell.
    /// </summary>
    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), new PropertyMetadata(0));
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), new PropertyMetadata(0));
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();

        public static void SetRow(UIElement element, int value) { element.SetValue(RowProperty, value); }
        public static void SetColumn(UIElement element, int value) { element.SetValue(ColumnProperty, value); }
        public static void SetRowSpan(UIElement element, int value) { element.SetValue(RowSpanProperty, value); }
        public static void SetColumnSpan(UIElement element, int value) { element.SetValue(ColumnSpanProperty, value); }
    }

    public class Border : FrameworkElement
    {
        public Thickness BorderThickness { get; set; }
        public Brush BorderBrush { get; set; }
    }

    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
        public Brush BorderBrush { get; set; }
        public double FontSize { get; set; }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        private object content;
        public object Content
        {
            get { return content; }
            set
            {
                if (content is UIElement) ((UIElement)content).Parent = null;
                content = value;
                if (value is UIElement) ((UIElement)value).Parent = this;
                if (value is FrameworkElement) ((FrameworkElement)value).RefreshBindings();
            }
        }
        internal override IEnumerable<UIElement> LogicalChildren { get { return content is UIElement ? new[] { (UIElement)content } : Enumerable.Empty<UIElement>(); } }
    }

    public class UserControl : ContentControl { }
    public class ScrollViewer : ContentControl { }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;
        internal void RaiseClick() { if (Click != null) Click(this, new RoutedEventArgs()); }
    }

    public class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(""));
        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
    }

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata(""));
        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
    }

    /// <summary>Setting Value, from code too, raises ValueChanged at once; it is kept within Minimum and Maximum.</summary>
    public class Slider : Control
    {
        private double value;
        public double Minimum { get; set; }
        public double Maximum { get; set; } = 10;
        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        public double Value
        {
            get { return value; }
            set
            {
                double old = this.value;
                this.value = Math.Max(Minimum, Math.Min(Maximum, value));
                if (old != this.value && ValueChanged != null)
                    ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(this.value));
            }
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; } = Stretch.Uniform;
    }

    public class SelectionChangedEventArgs : RoutedEventArgs { }
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>A page of the app, with its navigation.</summary>
    public class Page : UserControl
    {
        public System.Windows.Navigation.NavigationService NavigationService { get; internal set; }
        public System.Windows.Navigation.NavigationContext NavigationContext { get; internal set; }
        protected virtual void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e) { }

        internal void NavigatedTo(System.Windows.Navigation.NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void NavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e) { OnNavigatingFrom(e); }
    }
}
