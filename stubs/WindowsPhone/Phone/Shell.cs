// Stand-in of Microsoft.Phone.Shell's tiles, toasts, system tray and application bar. Tiles live in a list whose first
// entry is the app's own tile; creating, updating and deleting a tile and showing a toast are told to the host.
// The application bar keeps its buttons and menu items; the host taps them with RaiseClick.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using WindowsPhone;

namespace Microsoft.Phone.Shell
{
    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public Uri BackgroundImage { get; set; }
        public int? Count { get; set; }
        public string BackTitle { get; set; }
        public string BackContent { get; set; }
        public Uri BackBackgroundImage { get; set; }
    }

    public sealed class ShellTile
    {
        static readonly List<ShellTile> tiles = new List<ShellTile> { new ShellTile(new Uri("/", UriKind.Relative)) };

        ShellTile(Uri navigationUri) { NavigationUri = navigationUri; }

        public Uri NavigationUri { get; private set; }

        // What the tile shows: the fields given so far, later ones over earlier ones, as the phone keeps them.
        internal StandardTileData Data = new StandardTileData();

        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { lock (tiles) return tiles.ToArray(); }
        }

        /// <summary>
        /// On the phone, creating a tile leaves the app for the Start screen. Here the app keeps
        /// running and the host is only told.
        /// </summary>
        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            ShellTile tile = new ShellTile(navigationUri);
            lock (tiles)
            {
                foreach (ShellTile t in tiles)
                    if (t.NavigationUri.OriginalString == navigationUri.OriginalString)
                        throw new InvalidOperationException("A tile for this uri already exists.");
                tiles.Add(tile);
            }
            tile.Merge(initialData);
            PhoneHost.Show("tile create " + tile.Describe());
        }

        public void Update(ShellTileData data)
        {
            Merge(data);
            PhoneHost.Show("tile update " + Describe());
        }

        public void Delete()
        {
            lock (tiles) tiles.Remove(this);
            PhoneHost.Show("tile delete uri=" + NavigationUri.OriginalString);
        }

        // Back to the app's own tile only (for a fresh start of the phone).
        internal static void Reset()
        {
            lock (tiles) tiles.RemoveRange(1, tiles.Count - 1);
            tiles[0].Data = new StandardTileData();
        }

        void Merge(ShellTileData data)
        {
            if (data.Title != null) Data.Title = data.Title;
            StandardTileData s = data as StandardTileData;
            if (s == null) return;
            if (s.BackgroundImage != null) Data.BackgroundImage = s.BackgroundImage;
            if (s.Count != null) Data.Count = s.Count;
            if (s.BackTitle != null) Data.BackTitle = s.BackTitle;
            if (s.BackContent != null) Data.BackContent = s.BackContent;
            if (s.BackBackgroundImage != null) Data.BackBackgroundImage = s.BackBackgroundImage;
        }

        internal string Describe()
        {
            return "uri=" + NavigationUri.OriginalString + " title=" + Data.Title + " count=" + Data.Count +
                " image=" + (Data.BackgroundImage == null ? "" : Data.BackgroundImage.OriginalString) +
                " backtitle=" + Data.BackTitle + " backcontent=" + Data.BackContent;
        }
    }

    public sealed class ShellToast
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public Uri NavigationUri { get; set; }

        public void Show()
        {
            PhoneHost.Show("toast title=" + Title + " content=" + Content + (NavigationUri == null ? "" : " uri=" + NavigationUri.OriginalString));
        }
    }

    public static class SystemTray
    {
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), new PropertyMetadata(true));

        public static bool GetIsVisible(DependencyObject element) { return (bool)element.GetValue(IsVisibleProperty); }
        public static void SetIsVisible(DependencyObject element, bool isVisible) { element.SetValue(IsVisibleProperty, isVisible); }
    }

    public enum IdleDetectionMode { Enabled = 0, Disabled = 1 }

    public enum ApplicationBarMode { Default = 0, Minimized = 1 }

    public interface IApplicationBar
    {
        IList Buttons { get; }
        IList MenuItems { get; }
        bool IsVisible { get; set; }
        bool IsMenuEnabled { get; set; }
        double Opacity { get; set; }
        Color BackgroundColor { get; set; }
        Color ForegroundColor { get; set; }
        ApplicationBarMode Mode { get; set; }
    }

    [ContentProperty("Buttons")]
    public sealed class ApplicationBar : IApplicationBar
    {
        /// <summary>
        /// Nothing limits how many buttons are added here, unlike the phone, which allows no more
        /// than four icon buttons.
        /// </summary>
        readonly List<object> buttons = new List<object>();
        readonly List<object> menuItems = new List<object>();

        public IList Buttons { get { return buttons; } }
        public IList MenuItems { get { return menuItems; } }
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
        public double Opacity { get; set; } = 1;
        public Color BackgroundColor { get; set; }
        public Color ForegroundColor { get; set; }
        public ApplicationBarMode Mode { get; set; }
    }

    public sealed class ApplicationBarIconButton
    {
        public ApplicationBarIconButton() { IsEnabled = true; }
        public ApplicationBarIconButton(Uri iconUri) : this() { IconUri = iconUri; }

        public Uri IconUri { get; set; }
        public string Text { get; set; }
        public bool IsEnabled { get; set; }
        public event EventHandler Click;

        // The host's tap; it checks IsEnabled itself.
        internal void RaiseClick() { if (Click != null) Click(this, EventArgs.Empty); }
    }

    public sealed class ApplicationBarMenuItem
    {
        public ApplicationBarMenuItem() { IsEnabled = true; }
        public ApplicationBarMenuItem(string text) : this() { Text = text; }

        public string Text { get; set; }
        public bool IsEnabled { get; set; }
        public event EventHandler Click;

        internal void RaiseClick() { if (Click != null) Click(this, EventArgs.Empty); }
    }
}
