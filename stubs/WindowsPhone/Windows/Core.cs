// Stand-in of Silverlight's element core (System.Windows): dependency objects keep their values, elements keep their
// properties and raise plain .NET events when the host or the app raises them. Nothing is laid out or drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public class PropertyMetadata
    {
        public object DefaultValue;
        public PropertyChangedCallback Callback;
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(PropertyChangedCallback callback) { Callback = callback; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback callback) { DefaultValue = defaultValue; Callback = callback; }
    }

    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public DependencyProperty Property { get; internal set; }
        public object OldValue { get; internal set; }
        public object NewValue { get; internal set; }
    }

    public class DependencyProperty
    {
        public static readonly object UnsetValue = new object();
        internal string Name;
        internal Type PropertyType;
        internal Type OwnerType;
        internal PropertyMetadata Metadata;

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty { Name = name, PropertyType = propertyType, OwnerType = ownerType, Metadata = typeMetadata };
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Register(name, propertyType, ownerType, defaultMetadata);
        }
    }

    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty dp)
        {
            object v;
            if (values.TryGetValue(dp, out v)) return v;
            if (dp.Metadata != null && dp.Metadata.DefaultValue != null) return dp.Metadata.DefaultValue;
            return dp.PropertyType.IsValueType ? Activator.CreateInstance(dp.PropertyType) : null;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            values[dp] = value;
            if (dp.Metadata != null && dp.Metadata.Callback != null && !Equals(old, value))
                dp.Metadata.Callback(this, new DependencyPropertyChangedEventArgs { Property = dp, OldValue = old, NewValue = value });
        }

        /// <summary>
        /// ClearValue only drops the local value and never invokes the metadata callback, unlike
        /// Silverlight, which reports the change when clearing alters the effective value.
        /// </summary>
        public void ClearValue(DependencyProperty dp) { values.Remove(dp); }

        public object ReadLocalValue(DependencyProperty dp)
        {
            object v;
            return values.TryGetValue(dp, out v) ? v : DependencyProperty.UnsetValue;
        }

        public Dispatcher Dispatcher { get { return Deployment.Current.Dispatcher; } }

        public bool CheckAccess() { return Dispatcher.CheckAccess(); }
    }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextWrapping { NoWrap, Wrap }
    public enum TextAlignment { Center, Left, Right, Justify }
    public enum FlowDirection { LeftToRight, RightToLeft }

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength) { }
        public Thickness(double left, double top, double right, double bottom) : this() { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public override string ToString() { return Left + "," + Top + "," + Right + "," + Bottom; }
    }

    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius) : this() { TopLeft = TopRight = BottomRight = BottomLeft = uniformRadius; }
        public double TopLeft { get; set; }
        public double TopRight { get; set; }
        public double BottomRight { get; set; }
        public double BottomLeft { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y) : this() { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height) : this() { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) : this() { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left { get { return X; } }
        public double Top { get { return Y; } }
        public double Right { get { return X + Width; } }
        public double Bottom { get { return Y + Height; } }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class UIElement : DependencyObject
    {
        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> DoubleTap;
        public event EventHandler<GestureEventArgs> Hold;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event KeyEventHandler KeyUp;
        public event KeyEventHandler KeyDown;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public Transform RenderTransform { get; set; }
        public Point RenderTransformOrigin { get; set; }
        public bool IsHitTestVisible { get; set; } = true;
        public Projection Projection { get; set; }
        public Brush OpacityMask { get; set; }
        public Geometry Clip { get; set; }
        /// <summary>
        /// DesiredSize and RenderSize are always zero here, and Measure, Arrange, UpdateLayout and
        /// the Invalidate methods do nothing, unlike Silverlight, where layout fills these sizes
        /// in.
        /// </summary>
        public Size DesiredSize { get { return new Size(); } }
        public Size RenderSize { get { return new Size(); } }

        public void InvalidateArrange() { }
        public void InvalidateMeasure() { }
        public void UpdateLayout() { }
        public void Measure(Size availableSize) { }
        public void Arrange(Rect finalRect) { }
        /// <summary>
        /// CaptureMouse always reports success in this stub, unlike Silverlight, which can refuse
        /// capture and return false.
        /// </summary>
        public bool CaptureMouse() { return true; }
        public void ReleaseMouseCapture() { }
        /// <summary>
        /// TransformToVisual gives a new TranslateTransform whatever the two elements are, unlike
        /// Silverlight, which gives the transform between their actual positions.
        /// </summary>
        public GeneralTransform TransformToVisual(UIElement visual) { return new TranslateTransform(); }

        // The host raises these as a finger would; the same args go up the tree (routed events bubble).
        internal void RaiseTap(GestureEventArgs e) { if (Tap != null) Tap(this, e); }
        /// <summary>
        /// Each Raise method invokes only this element's own handlers and nothing here hands the
        /// args to the Parent, unlike Silverlight, where these input events bubble up the tree.
        /// </summary>
        internal void RaiseDoubleTap(GestureEventArgs e) { if (DoubleTap != null) DoubleTap(this, e); }
        internal void RaiseHold(GestureEventArgs e) { if (Hold != null) Hold(this, e); }
        internal void RaiseMouseDown(MouseButtonEventArgs e) { if (MouseLeftButtonDown != null) MouseLeftButtonDown(this, e); }
        internal void RaiseMouseUp(MouseButtonEventArgs e) { if (MouseLeftButtonUp != null) MouseLeftButtonUp(this, e); }
        internal void RaiseKeyUp(KeyEventArgs e) { if (KeyUp != null) KeyUp(this, e); }
        internal void RaiseKeyDown(KeyEventArgs e) { if (KeyDown != null) KeyDown(this, e); }
        internal void RaiseGotFocus() { if (GotFocus != null) GotFocus(this, new RoutedEventArgs { OriginalSource = this }); }
        internal void RaiseLostFocus() { if (LostFocus != null) LostFocus(this, new RoutedEventArgs { OriginalSource = this }); }
        internal void RaiseManipulationDelta(ManipulationDeltaEventArgs e) { if (ManipulationDelta != null) ManipulationDelta(this, e); }
        internal void RaiseManipulationStarted() { if (ManipulationStarted != null) ManipulationStarted(this, new ManipulationStartedEventArgs()); }
        internal void RaiseManipulationCompleted() { if (ManipulationCompleted != null) ManipulationCompleted(this, new ManipulationCompletedEventArgs()); }
    }

    public class FrameworkElement : UIElement
    {
        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event SizeChangedEventHandler SizeChanged;
        public event EventHandler LayoutUpdated;

        ResourceDictionary resources;
        object dataContext;
        internal bool hasDataContext;
        internal Dictionary<string, object> nameScope;
        internal List<KeyValuePair<PropertyInfo, string>> bindings;

        public string Name { get; set; }
        public object Tag { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double MinWidth { get; set; }
        public double MinHeight { get; set; }
        public double MaxWidth { get; set; } = double.PositiveInfinity;
        public double MaxHeight { get; set; } = double.PositiveInfinity;
        /// <summary>
        /// ActualWidth and ActualHeight just echo Width and Height, with 0 for NaN, unlike
        /// Silverlight, which takes them from layout; for example, an element with Width unset
        /// reports 0 even when it has children.
        /// </summary>
        public double ActualWidth { get { return double.IsNaN(Width) ? 0 : Width; } }
        public double ActualHeight { get { return double.IsNaN(Height) ? 0 : Height; } }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public Style Style { get; set; }
        public FlowDirection FlowDirection { get; set; }
        public System.Globalization.CultureInfo Language { get; set; }
        public Cursors Cursor { get; set; }
        public DependencyObject Parent { get; internal set; }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
            set { resources = value; }
        }

        public object DataContext
        {
            get
            {
                if (hasDataContext) return dataContext;
                FrameworkElement p = Parent as FrameworkElement;
                return p == null ? null : p.DataContext;
            }
            set
            {
                dataContext = value;
                hasDataContext = true;
                Xaml.XamlLoader.ApplyBindings(this);
            }
        }

        // Names given in XAML are kept by the page (or template) that the XAML made; names set later by code on
        // elements in the tree are found too, as Silverlight registers them when the element joins the tree.
        public object FindName(string name)
        {
            FrameworkElement scope = this;
            while (scope.nameScope == null && scope.Parent is FrameworkElement) scope = (FrameworkElement)scope.Parent;
            object found;
            if (scope.nameScope != null && scope.nameScope.TryGetValue(name, out found)) return found;
            foreach (FrameworkElement fe in Xaml.XamlLoader.Descendants(scope))
            {
                if (fe.Name == name) return fe;
            }
            FrameworkElement up = scope.Parent as FrameworkElement;
            return up == null ? null : up.FindName(name);
        }

        // The children an element holds, for the tree walks of FindName, Loaded, bindings and VisualTreeHelper.
        internal virtual IEnumerable<object> LogicalChildren() { yield break; }

        internal void RaiseLoaded()
        {
            if (Loaded != null) Loaded(this, new RoutedEventArgs { OriginalSource = this });
            foreach (object c in new List<object>(LogicalChildren()))
            {
                FrameworkElement fe = c as FrameworkElement;
                if (fe != null) fe.RaiseLoaded();
            }
        }

        internal void RaiseUnloaded()
        {
            // RaiseUnloaded reaches only this element, not its LogicalChildren, unlike RaiseLoaded
            // above and unlike Silverlight, which raises Unloaded across the removed subtree.
            if (Unloaded != null) Unloaded(this, new RoutedEventArgs { OriginalSource = this });
        }

        internal static void Adopt(DependencyObject parent, object child)
        {
            FrameworkElement fe = child as FrameworkElement;
            if (fe != null) fe.Parent = parent;
        }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);
    public class SizeChangedEventArgs : RoutedEventArgs
    {
        public Size NewSize { get; internal set; }
        public Size PreviousSize { get; internal set; }
    }

    public enum Cursors { Arrow, Hand }

    public class ResourceDictionary : DependencyObject, IEnumerable
    {
        readonly Dictionary<object, object> items = new Dictionary<object, object>();
        public void Add(object key, object value) { items.Add(key, value); }
        public bool Contains(object key) { return items.ContainsKey(key); }
        public bool Remove(object key) { return items.Remove(key); }
        public void Clear() { items.Clear(); }
        public int Count { get { return items.Count; } }
        public ICollection Keys { get { return items.Keys; } }
        public object this[object key]
        {
            get { object v; return items.TryGetValue(key, out v) ? v : null; }
            set { items[key] = value; }
        }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class Style : DependencyObject
    {
        public Style() { Setters = new List<Setter>(); }
        public Style(Type targetType) : this() { TargetType = targetType; }
        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public List<Setter> Setters { get; private set; }
    }

    public class Setter : DependencyObject
    {
        public string Property { get; set; }
        public object Value { get; set; }
    }

    public class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent() { return Xaml.XamlLoader.Instantiate(this); }
    }

    public class FrameworkTemplate : DependencyObject
    {
        internal System.Xml.Linq.XElement Content;
        internal Xaml.XamlLoader Loader;
    }

    public class Deployment : DependencyObject
    {
        static readonly Deployment current = new Deployment();
        static readonly Dispatcher dispatcher = new Dispatcher();
        public static Deployment Current { get { return current; } }
        public new Dispatcher Dispatcher { get { return dispatcher; } }
    }

    public enum MessageBoxButton { OK = 0, OKCancel = 1 }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public static class MessageBox
    {
        // The host answers: it is shown the text and returns the user's choice.
        public static MessageBoxResult Show(string messageBoxText) { return Show(messageBoxText, "", MessageBoxButton.OK); }
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return WindowsPhone.PhoneHost.AnswerMessageBox(messageBoxText, caption, button);
        }
    }

    public static class VisualTreeHelperCore
    {
        internal static List<object> Children(DependencyObject reference)
        {
            FrameworkElement fe = reference as FrameworkElement;
            return fe == null ? new List<object>() : new List<object>(fe.LogicalChildren());
        }
    }
}

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }
}
