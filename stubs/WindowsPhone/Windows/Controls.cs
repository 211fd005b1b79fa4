// Stand-in of Silverlight for Windows Phone's controls (System.Windows.Controls, .Primitives): they keep their
// properties, hold their children and raise their events when the host taps, types or picks. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }
    public enum SelectionMode { Single, Multiple, Extended }
    public enum GridUnitType { Auto, Pixel, Star }
    public enum ClickMode { Release, Press, Hover }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) : this() { Value = value; GridUnitType = type; }
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
    }

    public class Control : FrameworkElement
    {
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; } = 20;
        public FontStyle FontStyle { get; set; }
        public FontWeight FontWeight { get; set; }
        public HorizontalAlignment HorizontalContentAlignment { get; set; }
        public VerticalAlignment VerticalContentAlignment { get; set; }
        public ControlTemplate Template { get; set; }
        public bool IsTabStop { get; set; } = true;
        public int TabIndex { get; set; }

        bool isEnabled = true;
        /// <summary>
        /// Only this control's own flag is kept. A disabled parent does not make its children
        /// report false, as it does in Silverlight.
        /// </summary>
        public bool IsEnabled
        {
            get { return isEnabled; }
            set { bool old = isEnabled; isEnabled = value; if (old != value && IsEnabledChanged != null) IsEnabledChanged(this, new DependencyPropertyChangedEventArgs { OldValue = old, NewValue = value }); }
        }
        public event DependencyPropertyChangedEventHandler IsEnabledChanged;

        // One control has the focus: taking it raises LostFocus on the one that had it, as on the phone.
        static Control focused;
        /// <summary>
        /// Focus always succeeds here, even for a control that is disabled, is not a tab stop or is
        /// not in the tree. Silverlight returns false for such a control and leaves the focus where
        /// it was.
        /// </summary>
        public bool Focus() { Control old = focused; focused = this; if (old != null && old != this) old.RaiseLostFocus(); RaiseGotFocus(); return true; }
        public bool ApplyTemplate() { return true; }
    }

    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

    [ContentProperty("Template")]
    public class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }

    public class ItemsPanelTemplate : FrameworkTemplate { }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        object content;
        public object Content
        {
            get { return content; }
            set { content = value; Adopt(this, value); }
        }
        public DataTemplate ContentTemplate { get; set; }
        internal override IEnumerable<object> LogicalChildren() { if (content is DependencyObject) yield return content; }
    }

    [ContentProperty("Content")]
    public class ContentPresenter : FrameworkElement
    {
        object content;
        public object Content { get { return content; } set { content = value; Adopt(this, value); } }
        public DataTemplate ContentTemplate { get; set; }
        internal override IEnumerable<object> LogicalChildren() { if (content is DependencyObject) yield return content; }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        UIElement content;
        public UIElement Content
        {
            get { return content; }
            set { content = value; Adopt(this, value); }
        }
        internal override IEnumerable<object> LogicalChildren() { if (content != null) yield return content; }
    }

    public class Button : ButtonBase { }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }
    }

    public class CheckBox : ToggleButton { }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }

        internal override void Toggle()
        {
            if (IsChecked == true) return;
            IsChecked = true;
        }

        // Checking one radio button unchecks the others of its group (same GroupName, or same parent without one).
        protected override void OnChecked()
        {
            FrameworkElement scope = this;
            while (scope.Parent is FrameworkElement) scope = (FrameworkElement)scope.Parent;
            foreach (RadioButton r in Xaml.XamlLoader.Descendants(scope).OfType<RadioButton>())
            {
                if (r == this || r.IsChecked != true) continue;
                bool same = GroupName != null ? r.GroupName == GroupName : (r.GroupName == null && r.Parent == Parent);
                if (same) r.IsChecked = false;
            }
        }
    }

    [ContentProperty("Inlines")]
    public class TextBlock : FrameworkElement
    {
        readonly InlineCollection inlines = new InlineCollection();
        string text = "";
        public string Text
        {
            get { return inlines.Count > 0 ? string.Concat(inlines.Select(i => i is Run ? ((Run)i).Text : i is LineBreak ? "\n" : "")) : text; }
            // As in Silverlight, the text becomes one Run, so inlines added later follow it.
            set { inlines.Clear(); text = value ?? ""; inlines.Add(new System.Windows.Documents.Run { Text = text }); }
        }
        public InlineCollection Inlines { get { return inlines; } }
        public Brush Foreground { get; set; }
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; } = 20;
        public FontWeight FontWeight { get; set; }
        public FontStyle FontStyle { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public TextTrimming TextTrimming { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public TextDecorationCollection TextDecorations { get; set; }
        public Thickness Padding { get; set; }
        public double LineHeight { get; set; }
    }

    public enum TextTrimming { None, WordEllipsis }

    public class TextBox : Control
    {
        string text = "";
        public string Text
        {
            get { return text; }
            set
            {
                string v = value ?? "";
                if (v == text) return;
                text = v;
                SelectionStart = Math.Min(SelectionStart, text.Length);
                if (TextChanged != null) TextChanged(this, new TextChangedEventArgs { OriginalSource = this });
            }
        }
        public event TextChangedEventHandler TextChanged;
        public event RoutedEventHandler SelectionChanged;
        public InputScope InputScope { get; set; }
        public bool AcceptsReturn { get; set; }
        public bool IsReadOnly { get; set; }
        public int MaxLength { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }
        public string SelectedText { get { return text.Substring(SelectionStart, Math.Min(SelectionLength, text.Length - SelectionStart)); } }
        public Brush SelectionBackground { get; set; }
        public Brush SelectionForeground { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        /// <summary>
        /// Select and SelectAll raise no SelectionChanged here, unlike Silverlight. The values are
        /// stored unchecked, so a negative start or one past the end of the text makes SelectedText
        /// throw in Substring.
        /// </summary>
        public void Select(int start, int length) { SelectionStart = start; SelectionLength = length; }
        public void SelectAll() { Select(0, text.Length); }
    }

    public class PasswordBox : Control
    {
        string password = "";
        public string Password
        {
            get { return password; }
            set { password = value ?? ""; if (PasswordChanged != null) PasswordChanged(this, new RoutedEventArgs { OriginalSource = this }); }
        }
        public char PasswordChar { get; set; }
        public int MaxLength { get; set; }
        public event RoutedEventHandler PasswordChanged;
        public void SelectAll() { }
    }

    public class TextChangedEventArgs : RoutedEventArgs { }
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }
        /// <summary>
        /// ImageOpened and ImageFailed are never raised in this stub, because no image is ever
        /// loaded. Silverlight raises one of them once the source is decoded or fails.
        /// </summary>
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
        public event EventHandler<RoutedEventArgs> ImageOpened;
    }

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public Exception ErrorException { get; set; }
    }

    public class UIElementCollection : PresentationFrameworkCollection<UIElement>
    {
        readonly DependencyObject owner;
        internal UIElementCollection(DependencyObject owner) { this.owner = owner; }
        protected override void OnAdded(UIElement item) { FrameworkElement.Adopt(owner, item); }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        readonly UIElementCollection children;
        public Panel() { children = new UIElementCollection(this); }
        public UIElementCollection Children { get { return children; } }
        public Brush Background { get; set; }
        internal override IEnumerable<object> LogicalChildren() { return children.Cast<object>(); }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; }
        public double MinHeight { get; set; }
        public double MaxHeight { get; set; }
        /// <summary>
        /// ActualHeight here and ActualWidth below are always 0 because nothing is laid out.
        /// Silverlight gives the size that layout found.
        /// </summary>
        public double ActualHeight { get { return 0; } }
    }

    public class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; }
        public double MinWidth { get; set; }
        public double MaxWidth { get; set; }
        public double ActualWidth { get { return 0; } }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        readonly PresentationFrameworkCollection<RowDefinition> rows = new PresentationFrameworkCollection<RowDefinition>();
        readonly PresentationFrameworkCollection<ColumnDefinition> columns = new PresentationFrameworkCollection<ColumnDefinition>();
        public PresentationFrameworkCollection<RowDefinition> RowDefinitions { get { return rows; } }
        public PresentationFrameworkCollection<ColumnDefinition> ColumnDefinitions { get { return columns; } }
        public bool ShowGridLines { get; set; }

        public static int GetRow(FrameworkElement element) { return (int)element.GetValue(RowProperty); }
        public static void SetRow(FrameworkElement element, int value) { element.SetValue(RowProperty, value); }
        public static int GetColumn(FrameworkElement element) { return (int)element.GetValue(ColumnProperty); }
        public static void SetColumn(FrameworkElement element, int value) { element.SetValue(ColumnProperty, value); }
        public static int GetRowSpan(FrameworkElement element) { return (int)element.GetValue(RowSpanProperty); }
        public static void SetRowSpan(FrameworkElement element, int value) { element.SetValue(RowSpanProperty, value); }
        public static int GetColumnSpan(FrameworkElement element) { return (int)element.GetValue(ColumnSpanProperty); }
        public static void SetColumnSpan(FrameworkElement element, int value) { element.SetValue(ColumnSpanProperty, value); }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), null);
        public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }
        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
        public static int GetZIndex(UIElement element) { return (int)element.GetValue(ZIndexProperty); }
        public static void SetZIndex(UIElement element, int value) { element.SetValue(ZIndexProperty, value); }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        UIElement child;
        public UIElement Child { get { return child; } set { child = value; Adopt(this, value); } }
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public CornerRadius CornerRadius { get; set; }
        public Thickness Padding { get; set; }
        internal override IEnumerable<object> LogicalChildren() { if (child != null) yield return child; }
    }

    public class ScrollViewer : ContentControl
    {
        public double HorizontalOffset { get; private set; }
        public double VerticalOffset { get; private set; }
        public double ScrollableHeight { get { return 0; } }
        public double ViewportHeight { get { return 0; } }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        /// <summary>
        /// Both offsets are stored as given, with no bound and no event. Silverlight keeps them
        /// within the scrollable range, which with ScrollableHeight fixed at 0 would allow only 0
        /// here.
        /// </summary>
        public void ScrollToVerticalOffset(double offset) { VerticalOffset = offset; }
        public void ScrollToHorizontalOffset(double offset) { HorizontalOffset = offset; }
    }

    public class ProgressBar : RangeBase
    {
        public bool IsIndeterminate { get; set; }
    }

    public class Slider : RangeBase
    {
        public Orientation Orientation { get; set; }
    }

    // The items of an ItemsControl: what the code adds, or what ItemsSource holds.
    public class ItemCollection : PresentationFrameworkCollection<object>
    {
        readonly ItemsControl owner;
        internal ItemCollection(ItemsControl owner) { this.owner = owner; }
        protected override void OnAdded(object item) { owner.OnItemsChanged(); }
        protected override void OnRemoved(object item) { owner.OnItemsChanged(); }
    }

    public class ItemContainerGenerator
    {
        readonly ItemsControl owner;
        internal ItemContainerGenerator(ItemsControl owner) { this.owner = owner; }
        public DependencyObject ContainerFromIndex(int index)
        {
            return index >= 0 && index < owner.containers.Count ? owner.containers[index] : null;
        }
        public DependencyObject ContainerFromItem(object item)
        {
            int i = owner.Items.IndexOf(item);
            return ContainerFromIndex(i);
        }
        public object ItemFromContainer(DependencyObject container)
        {
            int i = owner.containers.IndexOf(container);
            return i < 0 ? null : owner.Items[i];
        }
        public int IndexFromContainer(DependencyObject container) { return owner.containers.IndexOf(container); }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        readonly ItemCollection items;
        internal readonly List<DependencyObject> containers = new List<DependencyObject>();
        IEnumerable itemsSource;
        bool filling;

        public ItemsControl()
        {
            items = new ItemCollection(this);
            ItemContainerGenerator = new ItemContainerGenerator(this);
        }

        /// <summary>
        /// Items can be changed here even while ItemsSource is set, and the next fill from the
        /// source drops those changes. Silverlight throws when Items is changed while ItemsSource
        /// is in use.
        /// </summary>
        public ItemCollection Items { get { return items; } }
        public DataTemplate ItemTemplate { get; set; }
        public ItemsPanelTemplate ItemsPanel { get; set; }
        public string DisplayMemberPath { get; set; }
        public ItemContainerGenerator ItemContainerGenerator { get; private set; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                INotifyCollectionChanged old = itemsSource as INotifyCollectionChanged;
                if (old != null) old.CollectionChanged -= SourceChanged;
                itemsSource = value;
                INotifyCollectionChanged now = value as INotifyCollectionChanged;
                if (now != null) now.CollectionChanged += SourceChanged;
                FillFromSource();
            }
        }

        /// <summary>
        /// Any change of an observable source clears Items and rebuilds every container. A
        /// ListBoxItem made for an item is therefore new after each change, unlike in Silverlight,
        /// which keeps the containers of items that stay.
        /// </summary>
        void SourceChanged(object sender, NotifyCollectionChangedEventArgs e) { FillFromSource(); }

        void FillFromSource()
        {
            filling = true;
            items.ClearItems();
            if (itemsSource != null) foreach (object o in itemsSource) items.AddItem(o);
            filling = false;
            OnItemsChanged();
        }

        internal virtual void OnItemsChanged()
        {
            if (filling) return;
            containers.Clear();
            foreach (object item in items)
            {
                DependencyObject c = item as UIElement;
                if (c == null || IsItemItsOwnContainer(item))
                {
                    if (c == null || !(item is FrameworkElement)) c = GetContainerForItem(item);
                }
                FrameworkElement.Adopt(this, c);
                containers.Add(c);
            }
        }

        internal virtual bool IsItemItsOwnContainer(object item) { return item is UIElement; }

        // A container for a data item: the item template made with DataContext = item.
        internal virtual DependencyObject GetContainerForItem(object item)
        {
            ContentPresenter p = new ContentPresenter();
            Fill(p, item);
            return p;
        }

        internal void Fill(FrameworkElement container, object item)
        {
            object content = item;
            if (ItemTemplate != null)
            {
                content = ItemTemplate.LoadContent();
            }
            else if (!string.IsNullOrEmpty(DisplayMemberPath) && item != null)
            {
                // A DisplayMemberPath that names no public property of the item, or a dotted path,
                // makes GetProperty give null and this line throw. Silverlight binds the path
                // instead, following dots and showing nothing for a missing property.
                content = new TextBlock { Text = Convert.ToString(item.GetType().GetProperty(DisplayMemberPath).GetValue(item)) };
            }
            else if (!(item is UIElement))
            {
                content = new TextBlock { Text = Convert.ToString(item) };
            }
            if (container is ContentControl) ((ContentControl)container).Content = content;
            else ((ContentPresenter)container).Content = content;
            container.DataContext = item;
        }

        internal override IEnumerable<object> LogicalChildren() { return containers.Cast<object>(); }
    }

    public class ListBoxItem : ContentControl
    {
        /// <summary>
        /// Setting IsSelected here only stores the flag and leaves the ListBox's selection
        /// unchanged, unlike Silverlight. Selector's MarkSelected writes this flag from the
        /// selection.
        /// </summary>
        public bool IsSelected { get; set; }
    }

    public class ListBox : Selector
    {
        /// <summary>
        /// The mode is only stored, and at most one item is ever selected whatever it is.
        /// Silverlight keeps several items in SelectedItems in Multiple and Extended modes.
        /// </summary>
        public SelectionMode SelectionMode { get; set; }
        public Style ItemContainerStyle { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public void ScrollIntoView(object item) { }

        internal override bool IsItemItsOwnContainer(object item) { return item is ListBoxItem; }

        internal override DependencyObject GetContainerForItem(object item)
        {
            if (item is ListBoxItem) return (ListBoxItem)item;
            ListBoxItem c = new ListBoxItem();
            Fill(c, item);
            return c;
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class Page : UserControl
    {
        public NavigationContext NavigationContext { get; internal set; }
        public Navigation.NavigationService NavigationService { get; internal set; }
        public string Title { get; set; }
        protected virtual void OnNavigatedTo(Navigation.NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(Navigation.NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(Navigation.NavigatingCancelEventArgs e) { }
        internal void NavigatedTo(Navigation.NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void NavigatedFrom(Navigation.NavigationEventArgs e) { OnNavigatedFrom(e); }
        internal void NavigatingFrom(Navigation.NavigatingCancelEventArgs e) { OnNavigatingFrom(e); }
    }

    public class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> q) { QueryString = q; }
        public IDictionary<string, string> QueryString { get; private set; }
    }

    public class Frame : ContentControl
    {
        public event Navigation.NavigatedEventHandler Navigated;
        public event Navigation.NavigatingCancelEventHandler Navigating;
        public event Navigation.NavigationFailedEventHandler NavigationFailed;
        internal void RaiseNavigated(Navigation.NavigationEventArgs e) { if (Navigated != null) Navigated(this, e); }
        internal void RaiseNavigating(Navigation.NavigatingCancelEventArgs e) { if (Navigating != null) Navigating(this, e); }
        internal bool RaiseNavigationFailed(Navigation.NavigationFailedEventArgs e) { if (NavigationFailed != null) NavigationFailed(this, e); return NavigationFailed != null; }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class PresentationFrameworkCollection<T> : IList<T>, IList
    {
        readonly List<T> list = new List<T>();

        protected virtual void OnAdded(T item) { }
        protected virtual void OnRemoved(T item) { }

        internal void ClearItems() { list.Clear(); }
        internal void AddItem(T item) { list.Add(item); }

        public void Add(T item) { list.Add(item); OnAdded(item); }
        public void Insert(int index, T item) { list.Insert(index, item); OnAdded(item); }
        public bool Remove(T item) { bool r = list.Remove(item); if (r) OnRemoved(item); return r; }
        public void RemoveAt(int index) { T item = list[index]; list.RemoveAt(index); OnRemoved(item); }
        public void Clear() { List<T> old = new List<T>(list); list.Clear(); if (old.Count > 0) OnRemoved(old[0]); }
        public bool Contains(T item) { return list.Contains(item); }
        public int IndexOf(T item) { return list.IndexOf(item); }
        public void CopyTo(T[] array, int arrayIndex) { list.CopyTo(array, arrayIndex); }
        public int Count { get { return list.Count; } }
        public bool IsReadOnly { get { return false; } }
        public T this[int index] { get { return list[index]; } set { list[index] = value; OnAdded(value); } }
        public IEnumerator<T> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return list.GetEnumerator(); }

        int IList.Add(object value) { Add((T)value); return list.Count - 1; }
        bool IList.Contains(object value) { return value is T && Contains((T)value); }
        int IList.IndexOf(object value) { return value is T ? IndexOf((T)value) : -1; }
        void IList.Insert(int index, object value) { Insert(index, (T)value); }
        void IList.Remove(object value) { if (value is T) Remove((T)value); }
        bool IList.IsFixedSize { get { return false; } }
        object IList.this[int index] { get { return this[index]; } set { this[index] = (T)value; } }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)list).CopyTo(array, index); }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return list; } }
    }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
        public ClickMode ClickMode { get; set; }
        public bool IsPressed { get { return false; } }

        // The host taps a button: toggles first, as the phone does, then Click.
        internal virtual void Toggle() { }
        internal void RaiseClick()
        {
            Toggle();
            if (Click != null) Click(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public class ToggleButton : ButtonBase
    {
        bool? isChecked = false;
        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
        public event RoutedEventHandler Indeterminate;
        public bool IsThreeState { get; set; }

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                if (value == true) { OnChecked(); if (Checked != null) Checked(this, new RoutedEventArgs { OriginalSource = this }); }
                else if (value == false) { if (Unchecked != null) Unchecked(this, new RoutedEventArgs { OriginalSource = this }); }
                else if (Indeterminate != null) Indeterminate(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        protected virtual void OnChecked() { }
        /// <summary>
        /// IsThreeState is ignored. A tap moves from unchecked or indeterminate to checked, and
        /// from checked to unchecked, while a three-state button in Silverlight goes from checked
        /// to indeterminate first.
        /// </summary>
        internal override void Toggle() { IsChecked = IsChecked != true; }
    }

    public class RangeBase : Control
    {
        public double Minimum { get; set; }
        public double Maximum { get; set; } = 1;
        double value;
        public double Value
        {
            get { return value; }
            // The value is not kept between Minimum and Maximum here, unlike Silverlight, which
            // coerces it. For example, Value = 5 with Maximum 1 reads back as 5.
            set
            {
                double old = this.value;
                this.value = value;
                if (ValueChanged != null && old != value) ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(old, value));
            }
        }
        public double SmallChange { get; set; }
        public double LargeChange { get; set; }
        public event RoutedPropertyChangedEventHandler<double> ValueChanged;
    }

    public class Selector : ItemsControl
    {
        int selectedIndex = -1;
        object selected;
        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set { Select(value); }
        }

        public object SelectedItem
        {
            get { return selectedIndex >= 0 && selectedIndex < Items.Count ? Items[selectedIndex] : null; }
            set { Select(Items.IndexOf(value)); }
        }

        public string SelectedValuePath { get; set; }

        // The first pane of a Panorama or Pivot is selected without a SelectionChanged, as the control starts.
        internal void SelectQuiet(int index) { selectedIndex = index; selected = SelectedItem; }

        internal void Select(int index)
        {
            if (index >= Items.Count) index = -1;
            if (index == selectedIndex) return;
            object old = selected;
            selectedIndex = index;
            object now = selected = SelectedItem;
            MarkSelected();
            if (SelectionChanged != null)
                SelectionChanged(this, new SelectionChangedEventArgs(old == null ? new List<object>() : new List<object> { old }, now == null ? new List<object>() : new List<object> { now }) { OriginalSource = this });
        }

        void MarkSelected()
        {
            for (int i = 0; i < containers.Count; i++)
            {
                ListBoxItem li = containers[i] as ListBoxItem;
                if (li != null) li.IsSelected = i == selectedIndex;
            }
        }

        // As on the phone, the selection follows its item when the items change, and is cleared
        // (with a SelectionChanged) when the item is no longer among them.
        internal override void OnItemsChanged()
        {
            base.OnItemsChanged();
            if (selectedIndex < 0) return;
            int i = Items.IndexOf(selected);
            if (i < 0) { Select(-1); return; }
            selectedIndex = i;
            MarkSelected();
        }
    }

    [ContentProperty("Child")]
    public class Popup : FrameworkElement
    {
        UIElement child;
        bool isOpen;
        public UIElement Child { get { return child; } set { child = value; Adopt(this, value); } }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
        public event EventHandler Opened;
        public event EventHandler Closed;
        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                if (isOpen == value) return;
                isOpen = value;
                if (value && Opened != null) Opened(this, EventArgs.Empty);
                if (!value && Closed != null) Closed(this, EventArgs.Empty);
            }
        }
        internal override IEnumerable<object> LogicalChildren() { if (child != null) yield return child; }
    }

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);
}
