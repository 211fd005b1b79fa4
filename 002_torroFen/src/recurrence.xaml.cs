/*
 * Lets the user choose how an expense repeats (a day of the month or a weekday, every 1 to 12
 * months or weeks), with an optional end date and a reminder, and hands the choice back to the
 * expense page on leaving. The public recurID, type and param fields are read when the page loads,
 * and param is decoded into the pickers. After OK or removal, OnNavigatedFrom copies the dates,
 * reminder, type and the param rebuilt by getRecParam onto the expense page. Removing an existing
 * repeat also cleans it through Global.mybud and saves at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Media;
using torroFen.locals;
using System.Threading;

namespace torroFen
{
    public partial class recurrent : PhoneApplicationPage
    {

        /// <summary>
        /// 0 means no repeat and a new one starts on load; a positive value is an existing repeat
        /// that may be removed; OK sets -1.
        /// </summary>
        public int recurID;
        public string editID;
        /// <summary>
        /// param packs interval times 100 plus the day, e.g. every 3 months on day 15 is 315.
        /// </summary>
        public int type, param;
        /// <summary>
        /// Only when true does OnNavigatedFrom write the choices back to the expense page.
        /// </summary>
        bool saved = false;
        /// <summary>
        /// Days before the due date, taken from the period table in loadReminderOptions: -1 none, 0
        /// same day.
        /// </summary>
        public int reminderSet = 0;

        public recurrent()
        {
            InitializeComponent();
            recEnd.A = recStart.A = this.ApplicationBar;
            this.Loaded += new RoutedEventHandler(recurrent_Loaded);

            // Sunday has DayOfWeek 0, so this lands on the current week's Sunday and item values 0
            // to 6 equal their index, which Loaded and getRecParam rely on.
            DateTime sunday = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
            for (int i = 0; i < 7; i++)
            {
                this.week_day.addItem(sunday.ToString("ddd"), i, "");
                sunday = sunday.AddDays(1);
            }
            // "Last" holds value 0 at index 0, so days 1 to 28 sit at index equal to their value.
            month_day.addItem(AppResources.last, 0, "");
            for (int i = 1; i <= 28; i++)
            {
                this.month_day.addItem(i.ToString(), i, "");
            }
            // Interval values run 1 to 12; the label text is plural from 2 on.
            this.month_every.addItem(AppResources.month, 1, "");
            this.week_every.addItem(AppResources.week, 1, "");
            for (int i = 2; i <= 12; i++)
            {
                this.month_every.addItem(String.Concat(i.ToString(), " ", AppResources.months), i, "");
                this.week_every.addItem(String.Concat(i.ToString(), " ", AppResources.weeks), i, "");
            }
            week_day.selectedIndex = 0;
            week_every.selectedIndex = 0;
            month_day.selectedIndex = 0;
            month_every.selectedIndex = 0;
            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).Text = AppResources.ok;
            ((ApplicationBarIconButton)ApplicationBar.Buttons[1]).Text = AppResources.cancel;
        }
        private void recurrent_Loaded(object sender, RoutedEventArgs e)
        {
            if (recurID != 0) //Existing recurrence
            {
                // Values over 99 split into interval and day, e.g. 315 gives 3 months and day 15;
                // smaller values count as interval 1 with the whole value as day.
                int recMonths = param > 99 ? param / 100 : 1;
                int extra = param > 99 ? param % 100 : param;
                if (type == (int)repeatType.monthly || type == (int)repeatType.last)
                {
                    this.pattDayOfMo.IsChecked = true;
                    this.month_day.selectedValue = (type == (int)repeatType.last ? 0 : extra);
                    this.month_every.selectedValue = (recMonths);
                }
                else
                {
                    this.pattDayOfWeek.IsChecked = true;
                    this.week_day.selectedIndex = (extra);
                    this.week_every.selectedValue = (recMonths);
                }
                // An open-ended repeat stores DateTime.MaxValue, the value enddate_Click sets when
                // unchecked.
                if (this.recEnd.DATE.Year == DateTime.MaxValue.Year) //Has no ending
                {
                    this.recEnd.Visibility = Visibility.Collapsed;
                    this.enddate.IsChecked = false;
                }
                // OK is disabled for an existing repeat, leaving removal through the button.
                if (recurID > 0)
                {
                    btnRemRecur.Visibility = Visibility.Visible;
                    ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = false;
                }
            }
            else //New recurrence
            {
                // A new repeat defaults to ending six months after its start.
                recEnd.DATE = this.recStart.DATE.AddMonths(6);
            }
            lbrem.Text = AppResources.reminders.ToLower();
            this.loadReminderOptions();
        }
        private int getRecParam()
        {
            if (pattDayOfMo.IsChecked.Value)
            {
                // Last day of the month stores only the interval, e.g. every 2 months gives 200,
                // which decodes back to day 0.
                if (month_day.selectedIndex == 0)
                    return (int)month_every.selectedValue * 100;
                return (int)month_day.selectedValue + (int)month_every.selectedValue * 100;
            }
            else if (pattDayOfWeek.IsChecked.Value)
            {
                // The weekday index is its offset from Sunday, e.g. Tuesday every 2 weeks gives
                // 202.
                return week_day.selectedIndex + (int)week_every.selectedValue * 100;
            }
            // With neither pattern checked the result 0 decodes as interval 1 and day 0.
            return 0;
        }
        private void btnRemRecur_Click(object sender, RoutedEventArgs e)
        {
            removeRecurrence();
            // Set even when the prompt is cancelled, so OnNavigatedFrom passes the current recurID
            // back.
            saved = true;
        }
        private string recurText(int type, int param)
        {
            string desc = "";
            int recMonths = param > 99 ? param / 100 : 1;
            int extra = param > 99 ? param % 100 : param;
            if (type == (int)repeatType.monthly || type == (int)repeatType.last)
            {
                // Uses the same decoding as Loaded, e.g. type monthly with 315 reads as "15°" plus
                // the every-3-months wording.
                desc = (type == (int)repeatType.last ? AppResources.last : extra + "°") + " " + AppResources.dayOfEvery + " " + recMonths + " " + (recMonths == 1 ? AppResources.month : AppResources.months);
            }
            else
            {
                // Offsets from this week's Sunday by extra to get the weekday name in the current
                // culture.
                DateTime weekday = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek + extra);
                string day_name = weekday.ToString("dddd");
                desc = (day_name + " " + AppResources.ofEvery + " " + recMonths + " " + (recMonths == 1 ? AppResources.week : AppResources.weeks));
            }
            return desc;
        }
        private void removeRecurrence()
        {
            // A repeat marked -1 skips the confirmation; otherwise the user must answer OK.
            if ((recurID == -1 || MessageBox.Show(AppResources.editRecur, AppResources.editRecurT, MessageBoxButton.OKCancel) == MessageBoxResult.OK))
            {
                // Committed entries are removed too only when the repeat is not virgin and the
                // user answers Cancel to the keep prompt.
                bool removeAll = !Global.mybud.RecurrenceIsVirgin(recurID) && MessageBox.Show(AppResources.keepCommited, AppResources.hasCommited, MessageBoxButton.OKCancel) == MessageBoxResult.Cancel;
                Global.mybud.cleanRecurrences(this.recurID, removeAll);
                // With recurID back at 0, OnNavigatedFrom shows the date and paid fields again and
                // hides the repeat button.
                this.recurID = 0;
                editID = null;
                btnRemRecur.Visibility = Visibility.Collapsed;
                ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = true;
                Global.mybud.saveMaster = true;
                Global.mybud.save();
            }
        }
        private void mnuCancel_Click(object sender, EventArgs e)
        {
            this.NavigationService.GoBack();
        }
        private void mnuSave_Click(object sender, EventArgs e)
        {
            saved = true;
            recurID = -1; //Save as new one, and cancel editing of existing
            editID = null;
            NavigationService.GoBack();
        }
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Values are written only when going back to a page whose URI contains "expen", whose
            // content is then cast to expense.
            if (saved && e.Uri.ToString().Contains("expen"))
            {
                expense raiz = (expense)e.Content;
                raiz.recurID = recurID;
                raiz.editID = editID;
                raiz.date.DATE = recStart.DATE;
                // Runs the expense page's date-changed handler after its date is replaced with the
                // start date.
                raiz.date_dateChanged(null, null);
                raiz.recEnd = recEnd.DATE;
                raiz.date.reminderSet = this.reminderSet;
                // Weekday pattern wins; otherwise index 0 of the day list means last day, any
                // other index a fixed day.
                raiz.type = (pattDayOfWeek.IsChecked.Value ? (int)repeatType.weekly : (month_day.selectedIndex == 0 ? (int)repeatType.last : (int)repeatType.monthly));
                raiz.param = getRecParam();

                // A repeating expense hides its single date and paid controls and shows the repeat
                // summary button instead.
                raiz.date.Visibility = raiz.paid.Visibility = recurID == 0 ? Visibility.Visible : Visibility.Collapsed;
                raiz.btnRec.Visibility = recurID == 0 ? Visibility.Collapsed : Visibility.Visible;
                raiz.btnRec.Content = recurText(raiz.type, raiz.param);
            }
            base.OnNavigatedFrom(e);
        }

        private void enddate_Click(object sender, RoutedEventArgs e)
        {
            if (this.enddate.IsChecked.Value)
            {
                this.recEnd.Visibility = Visibility.Visible;
                recEnd.DATE = this.recStart.DATE.AddMonths(6);
            }
            else
            {
                // MaxValue marks no ending; Loaded checks its year to hide the picker again.
                recEnd.DATE = DateTime.MaxValue;
                this.recEnd.Visibility = Visibility.Collapsed;
            }
        }
        private void lbRemind_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            lbRemind.Visibility = Visibility.Collapsed;
            lstRemind.Visibility = Visibility.Visible;
        }
        private void loadReminderOptions()
        {
            string[] opts = null;
            int[] period = null;
            Color selColor = App.getColor(4);
            // Options are built only once, on the first call while the panel is empty.
            if (lstRemind.Children.Count == 0)
            {
                Thickness mar = new Thickness(0, 12, 0, 12);
                int cnt = 0;
                if (opts == null)
                {
                    opts = new string[] { AppResources.noreminder, AppResources.sameday, String.Format(AppResources.xdaysbefore, 1), String.Format(AppResources.xdaysbefore, 2), String.Format(AppResources.xdaysbefore, 3), String.Format(AppResources.xdaysbefore, 7), String.Format(AppResources.xdaysbefore, 14) };
                    period = new int[] { -1, 0, 1, 2, 3, 7, 14 };
                }
                foreach (string op in opts)
                {
                    TextBlock t = new TextBlock() { Text = op, FontSize = 32, Margin = mar, Tag = period[cnt] };
                    t.Tap += new EventHandler<System.Windows.Input.GestureEventArgs>(t_Tap);
                    lstRemind.Children.Add(t);
                    // The option matching the current reminder is coloured and its text copied to
                    // the label; with no match nothing is highlighted.
                    if (reminderSet == period[cnt])
                    {
                        t.Foreground = new SolidColorBrush(selColor);
                        lbRemind.Text = op;
                    }
                    cnt += 1;
                }
            }
        }
        private void t_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Color selColor = App.getColor(4);
            // Clears the previous highlight by resetting the first option whose Tag matches the
            // old reminder.
            foreach (TextBlock t in lstRemind.Children)
            {
                if (((int)t.Tag) == reminderSet)
                {
                    t.Foreground = this.Foreground;
                    break;
                }
            }
            TextBlock tb = (TextBlock)sender;
            tb.Foreground = new SolidColorBrush(selColor);
            lbRemind.Text = tb.Text;
            this.reminderSet = (int)tb.Tag;
            // Waits 200 ms off the UI thread, then closes the list through the Dispatcher, since
            // controls may only be touched on the UI thread; the new highlight shows briefly
            // first.
            ThreadPool.QueueUserWorkItem((object d) =>
            {
                Thread.Sleep(200);
                this.Dispatcher.BeginInvoke(() =>
                {
                    lbRemind.Visibility = Visibility.Visible;
                    lstRemind.Visibility = Visibility.Collapsed;
                });
            });
        }
    }
}
