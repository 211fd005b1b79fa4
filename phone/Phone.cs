// The start: plays the phone's part for torroFen and no more. It reads Properties/WMAppManifest.xml for the start page
// and the background agent, creates App, raises Launching, opens the start page, then takes typed commands, one a line,
// and prints what the page shows, what the app opens (e-mail, SMS, browser, marketplace, tiles, toasts) and its message
// boxes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using WindowsPhone;

namespace phone
{
    /// <summary>
    /// Drives the app through text commands. Start brings it up once; Execute then runs one command
    /// line at a time against whatever page RootFrame shows, using the element lookup, input and
    /// display helpers below. Closed and PhoneHost.Crash together decide whether later commands
    /// still reach the app.
    /// </summary>
    public class Phone
    {
        /// <summary>
        /// Printed as it stands by the help command; nothing ties it to the cases in Execute's
        /// switch, so both must be kept in step by hand.
        /// </summary>
        const string Help = @"commands:
  show [all]              the page: named elements with their text, checked state, selection and list items
  tap NAME                tap an element (NAME, NAME[i] for a list's item i or a panel's child i, NAME[i].CHILD, NAME.CHILD; or the
                          text an unnamed button shows)
  hold NAME               tap and hold
  type NAME TEXT          type into a text box (an empty TEXT clears it)
  key NAME KEY            press a key (Enter, Back) in a text box
  pick NAME N|TEXT        pick item N, or the item showing TEXT, of a list (or of a text box's suggestions)
  button N|TEXT           tap an app-bar button;  menu N|TEXT  an app-bar menu item
  back                    press back;  rotate landscape|portrait  turn the phone
  open URI                open a deep link, as a Start tile does (/expense.xaml?tpl=3)
  answer ok|cancel        how the next message boxes are answered (ok at first)
  camera FILE|none        the photo the camera takes next
  agent                   run the background agent once, as the system does
  tiles | scheduled       list the Start tiles | the reminders and tasks scheduled
  unpin URI               remove the Start tile that opens URI, as the user does on Start
  deactivate | activate   leave the app (Start key) | come back to it
  wait SECONDS            let the app work (network answers, timers)
  proxy URL               send the app's web traffic through URL (the stand-in server)
  store | cat FILE        list the isolated store | print a file of it
  quit                    leave the app and stop";

        /// <summary>
        /// Page dumps, message boxes, errors and tile lists all go here; only Store writes to
        /// Console directly.
        /// </summary>
        readonly TextWriter output;
        /// <summary>
        /// Assigned inside the first PhoneHost.Run in Start, so it stays null if the App
        /// constructor throws, which Start checks right after.
        /// </summary>
        torroFen.App app;
        /// <summary>
        /// Root of WMAppManifest.xml, loaded once in Start; RunAgent reads the
        /// BackgroundServiceAgent element from it, so the agent command needs Start to have got
        /// past the manifest load.
        /// </summary>
        XElement manifest;
        /// <summary>
        /// Only the exact string "cancel" turns an OKCancel box into Cancel; any other answer,
        /// typos included, means OK. Execute lowercases the argument before storing it.
        /// </summary>
        string answer = "ok";
        /// <summary>
        /// Once set it is never cleared; Execute then refuses every command except store, cat and
        /// help.
        /// </summary>
        public bool Closed { get; private set; }

        public Phone(TextWriter output) { this.output = output; }

        void Say(string line) { output.WriteLine(line); }

        // The phone's region setting (the machine running this may have none).
        public static string Culture = "en-US";

        public void Start()
        {
            // Sets the culture of the current thread and the default for threads started later,
            // such as RunAgent's, so dates and numbers format by Culture whatever the host machine
            // uses.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(Culture);
            PhoneHost.StartUiThread();
            // Newlines are flattened so each shown item stays on one output line; "Sent\nOK"
            // prints as "  >> Sent / OK".
            PhoneHost.Showing += s => Say("  >> " + s.Replace("\n", " / "));
            // Message boxes are answered at once from answer. Only an OKCancel box can come back
            // Cancel; a plain OK box returns OK even after "answer cancel".
            PhoneHost.AnswerMessageBox = (text, caption, buttons) =>
            {
                MessageBoxResult r = buttons == MessageBoxButton.OKCancel && answer == "cancel" ? MessageBoxResult.Cancel : MessageBoxResult.OK;
                // The caption appears in brackets only when non-empty; a null text prints as
                // nothing instead of throwing.
                Say("  message" + (string.IsNullOrEmpty(caption) ? "" : " [" + caption + "]") + ": " + (text ?? "").Replace("\n", " / ") + " -> " + r);
                return r;
            };
            // The phone's own folder for tile images.
            IsolatedStorageFile.GetUserStoreForApplication().CreateDirectory("Shared/ShellContent");
            // app is assigned inside the lambda, so a throwing constructor leaves it null.
            PhoneHost.Run(() => app = new torroFen.App());
            // After a failed construction, pumps once so a crash PhoneHost records can surface,
            // then puts in a generic exception if none was recorded, so CheckClosed below always
            // closes the phone.
            if (app == null) { PhoneHost.Pump(150, 30000); PhoneHost.Crash = PhoneHost.Crash ?? new Exception("the app did not start"); }
            // A failed start returns before the manifest is read; manifest stays null and
            // Execute's Closed check turns later commands away.
            if (CheckClosed()) return;
            // The manifest is read as an application resource, not from the host's disk; the
            // stream is closed as soon as it is loaded.
            using (Stream s = Application.GetResourceStream(new Uri("Properties/WMAppManifest.xml", UriKind.Relative)).Stream)
                manifest = XDocument.Load(s).Root;
            // Uses the first DefaultTask and prefixes a slash to make a root-relative URI, e.g.
            // "MainPage.xaml" becomes "/MainPage.xaml". First throws if there is none.
            string start = manifest.Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
            // Launching is raised before the start page is requested.
            PhoneHost.Run(() => PhoneApplicationService.Current.RaiseLaunching());
            PhoneHost.Run(() => app.RootFrame.Navigate(new Uri("/" + start, UriKind.Relative)));
            // Lets the start page load and reports a crash if it had one; Main shows the page only
            // when this left the phone open.
            Pump();
        }

        /// <summary>
        /// Runs after every command and after start-up, giving the app time to work and then
        /// reporting any crash it caused before the next line is read.
        /// </summary>
        void Pump()
        {
            PhoneHost.Pump(150, 30000);
            CheckClosed();
        }

        /// <summary>
        /// Reports a crash only once: after Closed is set, later calls return true without
        /// printing. With no crash and an open phone it returns false.
        /// </summary>
        bool CheckClosed()
        {
            if (PhoneHost.Crash == null || Closed) return Closed;
            Say("app closed: " + PhoneHost.Crash.Message);
            Closed = true;
            return true;
        }

        /// <summary>
        /// Null when the frame shows something other than a PhoneApplicationPage; the commands that
        /// use it expect a page to be showing.
        /// </summary>
        PhoneApplicationPage Page { get { return app.RootFrame.Content as PhoneApplicationPage; } }

        // Runs one command line; returns false when the phone stops.
        public bool Execute(string line)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped, so command scripts can carry
            // remarks.
            if (line.Length == 0 || line.StartsWith("#")) return true;
            // At most three parts, so the last keeps its spaces: "type Search red apples" gives
            // cmd "type", a1 "Search" and rest "red apples".
            string[] parts = line.Split(new[] { ' ' }, 3);
            string cmd = parts[0].ToLowerInvariant();
            // Null for a bare command; Find turns a null spec into "which element?".
            string a1 = parts.Length > 1 ? parts[1] : null;
            // Defaults to empty, so "type NAME" with no text clears the box.
            string rest = parts.Length > 2 ? parts[2] : "";
            // On a closed app, quit returns false to end Main's loop; every other refused command
            // returns true and the loop goes on.
            if (Closed && cmd != "store" && cmd != "cat" && cmd != "help") { Say("the app is closed"); return cmd != "quit"; }
            // Only PhoneException is caught and printed here; other exceptions, such as a bad
            // number for wait, an unknown key name or a missing camera file, reach Main, which
            // ends the program with exit code 1.
            try
            {
                switch (cmd)
                {
                    case "help": Say(Help); break;
                    case "show": Show(a1 == "all"); break;
                    // Seen rather than Find, so tapping something collapsed or inside a closed
                    // popup fails as it would for a user.
                    case "tap": Tap(Seen(a1)); break;
                    case "hold": Gesture(Seen(a1), (u, e) => u.RaiseHold(e)); break;
                    case "type": Type(Seen(a1), rest); break;
                    // Key names parse case-insensitively ("enter" gives Key.Enter); an unknown
                    // name throws ArgumentException, not a PhoneException.
                    case "key": Key(Seen(a1), (Key)Enum.Parse(typeof(Key), rest, true)); break;
                    case "pick": Pick(Seen(a1), rest); break;
                    // Rejoins a1 and rest, so "button save as" looks for the text "save as".
                    case "button": Bar(AppBar().Buttons, a1 + (rest.Length > 0 ? " " + rest : "")); break;
                    case "menu": Bar(AppBar().MenuItems, a1 + (rest.Length > 0 ? " " + rest : "")); break;
                    case "back": Back(); break;
                    case "rotate":
                        // Any argument other than "landscape" turns the phone to portrait.
                        PageOrientation o = a1 == "landscape" ? PageOrientation.LandscapeLeft : PageOrientation.PortraitUp;
                        PhoneHost.Run(() => Page.Rotate(o));
                        break;
                    // The URI is always taken as relative, the form a Start tile's link has.
                    case "open": PhoneHost.Run(() => app.RootFrame.Navigate(new Uri(a1, UriKind.Relative))); break;
                    case "answer": answer = a1.ToLowerInvariant(); break;
                    // The file is read from the host's disk now, when the command runs; "none"
                    // clears the stored photo.
                    case "camera": PhoneHost.CameraPhoto = a1 == "none" ? null : File.ReadAllBytes(a1); break;
                    case "agent": RunAgent(); break;
                    case "tiles": foreach (ShellTile t in ShellTile.ActiveTiles) Say("  tile " + t.Describe().Replace("\n", " / ")); break;
                    case "scheduled": Scheduled(); break;
                    case "unpin":
                        // Compares the exact original string, so "/expense.xaml?tpl=3" does not
                        // match "expense.xaml?tpl=3".
                        ShellTile tile = ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri.OriginalString == a1);
                        if (tile == null) throw new PhoneException("no tile opens " + a1);
                        PhoneHost.Run(tile.Delete);
                        break;
                    case "deactivate":
                        // The page is left before Deactivated is raised; activate reverses this,
                        // raising Activated first and then returning to the page.
                        PhoneHost.Run(() => app.RootFrame.NavigationService.Leave());
                        PhoneHost.Run(() => PhoneApplicationService.Current.RaiseDeactivated());
                        break;
                    case "activate":
                        PhoneHost.Run(() => PhoneApplicationService.Current.RaiseActivated());
                        PhoneHost.Run(() => app.RootFrame.NavigationService.Return());
                        break;
                    // Both arguments get the same milliseconds, parsed in invariant culture
                    // whatever Culture is: "wait 2.5" passes 2500 and 2500. The usual pump after
                    // the switch follows too.
                    case "wait": PhoneHost.Pump((int)(double.Parse(a1, System.Globalization.CultureInfo.InvariantCulture) * 1000), (int)(double.Parse(a1, System.Globalization.CultureInfo.InvariantCulture) * 1000)); break;
                    case "proxy": SetProxy(a1); break;
                    case "store": Store(); break;
                    case "cat": Cat(a1); break;
                    case "quit":
                        // Leaves the page, raises Deactivated, then Closing, pumps so the handlers
                        // run, and returns false whatever happened, skipping the pump after the
                        // switch.
                        PhoneHost.Run(() => app.RootFrame.NavigationService.Leave());
                        PhoneHost.Run(() => PhoneApplicationService.Current.RaiseDeactivated());
                        PhoneHost.Run(() => PhoneApplicationService.Current.RaiseClosing());
                        Pump();
                        return false;
                    // Unknown commands return before the trailing pump.
                    default: Say("unknown command '" + cmd + "' (help lists them)"); return true;
                }
            }
            catch (PhoneException ex)
            {
                Say(ex.Message);
            }
            // Every command that reached the switch, including one that failed with a
            // PhoneException, is followed by a pump and a crash check.
            Pump();
            return !Closed;
        }

        /// <summary>
        /// The one exception type Execute reports and then carries on from; throw it for mistakes
        /// in a command, not for faults in the app.
        /// </summary>
        class PhoneException : Exception { public PhoneException(string m) : base(m) { } }

        public static void SetProxy(string url)
        {
            // Both the HttpClient and the WebRequest defaults are set, so traffic sent through
            // either API takes the given URL; Main calls this for --proxy before the app exists.
            HttpClient.DefaultProxy = new WebProxy(url);
            WebRequest.DefaultWebProxy = new WebProxy(url);
        }

        // ---- finding elements ----

        object Find(string spec)
        {
            // A spec is dot-separated steps, each a name with an optional [index]. Splitting on
            // '.' means a button whose text holds a dot cannot be reached by its text.
            if (spec == null) throw new PhoneException("which element?");
            object cur = null;
            // For "Items[2].Delete" the first step finds Items on the page, [2] moves to its third
            // item container, and Delete is then looked for only inside that container, first by
            // name and then by button text.
            foreach (string step in spec.Split('.'))
            {
                string name = step;
                int index = -1;
                int b = step.IndexOf('[');
                if (b >= 0)
                {
                    name = step.Substring(0, b);
                    // Everything after '[' with trailing ']' trimmed is parsed; a non-number
                    // throws FormatException, not PhoneException.
                    index = int.Parse(step.Substring(b + 1).TrimEnd(']'));
                }
                // Only the first step searches the whole page, including the name scope and
                // resources; later steps search only below the current element.
                cur = cur == null ? FindOnPage(name) : Named(cur as FrameworkElement, name) ?? Labelled(cur as FrameworkElement, name);
                if (cur == null) throw new PhoneException("no element '" + name + "' on this page");
                if (index >= 0)
                {
                    ItemsControl list = AsList(cur);
                    Panel panel = cur as Panel;
                    // A list wins over a panel, and AsList also finds a Selector anywhere below,
                    // so a panel that holds a list is indexed by the list's items, not its
                    // children. ContainerFromIndex gives null for an item without a container,
                    // which is reported like an out-of-range index.
                    DependencyObject c = list != null ? list.ItemContainerGenerator.ContainerFromIndex(index) : panel != null && index < panel.Children.Count ? panel.Children[index] : null;
                    if (c == null) throw new PhoneException("'" + name + "' has no item " + index);
                    cur = c;
                }
            }
            return cur;
        }

        // An element the user can see: none of it or its parents is collapsed or in a closed popup.
        object Seen(string spec)
        {
            // Climbs the logical Parent chain from the element; a result that is not a
            // FrameworkElement, such as a page resource, skips the check entirely.
            object o = Find(spec);
            for (FrameworkElement x = o as FrameworkElement; x != null; x = x.Parent as FrameworkElement)
                if (x.Visibility == Visibility.Collapsed || x is Popup && !((Popup)x).IsOpen) throw new PhoneException("'" + spec + "' is not in view");
            return o;
        }

        IApplicationBar AppBar()
        {
            // Both the button and the menu commands come through here, so a hidden or missing bar
            // refuses both.
            if (Page.ApplicationBar == null || !Page.ApplicationBar.IsVisible) throw new PhoneException("this page shows no app bar");
            return Page.ApplicationBar;
        }

        /// <summary>
        /// Lookup order is the page's name scope, any named element in the visual tree, page
        /// resources, then a button's text, so a named element hides a button showing the same
        /// text.
        /// </summary>
        object FindOnPage(string name)
        {
            PhoneApplicationPage p = Page;
            object o = p.FindName(name);
            if (o != null) return o;
            o = Named(p, name);
            if (o != null) return o;
            if (p.Resources.Contains(name)) return p.Resources[name];
            return Labelled(p, name);
        }

        static object Named(FrameworkElement root, string name)
        {
            if (root == null) return null;
            // Depth-first over the whole visual tree, collapsed parts included; the root itself is
            // excluded, so a step never matches the element it starts from.
            foreach (FrameworkElement fe in Descendants(root, true)) if (fe.Name == name && fe != root) return fe;
            return null;
        }

        // A button with no name, by the text it shows (the keypad's digits, a calendar's days).
        static object Labelled(FrameworkElement root, string text)
        {
            // Only string Content counts, compared exactly and case-sensitively, and the insides
            // of collapsed elements are skipped; a button whose content is a TextBlock or an image
            // has no label to match.
            return root == null ? null : Descendants(root, false).OfType<ButtonBase>().FirstOrDefault(b => b.Content as string == text);
        }

        static ItemsControl AsList(object o)
        {
            // An element that is not a list itself counts as one when a Selector lies below it
            // (the first in depth-first order), so NAME[i] and pick can address a named wrapper
            // around a list.
            if (o is ItemsControl) return (ItemsControl)o;
            FrameworkElement fe = o as FrameworkElement;
            return fe == null ? null : Descendants(fe, true).OfType<Selector>().FirstOrDefault();
        }

        static IEnumerable<FrameworkElement> Descendants(FrameworkElement root, bool all)
        {
            // Yields the root first, then its children depth-first. With all false a collapsed
            // element is still yielded but its subtree is skipped, so callers that need visibility
            // also check InView.
            yield return root;
            if (!all && root.Visibility == Visibility.Collapsed) yield break;
            foreach (DependencyObject c in Children(root))
            {
                FrameworkElement fe = c as FrameworkElement;
                if (fe == null) continue;
                foreach (FrameworkElement d in Descendants(fe, all)) yield return d;
            }
        }

        static List<DependencyObject> Children(DependencyObject d)
        {
            List<DependencyObject> r = new List<DependencyObject>();
            // Copies the visual children into a list before anyone walks them.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++) r.Add(VisualTreeHelper.GetChild(d, i));
            return r;
        }

        static UIElement Up(UIElement u)
        {
            FrameworkElement fe = u as FrameworkElement;
            // Follows the logical Parent, not the visual parent, so an element with no logical
            // parent ends every event walk in this class.
            return fe == null ? null : fe.Parent as UIElement;
        }

        // ---- input ----

        void Gesture(object target, Action<UIElement, GestureEventArgs> raise)
        {
            UIElement u = target as UIElement;
            if (u == null) throw new PhoneException("that cannot be tapped");
            // One args object travels up the chain, so a handler that sets Handled stops it
            // reaching the parents, as a routed event would.
            GestureEventArgs e = new GestureEventArgs { OriginalSource = u };
            PhoneHost.Run(() => { for (UIElement x = u; x != null && !e.Handled; x = Up(x)) raise(x, e); });
        }

        void Tap(object target)
        {
            UIElement u = target as UIElement;
            if (u == null) throw new PhoneException("that cannot be tapped");
            MouseButtonEventArgs down = new MouseButtonEventArgs { OriginalSource = u };
            // A tap is replayed in order: mouse down, list selection, mouse up, focus, the Tap
            // gesture, then Click on the nearest button; each step goes through its own
            // PhoneHost.Run call.
            PhoneHost.Run(() => { for (UIElement x = u; x != null && !down.Handled; x = Up(x)) x.RaiseMouseDown(down); });
            // The finger down on a list's item selects it, unless a button inside the item takes the tap.
            for (UIElement x = u; x != null && !(x is ButtonBase); x = Up(x))
            {
                Selector list = Up(x) as Selector;
                // Panorama and Pivot are Selectors too, but a tap inside a pane does not select a
                // pane, so they are passed over.
                if (list == null || list is Panorama || list is Pivot) continue;
                int i = list.ItemContainerGenerator.IndexFromContainer(x);
                // IndexFromContainer is -1 when x is not that list's own container, so the walk
                // continues upward; the first hit selects and ends it.
                if (i >= 0) { PhoneHost.Run(() => list.SelectedIndex = i); break; }
            }
            MouseButtonEventArgs up = new MouseButtonEventArgs { OriginalSource = u };
            PhoneHost.Run(() => { for (UIElement x = u; x != null && !up.Handled; x = Up(x)) x.RaiseMouseUp(up); });
            // The control under the finger takes the focus (a text box, button or list item; not a page or user control).
            for (UIElement x = u; x != null; x = Up(x))
            {
                Control c = x as Control;
                // Non-controls and user controls are passed over; the first other control decides
                // alone: it takes focus if it is a tab stop and enabled, otherwise nothing does.
                if (c == null || c is UserControl) continue;
                if (c.IsTabStop && c.IsEnabled) PhoneHost.Run(() => c.Focus());
                break;
            }
            Gesture(u, (x, e) => x.RaiseTap(e));
            for (UIElement x = u; x != null; x = Up(x))
            {
                ButtonBase btn = x as ButtonBase;
                if (btn == null) continue;
                // Only the nearest ButtonBase above the tapped element is tried; a disabled one
                // fires no Click and its ancestors are not tried.
                if (btn.IsEnabled) PhoneHost.Run(btn.RaiseClick);
                HyperlinkButton link = btn as HyperlinkButton;
                // A hyperlink with a NavigateUri also navigates, its string taken as a relative
                // URI.
                if (link != null && link.NavigateUri != null) PhoneHost.Run(() => app.RootFrame.Navigate(new Uri(link.NavigateUri.OriginalString, UriKind.Relative)));
                break;
            }
        }

        /// <summary>
        /// Types one character at a time: GotFocus up the chain, then the text is cleared, then
        /// each character is appended and its key pressed, so "a1" sets "a" then "a1" with keys A
        /// then D1. A password box gets the whole text with no key events.
        /// </summary>
        void Type(object target, string text)
        {
            UIElement u = target as UIElement;
            PhoneHost.Run(() => { for (UIElement x = u; x != null; x = Up(x)) x.RaiseGotFocus(); });
            if (target is PasswordBox) { PhoneHost.Run(() => ((PasswordBox)target).Password = text); return; }
            // Found by reflection, so any element with a writable Text property, such as a TextBox
            // or an AutoCompleteBox, can be typed into.
            PropertyInfo p = target.GetType().GetProperty("Text");
            if (p == null || !p.CanWrite) throw new PhoneException("that is not a text box");
            PhoneHost.Run(() => p.SetValue(target, ""));
            foreach (char c in text)
            {
                string now = (string)p.GetValue(target) + c;
                PhoneHost.Run(() => p.SetValue(target, now));
                // Digits map to D0 to D9 and ASCII letters to A to Z; spaces, punctuation and
                // accented letters send Key.Unknown. The platform code is always the character
                // itself.
                Key k = char.IsDigit(c) ? (Key)Enum.Parse(typeof(Key), "D" + c) : char.IsLetter(c) && c < 128 ? (Key)Enum.Parse(typeof(Key), char.ToUpperInvariant(c).ToString()) : System.Windows.Input.Key.Unknown;
                RaiseKey(u, k, c);
            }
        }

        /// <summary>
        /// Enter sends platform code 13; every other key sends 8.
        /// </summary>
        void Key(object target, Key k) { RaiseKey(target as UIElement, k, k == System.Windows.Input.Key.Enter ? 13 : 8); }

        void RaiseKey(UIElement u, Key k, int code)
        {
            KeyEventArgs down = new KeyEventArgs { Key = k, PlatformKeyCode = code, OriginalSource = u };
            PhoneHost.Run(() => { for (UIElement x = u; x != null && !down.Handled; x = Up(x)) x.RaiseKeyDown(down); });
            // Down and up use separate args, so a handler that handles the down still sees the up.
            KeyEventArgs up = new KeyEventArgs { Key = k, PlatformKeyCode = code, OriginalSource = u };
            PhoneHost.Run(() => { for (UIElement x = u; x != null && !up.Handled; x = Up(x)) x.RaiseKeyUp(up); });
        }

        void Pick(object target, string which)
        {
            AutoCompleteBox box = target as AutoCompleteBox;
            if (box != null)
            {
                // One of the suggestions the box offers for the text typed.
                List<object> sug = box.Suggestions();
                int n;
                // A number picks by position among the suggestions (out of range gives null), text
                // picks the first whose value contains it, ignoring case.
                object o = int.TryParse(which, out n) ? sug.ElementAtOrDefault(n) : sug.FirstOrDefault(x => box.ValueOf(x).IndexOf(which, StringComparison.CurrentCultureIgnoreCase) >= 0);
                if (o == null) throw new PhoneException("no suggestion '" + which + "'");
                PhoneHost.Run(() => box.SelectedItem = o);
                return;
            }
            ItemsControl list = AsList(target);
            Selector sel = list as Selector;
            if (sel == null) throw new PhoneException("that is not a list");
            int i;
            // For text, the first item whose shown text contains it, ignoring case, is taken; a
            // number is used as given without a range check.
            if (!int.TryParse(which, out i))
            {
                i = -1;
                for (int n = 0; n < sel.Items.Count && i < 0; n++)
                    if (ItemText(sel, n).IndexOf(which, StringComparison.CurrentCultureIgnoreCase) >= 0) i = n;
                if (i < 0) throw new PhoneException("no item showing '" + which + "'");
            }
            // The app's drop-down (a list in a popup): the user opens it with a tap on what it shows, then taps the item,
            // which takes the focus, so the drop-down closes.
            Popup pop = null;
            // Looks for a Popup among the list's logical ancestors, including the list itself.
            for (UIElement x = sel; x != null && pop == null; x = Up(x)) pop = x as Popup;
            if (pop != null)
            {
                FrameworkElement face = (FrameworkElement)target;
                // Opens the drop-down by tapping the first visible TextBlock in the target; the
                // target must be a FrameworkElement, and First throws when it shows no text.
                if (!pop.IsOpen) Tap(Descendants(face, false).First(x => x is TextBlock && InView(x, face)));
                Tap(sel.ItemContainerGenerator.ContainerFromIndex(i));
                return;
            }
            // Outside a popup the index is set directly, with no tap, focus or key events.
            PhoneHost.Run(() => sel.SelectedIndex = i);
        }

        void Bar(IList items, string which)
        {
            int i;
            // A number picks by position when below Count; otherwise the text is compared whole,
            // ignoring case, and the last matching item wins.
            object item = int.TryParse(which, out i) && i < items.Count ? items[i] : null;
            if (item == null)
            {
                foreach (object o in items)
                {
                    // Anything that is not an icon button is cast to a menu item.
                    string text = o is ApplicationBarIconButton ? ((ApplicationBarIconButton)o).Text : ((ApplicationBarMenuItem)o).Text;
                    if (string.Equals(text, which, StringComparison.CurrentCultureIgnoreCase)) item = o;
                }
            }
            if (item == null) throw new PhoneException("no app-bar item '" + which + "'");
            ApplicationBarIconButton b = item as ApplicationBarIconButton;
            // A disabled item is refused with a message instead of being clicked silently.
            if (b != null) { if (!b.IsEnabled) throw new PhoneException("that button is disabled"); PhoneHost.Run(b.RaiseClick); return; }
            ApplicationBarMenuItem m = (ApplicationBarMenuItem)item;
            if (!m.IsEnabled) throw new PhoneException("that menu item is disabled");
            PhoneHost.Run(m.RaiseClick);
        }

        void Back()
        {
            PhoneApplicationPage p = Page;
            bool cancelled = false;
            // PressBack reports whether the page cancelled the back press; if it did, or the
            // handler crashed, nothing else happens.
            PhoneHost.Run(() => cancelled = p.PressBack());
            if (cancelled || Closed || PhoneHost.Crash != null) return;
            // With pages in the journal, back returns to the previous one; with none it ends the
            // app: Closing is raised and the phone is closed for good.
            if (app.RootFrame.CanGoBack) { PhoneHost.Run(() => app.RootFrame.GoBack()); return; }
            PhoneHost.Run(() => PhoneApplicationService.Current.RaiseClosing());
            Say("app closed");
            Closed = true;
        }

        // As the system: the agent starts anew each time (its own load of the agent assembly, so its statics start
        // empty, as in the phone's separate agent process) and OnInvoke runs off the UI thread, which is pumped.
        void RunAgent()
        {
            // Source names the agent assembly without its extension and Type the full type name;
            // First throws if the manifest declares no agent.
            XElement agent = manifest.Descendants("BackgroundServiceAgent").First();
            string dll = System.IO.Path.Combine(AppContext.BaseDirectory, agent.Attribute("Source").Value + ".dll");
            // A new named AssemblyLoadContext on each call gives every run a fresh copy of the
            // agent's statics; GetType with true throws if the type is missing.
            Type t = new System.Runtime.Loader.AssemblyLoadContext("agent").LoadFromAssemblyPath(dll).GetType(agent.Attribute("Type").Value, true);
            ScheduledTaskAgent a = (ScheduledTaskAgent)Activator.CreateInstance(t);
            // Reuses the task the app registered under this name, if any, else a fresh
            // PeriodicTask, so agent code reading the task sees what the app set.
            ScheduledTask task = ScheduledActionService.Find("torroFen_Agent") as ScheduledTask ?? new PeriodicTask("torroFen_Agent");
            Exception crash = null;
            // Exceptions from Invoke are stored and reported here instead of ending the process.
            System.Threading.Thread run = new System.Threading.Thread(() => { try { a.Invoke(task); } catch (Exception ex) { crash = ex; } });
            run.IsBackground = true;
            run.Start();
            // Pumps for at most 60000 ms until the agent reports completion or a crash; on timeout
            // the background thread is left running.
            if (!PhoneHost.PumpUntil(() => a.IsCompleted || crash != null, 60000)) Say("the agent did not finish");
            if (crash != null) Say("the agent stopped: " + crash.GetType().Name + ": " + crash.Message);
        }

        void Scheduled()
        {
            // Only these two names are looked up; a notification prints its title and content,
            // anything else is cast to ScheduledTask for its description.
            foreach (string n in new[] { "torrofen_reminder", "torroFen_Agent" })
            {
                ScheduledAction a = ScheduledActionService.Find(n);
                if (a == null) continue;
                ScheduledNotification sn = a as ScheduledNotification;
                Say("  " + a.GetType().Name + " " + a.Name + " begin=" + a.BeginTime.ToString("yyyy-MM-dd HH:mm") +
                    (sn != null ? " title=" + sn.Title + " content=" + (sn.Content ?? "").Replace("\n", " / ") : " description=" + ((ScheduledTask)a).Description));
            }
        }

        static void Store()
        {
            IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();
            Stack<string> dirs = new Stack<string>();
            // Walks the store with a stack from the root; files are sorted within each folder, and
            // folders print with their path and a trailing '/', e.g. "Shared/ShellContent/".
            dirs.Push("");
            while (dirs.Count > 0)
            {
                string d = dirs.Pop();
                foreach (string f in iso.GetFileNames(d + "*").OrderBy(x => x)) Console.WriteLine("  " + d + f);
                foreach (string s in iso.GetDirectoryNames(d + "*")) dirs.Push(d + s + "/");
            }
        }

        void Cat(string file)
        {
            IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();
            if (!iso.FileExists(file)) throw new PhoneException("no file " + file);
            // The whole file is read and printed as text.
            using (StreamReader r = new StreamReader(iso.OpenFile(file, FileMode.Open, FileAccess.Read))) Say(r.ReadToEnd());
        }

        // ---- showing the page ----

        void Show(bool all)
        {
            PhoneApplicationPage p = Page;
            // Shows the journal URI and page type, and adds " landscape" for any landscape
            // orientation.
            Say("page " + app.RootFrame.NavigationService.CurrentSource.OriginalString + " (" + p.GetType().Name + ")" + (p.Orientation.ToString().StartsWith("Landscape") ? " landscape" : ""));
            ShowTree(p, all, "  ");
            if (p.ApplicationBar != null && p.ApplicationBar.IsVisible)
            {
                int i = 0;
                // i is shared by the lambda and reset before the menu; string.Join enumerates
                // once, so the printed numbers match the indexes the button and menu commands
                // take.
                Say("  app bar: " + string.Join("  ", p.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().Select(b => "[" + i++ + "] " + b.Text + (b.IsEnabled ? "" : " (disabled)"))));
                i = 0;
                if (p.ApplicationBar.MenuItems.Count > 0)
                    Say("  menu: " + string.Join("  ", p.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>().Select(m => "[" + i++ + "] " + m.Text + (m.IsEnabled ? "" : " (disabled)"))));
            }
        }

        void ShowTree(FrameworkElement e, bool all, string indent)
        {
            // Pivots and panoramas report their pane and recurse; other lists print their items
            // and stop; named controls get Describe; everything else is passed through with its
            // children at the same indent.
            foreach (DependencyObject c in Children(e))
            {
                FrameworkElement fe = c as FrameworkElement;
                if (fe == null) continue;
                // Hidden elements are skipped unless all is set, in which case they print with "
                // (hidden)".
                bool hidden = fe.Visibility == Visibility.Collapsed || fe is Popup && !((Popup)fe).IsOpen;
                if (hidden && !all) continue;
                string name = string.IsNullOrEmpty(fe.Name) ? null : fe.Name;
                string tag = hidden ? " (hidden)" : "";
                if (fe is Panorama || fe is Pivot)
                {
                    Selector s = (Selector)fe;
                    Say(indent + (name ?? fe.GetType().Name) + ": pane " + s.SelectedIndex + " of " + s.Items.Count + tag);
                    ShowTree(fe, all, indent + "  ");
                }
                else if (fe is ItemsControl)
                {
                    ItemsControl list = (ItemsControl)fe;
                    Say(indent + (name ?? fe.GetType().Name) + ": " + list.Items.Count + " items" + tag);
                    for (int i = 0; i < list.Items.Count; i++)
                        Say(indent + "  " + (list is Selector && ((Selector)list).SelectedIndex == i ? ">" : " ") + "[" + i + "] " + ItemText(list, i));
                }
                else if (name != null && (fe is UserControl || fe is TextBlock || fe is Control || fe is Image || fe is Shape))
                {
                    Say(indent + name + ": " + Describe(fe) + tag);
                    // A named control recurses only when its content is a panel or it is a
                    // ScrollViewer, so a named button holding a single TextBlock prints as one
                    // line.
                    if (fe is ContentControl && ((ContentControl)fe).Content is Panel || fe is ScrollViewer) ShowTree(fe, all, indent + "  ");
                }
                else
                {
                    // Unnamed containers add neither a line nor an indent level.
                    if (name != null && all) Say(indent + name + " (" + fe.GetType().Name + ")" + tag);
                    ShowTree(fe, all, indent);
                }
            }
        }

        static string Describe(FrameworkElement fe)
        {
            // Type checks run most specific first: a ToggleButton is a ButtonBase, so it must be
            // tested before the general button case.
            if (fe is TextBlock) return ((TextBlock)fe).Text;
            if (fe is TextBox) return "[" + ((TextBox)fe).Text + "]";
            if (fe is PasswordBox) return "[" + new string('*', ((PasswordBox)fe).Password.Length) + "]";
            if (fe is AutoCompleteBox)
            {
                AutoCompleteBox a = (AutoCompleteBox)fe;
                // Suggestions are listed only while nothing is selected, and one equal to the
                // current text is left out.
                List<object> sug = a.SelectedItem == null ? a.Suggestions().Where(x => a.ValueOf(x) != a.Text).ToList() : new List<object>();
                return "[" + a.Text + "]" + (sug.Count > 0 ? " suggests: " + string.Join(" | ", sug.Select(a.ValueOf)) : "");
            }
            if (fe is WebBrowser) return "browser " + (((WebBrowser)fe).Source == null ? "(empty)" : ((WebBrowser)fe).Source.OriginalString);
            if (fe is Image) { BitmapImage bi = ((Image)fe).Source as BitmapImage; return "image " + (bi != null && bi.UriSource != null ? bi.UriSource.OriginalString : ((Image)fe).Source == null ? "(none)" : "(picture)"); }
            if (fe is Shape) { SolidColorBrush f = ((Shape)fe).Fill as SolidColorBrush; return "shape " + (f == null ? "" : f.Color.ToString()); }
            string text = Text(fe);
            if (fe is ToggleButton) return (((ToggleButton)fe).IsChecked == true ? "[x] " : "[ ] ") + text;
            if (fe is ButtonBase) return "(" + text + ")" + (((Control)fe).IsEnabled ? "" : " disabled");
            return text;
        }

        // The texts a user would read inside an element.
        static string Text(FrameworkElement root)
        {
            ContentControl cc = root as ContentControl;
            // A control whose content is a string returns it directly; otherwise the visible texts
            // in its subtree are joined with " | ".
            if (cc != null && cc.Content is string) return (string)cc.Content;
            List<string> texts = new List<string>();
            foreach (FrameworkElement fe in Descendants(root, false))
            {
                if (fe is Popup && !((Popup)fe).IsOpen) continue;
                // Only TextBlocks, TextBoxes and string-content controls count; blank texts are
                // skipped.
                string t = fe is TextBlock ? ((TextBlock)fe).Text : fe is TextBox ? ((TextBox)fe).Text : fe is ContentControl && ((ContentControl)fe).Content is string ? (string)((ContentControl)fe).Content : null;
                if (!string.IsNullOrWhiteSpace(t) && InView(fe, root)) texts.Add(t.Replace("\n", " / ").Trim());
            }
            return string.Join(" | ", texts);
        }

        static bool InView(FrameworkElement fe, FrameworkElement root)
        {
            // The same test as Seen but stopping at root, so only ancestors up to root count and
            // root's own are ignored.
            for (FrameworkElement x = fe; x != null && x != root; x = x.Parent as FrameworkElement)
                if (x.Visibility == Visibility.Collapsed || x is Popup && !((Popup)x).IsOpen) return false;
            return true;
        }

        static string ItemText(ItemsControl list, int i)
        {
            FrameworkElement c = list.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
            string t = c == null ? "" : Text(c);
            // Falls back to the item's ToString when the container is missing or shows no text.
            return t.Length > 0 ? t : Convert.ToString(list.Items[i]);
        }

        // ---- the program ----

        public static int Main(string[] args)
        {
            // Flags are read in pairs; a flag given as the last argument has no value and is
            // ignored.
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--proxy") SetProxy(args[i + 1]);
                if (args[i] == "--culture") Culture = args[i + 1];
            }
            Phone phone = new Phone(Console.Out);
            try
            {
                phone.Start();
                // The start page is printed before the first command is read.
                if (!phone.Closed) phone.Execute("show");
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    // Each command is echoed, so the output reads as a transcript.
                    Console.WriteLine("> " + line);
                    if (!phone.Execute(line)) break;
                }
            }
            catch (Exception ex)
            {
                // An exception in the app's own UnhandledException handler: the phone ends the app.
                Console.WriteLine("app ended: " + ex.GetType().Name + ": " + ex.Message);
                // Any exception that escapes Execute ends the run with exit code 1.
                return 1;
            }
            // Reached at end of input or after quit.
            return 0;
        }
    }
}
