// Stand-in of the phone's page navigation (System.Windows.Navigation): the frame maps "/page.xaml?k=v" to the page
// class named by that .xaml's x:Class, keeps the back stack and calls the pages' navigation overrides in the phone's order.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Xml.Linq;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh, Reset }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri) { Content = content; Uri = uri; }
        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; internal set; }
        public bool IsNavigationInitiator { get { return true; } }
    }

    public class NavigatingCancelEventArgs : CancelEventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode) { Uri = uri; NavigationMode = mode; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
        public bool IsCancelable { get { return true; } }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception ex) { Uri = uri; Exception = ex; }
        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class JournalEntry
    {
        internal JournalEntry(Uri source, Page page) { Source = source; Page = page; }
        public Uri Source { get; private set; }
        internal Page Page;
    }

    public class NavigationService
    {
        readonly Frame frame;
        readonly Stack<JournalEntry> back = new Stack<JournalEntry>();
        Uri current;

        internal NavigationService(Frame frame) { this.frame = frame; }

        public Uri Source { get { return current; } set { Navigate(value); } }
        public Uri CurrentSource { get { return current; } }
        public bool CanGoBack { get { return back.Count > 0; } }
        public bool CanGoForward { get { return false; } }
        public IEnumerable<JournalEntry> BackStack { get { return back.ToList(); } }

        public event NavigatedEventHandler Navigated;

        // As on the phone, the navigation happens after the caller's code has returned.
        public bool Navigate(Uri source)
        {
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() => DoNavigate(source));
            return true;
        }

        public void GoBack()
        {
            if (back.Count == 0) throw new InvalidOperationException("Cannot go back: the back stack is empty.");
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(DoGoBack);
        }

        public void GoForward() { throw new InvalidOperationException("No forward navigation on the phone."); }

        public JournalEntry RemoveBackEntry() { return back.Count == 0 ? null : back.Pop(); }

        /// <summary>
        /// Empty in this stub, so a navigation already queued by Navigate still runs; the phone's
        /// StopLoading stops navigations not yet processed.
        /// </summary>
        public void StopLoading() { }

        // The user leaves the app (the Start key): as on the phone, the page goes to app://external/, with no page to
        // show; on coming back it is shown again.
        internal void Leave()
        {
            Page old = frame.Content as Page;
            if (old == null) return;
            Uri external = new Uri("app://external/");
            old.NavigatingFrom(new NavigatingCancelEventArgs(external, NavigationMode.New));
            old.NavigatedFrom(new NavigationEventArgs(null, external) { NavigationMode = NavigationMode.New });
        }

        internal void Return()
        {
            Page page = frame.Content as Page;
            if (page != null) page.NavigatedTo(new NavigationEventArgs(page, current) { NavigationMode = NavigationMode.Back });
        }

        void DoNavigate(Uri source)
        {
            Page old = frame.Content as Page;
            NavigatingCancelEventArgs ing = new NavigatingCancelEventArgs(source, NavigationMode.New);
            if (old != null) old.NavigatingFrom(ing);
            frame.RaiseNavigating(ing);
            if (ing.Cancel) return;
            Page page;
            try
            {
                page = CreatePage(source);
            }
            catch (Exception ex)
            {
                NavigationFailedEventArgs f = new NavigationFailedEventArgs(source, ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex);
                if (frame.RaiseNavigationFailed(f) && f.Handled) return;
                throw f.Exception;
            }
            if (old != null)
            {
                old.NavigatedFrom(new NavigationEventArgs(page, source) { NavigationMode = NavigationMode.New });
                back.Push(new JournalEntry(current, old));
                old.RaiseUnloaded();
            }
            Show(page, source, NavigationMode.New);
        }

        void DoGoBack()
        {
            Page old = frame.Content as Page;
            JournalEntry to = back.Peek();
            NavigatingCancelEventArgs ing = new NavigatingCancelEventArgs(to.Source, NavigationMode.Back);
            if (old != null) old.NavigatingFrom(ing);
            frame.RaiseNavigating(ing);
            if (ing.Cancel) return;
            back.Pop();
            if (old != null)
            {
                old.NavigatedFrom(new NavigationEventArgs(to.Page, to.Source) { NavigationMode = NavigationMode.Back });
                old.RaiseUnloaded();
            }
            Show(to.Page, to.Source, NavigationMode.Back);
        }

        void Show(Page page, Uri source, NavigationMode mode)
        {
            current = source;
            page.NavigationService = this;
            page.NavigationContext = new NavigationContext(Query(source));
            frame.Content = page;
            NavigationEventArgs e = new NavigationEventArgs(page, source) { NavigationMode = mode };
            page.NavigatedTo(e);
            frame.RaiseNavigated(e);
            if (Navigated != null) Navigated(this, e);
            page.RaiseLoaded();
        }

        static IDictionary<string, string> Query(Uri source)
        {
            Dictionary<string, string> q = new Dictionary<string, string>();
            string s = source.OriginalString;
            int i = s.IndexOf('?');
            if (i < 0) return q;
            foreach (string pair in s.Substring(i + 1).Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string k = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                string v = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
                q[k] = v;
            }
            return q;
        }

        // The page class is the x:Class of the .xaml that the URI names (case as the phone: any).
        static Page CreatePage(Uri source)
        {
            string path = source.OriginalString;
            int i = path.IndexOf('?');
            if (i >= 0) path = path.Substring(0, i);
            Assembly asm = Application.AppAssembly;
            Stream s = Application.OpenEmbedded(asm, path);
            if (s == null) throw new InvalidOperationException("No XAML file at '" + path + "'.");
            string cls;
            using (s) cls = (string)XDocument.Load(s).Root.Attribute(Xaml.XamlLoader.X + "Class");
            Type t = asm.GetType(cls, true);
            return (Page)Activator.CreateInstance(t);
        }
    }
}
