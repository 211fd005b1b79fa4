/*
 * A dashboard tile that shows a title, a status sign and a detail panel. Each add method except
 * addLabelButton appends to the detail panel and makes the tile visible, while clear hides and
 * empties it. An optional pin stores an enabled flag. Clicking the pin flips that flag through
 * PinMode, then reports the control's Name and the new flag through the pinned delegate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace torroFen
{
    public partial class dashbLabel : UserControl
    {
        public delegate void pinnedHandler(string which, bool val);
        /// <summary>
        /// pin_Click calls this without a null check, so it must be assigned before the pin is
        /// shown.
        /// </summary>
        public pinnedHandler pinned;

        public string Text { get { return title.Text; } set { this.title.Text = value; } }
        public int warn
        {
            // Reading warn always yields 0; only the setter has an effect.
            get { return 0; }
            set 
            {
                // 0 shows the arrow and shifts it by a negative margin, 2 gives a red "!", and any
                // other positive value gives a rose-coloured "!".
                this.sign.Text = value == 0 ? "▸" : "!";
                if (value > 0) this.sign.Foreground = new SolidColorBrush(App.getColor(value == 2 ? App.colorred : App.colorrose));
                else this.sign.Margin = new Thickness(-12, -18, 0, 0);
            }
        }
        public int PinMode
        {
            // 0 hides the pin and leaves userEnabled unchanged, 1 sets it true, and 2 sets it
            // false and halves the opacity.
            set { this.pin.Visibility = value > 0 ? Visibility.Visible : Visibility.Collapsed;
                if (value > 0) userEnabled = value == 1;
                this.Opacity = value == 2 ? 0.5 : 1;
                this.pin.Image = new BitmapImage(new Uri("/icons/appbar." + (userEnabled ? "cancel" : "add") + ".rest.png", UriKind.RelativeOrAbsolute)); }
            // Maps the state back: a hidden pin gives 0, otherwise userEnabled gives 1 and its
            // absence gives 2.
            get { return this.pin.Visibility == Visibility.Visible ? (userEnabled ? 1 : 2) : 0; }
        }

        public dashbLabel()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// A null image gives a bullet instead. An ID of -1 or lower links to page alone with no
        /// click handler. For example, page "p?id=" with ID 5 navigates to "p?id=5" and sets
        /// App.FLAG to 5 on click.
        /// </summary>
        public void addItem(ImageSource I, string text, string page, int ID)
        {
            if (I == null) this.detail.Children.Add(new TextBlock() {Text="● "});
            else this.detail.Children.Add(new Image() { Source = I, Width = 26, Height = 26 });
            HyperlinkButton link=new HyperlinkButton()
            {
                Content = text,
                FontSize = 20,
                Margin = new Thickness(-12, 0, 0, 0),
                NavigateUri = new Uri(page + (ID > -1 ? ID.ToString() : ""), UriKind.Relative),
            };
            if (ID > -1) 
                link.Click+=delegate(Object no,RoutedEventArgs ne) { App.FLAG=ID; };
            this.detail.Children.Add(link);
            this.Visibility = System.Windows.Visibility.Visible;
        }
        public void addSimpleText(string txt, string txtBig, bool red)
        {
            this.detail.Children.Add(new TextBlock() { Text = txt, FontSize = 14, VerticalAlignment = VerticalAlignment.Center });
            // The large figure is coloured with colorred when red is true, otherwise colorgreen.
            this.detail.Children.Add(new TextBlock() { Text = txtBig, FontSize = 30, Margin = new Thickness(8,0,0,0), Foreground = new SolidColorBrush(App.getColor(red ? App.colorred : App.colorgreen)) });
            this.Visibility = Visibility.Visible;
        }
        public void addColumn(string txtTop, string txtBot, int colnum, string page, int ID)
        {
            StackPanel col=new StackPanel() { Margin = new Thickness(0, 0, 12, 0) };
            TextBlock C0=new TextBlock() { Text=txtTop, FontSize=14};
            HyperlinkButton C1 = new HyperlinkButton()
            {
                Content = txtBot,
                FontSize = 30,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(-12, 0, 0, 0),
                NavigateUri = new Uri(page + (ID > -1 ? ID.ToString() : ""), UriKind.Relative),
            };
            if (ID > -1)
                C1.Click += delegate(Object no, RoutedEventArgs ne) { App.FLAG=ID; };
            col.Children.Add(C0);
            col.Children.Add(C1);
            this.detail.Children.Add(col);
            this.Visibility = System.Windows.Visibility.Visible;
        }
        /// <summary>
        /// Leaves Visibility untouched and returns the TextBlock so the caller can attach its own
        /// handlers.
        /// </summary>
        public TextBlock addLabelButton(string text)
        {
            TextBlock txt = new TextBlock()
            {
                Text = text,
                TextDecorations = TextDecorations.Underline,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, 0, 0, 0)
            };
            this.detail.Children.Add(txt);
            return txt;
        }
        public void clear()
        {
            this.Visibility = System.Windows.Visibility.Collapsed;
            this.detail.Children.Clear();
        }

        public bool userEnabled=false;
        private void pin_Click(object sender, RoutedEventArgs e)
        {
            // If the pin was enabled, mode 2 sets userEnabled false; otherwise mode 1 sets it
            // true. The listener receives the new value.
            this.PinMode = userEnabled ? 2 : 1;
            pinned(this.Name, userEnabled);
        }
    }
}
