// Stand-in of the phone's page controls (Microsoft.Phone.Controls, the toolkit's AutoCompleteBox and WrapPanel) and of
// PhoneApplicationService (Microsoft.Phone.Shell): pages, the frame, Panorama, Pivot and a WebBrowser that only
// records what it is asked to show (a renderer is not rebuilt).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation { None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34 }
    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation) { Orientation = orientation; }
        public PageOrientation Orientation { get; private set; }
    }

    public class PhoneApplicationPage : Page
    {
        public IApplicationBar ApplicationBar { get; set; }
        public IDictionary<string, object> State { get; private set; } = new Dictionary<string, object>();
        public PageOrientation Orientation { get; set; } = PageOrientation.PortraitUp;
        /// <summary>
        /// Unset, this is 0 here, a value no member names; on the phone SupportedOrientations
        /// defaults to Portrait.
        /// </summary>
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public event EventHandler<CancelEventArgs> BackKeyPress;
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected virtual void OnBackKeyPress(CancelEventArgs e) { if (BackKeyPress != null) BackKeyPress(this, e); }
        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e) { if (OrientationChanged != null) OrientationChanged(this, e); }

        // The host presses back or turns the phone.
        internal bool PressBack() { CancelEventArgs e = new CancelEventArgs(); OnBackKeyPress(e); return e.Cancel; }
        internal void Rotate(PageOrientation o) { Orientation = o; OnOrientationChanged(new OrientationChangedEventArgs(o)); }
    }

    public class PhoneApplicationFrame : Frame
    {
        public PhoneApplicationFrame() { NavigationService = new NavigationService(this); }
        public NavigationService NavigationService { get; private set; }
        public bool Navigate(Uri source) { return NavigationService.Navigate(source); }
        public bool CanGoBack { get { return NavigationService.CanGoBack; } }
        public void GoBack() { NavigationService.GoBack(); }
        public IEnumerable<JournalEntry> BackStack { get { return NavigationService.BackStack; } }
        public JournalEntry RemoveBackEntry() { return NavigationService.RemoveBackEntry(); }
        public PageOrientation Orientation { get; set; }
        /// <summary>
        /// Declared but never raised by this stub; the phone raises Obscured when the lock screen
        /// or a call covers the app, and Unobscured when it is uncovered.
        /// </summary>
        public event EventHandler<ObscuredEventArgs> Obscured;
        public event EventHandler Unobscured;
    }

    public class ObscuredEventArgs : EventArgs { public bool IsLocked { get; set; } }

    // Panorama and Pivot: their items are the panes; the host can pick one (SelectedIndex).
    public class Panorama : Selector
    {
        object defaultItem;
        public object Title { get; set; }
        // One of the panes, set as the default, comes into view.
        public object DefaultItem { get { return defaultItem; } set { defaultItem = value; if (Items.Contains(value)) SelectedItem = value; } }
        public object Background2 { get; set; }
        internal override void OnItemsChanged()
        {
            base.OnItemsChanged();
            if (SelectedIndex < 0 && Items.Count > 0) SelectQuiet(0);
        }
    }

    public class PanoramaItem : ContentControl
    {
        public object Header { get; set; }
        public Orientation Orientation { get; set; }
    }

    public class Pivot : Selector
    {
        public object Title { get; set; }
        /// <summary>
        /// Never raised in this stub; the phone's Pivot raises them as each pane starts loading and
        /// has loaded.
        /// </summary>
        public event EventHandler<PivotItemEventArgs> LoadingPivotItem;
        public event EventHandler<PivotItemEventArgs> LoadedPivotItem;
        internal override void OnItemsChanged()
        {
            base.OnItemsChanged();
            if (SelectedIndex < 0 && Items.Count > 0) SelectQuiet(0);
        }
    }

    public class PivotItemEventArgs : EventArgs { public PivotItem Item { get; set; } }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class NavigatingEventArgs : CancelEventArgs
    {
        public NavigatingEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; private set; }
    }

    public class WebBrowser : Control
    {
        string page = "";
        public Uri Source { get; set; }
        public bool IsScriptEnabled { get; set; }
        public bool IsGeolocationEnabled { get; set; }
        public string Base { get; set; }
        public event EventHandler<NavigatingEventArgs> Navigating;
        public event EventHandler<NavigationEventArgs> Navigated;
        public event LoadCompletedEventHandler LoadCompleted;
        public event NavigationFailedEventHandler NavigationFailed;
        public event EventHandler<NotifyEventArgs> ScriptNotify;

        // The browser loads what it is asked to show; its text is what the host says it is (nothing, unless a test
        // gives the page's text).
        public void Navigate(Uri uri) { Deployment.Current.Dispatcher.BeginInvoke(() => Arrive(uri, "")); }
        public void NavigateToString(string html) { Deployment.Current.Dispatcher.BeginInvoke(() => Arrive(null, html)); }
        public string SaveToString() { return page; }
        /// <summary>
        /// Always null and runs nothing here; the phone's browser calls the named script function
        /// in the page and returns its result.
        /// </summary>
        public object InvokeScript(string scriptName, params string[] args) { return null; }

        internal void Arrive(Uri uri, string text)
        {
            NavigatingEventArgs ing = new NavigatingEventArgs(uri);
            if (Navigating != null) Navigating(this, ing);
            if (ing.Cancel) return;
            Source = uri;
            page = text ?? "";
            WindowsPhone.PhoneHost.Show("browser " + (uri == null ? "(text)" : uri.OriginalString) + (Base != null ? " base=" + Base : ""));
            NavigationEventArgs e = new NavigationEventArgs(null, uri);
            if (Navigated != null) Navigated(this, e);
            if (LoadCompleted != null) LoadCompleted(this, e);
        }
    }

    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);

    public class NotifyEventArgs : EventArgs { public string Value { get; internal set; } }

    // The toolkit's WrapPanel.
    public class WrapPanel : Panel
    {
        public Orientation Orientation { get; set; } = Orientation.Horizontal;
        public double ItemWidth { get; set; }
        public double ItemHeight { get; set; }
    }
}

namespace System.Windows.Controls
{
    // The toolkit's AutoCompleteBox: the text the user types, the suggestions from ItemsSource whose ValueMemberPath
    // value starts with it, and the item picked.
    public class AutoCompleteBox : Control
    {
        string text = "";
        object selectedItem;
        public IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        public string ValueMemberPath { get; set; }
        public System.Windows.Input.InputScope InputScope { get; set; }
        public AutoCompleteFilterMode FilterMode { get; set; } = AutoCompleteFilterMode.StartsWith;
        public int MinimumPrefixLength { get; set; } = 1;
        public bool IsDropDownOpen { get; set; }
        public event RoutedEventHandler TextChanged;
        public event SelectionChangedEventHandler SelectionChanged;

        public string Text
        {
            get { return text; }
            set
            {
                string v = value ?? "";
                if (v == text) return;
                text = v;
                if (TextChanged != null) TextChanged(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                object old = selectedItem;
                selectedItem = value;
                // Writes the field, not Text, so TextChanged is not raised; the toolkit updates
                // Text through its property and raises TextChanged.
                if (value != null) text = ValueOf(value);
                if (SelectionChanged != null && old != value)
                    SelectionChanged(this, new SelectionChangedEventArgs(old == null ? new List<object>() : new List<object> { old }, value == null ? new List<object>() : new List<object> { value }));
            }
        }

        // The suggestions that the drop-down would show for the current text.
        internal List<object> Suggestions()
        {
            List<object> r = new List<object>();
            if (ItemsSource == null || text.Length < MinimumPrefixLength) return r;
            foreach (object o in ItemsSource)
            {
                // FilterMode is never read: matching is always a case-insensitive prefix test,
                // whereas the toolkit filters by whichever mode is set.
                if (ValueOf(o).StartsWith(text, StringComparison.CurrentCultureIgnoreCase)) r.Add(o);
            }
            return r;
        }

        internal string ValueOf(object item)
        {
            if (item == null) return "";
            if (string.IsNullOrEmpty(ValueMemberPath)) return item.ToString();
            System.Reflection.PropertyInfo p = item.GetType().GetProperty(ValueMemberPath);
            if (p != null) return Convert.ToString(p.GetValue(item));
            System.Reflection.FieldInfo f = item.GetType().GetField(ValueMemberPath);
            if (f != null) return Convert.ToString(f.GetValue(item));
            throw new InvalidOperationException("AutoCompleteBox: the items have no member '" + ValueMemberPath + "'.");
        }
    }

    public enum AutoCompleteFilterMode { None, StartsWith, StartsWithCaseSensitive, Contains }
}

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { public bool IsApplicationInstancePreserved { get; internal set; } }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        static PhoneApplicationService current;
        public PhoneApplicationService() { current = this; State = new Dictionary<string, object>(); }
        public static PhoneApplicationService Current { get { return current; } }
        public IDictionary<string, object> State { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        // The phone raises these at start, on leaving the app, on coming back and on exit.
        internal void RaiseLaunching() { if (Launching != null) Launching(this, new LaunchingEventArgs()); }
        /// <summary>
        /// Always true here, so the app never sees a return after tombstoning; the phone sets it
        /// false when the process was ended while the app was away.
        /// </summary>
        internal void RaiseActivated() { if (Activated != null) Activated(this, new ActivatedEventArgs { IsApplicationInstancePreserved = true }); }
        internal void RaiseDeactivated() { if (Deactivated != null) Deactivated(this, new DeactivatedEventArgs()); }
        internal void RaiseClosing() { if (Closing != null) Closing(this, new ClosingEventArgs()); }
    }
}
