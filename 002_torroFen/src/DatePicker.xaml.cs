/*
 * Displays a date as separate day, month and year text and lets the user pick another from a popup
 * calendar, optionally with a reminder offset. A tap on the rectangle records where the control
 * sits on the page, resets the month offset, builds the grid with draw and opens the popup with
 * show. Tapping a day either commits it after a short delay or, when reminders apply, stages it in
 * temp and shows the reminder list until Save commits it. The fields _date, temp, monthDelta, prev
 * and reminderSet are shared across these handlers, and the optional application bar is hidden
 * while the popup is open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using Microsoft.Phone.Shell;
using System.Threading;
using System.Globalization;
using System.Xml.Linq;
using System.Windows.Interop;
using torroFen.locals;

namespace torroFen
{
    public partial class DatePicker : UserControl
    {

        /// <summary>
        /// Raised with a null argument: from B_Tap only when the committed date differs from _date,
        /// and from save_Click on every save.
        /// </summary>
        public event EventHandler dateChanged;

        /// <summary>
        /// Reminder value matched against each option's Tag; -1 pairs with the "no reminder" label
        /// in the default lists, and B_Tap resets it to -1 on a direct commit.
        /// </summary>
        public int reminderSet = -1;
        /// <summary>
        /// Parallel arrays where label i pairs with value i; both get defaults only when remLabels
        /// is null, so a caller supplying remLabels must also supply remVals at least as long.
        /// </summary>
        public string[] remLabels; public int[] remVals;
        

        private bool _WithReminder;
        private Color accentColor = (Color)(Application.Current.Resources["c4"]);
        private DateTime _date = DateTime.Today;
        /// <summary>
        /// Months added to _date's month for the displayed grid; reset to 0 on each opening.
        /// </summary>
        private int monthDelta;

        public IApplicationBar A;
        /// <summary>
        /// ovTop and ovLeft hold the control's offset from the page origin, applied as a negative
        /// popup margin; the orig values are the size setDate restores.
        /// </summary>
        private double ovTop, ovLeft, origHeight=50, origWidth=228;
        private Button prev;
        /// <summary>
        /// Date staged while a reminder is being chosen; save_Click commits it.
        /// </summary>
        private DateTime temp;

        public DatePicker()
        {
            InitializeComponent();
            prevM.Click += new RoutedEventHandler(prevM_Click);
            nextM.Click += new RoutedEventHandler(nextM_Click);
        }

        public bool WithReminder
        {
            get { return _WithReminder; }
            set { _WithReminder = value; }
        }

        /// <summary>
        /// Clears the highlight from the option matching the old reminderSet, highlights the tapped
        /// one and copies its label and value.
        /// </summary>
        private void t_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            foreach (TextBlock t in lstRemind.Children)
                if ((int)t.Tag == reminderSet)
                    t.Foreground = this.Foreground;
            TextBlock t2 = (TextBlock)sender;
            t2.Foreground = new SolidColorBrush(accentColor);
            lbRemind.Text = t2.Text;
            reminderSet = (int)t2.Tag;

            // Waits 200 ms on a pool thread, then returns to the UI thread to collapse the list,
            // so the new highlight is visible briefly.
            System.Threading.ThreadPool.QueueUserWorkItem((d) => {
                System.Threading.Thread.Sleep(200);
                Dispatcher.BeginInvoke(() => {
                    lbRemind.Visibility = System.Windows.Visibility.Visible;
                    lstRemind.Visibility = System.Windows.Visibility.Collapsed;
                });
            });
        }

        public Brush DateColor
        {
            get { return led.Fill; }
            set { led.Fill = value; }
        }

        void nextM_Click(object sender, RoutedEventArgs e)
        {
            monthDelta++;
            draw();
        }

        void prevM_Click(object sender, RoutedEventArgs e)
        {
            monthDelta--;
            draw();
        }

        public DateTime DATE
        {
            get { return _date; }
            set { setDate(value); }
        }

        /// <summary>
        /// Fills the text from _date, which starts as today, before any DATE is assigned.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            day.Text = _date.Day.ToString();
            month.Text = _date.ToString("MMM");
            year.Text = _date.Year.ToString();
        }

        private void show()
        {
            if (A != null) A.IsVisible = false;
            pop.IsOpen = true;
            pop.Margin = new Thickness(-ovLeft, -ovTop, 0, 0);

            // The reminder panel appears only for a date strictly after today; temp is seeded with
            // _date so Save without tapping a day keeps the current date.
            if (_WithReminder && _date > DateTime.Today)
            {
                temp = _date;
                save.Visibility = System.Windows.Visibility.Visible;
                pnReminder.Visibility = System.Windows.Visibility.Visible;
                loadReminderOptions();
            }
            else
            {
                save.Visibility = System.Windows.Visibility.Collapsed;
                pnReminder.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Commits the date, closes the popup and restores the bar and original size, but does not
        /// raise dateChanged; callers do that. Assigning DATE therefore also closes the popup.
        /// </summary>
        private void setDate(DateTime d)
        {
            _date = d;
            pop.IsOpen = false;
            if (A != null) A.IsVisible = true;
            Height = origHeight;
            Width = origWidth;

            day.Text = d.Day.ToString();
            month.Text = d.ToString("MMM");
            year.Text = d.Year.ToString();
        }

        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Position against the root minus position within this control gives the control's
            // top-left on the page, e.g. tap at root (100,300), local (20,10): ovLeft 80, ovTop
            // 300-10-16 = 274.
            Point absolutePoint = e.GetPosition(null);
            Point relativePoint = e.GetPosition(this);
            ovTop = absolutePoint.Y - relativePoint.Y - 16;
            ovLeft = absolutePoint.X - relativePoint.X;

            monthDelta = 0;
            draw();

            show();
        }

        private void draw()
        {
            daypad.Children.Clear();
            int x = 0, y = 0;

            int firstday = (int)System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.FirstDayOfWeek;
            // Moves from _date to the week start only to name seven weekday headers, e.g. a
            // Wednesday (3) with Monday first (1) steps back 2 days.
            DateTime firstWeek = _date.AddDays(-((int)_date.DayOfWeek)+firstday);

            for (int i = 0; i < 7; i++)
            {
                TextBlock t = new TextBlock() { Text = firstWeek.ToString("ddd"), Width = 66, Margin = new Thickness(i*66+10,6,0,0) };
                daypad.Children.Add(t);
                firstWeek=firstWeek.AddDays(1);
            }

            DateTime SpecDay = _date.AddMonths(monthDelta);
            DateTime monthFirstDay = new DateTime(SpecDay.Year, SpecDay.Month, 1);
            monthTitle.Text = monthFirstDay.ToString("MMMM yyyy");
            // Backs up from the 1st to the week start; if that lands after the 1st it steps back
            // 7, e.g. a Sunday 1st with Monday first gives the 2nd, so the grid starts on the
            // previous Monday.
            SpecDay = monthFirstDay.AddDays(-((int)monthFirstDay.DayOfWeek)+firstday);

            if (SpecDay > monthFirstDay)
                SpecDay = SpecDay.AddDays(-7);

            // dark flips at each day 1, so prior-month days stay dimmed to .4, the shown month is
            // full opacity and next-month days dim again.
            bool dark = false;
            ControlTemplate rectangle = Resources["daybtn"] as ControlTemplate;
            // Six weeks: a 31-day month that starts late in the week reaches a sixth row.
            for (int i = 1; i <= 42; i++)
            {
                if (SpecDay.Day == 1)
                    dark = !dark;

                Button B = new Button() { Template = rectangle, BorderBrush=null };
                B.Content = SpecDay.Day.ToString();
                B.SetValue(Canvas.LeftProperty, Convert.ToDouble(x * 66));
                // Cells are 66 wide and 110 tall, placed 40 below the weekday header row.
                B.SetValue(Canvas.TopProperty, Convert.ToDouble(y * 110 + 40));
                // Stored as a culture short date string, which B_Tap reads back with
                // DateTime.Parse under the same culture.
                B.Tag = SpecDay.ToShortDateString();
                
                daypad.Children.Add(B);

                x++;
                if (x == 7)
                {
                    x = 0;
                    y++;
                }

                if (_date.Year == SpecDay.Year && _date.Month == SpecDay.Month && _date.Day==SpecDay.Day)
                {
                    B.BorderBrush = new SolidColorBrush(accentColor);
                    // prev keeps the bordered button so the next tap can clear its border.
                    prev = B;
                }
                if (DateTime.Today == SpecDay)
                    B.Foreground = new SolidColorBrush(accentColor);
                if (!dark)
                    B.Opacity = .4;

                B.Tap += new EventHandler<GestureEventArgs>(B_Tap);

                SpecDay=SpecDay.AddDays(1);
            }
        }

        /// <summary>
        /// Moves the border to the tapped day; with reminders and a date not before today it stages
        /// the date and keeps the popup open, otherwise it commits after 200 ms.
        /// </summary>
        void B_Tap(object sender, GestureEventArgs e)
        {
            if (prev != null) prev.BorderBrush = null;
            Button b = sender as Button;
            b.BorderBrush = new SolidColorBrush(accentColor);
            DateTime dt = DateTime.Parse(b.Tag.ToString());

            if (_WithReminder && dt >= DateTime.Today)
            {
                temp = dt;
                prev = b;
                loadReminderOptions();

                save.Visibility = System.Windows.Visibility.Visible;
                pnReminder.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                reminderSet = -1;
                // Compared before setDate overwrites _date, so the event fires only for a real
                // change.
                bool changed = dt != _date;
                System.Threading.ThreadPool.QueueUserWorkItem((d) => {
                    System.Threading.Thread.Sleep(200);
                    Dispatcher.BeginInvoke(() => {
                        setDate(dt);
                        if (changed && dateChanged != null) dateChanged(this, null);
                    });
                });

                save.Visibility = System.Windows.Visibility.Collapsed;
                pnReminder.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Fills lstRemind with one TextBlock per label, tagged with the matching value, and
        /// highlights the one equal to reminderSet while copying its text to lbRemind.
        /// </summary>
        private void loadReminderOptions()
        {
            // The options are built once. Later openings reuse the same TextBlocks, whose Tag
            // holds the reminder value, and mark the one for reminderSet again.
            if (lstRemind.Children.Count == 0)
            {
                Thickness ToPad = new Thickness(0, 12, 0, 12);
                int i = 0;
                if (remLabels == null)
                {
                    remLabels = new string[] { 
                            AppResources.noreminder, 
                            AppResources.sameday, 
                            string.Format(AppResources.xdaysbefore, 1),
                            string.Format(AppResources.xdaysbefore, 2),
                            string.Format(AppResources.xdaysbefore, 3),
                            string.Format(AppResources.xdaysbefore, 7),
                            string.Format(AppResources.xdaysbefore, 14) 
                        };
                    remVals = new int[] { -1, 0, 1, 2, 3, 7, 14 };
                }
                foreach (string s in remLabels)
                {
                    TextBlock t = new TextBlock() { Text = s, FontSize = 32, Margin = ToPad, Tag = remVals[i] };
                    t.MouseLeftButtonDown += new MouseButtonEventHandler(t_MouseLeftButtonDown);

                    lstRemind.Children.Add(t);
                    if (reminderSet == remVals[i])
                    {
                        t.Foreground = new SolidColorBrush(accentColor);
                        lbRemind.Text = s;
                    }

                    i++;
                }
            }
            else
                foreach (TextBlock t in lstRemind.Children)
                {
                    // Any option not matching reminderSet returns to the control's foreground.
                    t.Foreground = (int)t.Tag == reminderSet ? new SolidColorBrush(accentColor) : this.Foreground;
                    if ((int)t.Tag == reminderSet) lbRemind.Text = t.Text;
                }
        }

        private void close_Click(object sender, RoutedEventArgs e)
        {
            hide();
        }

        /// <summary>
        /// Closes without changing _date; a staged temp is simply left until the next opening or
        /// tap overwrites it.
        /// </summary>
        public void hide()
        {
            pop.IsOpen = false;
            if (A != null) A.IsVisible = true;
        }

        /// <summary>
        /// Swaps the one-line summary for the full option list.
        /// </summary>
        private void lbRemind_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            lbRemind.Visibility = System.Windows.Visibility.Collapsed;
            lstRemind.Visibility = System.Windows.Visibility.Visible;
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            // Commits the staged date and always raises dateChanged, even when temp equals the old
            // date.
            setDate(temp);
            if (dateChanged != null) dateChanged(this, null);
        }
    }
}
