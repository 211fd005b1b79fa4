/*
 * Draws charts of the app's budget data. On first construction it copies the chart scripts and
 * HTML templates from the app resources into an isolated-storage "charts" folder, putting
 * localized words into the templates. When the page loads, setChart reads the chart type and
 * filters from the query string and fills LABELS, SERIES_AR, CUSTOM and REDLINE from Global.mybud
 * through one of the get* builders. It writes those values as JavaScript globals to
 * charts\vars.js, then gives BR the matching .htm page. The app-bar items step through months or
 * switch to a related chart, and each reruns setChart with the filters already stored in the
 * fields. Pressing Back or turning the phone to portrait calls back(), and OnNavigatedFrom then
 * holds the previous page in portrait for a moment.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Automation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;
using System.IO;
using System.Threading;
using System.Windows.Navigation;
using System.Globalization;
using System.Collections.Generic;

namespace torroFen.charts
{
    public partial class chart : PhoneApplicationPage
    {
        /// <summary>
        /// LABELS holds the comma-separated JavaScript string literals for the category axis. The
        /// builders add a leading comma to each one, and setChart strips the first comma before
        /// writing.
        /// </summary>
        string LABELS = "";
        /// <summary>
        /// Each element is one complete JavaScript series object literal. setChart joins the
        /// elements with commas into the SERIES array, and a null element adds nothing but a comma.
        /// </summary>
        string[] SERIES_AR;
        /// <summary>
        /// CUSTOM and REDLINE are copied into vars.js as raw JavaScript. CUSTOM is a bare
        /// expression, while REDLINE becomes the contents of an array literal.
        /// </summary>
        string CUSTOM = "0";
        string REDLINE = "";

        /// <summary>
        /// The filters use -1 and "" to mean "not read yet". setChart fills each one from the query
        /// string at most once and then keeps it across later calls, so change, next and prev reuse
        /// the same filters.
        /// </summary>
        int bdg = -1;
        int acc = -1;
        int op = -1;
        string srch = "";
        /// <summary>
        /// MinValue marks a date that has not been set. setChart replaces it on the first call, and
        /// next_Click and prev_Click move it afterwards.
        /// </summary>
        DateTime d1 = DateTime.MinValue;
        DateTime d2 = DateTime.MinValue;
        IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();

        public chart()
        {
            InitializeComponent();

            // The copy runs only when the folder is missing, so the localized words are fixed the
            // first time the page is built and are not refreshed on later runs.
            if (!isf.DirectoryExists("charts"))
            {
                isf.CreateDirectory("charts");
                //highcharts.js
                //----------------------------------------------------
                Stream temp = App.GetResourceStream(new Uri("charts/highcharts.js", UriKind.Relative)).Stream;
                // FileMode.Create overwrites any existing file of that name.
                IsolatedStorageFileStream raw = isf.OpenFile("charts\\highcharts.js", System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                StreamReader reader = new StreamReader(temp);
                StreamWriter writer = new StreamWriter(raw);
                writer.Write(reader.ReadToEnd());
                // Closing the writer also closes the isolated-storage stream beneath it, so the
                // file is fully flushed before the next resource is copied.
                writer.Close();
                reader.Close();
                //----------------------------------------------------
                //jquery.js
                //----------------------------------------------------
                temp = Application.GetResourceStream(new Uri("charts/jquery.js", UriKind.Relative)).Stream;
                raw = isf.OpenFile("charts\\jquery.js", System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                reader = new StreamReader(temp);
                writer = new StreamWriter(raw);
                writer.Write(reader.ReadToEnd());
                writer.Close();
                reader.Close();
                //----------------------------------------------------
                //"charts/area.htm"
                //----------------------------------------------------
                temp = Application.GetResourceStream(new Uri("charts/area.htm", UriKind.Relative)).Stream;
                raw = isf.OpenFile("charts\\area.htm", System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                reader = new StreamReader(temp);
                writer = new StreamWriter(raw);
                // The <AMOUNT> and <DATE> placeholders in the template become the localized words,
                // in lower case.
                writer.Write(reader.ReadToEnd().Replace("<AMOUNT>", torroFen.locals.AppResources.amount.ToLower()).Replace("<DATE>", torroFen.locals.AppResources.date.ToLower()));
                writer.Close();
                reader.Close();
                //----------------------------------------------------
                //"charts/budgetBar.htm"
                //----------------------------------------------------
                temp = Application.GetResourceStream(new Uri("charts/budgetBar.htm", UriKind.Relative)).Stream;
                raw = isf.OpenFile("charts\\budgetBar.htm", System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                reader = new StreamReader(temp);
                writer = new StreamWriter(raw);
                writer.Write(reader.ReadToEnd().Replace("<AMOUNT>", torroFen.locals.AppResources.amount.ToLower()).Replace("<DATE>", torroFen.locals.AppResources.date.ToLower()));
                writer.Close();
                reader.Close();
                //----------------------------------------------------
                //"charts/budgetPie.htm"
                //----------------------------------------------------
                temp = Application.GetResourceStream(new Uri("charts/budgetPie.htm", UriKind.Relative)).Stream;
                raw = isf.OpenFile("charts\\budgetPie.htm", System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                reader = new StreamReader(temp);
                writer = new StreamWriter(raw);
                writer.Write(reader.ReadToEnd().Replace("<AMOUNT>", torroFen.locals.AppResources.amount.ToLower()).Replace("<DATE>", torroFen.locals.AppResources.date.ToLower()));
                writer.Close();
                reader.Close();
                //----------------------------------------------------
                //"charts/dots.htm"
                //----------------------------------------------------
                temp = Application.GetResourceStream(new Uri("charts/dots.htm", UriKind.Relative)).Stream;
                raw = isf.OpenFile("charts\\dots.htm", System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                reader = new StreamReader(temp);
                writer = new StreamWriter(raw);
                // The dots template also has a <COMMIT> placeholder, which is filled with the
                // legend text.
                writer.Write(reader.ReadToEnd().Replace("<AMOUNT>", torroFen.locals.AppResources.amount.ToLower()).Replace("<DATE>", torroFen.locals.AppResources.date.ToLower()).Replace("<COMMIT>", torroFen.locals.SettResources.legend));
                writer.Close();
                reader.Close();
                //----------------------------------------------------
            }

            // The chart is built only once the page has loaded, because that is where the "t"
            // query value is read.
            Loaded += chart_Loaded;
        }

        void chart_Loaded(object sender, RoutedEventArgs e)
        {
            String type;
            // If "t" is absent, type stays null and setChart does nothing.
            NavigationContext.QueryString.TryGetValue("t", out type);
            setChart(type);
        }

        /// <summary>
        /// Resolves the filters, runs the builder for the type, writes vars.js, and gives BR the
        /// page to show. next_Click, prev_Click and change_Click call it again with the same
        /// fields.
        /// </summary>
        void setChart(String type)
        {
            if (type != null)
            {
                // type_mem keeps the requested type, such as "accountPie". The local type may be
                // renamed below to the template it uses, but next and prev rebuild from type_mem.
                type_mem = type;
                String s;
                // With no d1 in the query, the range starts on day 1 of the budget's current month
                // and year.
                if (d1 == DateTime.MinValue)
                {
                    NavigationContext.QueryString.TryGetValue("d1", out s);
                    if (s != null)
                    {
                        d1 = DateTime.Parse(s);
                    }
                    else
                    {
                        d1 = new DateTime(Global.mybud.YEAR, Global.mybud.MONTH, 1);
                    }
                }

                if (d2 == DateTime.MinValue)
                {
                    NavigationContext.QueryString.TryGetValue("d2", out s);
                    if (s != null)
                    {
                        d2 = DateTime.Parse(s);
                    }
                    else
                    {
                        // DaysInMonth gives the last day of the month. For example, month 2 of a
                        // leap year gives 29, so the range covers the whole month.
                        d2 = new DateTime(Global.mybud.YEAR, Global.mybud.MONTH, DateTime.DaysInMonth(Global.mybud.YEAR, Global.mybud.MONTH));
                    }
                }

                // When bdg, acc or op is missing from the query, it stays -1, and the dots case
                // and the builders read that as "not given".
                if (bdg == -1)
                {
                    NavigationContext.QueryString.TryGetValue("bdg", out s);
                    if (s != null)
                    {
                        bdg = Int32.Parse(s);
                    }
                }
                if (acc == -1)
                {
                    NavigationContext.QueryString.TryGetValue("acc", out s);
                    if (s != null)
                    {
                        acc = Int32.Parse(s);
                    }
                }
                if (op == -1)
                {
                    NavigationContext.QueryString.TryGetValue("op", out s);
                    if (s != null)
                    {
                        op = Int32.Parse(s);
                    }
                }
                if (srch == "")
                {
                    NavigationContext.QueryString.TryGetValue("srch", out s);
                    if (s != null)
                    {
                        srch = s;
                    }
                }
                // Numbers are turned into text below and pasted into JavaScript. Under en-US, 12.5
                // is written "12.5" and not "12,5", which would split into two array elements.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");//при этом локаль дб сбрасываться в финале
                switch (type)
                {
                    case "budgetPie":
                        getBudgetsPie();
                        setBar(true, "budgetBar", torroFen.locals.SettResources.barchart);
                        break;
                    case "budgetBar":
                        getBudgetsChart();
                        setBar(true, "budgetPie", torroFen.locals.SettResources.piechart);
                        break;
                    // The accounts pie reuses the budgetPie template, and the balance chart uses
                    // area.htm. type is renamed here because the page name is built from it
                    // further down.
                    case "accountPie":
                        getAccountsPie(op);
                        type = "budgetPie";
                        setBar(false, "dots", torroFen.locals.SettResources.scattchart);
                        break;
                    case "balance":
                        getBalanceArea();
                        type = "area";
                        setBar(false, null, null);
                        break;
                    // A dots request needs either bdg or acc. With both still at -1, no builder
                    // runs and the previous values are written again.
                    case "dots":
                        if (bdg > -1)
                        {
                            getDotsBdg();
                            // Month stepping is offered only for a single group (bdg above 0), not
                            // for the all-transactions view.
                            setBar(bdg != 0, null, null);
                        }
                        else if (acc > -1)
                        {
                            getDotsAcc(acc, op);
                            // For accounts, op carries the account type. Type 1 gets no switch to
                            // the accounts pie.
                            setBar(true, op == 1 ? null : "accountPie", op == 1 ? null : torroFen.locals.SettResources.piechart);
                        }
                        break;
                }

                if (LABELS.Length > 0)
                    LABELS = LABELS.Substring(1);
                String SERIES = "";
                // A null element adds just a comma. For example, one null element gives ",", which
                // becomes "" after Substring(1), so the page gets SERIES=[].
                if (SERIES_AR != null)
                {
                    if (SERIES_AR.Length > 0)
                    {
                        for (int i = 0; i < SERIES_AR.Length; i++)
                        {
                            SERIES += "," + SERIES_AR[i];
                        }
                        SERIES = SERIES.Substring(1);
                    }
                }

                // vars.js is rewritten from scratch on every call, always with the same four
                // globals.
                IsolatedStorageFileStream raw = isf.OpenFile("charts\\vars.js", System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                using (StreamWriter writer = new StreamWriter(raw))
                {
                    writer.WriteLine("var LABELS;");
                    writer.WriteLine("LABELS=[" + LABELS + "];");
                    writer.WriteLine("var SERIES;");
                    writer.WriteLine("SERIES=[" + SERIES + "];");
                    writer.WriteLine("var CUSTOM;");
                    writer.WriteLine("CUSTOM=" + CUSTOM + ";");
                    writer.WriteLine("var REDLINE;");
                    writer.WriteLine("REDLINE=[" + REDLINE + "];");
                    writer.Close();
                }

                BR.Navigate(new Uri(type + ".htm", UriKind.Relative));
                // The app's own culture is put back once all the JavaScript text has been written.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(App.CULTURE);
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // e.Content is the page being returned to. It is forced to portrait, because this page
            // is landscape only. After 2 s it may rotate again, so the phone's position at that
            // moment does not flip it straight back to landscape. When the user leaves the app
            // (Start), there is no such page and the chart stays as it is.
            var page = (PhoneApplicationPage)e.Content;
            // The base handler runs first, even when there is no page to adjust.
            base.OnNavigatedFrom(e);
            if (page == null) return;
            page.Orientation = PageOrientation.Portrait;
            page.SupportedOrientations = SupportedPageOrientation.Portrait;
            ThreadPool.QueueUserWorkItem((o) =>
            {
                // wait 2000 ms
                Thread.Sleep(2000);
                // The 2 s wait runs on a pool thread, so the UI is not blocked. The orientation
                // change is sent back to the UI thread through the Dispatcher, where page
                // properties may be set.
                base.Dispatcher.BeginInvoke(() =>
                {
                    page.SupportedOrientations = SupportedPageOrientation.PortraitOrLandscape;
                });
            });
        }

        /// <summary>
        /// change, next and prev collapse BR before a rebuild, so when that load completes it only
        /// makes BR visible again. In every other case, show.Begin() runs.
        /// </summary>
        private void BR_LoadCompleted(object sender, NavigationEventArgs e)
        {
            if (BR.Visibility == Visibility.Collapsed)
            {
                BR.Visibility = Visibility.Visible;
                return;
            }
            show.Begin();
        }

        /// <summary>
        /// Set by back() so that OnOrientationChanged does not call back() a second time while the
        /// page is already leaving.
        /// </summary>
        bool goingback = false;
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The default back navigation is cancelled so that back() can reset the page and
            // forbid landscape before going back.
            e.Cancel = true;
            back();
        }
        /// <summary>
        /// Turning the phone to portrait leaves the chart, because this page is meant for
        /// landscape. Once back() has started, goingback stops a second GoBack, since back() itself
        /// switches the page to portrait.
        /// </summary>
        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            if (!goingback)
            {
                if (e.Orientation == PageOrientation.PortraitDown || e.Orientation == PageOrientation.PortraitUp)
                {
                    back();
                }
            }
            base.OnOrientationChanged(e);
        }

        /// <summary>
        /// Rebuilds the menu from the page's "prev", "next" and "change" resource items. The bar is
        /// hidden when no item is added, for example setBar(false, null, null) for the balance
        /// chart.
        /// </summary>
        void setBar(bool showBackNext, string switchTo, string menuName)
        {
            ApplicationBar.MenuItems.Clear();

            if (showBackNext)
            {
                var item = (Microsoft.Phone.Shell.ApplicationBarMenuItem)Resources["prev"];
                item.Text = torroFen.locals.AppResources.prevMonth;
                ApplicationBar.MenuItems.Add(item);
                item = (Microsoft.Phone.Shell.ApplicationBarMenuItem)Resources["next"];
                item.Text = torroFen.locals.AppResources.nextMonth;
                ApplicationBar.MenuItems.Add(item);
            }
            if (switchTo != null)
            {
                var item = (Microsoft.Phone.Shell.ApplicationBarMenuItem)Resources["change"];
                item.Text = menuName;
                // chartToSwitch is the type that change_Click passes to setChart.
                chartToSwitch = switchTo;
                ApplicationBar.MenuItems.Add(item);
            }
            ApplicationBar.IsVisible = showBackNext || switchTo != null;
        }

        string chartToSwitch;
        string type_mem;
        /// <summary>
        /// Blanks the title, shows the loading text and hides BR before navigating back, so nothing
        /// of the chart is left visible during the return.
        /// </summary>
        void back()
        {
            goingback = true;
            title.Text = "";
            lb.Text = torroFen.locals.AppResources.loading;
            lb.Visibility = Visibility.Visible;
            BR.Visibility = Visibility.Collapsed;
            SupportedOrientations = SupportedPageOrientation.Portrait;
            NavigationService.GoBack();
        }

        /// <summary>
        /// Builds one scatter series per budget group, or a single "transfer" series for op 2. Each
        /// point is a transaction, with x as its date, y as its amount and its name shown.
        /// </summary>
        void getDotsBdg()
        {
            title.Text = torroFen.locals.AppResources.transactions + " (" + (op == 0 ? torroFen.locals.AppResources.expenses : torroFen.locals.AppResources.income) + ")";

            Dictionary<int,string> list = new Dictionary<int,string>();
            LABELS = "";
            // CUSTOM is passed to the page as a JavaScript expression for today's date, not as a
            // number. Date.UTC counts months from 0.
            CUSTOM = "Date.UTC(" + DateTime.Today.Year + "," + (DateTime.Today.Month - 1) + "," + DateTime.Today.Day + ")";
            // Expense (op 0) or income (op 1) groups are pre-registered here, transfers (op 2,
            // stored with group 0) under 0. Each transaction is then appended under its groupID.
            if (op < 2)
            {
                // Each transaction's groupID must already be a key here, or the indexer further
                // down throws KeyNotFoundException.
                Global.mybud.groupMaster.groups.ForEach(o =>
                {
                    if (o.outc == (op == 0))
                    {
                        list.Add(o.ID, "");
                    }
                });
            }
            else list.Add(0, "");

            // bdg 0 takes every transaction of the type between d1 and d2. Any other bdg takes
            // only that group's transactions in the global current month and ignores d1 and d2,
            // which is why next and prev move the global month cursor for it.
            List<_transac> l = bdg == 0 //0 - все транзакции
                ? op == 2 ? Global.mybud.getLogTransfer(d1, d2) : Global.mybud.getLog(d1, d2, op == 0)
                : Global.mybud.currentMonth(op == 0).transac.Where(o => o.groupID == bdg).ToList();
            if (srch.Length > 0)
            {
                // Only the transaction name is lowered before Contains runs. srch is compared
                // exactly as it was given.
                l = l.Where(o => o.name.ToLower().Contains(srch)).ToList();
            }
            foreach (_transac t in l)
            {
                // A transaction on the 15th of March gives x:Date.UTC(year,2,15). A transaction
                // that is not committed also gets a marker: a size-8 square in the all-groups
                // view, or App.colorrose with its first character replaced by '#' for a single
                // group.
                list[t.groupID] +=
                    ",{x:Date.UTC(" + t.effectiveDate.Year + "," + (t.effectiveDate.Month - 1) + "," + t.effectiveDate.Day + "),y:" +
                    t.amount + ",name:'" + jsString(t.name) + "'" + (t.commited ? "" : ",marker:{" + (bdg == 0 ? "symbol:'square',radius:8" : "fillColor:'#" + App.colorrose.Substring(1) + "'") + "}") + "}";
            }

            // Groups with no points are left out. When a single group is shown, its series is
            // drawn in App.colorblue.
            SERIES_AR =
                (from i in list
                 where i.Value.Length > 0
                 select "{name:'" + jsString(i.Key == 0 ? torroFen.locals.AppResources.transfer : Global.mybud.groupMaster.getGroupByID(i.Key).name) + "'" + (bdg == 0 ? "" : ",color:'#" + App.colorblue.Substring(1) + "'")
                        + ",data:[" + i.Value.Substring(1) + "]}").ToArray();
        }

        /// <summary>
        /// Builds one scatter series per account of the given type: just the account acc, or every
        /// account of that type when acc is 0. Each uses the transactions of the global current
        /// month.
        /// </summary>
        void getDotsAcc(int acc, int type)
        {
            title.Text = torroFen.locals.AppResources.transactions + " (" + (acc == 0 ? (type == (int)accType.cash ? torroFen.locals.AppResources.cash : (type == (int)accType.cc ? torroFen.locals.AppResources.cards : torroFen.locals.AppResources.savings)) : torroFen.locals.AppResources.accounts) + ")";

            Dictionary<int, string> d = new Dictionary<int, string>();
            LABELS = "";
            // REDLINE is a 2-pixel red line at value 0, which separates positive amounts from
            // negative ones.
            REDLINE = "{color: '#FF0000',width: 2,\tvalue:0}";
            CUSTOM = "Date.UTC(" + DateTime.Today.Year + "," + (DateTime.Today.Month - 1) + "," + DateTime.Today.Day + ")";
            foreach (_account a in Global.mybud.accounts.Where(o => o.type == type && (o.ID == acc || acc == 0)))
            {
                d.Add(a.ID, "");
                List<_transac> l = a.getTransactions(Global.mybud.MONTH);
                foreach (_transac t in l)
                {
                    // Points are filed by t.acc, which must be one of the account IDs registered
                    // just above.
                    d[t.acc] +=
                    ",{x:Date.UTC(" + t.effectiveDate.Year + "," + (t.effectiveDate.Month - 1) + "," + t.effectiveDate.Day + "),y:" +
                    t.amount + ",name:'" + jsString(t.name) + "'" + (t.commited ? "" : ",marker:{" + (acc == 0 ? "symbol:'square',radius:8" : "fillColor:'#" + App.colorrose.Substring(1) + "'") + "}") + "}";
                }
            }
            SERIES_AR =
            (from i in d
             where i.Value.Length > 0
             select "{name:'" + jsString(Global.mybud.accounts.First(a => a.ID == i.Key).name) + "'" + (acc == 0 ? "" : ",color:'#" + App.colorblue.Substring(1) + "'")
                    + ",data:[" + i.Value.Substring(1) + "]}").ToArray();
        }

        /// <summary>
        /// Builds one pie with a slice per account of the type. Each slice is the estimated balance
        /// rounded to 2 places, so 1234.567 is written 1234.57.
        /// </summary>
        void getAccountsPie(int type)
        {
            title.Text = torroFen.locals.AppResources.accounts + " (" + (type == (int)accType.cc ? torroFen.locals.AppResources.cards : (type == (int)accType.cash ? torroFen.locals.AppResources.cash : torroFen.locals.AppResources.savings)) + ")";
            SERIES_AR = new string[1];
            LABELS = "";
            foreach (_account a in Global.mybud.accounts)
            {
                if (a.type == type)
                {
                    // Appending to a null element acts like appending to "". The first account
                    // therefore gives ",['name',value]", and Substring(1) later drops that comma.
                    SERIES_AR[0] += ",['" + jsString(a.name) + "'," + Math.Round(a.balanceEst, 2).ToString() + "]";
                }
            }
            if (SERIES_AR[0] != null)
                SERIES_AR[0] = "{type:'pie',name:'Accounts share',data:[" + SERIES_AR[0].Substring(1) + "]}";
        }

        /// <summary>
        /// Builds four stacked series per group of the op direction: Spent, To be spent, Not spent
        /// and Overspent. The year 2000 in the title is used only to get the month name.
        /// </summary>
        void getBudgetsChart()
        {
            title.Text = (op == 0 ? torroFen.locals.AppResources.expenses : torroFen.locals.AppResources.income) + " " + new DateTime(2000, Global.mybud.MONTH, 1).ToString("MMMM");
            SERIES_AR = new string[4];
            LABELS = "";

            double budget;
            double spent;
            double notspent;
            double over;
            foreach (_groupMaster._group g in Global.mybud.groupMaster.groups)
            {
                if (g.outc == (op == 0))
                {
                    budget = g.totalBudget;
                    spent = g.spent;
                    notspent = g.notspent;
                    // A yearly group with a budget is measured against g.budget instead of
                    // totalBudget.
                    if (g.yearly && budget != 0)
                    {
                        budget = g.budget;
                    }
                    // Names longer than 10 characters are cut to 7 characters plus "...", so a
                    // label is at most 10 characters. For example, "Entertainment" becomes
                    // "Enterta...".
                    // A yearly group with no budget gets no bar, so it gets no label either.
                    if (budget > 0 || !g.yearly)
                        LABELS += ",'" + jsString(g.name.Length > 10 ? g.name.Substring(0, 7) + "..." : g.name) + "'";
                    // A label is added under the same condition that adds a value to each of the
                    // four series, so every category has exactly one value in each series.
                    if (budget > 0)
                    {
                        if (g.yearly)
                        {
                            notspent = 0;
                            // For yearly groups, spent and notspent come from getAnualSpent, which
                            // returns spent and fills notspent by reference.
                            spent = Global.mybud.getAnualSpent(g.ID, ref notspent);
                        }
                        SERIES_AR[3] += "," + spent.ToString();
                        SERIES_AR[2] += "," + notspent.ToString();
                        // For example, a budget of 500 with 320 spent and 100 to be spent gives
                        // over 80, so Not spent is 80 and Overspent is 0. If 450 is spent instead,
                        // over is -50, so Not spent is 0 and Overspent is 50.
                        over = Math.Round(budget - spent - notspent, 2);

                        if (over > 0)
                        {
                            SERIES_AR[1] += "," + over;
                            SERIES_AR[0] += ",0";
                        }
                        else
                        {
                            SERIES_AR[1] += ",0";
                            SERIES_AR[0] += "," + Math.Abs(over).ToString();
                        }
                    }
                    else if (!g.yearly)
                    {
                        SERIES_AR[3] += "," + spent.ToString();
                        SERIES_AR[2] += "," + notspent.ToString();
                        SERIES_AR[1] += ",0";
                        SERIES_AR[0] += ",0";
                    }
                }
            }

            // With no group of this operation type there are no bars, and the page gets no series.
            if (SERIES_AR[3] == null)
            {
                SERIES_AR = null;
                return;
            }
            // The formatter hides a label for any zero value, so a zero padding value shows no
            // number.
            SERIES_AR[3] = "{name:'Spent',data:[" + SERIES_AR[3].Substring(1) + "],color:'" + App.colorblue + "',dataLabels:{formatter:function(){return this.y==0?'':this.y;}}}";
            SERIES_AR[2] = "{name:'To be spent',data:[" + SERIES_AR[2].Substring(1) + "],color:'" + App.colorrose + "',dataLabels:{formatter:function(){return this.y==0?'':this.y;}}}";
            SERIES_AR[1] = "{name:'Not spent',data:[" + SERIES_AR[1].Substring(1) + "],color:'" + App.colorgreen + "',dataLabels:{formatter:function(){return this.y==0?'':this.y;}}}";
            SERIES_AR[0] = "{name:'Overspent',data:[" + SERIES_AR[0].Substring(1) + "],color:'" + App.colorred + "',dataLabels:{formatter:function(){return this.y==0?'':this.y;}}}";
        }

        /// <summary>
        /// Builds one pie with a slice per group of the op direction, sized by spent plus
        /// to-be-spent rounded to 2 places. Groups whose amounts are zero still get a zero slice.
        /// </summary>
        void getBudgetsPie()
        {
            title.Text = torroFen.locals.AppResources.category + " (" + torroFen.locals.AppResources.expenses + " " + new DateTime(2000, Global.mybud.MONTH, 1).ToString("MMMM") + ")";
            SERIES_AR = new string[1];
            LABELS = "";

            double spent;
            double notspent;
            double budget;
            foreach (_groupMaster._group g in Global.mybud.groupMaster.groups)
            {
                if (g.outc == (op == 0))
                {
                    budget = g.totalBudget;
                    spent = g.spent;
                    notspent = g.notspent;
                    // A yearly group with a budget uses its figures from getAnualSpent instead of
                    // the month's figures.
                    if (budget > 0 && g.yearly)
                    {
                        notspent = 0;
                        spent = Global.mybud.getAnualSpent(g.ID, ref notspent);
                    }
                    SERIES_AR[0] += ",['" + jsString(g.name) + "'," + Math.Round(spent + notspent, 2).ToString() + "]";
                }
            }

            // This stays null when no group has this operation type.
            if (SERIES_AR[0] != null)
                SERIES_AR[0] = "{type:'pie',name:'Expenses share',data:[" + SERIES_AR[0].Substring(1) + "]}";
        }

        /// <summary>
        /// Builds a yearly area chart. It plots income and expense for each month, plus a spline of
        /// their difference written as whole numbers.
        /// </summary>
        void getBalanceArea()
        {
            title.Text = torroFen.locals.AppResources.balance + " (" + torroFen.locals.AppResources.anual + ")";

            SERIES_AR = new string[3];
            LABELS = "";
            CUSTOM = "0";
            double notCommited = 0;
            double balance_est = 0;
            double[] bl = new double[12];
            int indx = 0;
            // Only months with monthID from 1 to 12 are used, and at most 12 fit in bl. The
            // estimate includes the amount that getMonthBalance reports as not committed.
            foreach (_month m in Global.mybud.monthsIn.Where(o => o.monthID > 0 && o.monthID < 13))
            {
                LABELS += ",'" + new DateTime(2000, m.monthID, 1).ToString("MMMM") + "'";
                balance_est = m.getMonthBalance(ref notCommited);
                balance_est += notCommited;
                bl[indx] = balance_est;
                indx++;
                SERIES_AR[0] += "," + balance_est;
            }//income

            indx = 0;
            foreach (_month m in Global.mybud.months.Where(o => o.monthID > 0 && o.monthID < 13))
            {
                balance_est = m.getMonthBalance(ref notCommited);
                balance_est += notCommited;
                // Expense months are paired with income months by their position in each sequence,
                // not by monthID. The i-th expense value is subtracted from the i-th income value.
                bl[indx] -= balance_est;
                indx++;
                SERIES_AR[1] += "," + balance_est;
            }//expense

            SERIES_AR[0] = "{name:'Income',data:[" + SERIES_AR[0].Substring(1) + "]}";
            SERIES_AR[1] = "{name:'Expense',data:[" + SERIES_AR[1].Substring(1) + "]}";

            Int32 cc;
            // All 12 entries of bl are written, so months with no data show a balance of 0.
            foreach (double d in bl)
            {
                // The cast drops the fraction, rounding toward zero. For example, 234.5 becomes
                // 234 and -10.9 becomes -10.
                cc = (int)d;
                SERIES_AR[2] += "," + cc;
            }//balance
            SERIES_AR[2] = "{name:'Balance',data:[" + SERIES_AR[2].Substring(1) + "],type:'spline',marker: {enabled: false},dataLabels: {enabled: true}}";
        }

        // A name is written into vars.js between single quotes, so its backslashes, quotes and line
        // breaks are escaped. For example, Joe's is written Joe\'s.
        static string jsString(string s)
        {
            // Backslashes are doubled first, so the backslashes added for the other characters are
            // not doubled again.
            return s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\u2028", "\\u2028").Replace("\u2029", "\\u2029");
        }

        /// <summary>
        /// Switches to the related chart, keeping the current dates and filters, because setChart
        /// reads them from the query string only when they are still unset.
        /// </summary>
        private void change_Click(object sender, EventArgs e)
        {
            lb.Visibility = Visibility.Visible;
            BR.Visibility = Visibility.Collapsed;
            setChart(chartToSwitch);
        }
        private void next_Click(object sender, EventArgs e)
        {
            lb.Visibility = Visibility.Visible;
            BR.Visibility = Visibility.Collapsed;
            //1. pie/notlimit   2.pie/bar/notlimit
            if (type_mem == "budgetBar" || type_mem == "budgetPie" || (type_mem == "dots" && (acc > -1 || bdg > 0)))
            {
                Global.monthcursor++;
                Global.moveMonth(Global.monthcursor, 0);
            }
            else
            {
                d1 = d1.AddMonths(1);
                d2 = d2.AddMonths(1);
            }

            setChart(type_mem);
        }

        /// <summary>
        /// The same as next_Click, going one month back.
        /// </summary>
        private void prev_Click(object sender, EventArgs e)
        {
            lb.Visibility = Visibility.Visible;
            BR.Visibility = Visibility.Collapsed;
            //1. pie/notlimit   2.pie/bar/notlimit
            if (type_mem == "budgetBar" || type_mem == "budgetPie" || (type_mem == "dots" && (acc > -1 || bdg > 0)))
            {
                Global.monthcursor--;
                Global.moveMonth(Global.monthcursor, 0);
            }
            else
            {
                d1 = d1.AddMonths(-1);
                d2 = d2.AddMonths(-1);
            }

            setChart(type_mem);
        }
    }
}
