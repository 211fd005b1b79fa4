/*
 * A drop-down list shown in a Popup. Entries live in an ObservableCollection bound to the inner
 * list. Tapping the header panel records where the header sits on screen, opens the popup sized
 * and lifted to fit, and moves focus to btn, so losing that focus closes the popup again. Picking
 * an entry copies its text and image into the header, and closing an open popup raises
 * comboClosed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using System.Collections.ObjectModel;

namespace torroFen
{
    public partial class ComboBox : UserControl
    {
        /// <summary>
        /// One entry in the list: selectedItem matches on text, selectedValue matches on value, and
        /// img is copied to the header when the entry is chosen.
        /// </summary>
        public class _ITEMS
        {
            public ImageSource img { get; set; }
            public string text { get; set; }
            public double value { get; set; }
            public bool selected { get; set; }
            public string foot { get; set; }
        }

        public bool textAllowed = true;
        public int itemHeight = 50;
        public event EventHandler comboClosed;
        public ObservableCollection<_ITEMS> ITEMS;
        public bool forceUP { get; set; }
        private double originalTop;

        public ComboBox()
        {
            InitializeComponent();
            ITEMS = new ObservableCollection<_ITEMS>();
            list.ItemsSource = ITEMS;
        }

        public string tag { get { return (string)title.Tag; } set { title.Tag = value; } }
        /// <summary>
        /// The getter needs a selection, because a SelectedIndex of -1 cannot index ITEMS. The
        /// setter picks the first entry with equal text, so among duplicates the earliest wins, and
        /// an unknown text leaves the selection unchanged.
        /// </summary>
        public string selectedItem { get { return ITEMS[list.SelectedIndex].text; } set { for (int i = 0; i < list.Items.Count; i++) if (ITEMS[i].text == value) { list.SelectedIndex = i; break; } } }
        public int selectedIndex { get { return list.SelectedIndex; } set { list.SelectedIndex = value; } }
        /// <summary>
        /// Same lookup, by exact double equality on value; the first match wins and no match
        /// changes nothing.
        /// </summary>
        public double selectedValue { get { return ITEMS[list.SelectedIndex].value; } set { for (int i = 0; i < ITEMS.Count; i++) if (ITEMS[i].value == value) { list.SelectedIndex = i; break; } } }

        public void addItem(string text, double value, string _foot = "") { ITEMS.Add(new _ITEMS() { img = null, text = text, value = value, foot = _foot }); }
        public void addItem(System.Windows.Media.ImageSource img, string text, double value, string _foot = "") { ITEMS.Add(new _ITEMS() { img = img, text = text, value = value, foot = _foot }); }

        public void Clear()
        {
            hide();
            ITEMS.Clear();
        }
        bool open = false;

        /// <summary>
        /// IsOpen is read before closing so that comboClosed fires only when the popup was really
        /// open; Clear or a second focus loss on a closed popup raises nothing.
        /// </summary>
        private void hide()
        {
            bool _open = pop.IsOpen;
            pop.IsOpen = false;
            if (_open)
            {
                if (comboClosed != null) comboClosed(this, null);
            }
        }

        private void show()
        {
            grid.Width = this.Width;
            pop.IsOpen = true;
            // originalTop is the header's top in root coordinates, set on tap. The list needs one
            // item height per entry plus one, capped at 688, and whatever exceeds the room below
            // the header lifts the popup. Example: itemHeight 50 and 5 entries need 300; with
            // originalTop 600 the room is 128, so the popup rises by 172.
            double diffFromTop = 728 - originalTop;
            double lift = Math.Min(688, itemHeight * (ITEMS.Count + 1)) - diffFromTop;
            if (lift < 0) lift = 0;
            pop.Margin = new Thickness(pop.Margin.Left, -lift, 0, 0);
            grid.Height = Math.Min(688, itemHeight * (ITEMS.Count + 1));
        }
        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (selectedIndex > -1)
            {
                title.Text = selectedItem;
                img.Source = ITEMS[list.SelectedIndex].img;
                if (img.Source != null) img.Visibility = Visibility.Visible;
                open = false;
            }
        }
        private void inputBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Margin = new Thickness(this.Margin.Left, 100, this.Margin.Right, this.Margin.Bottom);
            if (inputBox.Text == "Type to filter") {
                inputBox.Text = "";
                inputBox.Opacity = 1;
                inputBox.FontStyle = System.Windows.FontStyles.Normal;
            }
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Window Y of the tap minus its Y inside the panel gives the panel's top edge in root
            // coordinates.
            originalTop = e.GetPosition(null).Y - e.GetPosition((StackPanel)sender).Y;
            if (!open) show();
            btn.Focus();
        }

        private void btn_LostFocus(object sender, RoutedEventArgs e)
        {
            hide();
        }
    }
}
