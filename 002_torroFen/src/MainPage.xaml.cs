/*
 * Builds and refreshes the main hub of a budgeting app: a panorama whose first item is a dashboard
 * of warning labels, followed by expense, income, balance and account panels. Settings make each
 * panel a panorama tab or leave it as an overlay card opened from the menu. The constructor fixes
 * that layout. Loaded either sends the user to the tutorial or lock page or calls load(), which
 * recomputes the month's totals for Global.monthcursor. Month buttons, the today item and the
 * cards all end in load(), and getPage() turns the visible panel into a one-character code that
 * the menus, the back key and rotation switch on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Resources;
using System.Globalization;
using System.Threading;
using System.Windows.Media;
using torroFen.locals;

namespace torroFen
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Each flag is true when its panel is a panorama tab and false when it opens as an overlay
        /// card from the menu. The panels are expense budgets, income budgets, balance and
        /// accounts. The card handlers switch a flag on only for the length of one load() call, so
        /// that panel's list gets filled. getPage and closePages read the flags to tell tab panels
        /// from card panels.
        /// </summary>
        bool tabBalance, tabBudgetsIn, tabBudgets, tabAccounts;

        public MainPage()
        {
            InitializeComponent();

            // Pin mode ignores the saved tab choices. All four flags are false, so every panel
            // becomes a menu card, and the panorama width is fixed at 520.
            if (App.pinmode)
            {
                tabBudgetsIn = tabBalance = tabBudgets = tabAccounts = false;
                pano.Width = 520;
            }
            else
            {
                // Settings are stored as the strings True or False and compared with True, so any
                // other stored text counts as off. The second argument is the default: expense
                // budgets and balance start as tabs, while income and accounts start as cards.
                tabBudgetsIn = App.settings.getSetting("tabPipe", "False") == "True";
                tabBalance = App.settings.getSetting("tabBalance", "True") == "True";
                tabBudgets = App.settings.getSetting("tabBudgets", "True") == "True";
                tabAccounts = App.settings.getSetting("tabAccounts", "False") == "True";
            }

            //sets up dashboard items
            dashb_balance.userEnabled = App.settings.getSetting(dashb_balance.Name, "True") == "True";
            // Each dashboard label's choice is keyed by the control's own Name and defaults to
            // True. setpinmode later writes the same keys with bool.ToString, which yields exactly
            // True or False, the only text read back as enabled.
            dashb_CC.userEnabled = App.settings.getSetting(dashb_CC.Name, "True") == "True";
            dashb_hasfree.userEnabled = App.settings.getSetting(dashb_hasfree.Name, "True") == "True";
            dashb_nocash.userEnabled = App.settings.getSetting(dashb_nocash.Name, "True") == "True";
            dashb_deficit.userEnabled = App.settings.getSetting(dashb_deficit.Name, "True") == "True";
            dashb_remind.userEnabled = App.settings.getSetting(dashb_remind.Name, "True") == "True";
            dashb_overspend.userEnabled = App.settings.getSetting(dashb_overspend.Name, "True") == "True";
            dashb_overspending.userEnabled = App.settings.getSetting(dashb_overspending.Name, "True") == "True";
            dashb_safeToday.userEnabled = App.settings.getSetting(dashb_safeToday.Name, "True") == "True";
            dashb_upcoming.userEnabled = App.settings.getSetting(dashb_upcoming.Name, "True") == "True";
            dashb_last.userEnabled = App.settings.getSetting(dashb_last.Name, "True") == "True";

            // Only enabled labels receive their localized heading here. load() clears every label
            // and refills only the ones it has content for.
            if (dashb_balance.userEnabled) { dashb_balance.Text = AppResources.notifBudget; }
            if (dashb_safeToday.userEnabled) { dashb_safeToday.Text = AppResources.saveSpend; }
            if (dashb_overspending.userEnabled) { dashb_overspending.Text = AppResources.overspending; }
            if (dashb_overspend.userEnabled) { dashb_overspend.Text = AppResources.overspendWarn; }
            if (dashb_hasfree.userEnabled) { dashb_hasfree.Text = AppResources.checkBudget; }
            if (dashb_nocash.userEnabled) { dashb_nocash.Text = AppResources.nofunds; }
            if (dashb_CC.userEnabled) { dashb_CC.Text = AppResources.noPayCC; }
            if (dashb_remind.userEnabled) { dashb_remind.Text = AppResources.reminders; }
            if (dashb_upcoming.userEnabled) { dashb_upcoming.Text = AppResources.upcoming; }
            if (dashb_last.userEnabled) { dashb_last.Text = AppResources.transactions; }

            //first menu option as Today's date
            ApplicationBarMenuItem today = new ApplicationBarMenuItem("↖ " + AppResources.todayHub.ToLower());
            // This item has to stay at index 0 of MenuItems. moveMonth, setMenu, the back-key
            // handler and the today handler all reach it as MenuItems[0] to enable or disable it.
            // It starts disabled, which matches setMenu's rule for the dashboard code 0.
            today.Click += new EventHandler(ApplicationBarMenuItem_Click_3);
            today.IsEnabled = false;
            ApplicationBar.MenuItems.Add(today);
            //add category
            ApplicationBarMenuItem add = new ApplicationBarMenuItem(AppResources.addCategory);
            // The add item sits right after the today item. setMenu relabels it per page, and
            // ApplicationBarMenuItem_Click picks its target from the page code.
            add.Click += new EventHandler(ApplicationBarMenuItem_Click);
            ApplicationBar.MenuItems.Add(add);

            //translate buttons
            (ApplicationBar.Buttons[0] as ApplicationBarIconButton).Text = AppResources.prevMonth;
            (ApplicationBar.Buttons[1] as ApplicationBarIconButton).Text = AppResources.newTransac;
            (ApplicationBar.Buttons[2] as ApplicationBarIconButton).Text = AppResources.nextMonth;

            if (tabBudgets)
            {
                // A panel chosen as a tab is taken out of the page Resources before it joins the
                // panorama. Because of that removal, Resources.Contains is false for tab panels in
                // mnExpense_Click and its siblings. A panel left in Resources gets a menu item
                // instead, and is moved into the card the first time it is opened.
                var b = Resources["pageBudget"] as StackPanel;
                Resources.Remove("pageBudget");
                // Panels are added in the order expense, income, balance, accounts. getPage
                // rebuilds the same order to map pano.SelectedIndex to a page code, and
                // overall_out_Tap relies on the expense tab being Items[1].
                pano.Items.Add(b);
                pigOut1.Source = pigOut2.Source = App.pigOut;
            }
            else
            {
                // The menu item for a card panel also lives in Resources. Its text is localized
                // here before it is appended after the add item.
                ApplicationBarMenuItem b = Resources["mnExpense"] as ApplicationBarMenuItem;
                b.Text = AppResources.expenses;
                ApplicationBar.MenuItems.Add(b);
            }
            if (tabBudgetsIn)
            {
                var b = Resources["pageBudgetIn"] as StackPanel;
                Resources.Remove("pageBudgetIn");
                pano.Items.Add(b);
                pigIn1.Source = App.pigIn;
            }
            else
            {
                ApplicationBarMenuItem b = Resources["mnIncome"] as ApplicationBarMenuItem;
                b.Text = AppResources.income;
                ApplicationBar.MenuItems.Add(b);
            }

            if (tabBalance)
            {
                var b = Resources["pageBalance"] as ScrollViewer;
                Resources.Remove("pageBalance");
                pano.Items.Add(b);
                pigBl.Source = App.pigBl;
                pigIn2.Source = App.pigIn;
            }
            else
            {
                ApplicationBarMenuItem b = Resources["mnBalance"] as ApplicationBarMenuItem;
                b.Text = AppResources.balance;
                ApplicationBar.MenuItems.Add(b);
            }

            if (tabAccounts) {
                var b = Resources["pageAccount"] as StackPanel;
                Resources.Remove("pageAccount");
                pano.Items.Add(b);
                pigAc.Source = App.pigAc;
            }
            else
            {
                ApplicationBarMenuItem b = Resources["mnAccount"] as ApplicationBarMenuItem;
                b.Text = AppResources.accounts;
                ApplicationBar.MenuItems.Add(b);
            }

            //transactions
            ApplicationBarMenuItem dump = new ApplicationBarMenuItem(AppResources.transactions);
            this.ApplicationBar.MenuItems.Add(dump);
            // Opens the transaction log with f=3, the same last value that load() passes for the
            // last-7-days column of the recent-transactions label.
            dump.Click += (no, ne) => { fadeout.Begin(); NavigationService.Navigate(new Uri("/log.xaml?f=3", UriKind.Relative)); };


            // When no optional panel became a tab, the panorama holds only the dashboard, so a
            // second item holding a large arrow glyph is added. In this layout getPage builds only
            // the code 0 and returns a space for every item.
            if (pano.Items.Count == 1)
            {
                //add placeholder
                PanoramaItem p = new PanoramaItem();
                p.Content = new TextBlock() { VerticalAlignment = VerticalAlignment.Bottom, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, FontSize = 80, Text = "↘" };
                pano.Items.Add(p);
            }
            // The first load() runs from Loaded, not from the constructor, so the page can still
            // leave for the tutorial or lock page before any totals are computed.
            Loaded += new RoutedEventHandler(MainPage_Loaded);

            //lock button
            if (App.lockWhen > -1)
            {
                // The label shows the action the item will take. UIlock later finds this item at
                // MenuItems.Count - 2, which holds because the settings item is always appended
                // right after it.
                ApplicationBarMenuItem btnLock = new ApplicationBarMenuItem(App.LOCKED ? AppResources.unlock : AppResources.Lock);
                btnLock.Click += new EventHandler(UIlock);
                ApplicationBar.MenuItems.Add(btnLock);
            }

            // The settings item is added last on every path, which keeps the lock item second from
            // the end.
            ApplicationBarMenuItem btnSettings = new ApplicationBarMenuItem("•••");
            btnSettings.Click += new EventHandler(ApplicationBarMenuItem_Click_4);
            ApplicationBar.MenuItems.Add(btnSettings);

            //handles locking when app switches from back; a new main page replaces the handler of
            //the one before, so old pages are not kept and lock only once
            if (App.lockWhen > -1)
            {
                App.activated -= lockOnActivate;
                App.activated += lockOnActivate = () =>
                {
                    // App.LOCKED is read when activation fires. The navigation itself is queued
                    // through the thread pool and back onto the dispatcher, so it runs in a later
                    // UI dispatch after the activation callback has returned.
                    if (App.LOCKED) ThreadPool.QueueUserWorkItem((a) =>
                    {
                        Dispatcher.BeginInvoke(() =>
                        {
                            NavigationService.Navigate(new Uri("/lock.xaml", UriKind.Relative));
                        });
                    });
                };
            }
        }

        /// <summary>
        /// Shared by all MainPage instances. It holds the activation handler that was last attached
        /// to App.activated, so the next page can detach exactly that delegate.
        /// </summary>
        static App.activatedHandler lockOnActivate;

        /// <summary>
        /// App.FLAG -1 marks a fresh start or a return from landscape, since OnOrientationChanged
        /// sets it. It is reset to 0 here so the house-ad check is not repeated on later loads.
        /// When the app is locked but Global.shortCurr is the masked format, load() runs instead of
        /// the lock page. Amounts formatted with that custom string, which has no digit
        /// placeholders, print only the three dots.
        /// </summary>
        void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.FLAG == -1)
            {
                App.FLAG = 0;
                //random hoseAds
                ThreadPool.QueueUserWorkItem((a) =>
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        houseAds();
                    });
                });
            }

            if (App.showTutorial)
            {
                //show welcome message
                NavigationService.Navigate(new Uri("/tutorial.xaml", UriKind.Relative));
            }
            else if (App.lockWhen > -1 && App.LOCKED && Global.shortCurr != "●●●")
            {
                NavigationService.Navigate(new Uri("/lock.xaml", UriKind.Relative));
            }
            else
            {
                load();
            }
        }


        /// <summary>
        /// Leaving the page sets App.msg to an empty string, so the next load() shows the normal
        /// month header. Any open card is closed, so the page comes back on its panorama.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            App.msg = "";
            closePages();
            fadeout.Stop();
            base.OnNavigatedFrom(e);
        }


        /// <summary>
        /// These format strings are read once per page. getOverdue fills their single placeholder
        /// with a day count.
        /// </summary>
        private string daysOvd = AppResources.daysOverdue;
        private string inXdays = AppResources.inXdays;
        /// <summary>
        /// A display row for the reminder and upcoming lists. Every value is preformatted text for
        /// binding. vis holds the Visibility name Visible or Collapsed as a string, and ovd holds
        /// the relative-date phrase from getOverdue.
        /// </summary>
        public class row
        {
            public int ID { get; set; }
            public string fecha { get; set; }
            public string nombre { get; set; }
            public string monto { get; set; }
            public string color { get; set; }
            public string vis { get; set; }
            public System.Windows.Media.ImageSource pig { get; set; }
            public string ovd { get; set; }
        }
        /// <summary>
        /// A row in the balance panel's expense or income list. budget is the formatted budget, or
        /// a dash for yearly groups and NaN budgets. image is null for income groups whenever the
        /// income panel is not being filled.
        /// </summary>
        public class balancerow
        {
            public int ID { get; set; }
            public string grupo { get; set; }
            public string actual { get; set; }
            public string budget { get; set; }
            public System.Windows.Media.ImageSource image { get; set; }
        }
        /// <summary>
        /// A row in the accounts panel. monto is either a goal percentage or a formatted balance,
        /// and graph is a chart bitmap produced by the account itself.
        /// </summary>
        public class acc
        {
            public int ID { get; set; }
            public string nombre { get; set; }
            public string monto { get; set; }
            public System.Windows.Media.Imaging.WriteableBitmap graph { get; set; }
            public System.Windows.Media.Imaging.BitmapImage icon { get; set; }
        }
        private delegate void actionparam();
        /// <summary>
        /// The currency symbol of App.CULTURE's region. formatAccountCurr strips it when an account
        /// carries its own currency code.
        /// </summary>
        string currSym = new RegionInfo(App.CULTURE).CurrencySymbol;
        //load all numbers
        void load()
        {
            // App.FLAG 1 asks load() to jump to today's month and is consumed here. Otherwise the
            // month under Global.monthcursor is moved to again, so every call recomputes from the
            // current data.
            if (App.FLAG == 1)
            {
                Global.moveMonth(System.DateTime.Today.Month, System.DateTime.Today.Year);
                App.FLAG = 0;
            }
            else
                Global.moveMonth(Global.monthcursor, 0);


            //BUDGET PAGE GROUPS
            DateTime cu = DateTime.Today;
            // m is the last day of the budget month, so monthEnded is true only for months
            // entirely in the past. It is false for the current month and for future months.
            DateTime m = new DateTime(Global.mybud.YEAR, Global.mybud.MONTH, DateTime.DaysInMonth(Global.mybud.YEAR, Global.mybud.MONTH));
            Boolean monthEnded = cu > m;

            // The year is added to the month name only when the budget year differs from this
            // year. For example, last December viewed in January uses MMMM yyyy, while any month
            // of this year uses MMMM alone.
            monthName.Text = m.ToString("MMMM" + (Global.mybud.YEAR == cu.Year ? "" : " yyyy"));
            // Today's date is shown only for the current month of the current year.
            bigmonth.Text = App.msg == "" ? (cu.Month == m.Month && cu.Year == m.Year ? cu.ToString("ddd dd MMM") : monthName.Text) : App.msg;
            // Any non-null App.msg hides the panorama and shows the big header, including the
            // empty string set by OnNavigatedFrom and moveMonth and the date set by the today
            // item. msg is then nulled, so this happens once per request. The month storyboard is
            // started at the end of load().
            if (App.msg != null)
            {
                pano.Opacity = 0; bigmonth.Opacity = 1; App.msg = null;
            }
            // Every dashboard label is cleared before it is refilled, and the two payment lists
            // are collapsed until the deferred binding shows them again.
            dashb_overspend.clear();
            dashb_overspending.clear();
            dashb_hasfree.clear();
            dashb_safeToday.clear();
            dashb_CC.clear();
            dashb_deficit.clear();
            dashb_nocash.clear();
            dashb_balance.clear();
            dashb_upcoming.clear();
            dashb_remind.clear();
            dashb_last.clear();
            this.upcoming.Visibility = System.Windows.Visibility.Collapsed;
            this.overdue.Visibility = System.Windows.Visibility.Collapsed;

            // App.warnings is recounted from zero on each pass. Each of these adds one: a red
            // reminder or upcoming row, each overspending group, a running deficit, a negative
            // budget balance, each cash account that runs dry and each flagged card.
            App.warnings = 0;
            if (cu.Month == m.Month && cu.Year == m.Year)
            {
                //position marker
                this.marker.Visibility = System.Windows.Visibility.Visible;
                // The marker moves 13.1 units per day from the left edge. On the 15th its left
                // margin is 14 * 13.1 = 183.4. It is hidden for every month other than the current
                // one.
                this.marker.Margin = new Thickness((cu.Day - 1) * 13.1, 78, 0, 0);
            }
            else { this.marker.Visibility = System.Windows.Visibility.Collapsed; }

            //last transactions
            if (dashb_last.userEnabled)
            {
                double y, l;
                // getLogTotals returns today's total and gives yesterday and the last seven days
                // through the out parameters. The label stays empty when the three add up to zero
                // or less.
                double t = Global.mybud.getLogTotals(cu, out y, out l);
                if (t + y + l > 0)
                {
                    dashb_last.addColumn(AppResources.today.ToLower(), t.ToString(Global.longCurr), 0, "/log.xaml?f=", 1);
                    dashb_last.addColumn(AppResources.yesterday.ToLower(), y.ToString(Global.longCurr), 1, "/log.xaml?f=", 2);
                    dashb_last.addColumn(AppResources.last7, l.ToString(Global.longCurr), 2, "/log.xaml?f=", 3);
                }
            }

            //upcoming and reminders
            if (((!monthEnded && (dashb_upcoming.userEnabled || dashb_remind.userEnabled))) || App.pinmode)
            {
                // Reminder and upcoming lists are built only for a month that has not ended,
                // unless pin mode needs the sample layout.
                ObservableCollection<row> listRemind = new ObservableCollection<row>();
                ObservableCollection<row> listUpcom = new ObservableCollection<row>();
                List<_transac> upcoming = Global.mybud.getUpcomingPayments(cu);
                // The row icon comes from the payment's group. Group 0 gives the transfer icon;
                // otherwise the group's expense flag picks the expense or income icon.
                foreach (_transac t in upcoming)
                {
                    // A payment is kept if it falls before today plus its remind days, or before
                    // today plus Global.daysUpcom. It becomes a reminder when remind is set and
                    // the payment is no later than today plus remind; otherwise it is upcoming.
                    // Example: today the 10th, remind 3, daysUpcom 7. A payment on the 12th is a
                    // reminder, one on the 15th passes only the daysUpcom test and is upcoming,
                    // and one on the 20th is dropped. Payments dated today or earlier are red,
                    // later ones rose.
                    if ((t.Date < cu.AddDays(t.remind)) || (t.Date < cu.AddDays(Global.daysUpcom)))
                        (t.remind == -1 || cu.AddDays(t.remind) < t.Date ? listUpcom : listRemind).Add(new row
                       {
                           ID = t.ID,
                           fecha = t.Date.ToString("dd MMM"),
                           nombre = t.name,
                           monto = t.amount.ToString(Global.shortCurr),
                           color = t.Date > cu ? App.colorrose : App.colorred,
                           vis = t.recID > 0 ? "Visible" : "Collapsed",
                           pig = t.groupID == 0 ? App.pigTr :
                                (Global.mybud.groupMaster.getGroupByID(t.groupID).outc ? App.pigOut : App.pigIn),
                           ovd = getOverdue(t.Date)
                       });
                }
                // Only the first row's color is checked. A red first row raises the label's warn
                // level to 2 and counts one warning, so the order returned by getUpcomingPayments
                // decides this. The label shows a loading text until the deferred step below
                // replaces it.
                if ((dashb_remind.userEnabled && listRemind.Count > 0) || App.pinmode)
                {
                    if (!App.pinmode && listRemind[0].color == App.colorred) { dashb_remind.warn = 2; App.warnings++; }
                    dashb_remind.Visibility = System.Windows.Visibility.Visible;
                    dashb_remind.addSimpleText(AppResources.loading, "", false);
                }
                if ((dashb_upcoming.userEnabled && listUpcom.Count > 0) || App.pinmode)
                {
                    if (!App.pinmode && listUpcom[0].color == App.colorred) { dashb_upcoming.warn = 2; App.warnings++; }
                    dashb_upcoming.Visibility = System.Windows.Visibility.Visible;
                    dashb_upcoming.addSimpleText(AppResources.loading, "", false);
                }
                // Queuing to the thread pool and straight back to the dispatcher defers the
                // binding to a later UI dispatch, after load() has returned. The same pattern
                // binds every list below. The conditions are tested again inside because the
                // callback runs after this pass.
                ThreadPool.QueueUserWorkItem((a) =>
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        if ((dashb_remind.userEnabled && listRemind.Count > 0) || App.pinmode)
                        {
                            dashb_remind.detail.Children.Clear();
                            this.overdue.ItemsSource = listRemind;
                            this.overdue.Visibility = System.Windows.Visibility.Visible;
                        }
                        if (dashb_upcoming.userEnabled && listUpcom.Count > 0 || App.pinmode)
                        {
                            dashb_upcoming.detail.Children.Clear();
                            this.upcoming.ItemsSource = listUpcom;
                            this.upcoming.Visibility = System.Windows.Visibility.Visible;
                        }
                    });
                });

            }


            // list and list2 collect the balance panel's expense and income rows. Rows are added
            // only while tabBalance is set, so both stay empty otherwise.
            ObservableCollection<balancerow> list = new ObservableCollection<balancerow>();
            ObservableCollection<balancerow> list2 = new ObservableCollection<balancerow>();

            // p is a group's budget, s its spent amount and r the amount still to be spent.
            // totalspent, totalbudget and realspent follow only groups with a positive budget.
            // overallOut and overallIn sum s and r over every group of the current kind.
            double p, r, s;
            double totalspent = 0, totalbudget = 0, realspent = 0;
            // annual sums s + r of the yearly expense groups and is later added to bud.
            double overallIn = 0, overallOut = 0, annual = 0;
            bdgItem tmpBdg;

            string shortCurr = Global.shortCurr;
            string sSpent = AppResources.spent, sTBspent = AppResources.toBeSpent;
            string sAnual = "(" + AppResources.anual + ")";
            string sNoUsed = AppResources.notUsed;
            string sAvail = AppResources.available, sOutOf = AppResources.of;

            //outcome budgets
            ObservableCollection<bdgItem> listoutcome = new ObservableCollection<bdgItem>();
            // This first pass covers the expense groups. Every group gets a thumbnail even when
            // the expense panel is not being filled, because the balance rows reuse tmpBdg.thumb.
            foreach (_groupMaster._group gr in Global.mybud.groupMaster.groups)
                if (gr.outc)
                {
                    p = gr.totalBudget;
                    s = gr.spent;
                    r = gr.notspent;
                    tmpBdg = new bdgItem();
                    tmpBdg.thumb = App.getIcon(gr.icon);
                    if (tabBudgets)
                    {
                        tmpBdg.groupName = gr.name;
                        tmpBdg.word = sSpent + " ";
                        tmpBdg.ID = gr.ID;
                        tmpBdg.of = sOutOf;
                        if (r > 0)
                        {
                            tmpBdg.line2a = r.ToString(shortCurr);
                            tmpBdg.line2txt = " " + sTBspent + " ";
                        }
                    }

                    //anual, moves it to end of list
                    if (gr.yearly)
                    {
                        // For a yearly group the bar compares against gr.budget instead of
                        // totalBudget. The exception is a totalBudget of zero: p then stays 0 and
                        // the group skips the budgeted branch below.
                        tmpBdg.groupName += " " + sAnual;
                        annual += s + r;
                        //showes only spent
                        if (p != 0) p = gr.budget;
                    }

                    overallOut += s; overallIn += r;

                    // Balance rows leave out yearly groups with nothing spent or pending. Monthly
                    // groups are listed even at zero.
                    if (tabBalance && (!gr.yearly || s + r != 0))
                        list.Add(new balancerow
                        {
                            ID = gr.ID,
                            grupo = gr.name + (gr.yearly ? " " + sAnual : ""),
                            actual = (s + r).ToString(shortCurr),
                            budget = gr.yearly || double.IsNaN(p) ? "-" : p.ToString(shortCurr),
                            image = tmpBdg.thumb

                        });

                    // Only groups with a positive budget feed the overall bar. A yearly group adds
                    // its spent and pending amounts but not its budget. After that, s and r are
                    // replaced by whole-year figures from getAnualSpent, so the group's own bar
                    // shows the year.
                    if (p > 0)
                    {
                        realspent += r;
                        totalbudget += gr.yearly ? 0 : p;
                        totalspent += s;

                        if (gr.yearly)
                        {
                            r = 0;
                            s = Global.mybud.getAnualSpent(gr.ID, ref r);
                        }

                        // Bars are scaled against the budget. Example: p 100, s 40, r 20 gives
                        // widths 162 and 81 out of 404. The free part below is 40, drawn 162 wide
                        // in green.
                        tmpBdg.spent = calcBar(s, p, s + r);
                        tmpBdg.notspent = calcBar(r, p, s + r);
                        tmpBdg.line1 = s.ToString(shortCurr);
                        tmpBdg.line1b = p.ToString(shortCurr);
                        // Under budget, the remainder is labeled available, or not used once the
                        // month has ended. A trend above the budget flags the group as likely to
                        // overspend while the month runs. Otherwise the group is listed as having
                        // room when its trend is positive and under 90% of the budget, or, after
                        // the month ends, when less than 90% was used. Example: with p 100 and a
                        // trend of 95, neither applies during the month; a finished month with s +
                        // r of 60 is listed under the saved-in title.
                        if (p - s - r > 0)
                        {
                            tmpBdg.fre = calcBar(p - s - r, p, 0);
                            tmpBdg.line2txt += (r > 0 ? "/ " : "") + (monthEnded ? sNoUsed : sAvail) + " ";
                            tmpBdg.line2b = (p - s - r).ToString(shortCurr);
                            tmpBdg.colorFre = App.colorgreen;
                            if (gr.trend > p)
                            {
                                if (!monthEnded && (dashb_overspend.userEnabled || App.pinmode))
                                    dashb_overspend.addItem(App.getIcon(gr.icon), gr.name, "/group.xaml?ID=", gr.ID);
                            }
                            else if (dashb_hasfree.userEnabled || App.pinmode)
                            {
                                if ((gr.trend > 0 && gr.trend < p * 0.9))
                                    dashb_hasfree.addItem(App.getIcon(gr.icon), gr.name, "/group.xaml?ID=", gr.ID);
                                else if (monthEnded && p * 0.9 > s + r)
                                {
                                    dashb_hasfree.addItem(App.getIcon(gr.icon), gr.name, "/group.xaml?ID=", gr.ID);
                                    dashb_hasfree.title.Text = AppResources.savedIn;
                                }
                            }
                        }
                        else if (p - s - r < 0)
                        {
                            // Over budget, the excess is shown in red, and its bar is measured
                            // against total use. Example: p 100 and s + r 130 give line2b 30 and
                            // fre calcBar(30, 130, 0), which is 93 wide.
                            tmpBdg.line2txt += (r > 0 ? "/ " : "") + AppResources.overspent + " ";
                            tmpBdg.line2b = (-p + s + r).ToString(shortCurr);
                            tmpBdg.fre = calcBar(-p + s + r, s + r, 0);
                            tmpBdg.colorFre = App.colorred;
                            if (dashb_overspending.userEnabled || App.pinmode)
                            {
                                dashb_overspending.addItem(App.getIcon(gr.icon), gr.name, "/group.xaml?ID=", gr.ID);
                                dashb_overspending.Text = monthEnded ? AppResources.overspent : AppResources.overspending;
                                App.warnings++;
                            }
                        }
                    }
                    else if (!gr.yearly && s + r > 0)
                    {
                        // A monthly group with no positive budget but some activity gets bars
                        // measured against its own use, so spent plus pending fills the whole
                        // width, and it is marked not budgeted.
                        tmpBdg.spent = calcBar(s, s + r, s + r);
                        tmpBdg.notspent = calcBar(r, s + r, s + r);
                        tmpBdg.line1 = s.ToString(shortCurr);
                        tmpBdg.line1b = "(" + AppResources.notBudgeted + ")";
                    }
                    // Only items that received a line1b are listed. Groups with no positive budget
                    // and no activity are left out of the expense panel, and so are yearly groups
                    // without a positive budget.
                    if (tabBudgets && tmpBdg.line1b != null) listoutcome.Add(tmpBdg);
                }
            // This binding is queued on every load. listoutcome is empty whenever the expense
            // panel is not being filled.
            ThreadPool.QueueUserWorkItem((a) =>
            {
                Dispatcher.BeginInvoke(() =>
                {
                    lista.ItemsSource = listoutcome;
                });
            });

            // The overall expense bar follows the same rules as a group bar, fed with the summed
            // totals. balance starts as minus all expense activity. bud starts as minus the
            // monthly expense budgets, plus the yearly groups' activity. The income pass adds to
            // both.
            actualOut.Text = (overallOut + overallIn).ToString(shortCurr);
            budgetOut.Text = totalbudget.ToString(shortCurr);
            double balance = -overallIn - overallOut;
            double bud = -totalbudget;
            overallName.Text = AppResources.expenseOverall;
            spent_.Width = calcBar(totalspent, totalbudget, totalspent + realspent);
            notspent_.Width = calcBar(realspent, totalbudget, totalspent + realspent);
            line1.Text = " " + totalspent.ToString(shortCurr);
            line1b.Text = totalbudget.ToString(shortCurr);
            bud += annual;
            // line2txt is rebuilt from scratch on every load, so its text does not pile up across
            // months.
            if (realspent > 0)
            {
                line2a.Text = realspent.ToString(shortCurr);
                line2txt.Text = " " + sTBspent + " ";
            }
            else
            {
                line2txt.Text = " ";
                line2a.Text = "";
            }
            // x is the overall remainder. Budget 1000, spent 700 and pending 200 leave 100
            // available in green. Spent 900 and pending 300 give an overspend of 200, drawn in red
            // with calcBar(200, 1200, 0) = 67. The not-used wording needs both an ended month and
            // some spending.
            double x = totalbudget - totalspent - realspent;
            if (x >= 0)
            {
                line2txt.Text += (realspent > 0 ? "/ " : "") + ((monthEnded && totalspent > 0) ? sNoUsed : sAvail) + " ";
                line2b.Text = (x).ToString(shortCurr);
                fre.Width = calcBar(totalbudget - totalspent - realspent, totalbudget, 0);
                fre.Fill = line2b.Foreground = new SolidColorBrush(App.getColor(App.colorgreen));
            }
            else
            {
                line2txt.Text += (realspent > 0 ? "/ " : "") + AppResources.overspent + " ";
                line2b.Text = (-x).ToString(shortCurr);
                fre.Width = calcBar(-totalbudget + totalspent + realspent, totalspent + realspent, 0);
                fre.Fill = line2b.Foreground = new SolidColorBrush(App.getColor(App.colorred));
            }


            //income page groups
            ObservableCollection<bdgItem> listincome = new ObservableCollection<bdgItem>();
            // The totals are reset and the same loop shape runs over the income groups. Colors are
            // reversed here: a shortfall against the budget is red and a surplus is green.
            realspent = 0;
            totalbudget = 0;
            totalspent = 0;
            overallIn = 0; overallOut = 0;
            foreach (_groupMaster._group gr in Global.mybud.groupMaster.groups)
                if (!gr.outc)
                {
                    p = gr.totalBudget;
                    s = gr.spent;
                    r = gr.notspent;
                    tmpBdg = new bdgItem();
                    // Unlike the expense pass, the thumbnail is set only when the income panel is
                    // being filled, so income balance rows get a null image otherwise.
                    if (tabBudgetsIn)
                    {
                        tmpBdg.word = AppResources.received + " ";
                        tmpBdg.ID = gr.ID;
                        tmpBdg.thumb = App.getIcon(gr.icon);
                        tmpBdg.groupName = gr.name;
                        tmpBdg.of = AppResources.of;
                        if (r > 0)
                        {
                            tmpBdg.line2a = r.ToString(shortCurr);
                            tmpBdg.line2txt = " " + AppResources.expecting + " ";
                        }
                    }

                    //anual, moves it to end of list
                    if (gr.yearly)
                    {
                        // Yearly income groups get the suffix and the budget swap but do not add
                        // to annual; only expense groups do.
                        tmpBdg.groupName += " " + sAnual;
                        //showes only spent
                        if (p != 0) p = gr.budget;
                    }

                    overallOut += s; overallIn += r;
                    // Income balance rows use the plain group name, without the yearly suffix that
                    // expense rows get.
                    if (tabBalance && (!gr.yearly || s + r != 0))
                        list2.Add(new balancerow
                        {
                            ID = gr.ID,
                            grupo = gr.name,
                            actual = (s + r).ToString(shortCurr),
                            budget = gr.yearly || double.IsNaN(p) ? "-" : p.ToString(shortCurr),
                            image = tmpBdg.thumb
                        });



                    if (p > 0)
                    {
                        realspent += r;
                        totalbudget += gr.yearly ? 0 : p;
                        totalspent += s;

                        // For a budgeted yearly income group, s and r are replaced by the year's
                        // figures from getAnualIn before the bars are drawn, as in the expense
                        // pass.
                        if (gr.yearly)
                        {
                            r = 0;
                            s = Global.mybud.getAnualIn(gr.ID, ref r);
                        }


                        tmpBdg.spent = calcBar(s, p, s + r);
                        tmpBdg.notspent = calcBar(r, p, s + r);
                        tmpBdg.line1 = s.ToString(shortCurr);
                        tmpBdg.line1b = p.ToString(shortCurr);
                        // Example with p 500: s 300 and r 100 leave 100 still expected, in red,
                        // labeled not accomplished after the month ends. s 450 and r 100 give a
                        // surplus of 50, in green.
                        if (p - s - r > 0)
                        {
                            tmpBdg.line2txt += (r > 0 ? "/ " : "") + (monthEnded ? AppResources.notAccomp : AppResources.tobeAccomp) + " ";
                            tmpBdg.line2b = (p - s - r).ToString(shortCurr);
                            tmpBdg.fre = calcBar(p - s - r, p, 0);
                            tmpBdg.colorFre = App.colorred;
                        }
                        else if (p - s - r < 0)
                        {
                            tmpBdg.line2txt += (r > 0 ? "/ " : "") + AppResources.surplus + " ";
                            tmpBdg.line2b = (-p + s + r).ToString(shortCurr);
                            tmpBdg.fre = calcBar(-p + s + r, s + r, 0);
                            tmpBdg.colorFre = App.colorgreen;
                        }
                    }
                    else if (!gr.yearly)
                    {
                        // Unlike the expense pass, there is no activity check here. A monthly
                        // income group without a budget is listed even when s + r is 0, and
                        // calcBar then returns 0 for both bars.
                        tmpBdg.spent = calcBar(s, s + r, s + r);
                        tmpBdg.notspent = calcBar(r, s + r, s + r);
                        tmpBdg.line1 = s.ToString(shortCurr);
                        tmpBdg.line1b = "(" + AppResources.notBudgeted + ")";
                    }
                    if (tabBudgetsIn && tmpBdg.line1b != null) listincome.Add(tmpBdg);
                }
            // The income list is bound only when the panel was filled, so any earlier list or
            // loading row stays in place otherwise.
            if (tabBudgetsIn)
            {
                ThreadPool.QueueUserWorkItem((a) =>
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        lista_income.ItemsSource = listincome;
                    });
                });
            }

            // balance is now income activity minus expense activity. The month is first marked
            // healthy; the block below sets healthy to balance >= 0 whenever it runs.
            balance += overallIn + overallOut;
            Global.mybud.currentMonth(true).healthy = true;
            // After the month ends this label is always filled, whether enabled or not, and titled
            // with the month result. During the month it appears only for a negative balance and
            // counts a warning. Its see button opens the balance panel through gotoBalance.
            if ((dashb_deficit.userEnabled && balance < 0) || monthEnded)
            {
                dashb_deficit.title.Text = monthEnded ? AppResources.afterMonth : AppResources.notifBalance;
                dashb_deficit.addSimpleText(monthEnded ?
                                            (balance >= 0 ? AppResources.saveEarn : AppResources.deficitOf) : AppResources.negativeBalance,
                                            balance.ToString(shortCurr), balance < 0);
                dashb_deficit.addLabelButton(AppResources.see).MouseLeftButtonDown += (a, b) => { gotoBalance(); };
                if (!monthEnded) App.warnings++;
                _month m2 = Global.mybud.currentMonth(true);
                m2.healthy = balance >= 0;
                // A finished month with a positive balance offers to save the surplus through
                // save.xaml, with the month cursor as ID. Once something has been saved, the
                // deposited amount is shown instead.
                if (monthEnded && balance > 0.0)
                {
                    //allow user save
                    if (m2.saved > 0)
                    {
                        dashb_deficit.detail.Children.Add(new TextBlock()
                        {
                            Text = " (" + m2.saved.ToString() + " " + AppResources.deposited + ")",
                            FontSize = 16,
                            VerticalAlignment = System.Windows.VerticalAlignment.Bottom
                        });
                    }
                    else
                    {
                        dashb_deficit.detail.Children.Add(new HyperlinkButton()
                        {
                            NavigateUri = new Uri("/save.xaml?ID=" + Global.monthcursor.ToString(), UriKind.Relative),
                            Content = AppResources.saveSurplus + "..."
                        });
                    }
                }
            }

            actualIn.Text = (overallIn + overallOut).ToString(shortCurr);
            budgetIn.Text = totalbudget.ToString(shortCurr);
            // bud becomes income budgets minus monthly expense budgets plus yearly expense
            // activity. Example: an income budget of 2000, expense budgets of 1800 and 150 of
            // yearly activity give bud 350.
            bud += totalbudget;
            //remaining balance
            if (dashb_balance.userEnabled || App.pinmode)
                if (bud < 0)
                {
                    // A negative bud fills the label in red with a see button to the balance
                    // panel, and counts as one warning.
                    dashb_balance.addSimpleText(AppResources.negativeBudget + ":", bud.ToString(shortCurr), true);
                    dashb_balance.addLabelButton(AppResources.see).MouseLeftButtonDown += (a, b) => { gotoBalance(); };
                    App.warnings++;
                }
            if (tabBalance)
            {
                // Both net figures use the long currency format. Each is green at zero or above
                // and red below.
                net.Text = balance.ToString(Global.longCurr);
                net.Foreground = new SolidColorBrush(App.getColor(balance >= 0 ? App.colorgreen : App.colorred));
                netBud.Text = bud.ToString(Global.longCurr);
                netBud.Foreground = new SolidColorBrush(App.getColor(bud >= 0 ? App.colorgreen : App.colorred));
            }

            //SAFE TO TODAY
            if (dashb_safeToday.userEnabled || App.pinmode)
                if (!monthEnded && totalbudget > realspent && bud >= 0 && balance >= 0)
                {
                    // The daily safe amount is offered only in an unfinished month where bud and
                    // balance are non-negative and totalbudget exceeds realspent. At this point
                    // those two totals come from the income pass. A future month is calculated
                    // from its first day instead of today. A positive result shows the amount per
                    // day; -1 shows only the picker link; any other value leaves the label empty.
                    string result;
                    double res = Global.mybud.safeToday(cu < new DateTime(Global.mybud.YEAR, Global.mybud.MONTH, 1) ? new DateTime(Global.mybud.YEAR, Global.mybud.MONTH, 1) : cu, Global.safeTodayGroup, out result);
                    if (res > 0)
                    {
                        dashb_safeToday.Text = result + " ▸ " + AppResources.saveSpend;
                        dashb_safeToday.detail.Children.Add(new TextBlock() { Text = res.ToString(shortCurr), FontSize = 36, Foreground = new SolidColorBrush(App.getColor(App.colorgreen)), Margin = new Thickness(0, -10, 0, 0) });
                        dashb_safeToday.detail.Children.Add(new TextBlock() { Text = " " + AppResources.perDay, FontSize = 16, VerticalAlignment = System.Windows.VerticalAlignment.Bottom });
                    }
                    if (res == -1 || res > 0)
                    {
                        dashb_safeToday.detail.Children.Add(new HyperlinkButton()
                        {
                            Content = AppResources.pick + "...",
                            FontSize = 18,
                            Foreground = new SolidColorBrush(Colors.Gray),
                            NavigateUri = new Uri("/safetoday.xaml", UriKind.Relative)
                        });
                        dashb_safeToday.Visibility = System.Windows.Visibility.Visible;
                    }
                }

            //no funds/payments
            if (dashb_nocash.userEnabled || App.pinmode)
                foreach (_account a in Global.mybud.accounts)
                    if (a.type == (int)accType.cash) //cash
                    {
                        // noFunds returns DateTime.MinValue when the cash account does not run
                        // out. Any other date is shown next to the account name and counts as a
                        // warning.
                        DateTime noFunds = a.noFunds();
                        if (noFunds != DateTime.MinValue)
                        {
                            dashb_nocash.addItem(App.getIcon(a.iconID), a.name + " (" + noFunds.ToString("MMM dd") + ")", "/account.xaml?ID=", a.ID);
                            App.warnings++;
                        }
                    }
            //credit cards worries
            foreach (_account a in Global.mybud.accounts)
                if (a.type == (int)accType.cc) //credit card
                {
                    // Credit cards are checked even when their label is disabled. The enabled flag
                    // is passed into cardAnalize, and each card it reports is added with its
                    // cutoff and counted as a warning.
                    if (a.cardAnalize(dashb_CC.userEnabled))
                    {
                        dashb_CC.addItem(App.getIcon(a.iconID), a.name + " / " + AppResources.cutoff.ToLower() + " " + a.cutoff,
                            "/account.xaml?ID=", a.ID);
                        App.warnings++;
                    }
                }

            //account panel
            if (tabAccounts)
            {
                // Only pinned accounts are listed. The currency shown is the account's own code,
                // or Global.CURR when it has none.
                ObservableCollection<acc> _listAccounts = new ObservableCollection<acc>();
                foreach (_account acc in Global.mybud.accounts)
                {
                    if (acc.pinned)
                    {

                        acc tmp = new acc()
                        {
                            ID = acc.ID,
                            nombre = acc.name + " (" + (acc.curr == null ? Global.CURR : acc.curr) + ")",
                            icon = App.getIcon(acc.iconID)
                        };
                        if (acc.type == (int)accType.goal)
                        {
                            // goalChart returns the chart and passes progress back as a fraction
                            // through perc. For example, 0.45678 becomes 45.68%.
                            double perc = 0;
                            tmp.graph = acc.goalChart(out perc);
                            tmp.monto = Math.Round(perc * 100, 2).ToString() + "%";
                        }
                        else
                        {
                            // Credit cards get their card chart and other accounts a cash-flow
                            // chart. The chart is passed 0 when the account was last updated
                            // before this month, and the update month otherwise.
                            tmp.graph = acc.type == (int)accType.cc ? acc.CCchart() : acc.CashFlowChart(acc.updated < new DateTime(cu.Year, cu.Month, 1) ? 0 : acc.updated.Month);
                            tmp.monto = formatAccountCurr(acc.balanceEst, acc.curr);
                        }
                        _listAccounts.Add(tmp);
                    }
                }
                ThreadPool.QueueUserWorkItem((a) =>
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        this.listAccounts.ItemsSource = _listAccounts;
                    });
                });
            }

            //balance page
            if (tabBalance)
                ThreadPool.QueueUserWorkItem((a) =>
                {
                    // list and list2 are bound together, and both are empty when the balance panel
                    // was not filled.
                    Dispatcher.BeginInvoke(() =>
                    {
                        bal_outcome.ItemsSource = list;
                        bal_income.ItemsSource = list2;
                    });
                });

            //pin mode, sample dashboard to choose items
            if (App.pinmode)
            {
                // Pin mode swaps live values for fixed sample content so every label can be shown.
                // The first group supplies the sample icon and name, so at least one group must
                // exist. The application bar is hidden, and the done button becomes the way out.
                pano.DefaultItem = 0;
                ApplicationBar.IsVisible = false;
                btnDone.Visibility = System.Windows.Visibility.Visible;
                setpinmode(ref dashb_safeToday);
                dashb_safeToday.detail.Children.Add(new TextBlock() { Text = "$60", FontSize = 28, Foreground = new SolidColorBrush(App.getColor(3)), FontWeight = FontWeights.Bold, Margin = new Thickness(0, -10, 0, 0) });
                dashb_safeToday.Text = AppResources.saveSpend;
                _groupMaster._group sampleGroup = Global.mybud.groupMaster.groups[0];
                setpinmode(ref dashb_overspend);
                dashb_overspend.addItem(App.getIcon(sampleGroup.icon), sampleGroup.name, "", -1);
                dashb_overspend.Text = AppResources.overspendWarn;
                setpinmode(ref dashb_balance);
                dashb_balance.addSimpleText(AppResources.negativeBudget + ":", "-$300", true);
                dashb_balance.Text = AppResources.notifBudget;
                setpinmode(ref dashb_deficit);
                dashb_deficit.Text = AppResources.notifBalance;
                dashb_deficit.title.Text = AppResources.notifBalance;
                dashb_deficit.addSimpleText(AppResources.deficitOf, "-$400", true);
                setpinmode(ref dashb_CC);
                dashb_CC.addItem(App.getIcon(sampleGroup.icon), "VISA / " + AppResources.cutoff.ToLower() + "12", "", -1);
                dashb_CC.Text = AppResources.noPayCC;
                setpinmode(ref dashb_hasfree);
                dashb_hasfree.addItem(App.getIcon(sampleGroup.icon), sampleGroup.name, "", -1);
                dashb_hasfree.Text = AppResources.checkBudget;
                setpinmode(ref dashb_nocash);
                dashb_nocash.addItem(App.getIcon(sampleGroup.icon), "MyBank (Jan 12)", "", -1);
                dashb_nocash.Text = AppResources.nofunds;
                setpinmode(ref dashb_overspending);
                dashb_overspending.addItem(App.getIcon(sampleGroup.icon), sampleGroup.name, "", -1);
                dashb_overspending.Text = AppResources.overspending;
                setpinmode(ref dashb_last);
                dashb_last.addColumn(AppResources.today, "$34.00", 0, "", -1);
                dashb_last.addColumn(AppResources.yesterday, "$453.00", 0, "", -1);
                dashb_last.addColumn(AppResources.last7, "$1134.00", 0, "", -1);
                setpinmode(ref dashb_remind);
                // The reminder and upcoming lists share one sample collection holding a single
                // row. It is bound in a later dispatch.
                ThreadPool.QueueUserWorkItem((a) =>
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        dashb_upcoming.Text = AppResources.upcoming;
                        dashb_remind.Text = AppResources.reminders;
                        ObservableCollection<row> sampleRows = new ObservableCollection<row>();
                        sampleRows.Add(new row
                        {
                            ID = 1,
                            fecha = "12 Jun",
                            nombre = "A bill",
                            monto = "$200",
                            color = App.colorrose,
                            vis = "Visible",
                            pig = App.pigOut,
                            ovd = string.Format(AppResources.inXdays, "2")
                        });
                        this.overdue.ItemsSource = this.upcoming.ItemsSource = sampleRows;
                    });
                });
                setpinmode(ref dashb_upcoming);
            }
            month.Begin();
        }

        //show house ads if user doesn't have a license
        void houseAds()
        {
            // r.Next(10) yields 0 to 9, so the test passes for 7, 8 or 9. dlStat 0 starts the ad
            // download. dlStat 2 picks a page by the current second: the ad page for seconds 21 to
            // 59, the trial page otherwise. Any other dlStat does nothing this time.
            System.Random r = new System.Random();
            //30% chance
            if (r.Next(10) > 6 && !lic.hasLicense())
            {
                if (App.dlStat == 0) { App.getAds(); }
                else if (App.dlStat == 2)
                    try
                    {
                        if (DateTime.Now.Second > 20) //random
                            NavigationService.Navigate(new Uri("/ad.xaml", UriKind.Relative));
                        else
                            NavigationService.Navigate(new Uri("/trial.xaml", UriKind.Relative));
                    }
                    catch { } //app is closing
            }
        }

        /// <summary>
        /// Sets PinMode to 1 for enabled labels and 2 for disabled ones. Each later pin toggle is
        /// saved under the key the label reports, as True or False, the strings the constructor
        /// reads back.
        /// </summary>
        void setpinmode(ref dashbLabel obj)
        {
            obj.PinMode = obj.userEnabled ? 1 : 2;
            obj.pinned += (string s, Boolean v) => { App.settings.setSetting(s, v.ToString()); };
        }

        /// <summary>
        /// days counts whole days from dt to today, truncated. 0 gives today, 1 yesterday, 4 the
        /// overdue phrase with 4, -1 tomorrow, and -6 the in-X-days phrase with 6.
        /// </summary>
        string getOverdue(DateTime dt)
        {
            int days = (int)(DateTime.Today - dt).TotalDays;
            if (days == 0) return AppResources.today;
            if (days > 0)
            {
                if (days == 1) return AppResources.yesterday;
                return string.Format(daysOvd, days.ToString());
            }
            else
            {
                if (days == -1 || days == 0) return AppResources.tomorrow;
                return string.Format(inXdays, (-days).ToString());
            }
        }

        /// <summary>
        /// Turns an amount into a bar width out of 404. When net, the total drawn, exceeds total,
        /// the result is multiplied by total/net twice. Example: cant 60, total 100, net 120 gives
        /// 0.6 * 404 * (100/120)^2, which rounds to 168. A zero total returns 0, and negative
        /// results are clamped to 0.
        /// </summary>
        int calcBar(double cant, double total, double net)
        {
            if (total == 0) return 0;
            double extraRatio = 1;
            if (net > total)
                extraRatio = total / net;
            return Math.Max(0, Convert.ToInt32(cant * extraRatio / total * 404 * extraRatio));
        }

        /// <summary>
        /// Tapping a budget row opens its group, with the ID both in App.FLAG and in the query.
        /// Resetting SelectedIndex to -1 lets the same row be tapped again. The SelectionChanged
        /// that follows has index -1 and does nothing.
        /// </summary>
        private void lista_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox l = sender as ListBox;
            bdgItem sel = l.SelectedItem as bdgItem;
            if (l.SelectedIndex > -1)
            {
                fadeout.Begin();
                App.FLAG = sel.ID;
                NavigationService.Navigate(new Uri("/group.xaml?ID=" + sel.ID, UriKind.Relative));
            }
            l.SelectedIndex = -1;
        }

        /// <summary>
        /// Holding a budget row opens the group editor for the group bound to the held element.
        /// </summary>
        private void lista_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            System.Windows.FrameworkElement element = (System.Windows.FrameworkElement)e.OriginalSource;
            var tmpBdg = (bdgItem)element.DataContext;
            if (tmpBdg != null)
            {
                //edit
                NavigationService.Navigate(new Uri("/groupedit.xaml?ID=" + tmpBdg.ID, UriKind.Relative));
            }
        }
        private void bal_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            System.Windows.FrameworkElement element = (System.Windows.FrameworkElement)e.OriginalSource;
            var tmpBdg = (balancerow)element.DataContext;
            if (tmpBdg != null)
            {
                //edit
                NavigationService.Navigate(new Uri("/groupedit.xaml?ID=" + tmpBdg.ID, UriKind.Relative));
            }
        }

        //new expense
        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            // For a new transaction, the first income group is preselected when the income card or
            // income panel is showing; otherwise the first expense group is. The gr parameter is
            // added only for a positive ID.
            fadeout.Begin();
            int g = 0;
            if (getPage() == '2' ||
                (((LayoutRoot.FindName("pageBudgetIn") as StackPanel) != null) &&
                    ((LayoutRoot.FindName("pageBudgetIn") as StackPanel)).Visibility == System.Windows.Visibility.Visible))
            {
                g = Global.mybud.groupMaster.groups.First(o => !o.outc).ID;
            }
            else
            {
                g = Global.mybud.groupMaster.groups.First(o => o.outc).ID;
            }
            NavigationService.Navigate(
                new Uri("/expense.xaml" + (g > 0 ? "?gr=" + g : ""), UriKind.Relative));
        }

        //previous month
        private void ApplicationBarIconButton_Click_1(object sender, EventArgs e)
        {
            // Global.monthcursor is shared with load(), which moves to it through
            // Global.moveMonth, and with the save link's ID.
            Global.monthcursor--;
            moveMonth();
        }
        //next month
        private void ApplicationBarIconButton_Click_2(object sender, EventArgs e)
        {
            Global.monthcursor++;
            moveMonth();
        }

        /// <summary>
        /// Enables the today item and sets App.msg so load() shows the header overlay. With no card
        /// open the panorama is reloaded. With a card open the same card's handler runs again; it
        /// closes the card, reopens it and calls load() with its tab flag on, so the card's list is
        /// refilled.
        /// </summary>
        void moveMonth()
        {
            App.msg = "";
            var item = (ApplicationBar.MenuItems[0] as ApplicationBarMenuItem);
            item.IsEnabled = true;
            if (card.Visibility == System.Windows.Visibility.Collapsed)
            {
                load();
                return;
            }
            switch (getPage())
            {
                case '1': mnExpense_Click(null, null); break;
                case '2': mnIncome_Click(null, null); break;
                case '3': mnBalance_Click(null, null); break;
            }
        }

        /// <summary>
        /// The page code picks the target. The dashboard, expense and balance open the group
        /// editor, income opens it with incom=1, and accounts opens funds.xaml. A space code does
        /// nothing.
        /// </summary>
        private void ApplicationBarMenuItem_Click(object sender, EventArgs e)
        {
            //new group
            fadeout.Begin();
            switch (getPage())
            {
                case '0': case '1': case '3':
                    NavigationService.Navigate(new Uri("/groupedit.xaml", UriKind.Relative)); break;
                case '2': NavigationService.Navigate(new Uri("/groupedit.xaml?incom=1", UriKind.Relative)); break;
                case '4':
                    NavigationService.Navigate(new Uri("/funds.xaml", UriKind.Relative)); break;
            }
        }
        /// <summary>
        /// Clears any selection left on the expense list whenever the page gets focus.
        /// </summary>
        private void phoneApplicationPage_GotFocus(object sender, RoutedEventArgs e)
        {
            lista.SelectedIndex = -1;
        }

        /// <summary>
        /// Opens the transaction behind a reminder row. The selection is cleared in a later
        /// dispatch, after this handler and the navigation call have returned.
        /// </summary>
        private void overdue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (overdue.SelectedIndex > -1)
            {
                fadeout.Begin();
                var c = overdue.SelectedItem as row;
                NavigationService.Navigate(new Uri("/expense.xaml?ID=" + c.ID, UriKind.Relative));
                ThreadPool.QueueUserWorkItem((a) =>
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        overdue.SelectedIndex = -1;
                    });
                });
            }
        }

        private void upcoming_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (upcoming.SelectedIndex > -1)
            {
                fadeout.Begin();
                var c = upcoming.SelectedItem as row;
                NavigationService.Navigate(new Uri("/expense.xaml?ID=" + c.ID, UriKind.Relative));
                ThreadPool.QueueUserWorkItem((a) =>
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        upcoming.SelectedIndex = -1;
                    });
                });
            }
        }
        /// <summary>
        /// Leaves pin mode before going back, so later MainPage instances read the saved tab
        /// settings again.
        /// </summary>
        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            App.pinmode = false;
            fadeout.Begin();
            NavigationService.GoBack();
        }


        private void ApplicationBarMenuItem_Click_2(object sender, EventArgs e)
        {
            fadeout.Begin();
            NavigationService.Navigate(new Uri("/funds.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Back key order: an open card is closed first, then pin mode is left, then any panorama
        /// item other than the dashboard returns to the dashboard. Quitting is offered only on the
        /// dashboard. Each handled step cancels the default back navigation.
        /// </summary>
        private void phoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (closePages())
            {
                e.Cancel = true;
                closePages();
                return;
            }
            if (App.pinmode)
            {
                btnDone_Click(null, null);
                e.Cancel = true;
                return;
            }
            if (getPage() != '0')
            {
                pano.DefaultItem = pano.Items[0];
                (ApplicationBar.MenuItems[0] as ApplicationBarMenuItem).IsEnabled = false;
                e.Cancel = true;
                return;
            }
            // Confirming locks the app state and then throws an exception named quit out of the
            // handler; e.Cancel is not set on this path. Cancelling keeps the page.
            if (MessageBox.Show("", AppResources.quit, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                App.Lock();
                throw new Exception("quit");
            }
            else e.Cancel = true;
        }

        /// <summary>
        /// Closes any card, moves to today's month and returns to the dashboard. App.msg is set to
        /// today's date, which load() shows in the big header before clearing it.
        /// </summary>
        private void ApplicationBarMenuItem_Click_3(object sender, EventArgs e)
        {
            closePages();
            //today hub
            Global.moveMonth(DateTime.Today.Month, DateTime.Today.Year);
            pano.DefaultItem = 0;
            App.msg = DateTime.Today.ToString("ddd dd MMM");
            load();
            (ApplicationBar.MenuItems[0] as ApplicationBarMenuItem).IsEnabled = false;
        }


        /// <summary>
        /// Relabels the add item for the current page. The today item is enabled on every page code
        /// except the dashboard's 0.
        /// </summary>
        private void setMenu()
        {
            var add = (ApplicationBar.MenuItems[ApplicationBar.MenuItems.Count - App.lockWhen > -1 ? 1 : 2] as ApplicationBarMenuItem);
            var p = getPage();
            switch (p)
            {
                case '0':
                case '1':
                case '3':
                    add.Text = AppResources.addCategory; break;
                case '2': add.Text = AppResources.addIncome; break;
                case '4': add.Text = AppResources.allAccounts; break;
            }
            (ApplicationBar.MenuItems[0] as ApplicationBarMenuItem).IsEnabled = (p != '0');
        }

        //close subpages
        bool closePages()
        {
            // Hides at most one card panel, checking expense, then income, then balance, and
            // stopping at the first visible one. The card container is always collapsed and the
            // menu refreshed. Returns true when a panel was hidden, which is how the back key
            // knows a card was open.
            bool page2 = false;
            if (!tabBudgets)
            {
                var bdg = card.FindName("pageBudget") as StackPanel;
                if (bdg != null && bdg.Visibility == System.Windows.Visibility.Visible)
                {
                    bdg.Visibility = System.Windows.Visibility.Collapsed;
                    page2 = true;
                }
            }
            if (!page2 && !tabBudgetsIn)
            {
                var pipe = card.FindName("pageBudgetIn") as StackPanel;
                if (pipe != null && pipe.Visibility == System.Windows.Visibility.Visible)
                {
                    pipe.Visibility = System.Windows.Visibility.Collapsed;
                    page2 = true;
                }
            }
            if (!page2 && !tabBalance)
            {
                var balance = card.FindName("pageBalance") as ScrollViewer;
                if (balance != null && balance.Visibility == System.Windows.Visibility.Visible)
                {
                    balance.Visibility = System.Windows.Visibility.Collapsed;
                    page2 = true;
                }
            }
            card.Visibility = System.Windows.Visibility.Collapsed;
            setMenu();
            return page2;
        }

        /// <summary>
        /// Balance rows pass the group ID only through App.FLAG, with no query string. The deferred
        /// reset is queued on every selection change, including the one it causes itself.
        /// </summary>
        private void bal_income_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bal_income.SelectedIndex > -1)
            {
                fadeout.Begin();
                balancerow sel = bal_income.SelectedItem as balancerow;
                App.FLAG = sel.ID;
                //open group
                NavigationService.Navigate(new Uri("/group.xaml", UriKind.Relative));
            }
            ThreadPool.QueueUserWorkItem((a) =>
            {
                Dispatcher.BeginInvoke(() =>
                {
                    bal_income.SelectedIndex = -1;
                });
            });
        }

        private void bal_outcome_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bal_outcome.SelectedIndex > -1)
            {
                fadeout.Begin();
                balancerow sel = bal_outcome.SelectedItem as balancerow;
                App.FLAG = sel.ID;
                NavigationService.Navigate(new Uri("/group.xaml", UriKind.Relative));
            }
            ThreadPool.QueueUserWorkItem((a) =>
            {
                Dispatcher.BeginInvoke(() =>
                {
                    bal_outcome.SelectedIndex = -1;
                });
            });
        }



        //SETTINGS
        private void ApplicationBarMenuItem_Click_4(object sender, EventArgs e)
        {
            fadeout.Begin();
            NavigationService.Navigate(new Uri("/settings.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Locking while the masked currency format is already active just reloads the page to show
        /// dots; otherwise the lock page opens. Unlocking clears the flag and also opens the lock
        /// page. In every case the lock item's label is flipped.
        /// </summary>
        private void UIlock(object sender, EventArgs e)
        {
            fadeout.Begin();
            if (!App.LOCKED)
            {
                App.LOCKED = true;
                if (Global.shortCurr == "●●●") { load(); fadeout.Stop(); }
                else NavigationService.Navigate(new Uri("/lock.xaml", UriKind.Relative));

            }
            else
            {
                App.LOCKED = false;
                NavigationService.Navigate(new Uri("/lock.xaml", UriKind.Relative));
            }

            (ApplicationBar.MenuItems[ApplicationBar.MenuItems.Count - 2] as ApplicationBarMenuItem).Text = App.LOCKED ? AppResources.unlock : AppResources.Lock;
        }

        /// <summary>
        /// Example: formatted text $12.50 with curr EUR becomes 12.50EUR. With a null curr the
        /// local format is kept.
        /// </summary>
        string formatAccountCurr(double amount, string curr)
        {
            string tmp = amount.ToString(Global.longCurr);
            if (curr != null)
                tmp = tmp.Replace(currSym, "") + curr;
            return tmp;
        }

        /// <summary>
        /// Landscape is allowed only away from the first panorama item. OnOrientationChanged turns
        /// a landscape turn into a chart page.
        /// </summary>
        private void pano_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            setMenu();
            ThreadPool.QueueUserWorkItem((a) =>
            {
                Dispatcher.BeginInvoke(() =>
                {
                    if (pano.SelectedIndex > 0)
                        SupportedOrientations = SupportedPageOrientation.PortraitOrLandscape;
                    else
                        SupportedOrientations = SupportedPageOrientation.Portrait;
                });
            });
        }

        /// <summary>
        /// The codes are 1 expense, 2 income, 3 balance, 4 accounts, 0 dashboard, and a space for
        /// none. An open card wins over the panorama. Otherwise the tab codes are rebuilt in the
        /// order the constructor added them and indexed by SelectedIndex. Example: with expense and
        /// accounts as tabs, t is 014 and item 2 gives 4. With only the dashboard, t is 0 and the
        /// result is a space.
        /// </summary>
        private char getPage()
        {
            if (!this.tabBudgets)
            {
                var bdg = card.FindName("pageBudget") as StackPanel;
                if (bdg != null && bdg.Visibility == System.Windows.Visibility.Visible)
                    return '1';
            }
            if (!this.tabBudgetsIn)
            {
                var bdgIn = card.FindName("pageBudgetIn") as StackPanel;
                if (bdgIn != null && bdgIn.Visibility == System.Windows.Visibility.Visible)
                    return '2';
            }
            if (!this.tabBalance)
            {
                var bl = card.FindName("pageBalance") as ScrollViewer;
                if (bl != null && bl.Visibility == System.Windows.Visibility.Visible)
                    return '3';
            }
            if (pano.SelectedIndex > -1)
            {
                string t = "0";
                if (this.tabBudgets) t += "1";
                if (this.tabBudgetsIn) t += "2";
                if (this.tabBalance) t += "3";
                if (this.tabAccounts) t += "4";
                if (t.Length > 1)
                    return t[pano.SelectedIndex];
            }
            return ' ';
        }

        /// <summary>
        /// Account rows pass the ID through App.FLAG to account.xaml. The selection is cleared
        /// later, as in the other lists.
        /// </summary>
        private void listAccounts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listAccounts.SelectedIndex > -1)
            {
                fadeout.Begin();
                acc sel = listAccounts.SelectedItem as acc;
                App.FLAG = sel.ID;
                //open account
                NavigationService.Navigate(new Uri("/account.xaml", UriKind.Relative));
                ThreadPool.QueueUserWorkItem((a) =>
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        listAccounts.SelectedIndex = -1;
                    });
                });
            }
        }



        /// <summary>
        /// Opens income as a card. On first use the panel is moved from Resources into the card and
        /// given its name so card.FindName and getPage can find it. It is offset below the header
        /// and shown with a loading row. Later calls only make it visible again. load() then
        /// refills it, and landscape is allowed so rotation can open the chart.
        /// </summary>
        private void mnIncome_Click(object sender, EventArgs e)
        {
            closePages();
            if (Resources.Contains("pageBudgetIn"))
            {
                var card2 = (Resources["pageBudgetIn"] as StackPanel);
                Resources.Remove("pageBudgetIn");
                card2.Name = "pageBudgetIn";
                card2.Margin = new Thickness(12, 12 + 16, 0, 0);
                card.Children.Add(card2);
                pigIn1.Source = App.pigIn;
                List<bdgItem> bdgs = new List<bdgItem>();
                bdgs.Add(new bdgItem() { groupName = AppResources.loading });
                lista_income.ItemsSource = bdgs;
            }
            else
                ((card.FindName("pageBudgetIn") as StackPanel)).Visibility = System.Windows.Visibility.Visible;

            card.Visibility = System.Windows.Visibility.Visible;
            setMenu();
            tabBudgetsIn = true; load();
            // The tab flag is forced on so that load() fills this page's list. It is reset as soon
            // as load() returns, so back, getPage and the next load() treat the page as a card
            // again.
            tabBudgetsIn = false;
            SupportedOrientations = SupportedPageOrientation.PortraitOrLandscape;
        }

        /// <summary>
        /// The expense counterpart of mnIncome_Click, using pageBudget, lista and the expense icon.
        /// </summary>
        private void mnExpense_Click(object sender, EventArgs e)
        {
            closePages();
            if (Resources.Contains("pageBudget"))
            {
                var card2 = (Resources["pageBudget"] as StackPanel);
                Resources.Remove("pageBudget");
                card2.Name = "pageBudget";
                card2.Margin = new Thickness(12, 12 + 16, 0, 0);
                card.Children.Add(card2);
                pigOut2.Source = App.pigOut;
                List<bdgItem> bdgs = new List<bdgItem>();
                bdgs.Add(new bdgItem() { groupName = AppResources.loading });
                lista.ItemsSource = bdgs;
            }
            else
                ((card.FindName("pageBudget") as StackPanel)).Visibility = System.Windows.Visibility.Visible;
            card.Visibility = System.Windows.Visibility.Visible;
            setMenu();
            tabBudgets = true; load();
            // Same as for income. While the flag is on, load() builds listoutcome, and it is reset
            // when load() returns.
            tabBudgets = false;
            SupportedOrientations = SupportedPageOrientation.PortraitOrLandscape;
        }

        /// <summary>
        /// Opens balance as a card. On first use both of its lists start on one shared loading row
        /// until load() binds list and list2.
        /// </summary>
        private void mnBalance_Click(object sender, EventArgs e)
        {
            closePages();
            if (Resources.Contains("pageBalance"))
            {
                var b = (Resources["pageBalance"] as ScrollViewer);
                Resources.Remove("pageBalance");
                b.Name = "pageBalance";
                b.Margin = new Thickness(12, 12 + 16, 0, 0);
                card.Children.Add(b);
                pigBl.Source = App.pigBl;
                pigIn2.Source = App.pigIn;
                pigOut1.Source = App.pigOut;
                List<balancerow> bdgs = new List<balancerow>();
                bdgs.Add(new balancerow() { grupo = AppResources.loading });
                bal_outcome.ItemsSource = bdgs;
                bal_income.ItemsSource = bdgs;
            }
            else
                ((card.FindName("pageBalance") as ScrollViewer)).Visibility = System.Windows.Visibility.Visible;
            card.Visibility = System.Windows.Visibility.Visible;
            tabBalance = true; load();
            // The balance flag is cleared again when load() returns, as for the budget pages.
            tabBalance = false;
            SupportedOrientations = SupportedPageOrientation.PortraitOrLandscape;
        }

        //goto balance tab
        void gotoBalance()
        {
            // As a tab, the balance panel is found by type. It is the only ScrollViewer the
            // constructor adds to the panorama, and the loop keeps the last ScrollViewer it meets.
            // As a card, it is opened instead.
            if (tabBalance)
            {
                foreach (var s in (pano.Items))
                    if (s is ScrollViewer)
                        pano.DefaultItem = s;
            }
            else
            {
                mnBalance_Click(null, null);
            }
        }

        private void overall_out_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Items[1] is the expense tab whenever tabBudgets is set, because the constructor adds
            // it right after the dashboard.
            if (tabBudgets)
                pano.DefaultItem = pano.Items[1];
            else
                mnExpense_Click(null, null);
        }

        /// <summary>
        /// Turning to landscape sets App.FLAG to -1, so the next Loaded runs the house-ad check
        /// again. The page code picks the chart: balance, an expense pie, an income bar, or the
        /// first pinned account's dot chart with its type. The dashboard and no-page codes navigate
        /// nowhere.
        /// </summary>
        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            if (e.Orientation == PageOrientation.LandscapeLeft || e.Orientation == PageOrientation.LandscapeRight)
            {
                App.FLAG = -1;
                fadeout.Begin();
                switch (getPage())
                {
                    case '3': NavigationService.Navigate(new Uri("/charts/chart.xaml?t=balance", UriKind.Relative)); break;
                    case '1': NavigationService.Navigate(new Uri("/charts/chart.xaml?t=budgetPie&op=0", UriKind.Relative)); break;
                    case '2': NavigationService.Navigate(new Uri("/charts/chart.xaml?t=budgetBar&op=1", UriKind.Relative)); break;
                    case '4':
                        // The accounts page lists only pinned accounts; with none there is no
                        // account chart to open.
                        _account acc = Global.mybud.accounts.FirstOrDefault(o => o.pinned);
                        if (acc != null)
                            NavigationService.Navigate(new Uri("/charts/chart.xaml?t=dots&acc=" + acc.ID + "&op=" + acc.type, UriKind.Relative));
                        break;
                }
            }
        }

    }
}
