/*
 * Shows one account on a two-item pivot: a list of the selected month's transactions, and a detail
 * list whose content depends on the account type. The detail list is a 45-day cash flow projection
 * for cash and savings accounts, a day-by-day card timeline with cutoff markers for cards, and a
 * progress breakdown for goals. The constructor picks the account from App.FLAG. fillMonthdata and
 * fillDetaildata rebuild the lists of row objects whenever the month changes, App.msg is set, or
 * the detail list has no source. A reconcile mode swaps the detail template so committed
 * transactions can be ticked to build a proposed balance and date. btnRecons_Click stores these on
 * the account, and saveRecons writes the tick state back to the budgets.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using torroFen.locals;
using Microsoft.Phone.Shell;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Threading;
using System.Windows.Navigation;
using System.Windows.Input;
using System.Globalization;
using System.ComponentModel;
using Microsoft.Phone.Tasks;
using System.Windows.Media.Imaging;

namespace torroFen
{
    public partial class account : PhoneApplicationPage
    {
        /// <summary>
        /// The account being shown. The constructor resolves it once, and every fill and reconcile
        /// method reads it.
        /// </summary>
        private _account a;
        /// <summary>
        /// Stays true until the constructor has finished. Setting pivot.SelectedIndex in the
        /// constructor fires pivot_SelectionChanged, and this flag stops that handler from filling
        /// lists before the page is set up.
        /// </summary>
        private bool loading = true;
        /// <summary>
        /// One display line in either list, with amounts and dates already formatted as text for
        /// binding. Only color and Reconciled raise change notifications, so changes to the other
        /// properties after binding do not reach the UI.
        /// </summary>
        public class row : INotifyPropertyChanged
        {
            private string _color = string.Empty;
            public event PropertyChangedEventHandler PropertyChanged;

            public int ID { get; set; }
            public string fecha { get; set; }
            public string nombre { get; set; }
            public string monto { get; set; }
            public string bal { get; set; }
            public string vis { get; set; }
            public BitmapImage pig { get; set; }
            public string color
            {
                get
                {
                    return _color;
                }
                set
                {
                    _color = value;
                    RaisePropertyChanged("color");
                }
            }
            private bool _isrecon = false;
            public bool Reconciled
            {
                get
                {
                    return _isrecon;
                }
                set
                {
                    _isrecon = value;
                    this.RaisePropertyChanged("Reconciled");
                }

            }
            /// <summary>
            /// With no subscriber attached, the change is simply not announced.
            /// </summary>
            protected void RaisePropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            /// <summary>
            /// Only reconcileData sets date and amt. Every other row keeps MaxValue and 0, so in
            /// the reconcile sums it adds nothing and can never become the earliest unticked date.
            /// </summary>
            public DateTime date = DateTime.MaxValue;
            public double amt = 0;
        }

        /// <summary>
        /// The currency symbol of App.CULTURE. formatAccountCurr strips it whenever the account
        /// carries its own currency code.
        /// </summary>
        string currSym = new RegionInfo(App.CULTURE).CurrencySymbol;
        public account()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(account_Loaded);
            
            // A FLAG of 0 means no account was requested, so the first account is used. The lookup
            // on the next line requires FLAG to match an existing account ID.
            if (App.FLAG == 0) App.FLAG = Global.mybud.accounts.First().ID;
            a = Global.mybud.accounts.FirstOrDefault(x => x.ID == App.FLAG);
            bigmonth.Text = a.name;
            bigmonth.Opacity = 1; lbaccount.Text = a.name;
            monthpage.Header = new DateTime(Global.mybud.YEAR, Global.mybud.MONTH, 1).ToString("MMMM");
            // The detail header follows the account type: card accounts get cardUsage, goals get
            // detailed, and all others get cashflow.
            detailPage.Header = a.type == (int)accType.cc ? AppResources.cardUsage : a.type == (int)accType.goal ? AppResources.detailed : AppResources.cashflow;
            // Goal accounts open on the detail item. This fires pivot_SelectionChanged while
            // loading is still true, so no fill happens here. account_Loaded fills the list later.
            if (a.type == (int)accType.goal) pivot.SelectedIndex = 1;
            thumb.Source = App.getIcon(a.iconID);

            // FLAG is consumed and reset to 0. App.msg is set to an empty, non-null string so that
            // account_Loaded fills the visible pivot once, and so that OnNavigatedFrom can tell
            // nothing has changed it since.
            App.FLAG = 0;
            App.msg = "";
            (ApplicationBar.Buttons[0] as ApplicationBarIconButton).Text = AppResources.prevMonth;
            (ApplicationBar.Buttons[1] as ApplicationBarIconButton).Text = AppResources.newTransac;
            (ApplicationBar.Buttons[2] as ApplicationBarIconButton).Text = AppResources.nextMonth;

            (ApplicationBar.MenuItems[0] as ApplicationBarMenuItem).Text = "↖ " + AppResources.todayHub;
            (ApplicationBar.MenuItems[1] as ApplicationBarMenuItem).Text = AppResources.editAccount;
            (ApplicationBar.MenuItems[2] as ApplicationBarMenuItem).Text = AppResources.allAccounts;
            (ApplicationBar.MenuItems[3] as ApplicationBarMenuItem).Text = AppResources.reconcile + "...";

            // loading is cleared before the prompt, because accepting the prompt runs
            // ApplicationBarMenuItem_Click. That call switches the pivot and must be allowed to
            // fill the detail list.
            loading = false;
            // Prompts to reconcile when the balance was last confirmed more than 31 days ago. For
            // example, updated on 1 Jan gives 1 Jan + 31 = 1 Feb. On 3 Feb, 1 Feb < 3 Feb, so the
            // prompt appears. On 1 Feb it does not.
            if (a.updated.AddDays(31) < DateTime.Today)
                if (MessageBox.Show(SettResources.reconcile, AppResources.balAsOf.Replace(":", " ") + a.updated.ToString("MMM dd"),
                 MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                { ApplicationBarMenuItem_Click(null, null); }
        }
        /// <summary>
        /// Loaded also fires when navigating back to this page. A null App.msg means nothing needs
        /// refreshing. Otherwise only the visible pivot is filled, and monthchanged makes the next
        /// pivot switch refill the other one.
        /// </summary>
        private void account_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.msg == null) return;
            monthchanged = true;
            if (pivot.SelectedIndex == 0) fillMonthdata();
            else fillDetaildata();
            App.msg = null;
        }
        /// <summary>
        /// Builds, in this order: the last confirmed balance, the committed transactions,
        /// startAmount, the pending items already due, and then a day-by-day walk over the
        /// following days. startAmount is the running balance through the whole method.
        /// </summary>
        private void CashFlowChart(List<_transac> T, double startAmount)
        {
            // Limits the out-of-funds warning to one row per stretch of non-positive balance. It
            // is reset once the balance turns positive again.
            bool outAlrReported = false;
            ObservableCollection<row> lstEst = new ObservableCollection<row>();
            // The last tick of today is used so that anything dated any time today compares as due today.
            DateTime today = DateTime.Today.AddDays(1).AddTicks(-1);
            lstEst.Add(new row()
            {
                fecha = AppResources.updatedby,
                monto = formatAccountCurr(a.balance, a.curr),
                nombre = a.updated.ToString("dd MMM").ToUpper(), vis = "Collapsed", color = App.colorgreen
            });
            // Committed transactions are only listed here. They do not change startAmount.
            T.Where(x => x.commited).ToList().ForEach(
                aa => lstEst.Add(new row()
            {
                fecha = aa.effectiveDate.ToString("dd MMM"),
                monto = formatAccountCurr(aa.amount, a.curr),
                nombre = aa.name,
                pig = aa.groupID == 0 ? App.pigTr : aa.amount > 0 ? App.pigIn : App.pigOut,
                color = aa.commited ? App.colorblue : App.colorrose,
                ID = aa.ID,
                vis = aa.recID == 0 ? "Collapsed" : "Visisble"
            })
            );
            // Shows startAmount exactly as passed in, before any pending item has been applied.
            lstEst.Add(new row()
            {
                fecha = AppResources.afterpaid + ":",
                monto = formatAccountCurr(startAmount, a.curr),
                nombre = AppResources.today.ToUpper(),
                color = startAmount <= 0 ? App.colorred : App.colorblue,
                vis = "Collapsed"
            });
            lstEst.Add(new row()
            {
                fecha = "",
                monto = "",
                nombre = "------------------",
                color = "#FFFFFFFF",
                vis = "Collapsed"
            });
            string d = AppResources.today.ToUpper();
            // Card accounts get no out-of-funds row from this check or the one after the due
            // items. The daily check in the loop below has no type condition.
            if (startAmount <= 0 && a.type != (int)accType.cc)
            {
                lstEst.Add(new row()
                {
                    fecha = AppResources.outoffunds,
                    monto = formatAccountCurr(startAmount, a.curr),
                    nombre = d,
                    color = App.colorred,
                    vis = "Collapsed"
                });
                outAlrReported = true;
            }
            // Pending transactions already due (dated any time today) are applied to the
            // running balance before the forward projection starts.
            T.Where(x => x.effectiveDate <= today && !x.commited).ToList().ForEach(aa =>
            {
                // Each already-due pending amount is added, so the assumingPaid row further on
                // shows the balance after all of them.
                startAmount += aa.amount;
                lstEst.Add(new row()
                {
                    fecha = aa.effectiveDate.ToString("dd MMM"),
                    monto = formatAccountCurr(aa.amount, a.curr),
                    nombre = aa.name,
                    pig = aa.groupID == 0 ? App.pigTr : aa.amount > 0 ? App.pigIn : App.pigOut,
                    color = aa.commited ? App.colorblue : App.colorrose,
                    ID = aa.ID,
                    vis = aa.recID == 0 ? "Collapsed" : "Visisble"
                });
            });
            lstEst.Add(new row()
            {
                fecha = AppResources.assumingPaid + ":",
                monto = formatAccountCurr(startAmount, a.curr),
                nombre = d,
                color = App.colorrose,
                vis = "Collapsed"
            });
            if (startAmount <= 0 && a.type != (int)accType.cc)
            {
                lstEst.Add(new row()
                {
                    fecha = AppResources.outoffunds,
                    monto = formatAccountCurr(startAmount, a.curr),
                    nombre = d,
                    color = App.colorred,
                    vis = "Collapsed"
                });
                outAlrReported = true;
            }

            lstEst.Add(new row()
            {
                fecha = "",
                monto = "",
                nombre = "------------------",
                color = "#FFFFFFFF",
                vis = "Collapsed"
            });

            // From here on, only pending transactions dated after today count toward
            // the projection.
            T = T.Where(x => x.effectiveDate >= today && !x.commited).ToList();
            // ii runs from 2 to 45, which is 44 passes of one day each, starting with today. jj is
            // the cursor into T, which is never rewound. ii is also the day label for the
            // checkpoint rows, so ii = 15 lands on the day 13 days after today.
            for (int ii = 2, jj = 0; ii <= 45; ii++)
            {
                // The inner loop consumes T in list order and stops at the first item dated after
                // the current day's last tick, so it relies on T being ordered by effectiveDate.
                // Every item it takes is listed under the current day and added to the balance.
                if (jj < T.Count)
                    for (; jj < T.Count && T[jj].effectiveDate <= today; jj++)
                    {
                        startAmount += T[jj].amount;
                        lstEst.Add(new row()
                        {
                            fecha = today.ToString("dd MMM"),
                            monto = formatAccountCurr(T[jj].amount, a.curr),
                            nombre = T[jj].name,
                            pig = T[jj].groupID == 0 ? App.pigTr : T[jj].amount > 0 ? App.pigIn : App.pigOut,
                            color = T[jj].commited ? App.colorblue : App.colorrose,
                            ID = T[jj].ID,
                            vis = T[jj].recID == 0 ? "Collapsed" : "Visisble"
                        });
                    }
                // Example: the balance goes 50, then -10, then -20, then 5, then -1. Out-of-funds
                // rows appear on the -10 day and the -1 day only.
                if (startAmount <= 0)
                {
                    if (!outAlrReported)
                    {
                        lstEst.Add(new row()
                        {
                            fecha = today.ToString("dd MMM"),
                            monto = formatAccountCurr(startAmount, a.curr),
                            nombre = AppResources.outoffunds + "!",
                            color = App.colorred,
                            vis = "Collapsed"
                        });
                        outAlrReported = true;
                    }
                }
                else outAlrReported = false;

                // Checkpoint rows at ii 15, 30 and 45 show the running balance, or an out-of-funds
                // label when it is not positive.
                if (ii == 15 || ii == 30 || ii == 45)
                    lstEst.Add(new row()
                    {
                        fecha = today.ToString("dd MMM"),
                        monto = formatAccountCurr(startAmount, a.curr),
                        nombre = startAmount <= 0 ? AppResources.outoffunds + "!" : string.Format(AppResources.balanceAtDay, ii.ToString()),
                        color = startAmount <= 0 ? App.colorred : "#FFFFFFFF",
                        vis = "Collapsed"
                    });

                // Advancing by whole days keeps today on the last tick of each day.
                today = today.AddDays(1);
            }
            listEst.ItemsSource = lstEst;
        }
        /// <summary>
        /// The reconcile list. It contains the confirmed balance row, then each committed
        /// transaction with a running balance in bal. It also carries amt, date and the stored
        /// recons tick, which the tick handlers and saveRecons read.
        /// </summary>
        private void reconcileData(List<_transac> T)
        {
            ObservableCollection<row> lstEst = new ObservableCollection<row>();
            lstEst.Add(new row()
            {
                fecha = AppResources.updatedby,
                monto = formatAccountCurr(a.balance, a.curr),
                nombre = a.updated.ToString("dd MMM").ToUpper(), vis = "Collapsed", color = App.colorgreen
            });
            // Example: a balance of 100, then committed -30 and +50, gives bal values of 70 and
            // 120.
            double startAmount = a.balance;
            T.Where(x => x.commited).ToList().ForEach(
                aa =>
                {
                    startAmount += aa.amount;
                    lstEst.Add(new row()
                    {
                        fecha = aa.effectiveDate.ToString("dd MMM"),
                        monto = formatAccountCurr(aa.amount, a.curr),
                        nombre = aa.name,
                        pig = aa.groupID == 0 ? App.pigTr : aa.amount > 0 ? App.pigIn : App.pigOut,
                        color = aa.commited ? App.colorblue : App.colorrose,
                        ID = aa.ID,
                        vis = aa.recID == 0 ? "Collapsed" : "Visisble",
                        amt = aa.amount,
                        Reconciled = aa.recons,
                        bal = formatAccountCurr(startAmount, a.curr),
                        date = aa.effectiveDate
                    });
                });
            listEst.ItemsSource = lstEst;
        }
        /// <summary>
        /// Gathers the transactions of two or three consecutive months ending near the current
        /// month, and sorts them by date. It then walks 46 days, from 30 days ago to 15 days ahead,
        /// listing each transaction under its day and adding a cutoff row on the account's cutoff
        /// day of the month.
        /// </summary>
        private void CCchart()
        {
            ObservableCollection<row> lstEst = new ObservableCollection<row>();
            // The last tick of the day, as in the cash flow, so a transaction is listed under its own day.
            DateTime date = DateTime.Today.AddDays(-29).AddTicks(-1), today = DateTime.Today;
            int j = 0;
            // Example: in March (3), monthIni is 1, so months 1 and 2 are loaded, and 3 is added
            // because 3 <= 3. In January (1), monthIni is 0, so 0 and 1 are loaded, and 2 is
            // skipped because 2 > 1.
            int monthIni = Math.Max(0, today.Month - 2);
            List<_transac> T = new List<_transac>(a.getTransactions(monthIni));
            T.AddRange(a.getTransactions(monthIni + 1));
            if (monthIni + 2 <= today.Month)
                T.AddRange(a.getTransactions(monthIni + 2));
            T.Sort((t1, t2) => t1.effectiveDate.CompareTo(t2.effectiveDate));
            double max = 0; T.ForEach(ac => { if (ac.amount > max) max = ac.amount; });
            // limiti and limite bound the window: 30 days before today and 15 days after.
            DateTime limiti = today.AddDays(-30), limite = today.AddDays(15);
            // Transactions older than the window are all skipped here, so none takes up a day below.
            while (j < T.Count && T[j].effectiveDate < limiti) j++;
            // Pass i = 0 is the day 30 days ago and i = 45 is 15 days ahead. date stays on each
            // day's last tick.
            for (int i = 0; i <= 45; i++)
            {
                // When the next transaction is inside the window, all items dated up to the
                // current day are consumed. When it lies past limite, one item is skipped per pass
                // instead. When the list is exhausted, j just grows.
                if (j < T.Count)
                    if (T[j].effectiveDate >= limiti && T[j].effectiveDate <= limite)
                        for (; j < T.Count && T[j].effectiveDate <= date; j++)
                        {
                            lstEst.Add(new row()
                            {
                                fecha = date.ToString("dd MMM"),
                                monto = formatAccountCurr(T[j].amount, a.curr),
                                nombre = T[j].name,
                                pig = T[j].groupID == 0 ? App.pigTr : T[j].amount > 0 ? App.pigIn : App.pigOut,
                                color = T[j].commited ? App.colorblue : App.colorrose,
                                ID = T[j].ID,
                                vis = T[j].recID == 0 ? "Collapsed" : "Visisble",
                                Reconciled = T[j].recons
                            });
                        }
                    else j++;
                else j++;
                //Cortes de linea de CC
                if (a.cutoff == date.Day)
                    lstEst.Add(new row()
                    {
                        fecha = date.ToString("dd MMM"),
                        nombre = "‣ " + AppResources.cutOffshort,
                        color = App.colorrose,
                        vis = "Collapsed"
                    });
                date = date.AddDays(1);
            }
            listEst.ItemsSource = lstEst;
        }

        /// <summary>
        /// Computes goal progress. a.cutoff is treated as the target, with the opposite sign to the
        /// progress, which is why every percentage divides by -a.cutoff. Committed amounts
        /// accumulate in paid, pending ones in notpaid, and percent returns their combined share of
        /// the target.
        /// </summary>
        private void goalChart(out double percent)
        {
            List<_transac> T = a.getGoalTransacs(0);
            ObservableCollection<row> lstEst = new ObservableCollection<row>();
            // The starting balance counts as already paid. Its sign is flipped when the target is
            // positive.
            double paid = a.cutoff > 0 ? -a.balance : a.balance, notpaid = 0;
            lstEst.Add(new row()
            {
                fecha = "",
                monto = formatAccountCurr(a.cutoff, a.curr),
                nombre = "‣ " + AppResources.goal,
                vis = "Collapsed", color = App.colorgreen
            });
            lstEst.Add(new row()
            {
                fecha = a.updated.ToString("dd MMM"),
                monto = formatAccountCurr((a.cutoff > 0 ? -1 : 1) * a.balance, a.curr),
                nombre = "‣ " + AppResources.updatedby,
                vis = "Collapsed", color = App.colorgreen
            });
            GradientStopCollection result = new GradientStopCollection();
            result.Add(new GradientStop() { Color = App.getColor(App.colorrose), Offset = .90 });
            result.Add(new GradientStop() { Color = System.Windows.Media.Colors.Transparent, Offset = 1 });

            // create brush   
            LinearGradientBrush brush = new LinearGradientBrush(result, 0);
            T.ForEach(t =>
            {
                // Transfers (groupID 0) have their sign flipped when the target is negative.
                double amt = t.groupID == 0 & a.cutoff < 0 ? -1 * t.amount : t.amount;

                if (t.commited)
                {
                    paid += amt;
                }
                else
                {
                    notpaid += amt;
                }
                lstEst.Add(new row()
                {
                    fecha = t.effectiveDate.ToString("dd MMM"),
                    monto = formatAccountCurr(amt, a.curr),
                    nombre = t.name,
                    pig = t.groupID == 0 ? App.pigTr : t.amount > 0 ? App.pigIn : App.pigOut,
                    color = t.commited ? App.colorblue : App.colorrose,
                    ID = t.ID,
                    vis = t.recID == 0 ? "Collapsed" : "Visisble",
                    Reconciled = t.recons
                });
            });
            // Example: a target of -1000, a balance of 200, committed 100 and pending 200 give
            // paid 300 and notpaid 200. That yields 30% accomplished, 20% to be accomplished, and
            // 50% not accomplished, with the last row showing -1000 + 500 = -500.
            double d = percent = (paid + notpaid) / -a.cutoff;
            lstEst.Add(new row()
            {
                fecha = "",
                monto = formatAccountCurr(paid, a.curr),
                nombre = AppResources.accomplished + " ‣ " + Math.Round((paid / -a.cutoff) * 100, 2).ToString() + "%",
                color = App.colorblue,
                vis = "Collapsed"
            });
            lstEst.Add(new row()
            {
                fecha = "",
                monto = formatAccountCurr(notpaid, a.curr),
                nombre = AppResources.tobeAccomp + " ‣ " + Math.Round((notpaid / -a.cutoff) * 100, 2).ToString() + "%",
                color = App.colorrose,
                vis = "Collapsed"
            });
            lstEst.Add(new row()
            {
                fecha = "",
                monto = formatAccountCurr(a.cutoff + (paid + notpaid), a.curr),
                nombre = AppResources.notAccomp + " ‣ " + Math.Round((1 - d) * 100, 2).ToString() + "%",
                color = App.colorred,
                vis = "Collapsed"
            });
            listEst.ItemsSource = lstEst;
        }
        /// <summary>
        /// Formats with Global.longCurr. When the account has a currency code, any occurrence of
        /// the local currency symbol is removed and the code is appended. With a null code, the
        /// local format is kept unchanged.
        /// </summary>
        private string formatAccountCurr(double amount, string curr)
        {
            string ret = amount.ToString(Global.longCurr);
            if (curr != null)
                ret = ret.Replace(currSym, "") + curr;
            return ret;
        }
        /// <summary>
        /// Acts only in reconcile mode. A tap left of x = 400 opens the tapped transaction. A tap
        /// further right toggles its tick and recomputes the proposed balance and date. The balance
        /// row at index 0 toggles the select-all box instead.
        /// </summary>
        private void listEstimate_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // manejar click en checkbox de conciliado
            if (reconsMode)
            {
                if (listEst.SelectedIndex > 0)
                {
                    row r = (row)listEst.SelectedItem;
                    if (e.GetPosition(null).X < 400)
                    {
                        if (r.ID > 0)
                            NavigationService.Navigate(new Uri("/expense.xaml?ID=" + r.ID, UriKind.Relative));
                    }
                    else
                    {
                        r.Reconciled = !r.Reconciled;
                        // Example: a balance of 100, with -30 and +50 ticked and an unticked item
                        // dated 5 Mar, gives a proposed balance of 120 and a reconcile date of 5
                        // Mar.
                        var tmpCol = listEst.Items;
                        // The proposed balance is the last confirmed balance plus every ticked
                        // amount. The reconcile date becomes the earliest unticked date, or the end of
                        // today if every item is ticked.
                        double balAdd = a.balance;
                        reconsDate = DateTime.Today.AddDays(1).AddTicks(-1);
                        foreach (row p in tmpCol)
                        {
                            if (p.Reconciled) balAdd += p.amt;
                            else if (p.date < reconsDate)
                                reconsDate = p.date;
                        }
                        lbRecons.Text = string.Format(AppResources.reconsUpdat, reconsDate.ToString("ddd, MMM dd"));
                        txtRecons.Text = Math.Round(balAdd, 2).ToString();
                    }
                }
                else if (listEst.SelectedIndex == 0)
                {
                    sumall.IsChecked = !sumall.IsChecked.Value;
                    sumall_Click(null, null);
                }
                // Clearing the selection lets the same row be tapped again.
                listEst.SelectedIndex = -1;
            }
        }
        /// <summary>
        /// Set when the month moves or the page reloads. pivot_SelectionChanged then refills the
        /// other pivot on the next switch.
        /// </summary>
        bool monthchanged = false;
        /// <summary>
        /// Fetches the month's transactions on a pool thread, then builds the rows and binds
        /// listTrans on the UI thread through the Dispatcher. month.Begin starts the animation
        /// straight away, without waiting for the data.
        /// </summary>
        private void fillMonthdata()
        {
            ThreadPool.QueueUserWorkItem((no) =>
            {
                ObservableCollection<row> lstEst = new ObservableCollection<row>();
                // Goal accounts read goal transactions for the budget month. All other accounts
                // read that month's transactions.
                var T = a.type == (int)accType.goal ? a.getGoalTransacs(Global.mybud.MONTH) : a.getTransactions(Global.mybud.MONTH);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (T.Count > 0)
                    {
                        foreach (var aa in T)
                        {
                            lstEst.Add(new row()
                            {
                                fecha = aa.effectiveDate.ToString("dd MMM"),
                                monto = formatAccountCurr(aa.amount, a.curr),
                                nombre = aa.name,
                                pig = aa.groupID == 0 ? App.pigTr : aa.amount > 0 ? App.pigIn : App.pigOut,
                                color = aa.commited ? App.colorblue : App.colorrose,
                                ID = aa.ID,
                                vis = aa.recID == 0 ? "Collapsed" : "Visisble"
                            });
                        }
                    }
                    listTrans.ItemsSource = lstEst;
                    if (lstEst.Count == 0)
                    {
                        // An empty month shows the involvTrans text with a count of 0 instead of
                        // an empty list.
                        lbempty.Text = string.Format(AppResources.involvTrans, "0");
                        lbempty.Visibility = System.Windows.Visibility.Visible;
                    }
                    else lbempty.Visibility = System.Windows.Visibility.Collapsed;
                }));
            });
            month.Begin();
        }

        /// <summary>
        /// Moves the budget one month back. Only the month list is refilled at once. On the detail
        /// item, the list is only animated, and monthchanged makes the next switch back to the
        /// month item refill it.
        /// </summary>
        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            Global.monthcursor--;
            Global.moveMonth(Global.monthcursor, 0);
            monthpage.Header = bigmonth.Text = new DateTime(Global.mybud.YEAR, Global.mybud.MONTH, 1).ToString("MMMM");
            bigmonth.Opacity = 1;
            if (pivot.SelectedIndex == 0)
                fillMonthdata();
            else month.Begin();
            monthchanged = true;
        }
        private void next_Click(object sender, EventArgs e)
        {
            Global.monthcursor++;
            Global.moveMonth(Global.monthcursor, 0);
            monthpage.Header = bigmonth.Text = new DateTime(Global.mybud.YEAR, Global.mybud.MONTH, 1).ToString("MMMM");
            bigmonth.Opacity = 1;
            if (pivot.SelectedIndex == 0)
                fillMonthdata();
            else month.Begin();
            monthchanged = true;
        }

        private void newTrans_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/expense.xaml?ac=" + a.ID, UriKind.Relative));
        }
        /// <summary>
        /// Setting monthchanged stops OnNavigatedFrom from setting FLAG to -1 for this navigation.
        /// </summary>
        private void today_Click(object sender, EventArgs e)
        {
            monthchanged = true;
            NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
        }
        private void edit_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/funds.xaml?ID=" + a.ID, UriKind.Relative));
        }
        private void allAc_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/funds.xaml", UriKind.Relative));
        }
        /// <summary>
        /// Refills the newly selected item when the month changed, when App.msg is non-empty, or
        /// when the detail list has never been bound. After a refill, the monthchanged flag is
        /// consumed; App.msg is cleared only when no month change triggered the refill.
        /// </summary>
        private void pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (loading) return;
            if (monthchanged || (App.msg != null && App.msg.Length > 0) || listEst.ItemsSource == null)
            {
                if (pivot.SelectedIndex == 1)
                    fillDetaildata();
                else fillMonthdata();
                if (!monthchanged) App.msg = null; else monthchanged = false;
            }
            // lbempty is shared by both items, so it is hidden whenever the detail item shows.
            if (pivot.SelectedIndex == 1)
                lbempty.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// The pool work item only posts back to the Dispatcher, so the whole chart is built on the
        /// UI thread. The loading text shows until that posted action runs.
        /// </summary>
        private void fillDetaildata()
        {
            lbempty.Visibility = System.Windows.Visibility.Visible;
            lbempty.Text = AppResources.loading;
            ThreadPool.QueueUserWorkItem((b) => 
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    switch (a.type)
                    {
                        case (int)accType.cash:
                        case (int)accType.saving:
                            // Only cash and savings accounts have a reconcile list. Card and goal
                            // accounts ignore reconsMode.
                            if (!reconsMode)
                                CashFlowChart(a.get45DayTransactions(), a.balanceEst);
                            else reconcileData(a.get45DayTransactions());
                            break;
                        case (int)accType.cc:
                            CCchart();
                            break;
                        case (int)accType.goal:
                            double per = 0;
                            goalChart(out per);
                            break;
                    }
                    lbempty.Visibility = System.Windows.Visibility.Collapsed;
                    month.Begin();
                }));
            });
        }

        /// <summary>
        /// Toggles reconcile mode. Entering it seeds the panel with the last confirmed balance and
        /// date and swaps in the reconcile template. Leaving it restores the normal template.
        /// Substring(2) removes the two-character check prefix added on entry, so it depends on
        /// strict on/off alternation.
        /// </summary>
        private void ApplicationBarMenuItem_Click(object sender, EventArgs e)
        {
            var menu = ApplicationBar.MenuItems[3] as ApplicationBarMenuItem;
            reconsMode = !reconsMode;
            if (!reconsMode)
            {
                pnRecons.Visibility = System.Windows.Visibility.Collapsed;
                pivot.Margin = new Thickness(0, 55, 0, 72);
                listEst.ItemTemplate = Resources["dashb_Items"] as DataTemplate;
                menu.Text = menu.Text.Substring(2);              
            }
            else
            {
                reconsDate = a.updated;
                txtRecons.Text = Math.Round(a.balance,2).ToString();
                lbRecons.Text = string.Format(AppResources.reconsUpdat, reconsDate.ToString("ddd, MMM dd"));
                pnRecons.Visibility = System.Windows.Visibility.Visible;
                // The larger bottom margin makes room for pnRecons.
                pivot.Margin = new Thickness(0, 55, 0, 192);
                listEst.ItemTemplate = Resources["dataMonthRecons"] as DataTemplate;
                menu.Text = "✔ " + menu.Text;
            }
            // Switching to the detail item can fill it through pivot_SelectionChanged as well, and
            // the explicit fill below then runs a second time.
            if (pivot.SelectedIndex == 0) pivot.SelectedIndex = 1;
            fillDetaildata();
        }
        bool reconsMode = false;
        DateTime reconsDate;

        /// <summary>
        /// Shared by both lists, so sender identifies which one was tapped. Index 0 of listEst is
        /// the balance row, and tapping it opens the account editor. Rows with ID 0 do nothing.
        /// </summary>
        private void listEst_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (reconsMode) return;
            ListBox list = sender as ListBox;
            if (list.SelectedIndex > -1)
            {
                if (list.SelectedIndex == 0 && list.Name == "listEst")
                    edit_Click(null, null);
                else
                {
                    row tmpRow = (row)list.SelectedItem;
                    if (tmpRow.ID > 0)
                        NavigationService.Navigate(new Uri("/expense.xaml?ID=" + tmpRow.ID, UriKind.Relative));
                }
            }
            // The selection is cleared later through the Dispatcher, after this handler has
            // returned, so the same row can be selected again.
            ThreadPool.QueueUserWorkItem(delegate(object no)
            {
                Dispatcher.BeginInvoke(new Action(() => { list.SelectedIndex = -1; }));
            });
        }

        /// <summary>
        /// Does nothing when the text does not parse as a number in the current culture. On
        /// success, the new balance and reconcile date are stored and balances are recalculated.
        /// The menu handler then leaves reconcile mode and refills the list.
        /// </summary>
        private void btnRecons_Click(object sender, RoutedEventArgs e)
        {
            double newval=double.NaN; 
            if (double.TryParse(txtRecons.Text, out newval))
            {
                // The ticks are saved with the balance (saveRecons saves every year, this one with
                // master.xml): turning the mode off below rebuilds the list without them.
                a.balance = newval; a.updated = reconsDate; Global.mybud.saveMaster = true; saveRecons();
                Global.mybud.CalculateBalances(false);
                pnRecons.Visibility = Visibility.Collapsed;
                pivot.Margin = new Thickness(0, 55, 0, 72);
                MessageBox.Show( a.name + ": " + AppResources.balAsOf.Replace(":", " ") + reconsDate.ToShortDateString() + ":\n\n" + formatAccountCurr(newval,curr: a.curr), AppResources.done,MessageBoxButton.OK);
                ApplicationBarMenuItem_Click(null, null);
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // FLAG becomes -1 only when leaving for a URI containing "Main" with no month change
            // and App.msg still equal to the empty string set by the constructor.
            if (!monthchanged && App.msg == "" && e.Uri.ToString().Contains("Main")) App.FLAG = -1;
            base.OnNavigatedFrom(e);
        }

        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            // Turning to landscape opens the chart page for this account and type. App.msg is set
            // to null so that coming back does not trigger a refill.
            if (e.Orientation == PageOrientation.LandscapeLeft || e.Orientation == PageOrientation.LandscapeRight)
            {
                App.msg = null;
                NavigationService.Navigate(new Uri("/charts/chart.xaml?t=dots&acc=" + a.ID + "&op=" + a.type, UriKind.Relative));
            }
        }

        private void txtRecons_GotFocus(object sender, RoutedEventArgs e)
        {
            txtRecons.SelectAll();
        }

        /// <summary>
        /// Ticking all proposes the balance plus every listed amt, dated at the end of today.
        /// Unticking all restores the last confirmed balance and date. The balance row adds
        /// nothing, because its amt is 0.
        /// </summary>
        private void sumall_Click(object sender, RoutedEventArgs e)
        {
            bool cb = sumall.IsChecked.Value;
            reconsDate = cb ? DateTime.Today.AddDays(1).AddTicks(-1) : a.updated;
            var tmpCol = listEst.Items; double bal = a.balance;
            foreach (row p in tmpCol)
            {
                bal += p.amt;
                p.Reconciled = cb;
            }
            lbRecons.Text = string.Format(AppResources.reconsUpdat, reconsDate.ToString("ddd, MMM dd"));
            txtRecons.Text = cb ? Math.Round(bal, 2).ToString() : Math.Round(a.balance, 2).ToString();
        }

        /// <summary>
        /// For each listed row except the balance row, searches the current budget and then each
        /// budget from getYears(0), and the first one holding that ID wins. Ticking marks the
        /// transaction committed and gives it a commit time if it has none. Unticking clears only
        /// recons and leaves it committed. Every budget in the list is saved, whether or not
        /// anything in it changed.
        /// </summary>
        private void saveRecons()
        {
            var col = listEst.Items.ToList();
            List<torrofen> l = new List<torrofen>();
            l.Add(Global.mybud);
            l.AddRange(Global.mybud.getYears(0));
            col = col.GetRange(1, col.Count - 1);
            _transac t;
            foreach (row p in col)
            {
                t = null;
                foreach (torrofen m in l) 
                {
                    t = m.getTransaction(p.ID);
                    if (t != null)
                    {
                        if (p.Reconciled)
                        {
                            if (t.comDate == DateTime.MinValue) t.comDate = DateTime.Now;
                            t.commited = true;
                        }
                        t.recons = p.Reconciled;
                        break;
                    }
                }
            }
            foreach (torrofen m in l) m.save();
        }
        /// <summary>
        /// Leaving the page in reconcile mode still persists the tick states, even if the balance
        /// was never confirmed.
        /// </summary>
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            if (reconsMode)
            {
                saveRecons();
            }
            base.OnNavigatingFrom(e);
        }
    }
}
