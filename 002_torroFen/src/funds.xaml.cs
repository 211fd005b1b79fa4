/*
 * Shows the budget's accounts in four lists (cash, credit cards, savings and goals) and lets the
 * user add, edit, reorder and delete them in an edit panel on the same page. funds_Loaded either
 * fills the lists from Global.mybud.accounts, ending each list with a total or placeholder row,
 * or, when the query string carries an ID, opens that account straight in the edit panel. The
 * field ac holds the account being edited and is null while a new one is entered. The field
 * openedLocal says whether the panel was opened from this page's own lists; if so, save and cancel
 * return to the lists instead of navigating back. Saving renumbers every account's order around
 * the 1-based position in sort, sorts the list, saves, and waits for the save to end before
 * reloading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using System.Globalization;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Microsoft.Phone.Shell;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;

namespace torroFen
{
    public partial class funds : PhoneApplicationPage
    {
        /// <summary>
        /// True when the edit panel was opened from this page (add button or hold on a row);
        /// btnSave_Click, btnCancel_Click and the back key then close the panel instead of leaving
        /// the page.
        /// </summary>
        bool openedLocal = false;
        /// <summary>
        /// Account shown in the edit panel; null means a new account is being entered, and
        /// showDetail, btnSave_Click and the change handlers all branch on that.
        /// </summary>
        _account ac;
        /// <summary>
        /// Icon number picked for the panel; chooseIcon and showDetail set it, and btnSave_Click
        /// copies it to the account.
        /// </summary>
        int iconID=0;
        /// <summary>
        /// Balance parsed when the balance box got focus; balance_LostFocus recalculates only if
        /// the parsed value then differs from it.
        /// </summary>
        double initialBal = 0;


        /// <summary>
        /// Currency symbol of App.CULTURE's region, which formatAccountCurr strips from formatted
        /// amounts before appending an account's own currency name.
        /// </summary>
        string currSym = new RegionInfo(App.CULTURE).CurrencySymbol;
        public funds()
        {
            InitializeComponent();
            Loaded += new System.Windows.RoutedEventHandler(funds_Loaded);
            updated.dateChanged += new EventHandler(updated_dateChanged);
            new torroFen.SIPButton(this, base.ApplicationBar);
            loadCurrs(false);

            // Each caption gets " |" appended as a separator; the cut-off caption is also
            // lowercased and loses its colon.
            accToday.Text = locals.AppResources.today.ToLower() + " |";
            accPosBal.Text = accPosBal2.Text = locals.AppResources.accPosBal + " |";
            accNocash.Text = accNocash2.Text = locals.AppResources.nocash;
            ccUsed.Text = locals.AppResources.ccUsed + " |";
            ccTobeused.Text = locals.AppResources.ccTobeUsed + " |";
            ccCutoff.Text = locals.AppResources.cutOffshort.ToLower().Replace(":", "") + " |";
            ccNoUsage.Text = locals.AppResources.ccNoUsage;
            goalAchieved.Text = locals.AppResources.accomplished + " |";
            goalTobeAch.Text = locals.AppResources.tobeAccomp + " |";
            goalNotAch.Text = locals.AppResources.notAccomp;
            ((ApplicationBarIconButton)base.ApplicationBar.Buttons[0]).Text = locals.AppResources.addnew;

            ((Microsoft.Phone.Shell.ApplicationBarMenuItem)base.ApplicationBar.MenuItems[0]).Text = "↖ " + locals.AppResources.todayHub;
        }
        /// <summary>
        /// Rebuilds the currency picker as the default currency, then each entry of
        /// Global.mybud.currencies, then "[+]" with value -1. With hasNew the entry just before
        /// "[+]" is selected: default plus two currencies plus "[+]" gives 4 items, so index 2.
        /// Otherwise the default at index 0 is selected.
        /// </summary>
        public void loadCurrs(bool hasNew)
        {
            curr.ITEMS.Clear();
            curr.addItem(Global.CURR, 0, "");
            foreach (_currency c in Global.mybud.currencies.Values)
            {
                curr.addItem(c.name, 0, "");
            }
            curr.addItem("[+]", -1, "");
            curr.selectedIndex = hasNew ? (curr.ITEMS.Count - 2) : 0;
            curr.tag = locals.AppResources.currency;
        }
        /// <summary>
        /// Formats with Global.longCurr. A null curr means the default currency and the text is
        /// returned unchanged; otherwise the local symbol is removed and the currency name
        /// appended, so the name takes the symbol's place at the end.
        /// </summary>
        private string formatAccountCurr(double amount, string curr)
        {
            string res = amount.ToString(Global.longCurr);
            if (curr != null)
            {
                res = res.Replace(currSym, "") + curr;
            }
            return res;
        }
        /// <summary>
        /// Also called directly with null arguments after a save or delete, to rebuild the lists
        /// without navigating.
        /// </summary>
        private void funds_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            string editID;
            // TryGetValue leaves editID null when there is no ID parameter, which selects the list
            // mode.
            NavigationContext.QueryString.TryGetValue("ID", out editID);

            if (editID == null)
            {
                // New collections are created and bound on every call, so a reload replaces the
                // old rows instead of adding to them.
                ObservableCollection<acc> acccas = new ObservableCollection<acc>();
                ObservableCollection<acc> accCreds = new ObservableCollection<acc>();
                ObservableCollection<acc> accSavs = new ObservableCollection<acc>();
                ObservableCollection<acc> accDebts = new ObservableCollection<acc>();
                listCash.ItemsSource = acccas;
                listCredit.ItemsSource = accCreds;
                listSavings.ItemsSource = accSavs;
                listDebt.ItemsSource = accDebts;

                // Recalculated first so that balanceEst read below is current.
                Global.mybud.CalculateBalances(false);

                // Totals are in the default currency: an account with its own currency adds
                // balanceEst divided by that currency's rate, e.g. 100 at rate 4 adds 25. The
                // indexer is used, so an account's currency must be a key of currencies.
                double cashTot = 0, ccTot = 0, savTot = 0;
                double achieve;
                WriteableBitmap wb;
                foreach (_account a in Global.mybud.accounts)
                {
                    // The chart gets month 0 when the account was last updated in an earlier month
                    // than today's, otherwise the update month; e.g. updated in March with today
                    // in May gives 0, updated in May gives 5. Only months are compared, not years.
                    if (a.type == (int)accType.cash)
                    {
                        //cash
                        acccas.Add(new acc() { ID = a.ID, nombre = a.name + " (" + (a.curr == null ? Global.CURR : a.curr) + ")", monto = formatAccountCurr(a.balanceEst, a.curr), graph = a.CashFlowChart(a.updated.Month < DateTime.Today.Month ? 0 : a.updated.Month), icon = App.getIcon(a.iconID) });
                        cashTot += (a.curr == null ? a.balanceEst : (a.balanceEst / Global.mybud.currencies[a.curr].rate));
                    }
                    else if (a.type == (int)accType.cc)
                    {
                        //credit card
                        accCreds.Add(new acc() { ID = a.ID, nombre = a.name + " (" + (a.curr == null ? Global.CURR : a.curr) + ")", monto = formatAccountCurr(a.balanceEst, a.curr), graph = a.CCchart(), icon = App.getIcon(a.iconID) });
                        ccTot += (a.curr == null ? a.balanceEst : (a.balanceEst / Global.mybud.currencies[a.curr].rate));
                    }
                    else if (a.type == (int)accType.saving)
                    {
                        //savings
                        accSavs.Add(new acc() { ID = a.ID, nombre = a.name + " (" + (a.curr == null ? Global.CURR : a.curr) + ")", monto = formatAccountCurr(a.balanceEst, a.curr), graph = a.CashFlowChart(a.updated.Month < DateTime.Today.Month ? 0 : a.updated.Month), icon = App.getIcon(a.iconID) });
                        savTot += (a.curr == null ? a.balanceEst : (a.balanceEst / Global.mybud.currencies[a.curr].rate));
                    }
                    else
                    {
                        //Debts
                        achieve = 0;
                        wb = a.goalChart(out achieve);
                        accDebts.Add(new acc()
                        {
                            ID = a.ID,
                            nombre = a.name + " (" + (a.curr == null ? Global.CURR : a.curr) + ")",
                            monto = Math.Round(achieve * 100, 2).ToString() + "%",
                            graph = wb,
                            icon = App.getIcon(a.iconID)
                        });
                    }
                }

                // A non-empty list gets a trailing row with ID -1 showing its total; an empty list
                // gets one ID -1 row with the no-accounts text, broken into lines after each
                // sentence. The row handlers ignore ID -1 rows.
                if (acccas.Count > 0)
                {
                    acccas.Add(new acc()
                    {
                        ID = -1,
                        monto = cashTot.ToString(Global.longCurr),
                        nombre = locals.AppResources.total + " " + locals.AppResources.cash + ":"
                    });
                }
                else
                {
                    acccas.Add(new acc()
                    {
                        ID = -1,
                        nombre = locals.AppResources.noacc.Replace(". ", ".\n")
                    });
                }

                if (accCreds.Count > 0)
                {
                    accCreds.Add(new acc()
                    {
                        ID = -1,
                        monto = ccTot.ToString(Global.longCurr),
                        nombre = locals.AppResources.total + " " + locals.AppResources.cards + ":"
                    });
                }
                else
                {
                    accCreds.Add(new acc()
                    {
                        ID = -1,
                        nombre = locals.AppResources.noacc.Replace(". ", ".\n")
                    });
                }

                if (accSavs.Count > 0)
                {
                    accSavs.Add(new acc()
                    {
                        ID = -1,
                        monto = savTot.ToString(Global.longCurr),
                        nombre = locals.AppResources.total + " " + locals.AppResources.savings + ":"
                    });
                }
                else
                {
                    accSavs.Add(new acc()
                    {
                        ID = -1,
                        nombre = locals.AppResources.noacc.Replace(". ", ".\n")
                    });
                }

                // Goals get no total row, only the placeholder when empty.
                if (accDebts.Count == 0)
                {
                    accDebts.Add(new acc()
                    {
                        ID = -1,
                        nombre = locals.AppResources.noacc.Replace(". ", ".\n")
                    });
                }
            }
            else
            {
                //editing
                NavigationContext.QueryString.Clear();
                // The query string was cleared first, so a later Loaded on this page instance
                // rebuilds the lists instead of reopening this account. The ID text is converted
                // inside the predicate for each account compared.
                ac = Global.mybud.accounts.FirstOrDefault(x => x.ID == Convert.ToInt32(editID));
                if (ac != null)
                {
                    showDetail(ac.type);
                }
                else
                {
                    // An ID with no matching account opens the panel for a new account instead.
                    ApplicationBarIconButton_Click(null, null);
                }
                // Reset after ApplicationBarIconButton_Click set it true, so even the new-account
                // fallback leaves the page on save or cancel.
                openedLocal = false;
            }
        }
        /// <summary>
        /// Turns the page into the edit panel: hides the app bar, sets the fields for the account
        /// type, then either fills them from ac or prepares defaults for a new account. For a new
        /// account acctype is the pivot index.
        /// </summary>
        private void showDetail(int acctype)
        {
            base.ApplicationBar.IsVisible = false;
            pnEdit.Visibility = Visibility.Visible;
            bar.Visibility = Visibility.Visible;
            btnSave.BorderBrush = new SolidColorBrush(Colors.White);
            // Hidden here and shown again only in the card case below.
            ckStatement.Visibility = Visibility.Collapsed;

            switch (acctype)
            {
                // Cards use the cutoff row for the cut-off day, defaulting to 31 until an existing
                // account's value replaces it.
                case (int)accType.cc:
                    //cc
                    rowCutoff.Visibility = Visibility.Visible;
                    name.Tag = locals.AppResources.cardname;
                    txtcutoff.Text = locals.AppResources.cutoff;
                    cutoff.Text = "31";
                    cutoff.Visibility = Visibility.Visible;
                    goal.Visibility = Visibility.Collapsed;
                    goalType.Visibility = Visibility.Collapsed;
                    ckStatement.Visibility = Visibility.Visible;
                    break;
                // Goals use the same row for the target amount in goal. goalType holds value 1 for
                // paying a debt and -1 for saving money; its items are added only the first time a
                // goal is opened. btnSave_Click multiplies the amount by that value, so the sign
                // stored in cutoff records the goal type.
                case (int)accType.goal:
                    //Debts
                    rowCutoff.Visibility = Visibility.Visible;
                    name.Tag = locals.AppResources.goal;
                    txtcutoff.Text = locals.AppResources.goalAchieve;
                    cutoff.Visibility = Visibility.Collapsed;
                    goal.Visibility = Visibility.Visible;
                    goalType.Visibility = Visibility.Visible;
                    goalType.tag = locals.AppResources.goalType;
                    goal.Text = "";
                    if (goalType.ITEMS.Count == 0)
                    {
                        goalType.addItem(locals.AppResources.paydebt, 1, "");
                        goalType.addItem(locals.AppResources.savemoney, -1, "");
                        goalType.selectedIndex = 0;
                    }
                    break;
                default:
                    name.Tag = locals.AppResources.accName;
                    rowCutoff.Visibility = Visibility.Collapsed;
                    break;
            }


            // Clears the colour that btnSave_Click or updated_dateChanged set for an unparsable
            // amount.
            balance.Foreground = new SolidColorBrush(Colors.Black);
            if (ac != null)
            {
                //Update
                pivot.Title = locals.AppResources.accDetails;
                name.Text = ac.name;
                desc.Text = ac.descrip;
                // Shown with the default ToString; btnSave_Click turns "." into Global.dot before
                // parsing it back.
                balance.Text = ac.balance.ToString();
                balanceEst.Text = locals.AppResources.balanceToday + ": " + formatAccountCurr(ac.balanceEst, ac.curr);
                updated.DATE = ac.updated;
                pinned.IsChecked = ac.pinned;
                curr.selectedItem = (ac.curr == null ? Global.CURR : ac.curr);
                if (ac.type == (int)accType.cc)
                {
                    //cc
                    if (ac.cutoff > 0)
                    {
                        // A cutoff of 0 or less keeps the default 31.
                        cutoff.Text = ac.cutoff.ToString();
                    }
                    // Only the exact value "no" unchecks the box; empty, null or any other value
                    // checks it.
                    ckStatement.IsChecked = (ac.statement != "no");
                }
                else
                {
                    if (ac.type == (int)accType.goal)
                    {
                        //Debts
                        goal.Text = Math.Abs(ac.cutoff).ToString();
                        // The sign chooses the item that btnSave_Click used: positive selects the
                        // first (value 1), zero or negative the second (value -1); e.g. cutoff
                        // -500 shows 500 with the save-money item.
                        if (ac.cutoff > 0)
                        {
                            goalType.selectedIndex = 0;
                        }
                        else
                        {
                            goalType.selectedIndex = 1;
                        }
                    }
                }
                // For goals chart() also overwrites balanceEst with the achievement percentage,
                // replacing the text set above.
                imgCash.Source = chart();

                iconID = ac.iconID;
                img.Source = App.getIcon(iconID);
                // 1-based position of the account in the list, which btnSave_Click uses as its
                // place; the third account gets sort 3.
                sort = Global.mybud.accounts.IndexOf(ac) + 1;
                lbOrd.Text = sort.ToString();
                rowCashFlow.Visibility = Visibility.Visible;

                btnDelete.Visibility = Visibility.Visible;
                // Returning here skips the new-account defaults below.
                return;
            }

            //adding
            pivot.Title = locals.AppResources.addnew + " (" + ((PivotItem)pivot.SelectedItem).Header + ")";
            // Default icon by pivot page; any other index keeps the iconID reset by
            // ApplicationBarIconButton_Click. The icon is passed to App.addIcon before
            // App.getIcon, as chooseIcon does.
            switch (pivot.SelectedIndex)
            {
                case 0: //cash
                    iconID = 72;
                    break;
                case 1: //cc
                    iconID = 67;
                    break;
                case 2: //sav
                    iconID = 9;
                    break;
                case 3: //debt
                    iconID = 59;
                    break;
            }
            App.addIcon(iconID);
            img.Source = App.getIcon(iconID);
            pinned.IsChecked = false;
            rowCashFlow.Visibility = Visibility.Collapsed;
            btnDelete.Visibility = Visibility.Collapsed;

        }
        /// <summary>
        /// Called by a picker image with the number from its Tag; records it, passes it to
        /// App.addIcon, shows it and closes the picker.
        /// </summary>
        private void chooseIcon(int ID)
        {
            iconID = ID;
            App.addIcon(iconID);
            img.Source = App.getIcon(iconID);
            pnIcons.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Opens account.xaml for a tapped account row, passing its ID through App.FLAG; ID -1 rows
        /// (totals, placeholders) do nothing. SelectedIndex is reset to -1 so the same row can be
        /// tapped again; that reset re-enters this handler, which the &gt; -1 check ignores.
        /// </summary>
        private void listCash_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = (sender as ListBox);
            if (lb.SelectedIndex > -1)
            {
                acc cuenta = lb.SelectedItem as acc;
                if (cuenta.ID > -1)
                {
                    //this is an account not the account title
                    this.ac = Global.mybud.accounts.First(x => x.ID == cuenta.ID);
                    App.FLAG = cuenta.ID;
                    NavigationService.Navigate(new Uri("/account.xaml", UriKind.Relative));
                }
                (lb).SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Validates the panel, copies it into ac (creating and adding a new account when ac is
        /// null), renumbers the order, saves, then returns to the lists or the previous page.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // A typed point becomes Global.dot so it parses under the current decimal separator;
            // with "," as Global.dot, "12.5" becomes "12,5".
            balance.Text = balance.Text.Replace(".", Global.dot);
            goal.Text = goal.Text.Replace(".", Global.dot);
            double x=0;
            // An empty name or unparsable balance stops the save; the balance is coloured only
            // when the name is present, i.e. when the amount is the cause.
            if (!double.TryParse(balance.Text, out x) || name.Text == "")
            {
                if (name.Text != "")
                {
                    //not valid amount
                    balance.Foreground = new SolidColorBrush(App.getColor(4));
                }
                return;
            }
            if (ac != null)
            {
                //update
                ac.name = name.Text;
                ac.descrip = desc.Text;
                ac.balance = Convert.ToDouble(balance.Text);
                ac.updated = updated.DATE;
                ac.iconID = iconID;
                ac.curr = curr.selectedItem;
                ac.pinned = pinned.IsChecked.Value;
                if (ac.type == (int)accType.cc)
                {
                    //cc
                    int temp;
                    // An unparsable or non-positive cut-off day is stored as 31; e.g. "" parses to
                    // 0 and becomes 31.
                    int.TryParse(cutoff.Text, out temp);
                    ac.cutoff = (temp <= 0 ? 31 : temp);
                }
                else
                {
                    if (ac.type == (int)accType.goal)
                    {
                        //Debt
                        double.TryParse(goal.Text, out x);
                        // Amount times the goalType value: 500 with pay debt stores 500, with save
                        // money -500. An unparsable amount stores 0.
                        ac.cutoff = x * goalType.selectedValue;
                    }
                }
                // "no" is stored only for a card whose box is unchecked; every other case stores
                // an empty string.
                ac.statement = (ac.type == (int)accType.cc && !ckStatement.IsChecked.Value) ? "no" : "";
                // OnNavigatedFrom checks that App.msg is empty before changing App.FLAG.
                App.msg = "";
            }
            else
            {
                ac = new _account();
                ac.name = name.Text;
                ac.descrip = desc.Text;
                ac.balance = Convert.ToDouble(balance.Text);
                ac.updated = updated.DATE;
                ac.iconID = iconID;
                ac.curr = curr.selectedItem;
                ac.pinned = pinned.IsChecked.Value;
                // The new account's type is the pivot index, so each pivot page's position must
                // equal its accType value.
                ac.type = pivot.SelectedIndex;

                if (ac.type == (int)accType.cc)
                {
                    //cc
                    int temp;
                    int.TryParse(cutoff.Text, out temp);
                    ac.cutoff = (temp <= 0 ? 31 : temp);
                }
                else
                {
                    if (ac.type == (int)accType.goal)
                    {
                        //Debt
                        double.TryParse(goal.Text, out x);
                        ac.cutoff = x * goalType.selectedValue;
                    }
                }
                ac.statement = (ac.type == (int)accType.cc && !ckStatement.IsChecked.Value) ? "no" : "";
                Global.mybud.AddAccount(ac);
            }
            //reorder
            int nn;
            // ac is taken out so the remaining accounts can be numbered around the gap at sort -
            // 1.
            Global.mybud.accounts.Remove(ac);
            for (nn = 0; nn < Global.mybud.accounts.Count; nn++)
            {
                // Sets the order of every other account from its list index. Accounts from the
                // 1-based position "sort" on shift up by one, and the edited account then gets
                // sort - 1. For example, with sort = 3 and four other accounts, indexes 0..3 get
                // orders 0,1,3,4 and the edited account gets 2.
                Global.mybud.accounts[nn].order = ((nn >= sort - 1) ? nn + 1 : nn);
            }
            Global.mybud.accounts.Add(ac);
            ac.order = sort - 1;
            // The list is ordered by the values just assigned, so the list index is the display
            // order used later by showDetail. The sorted list is what master.xml keeps.
            Global.mybud.accounts.Sort(delegate(_account t1, _account t2)
            {
                return (t1.order.CompareTo(t2.order));
            });
            Global.mybud.saveMaster = true;
            Global.mybud.save();
            // Like AddAccount's own save, it ends before the lists are read again.
            while (Global.mybud.saving) System.Threading.Thread.Sleep(100);

            // In local mode the lists are rebuilt by calling funds_Loaded directly, since no
            // navigation happens.
            if (openedLocal)
            {
                closeDetail();
                funds_Loaded(null, null);
            }
            else
            {
                NavigationService.GoBack();
            }
        }
        /// <summary>
        /// 1-based position chosen in the panel; ordUp_Click and ordDown_Click move it,
        /// ApplicationBarIconButton_Click resets it to 1 and showDetail sets it from the edited
        /// account's index.
        /// </summary>
        private int sort = 1;
        /// <summary>
        /// Undoes showDetail's panel display and restores the app bar and title; ac and the fields
        /// keep their values.
        /// </summary>
        private void closeDetail()
        {
            base.ApplicationBar.IsVisible = true;
            pnEdit.Visibility = Visibility.Collapsed;
            bar.Visibility = Visibility.Collapsed;
            pivot.Title = locals.AppResources.accounts;
        }
        /// <summary>
        /// Also called by funds_Loaded for an unknown ID. ac is cleared and the fields reset before
        /// showDetail, whose new-account branch runs only when ac is null; the currency is selected
        /// after it.
        /// </summary>
        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            ac = null;
            name.Text = "";
            desc.Text = "";
            // Default text built with the current separator, e.g. "0,00" when Global.dot is ",".
            balance.Text = "0" + Global.dot + "00";
            balanceEst.Text = "";
            sort = 1;
            lbOrd.Text = "1";
            updated.DATE = DateTime.Today;
            imgCash.Source = null;
            iconID = 0;
            img.Source = null;
            openedLocal = true;

            showDetail(pivot.SelectedIndex);
            curr.selectedItem = (Global.CURR);
        }


        /// <summary>
        /// First closes any open date picker or icon panel and keeps the page; an open currency
        /// popup also cancels the navigation. Next, a locally opened edit panel is closed.
        /// Otherwise the back navigation goes ahead.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (updated.pop.IsOpen || pnIcons.Visibility == Visibility.Visible || curr.pop.IsOpen)
            {
                e.Cancel = true;
                this.Focus();
                updated.hide();
                pnIcons.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (pnEdit.Visibility == Visibility.Visible && openedLocal)
                {
                    closeDetail();
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Shows both panel buttons again, recalculates balances and redraws the current account's
        /// chart.
        /// </summary>
        private void closeTransacDetail()
        {
            btnSave.Visibility = Visibility.Visible;
            btnDelete.Visibility = Visibility.Visible;
            Global.mybud.CalculateBalances(false);
            imgCash.Source = chart();
        }
        /// <summary>
        /// Needs ac to be set. Cash and savings (default case) get the cash-flow chart with the
        /// same month rule as funds_Loaded, cards the card chart, and goals the goal chart plus the
        /// achievement percentage written into balanceEst.
        /// </summary>
        WriteableBitmap chart()
        {
            double achieve;
            WriteableBitmap wb;
            switch (ac.type)
            {
                case (int)accType.cash:
                    //cash
                    return ac.CashFlowChart(ac.updated.Month < DateTime.Today.Month ? 0 : ac.updated.Month);
                case (int)accType.cc:
                    //card
                    return ac.CCchart();
                case (int)accType.goal:
                    //Debt goal
                    achieve = 0;
                    wb = ac.goalChart(out achieve);
                    balanceEst.Text = locals.AppResources.accomplished + ": " + Math.Round(achieve * 100, 2).ToString() + "%";
                    return wb;
                default:
                    return ac.CashFlowChart(ac.updated.Month < DateTime.Today.Month ? 0 : ac.updated.Month);
            }
        }
        /// <summary>
        /// Builds the icon picker only on its first opening: 80 images /icons/a/0.png to 79.png,
        /// each tagged with its number; later openings reuse them.
        /// </summary>
        private void img_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (icons.Children.Count == 0)
            {
                for (int i = 0; i < 80; i++)
                {
                    Image icc = new Image();
                    icc.Margin = new Thickness(12,13,0,0);
                    icc.Width = 36;
                    icc.Height = 36;
                    icc.Tag = i.ToString();
                    icc.Source = new BitmapImage(new Uri("/icons/a/" + i.ToString() + ".png", UriKind.Relative));
                    // The handler reads the number from the tapped image's Tag, not from the loop
                    // variable.
                    icc.MouseLeftButtonDown += new MouseButtonEventHandler(
                        delegate(object no, MouseButtonEventArgs ne)
                        {
                            chooseIcon(Convert.ToInt32(((Image)no).Tag));
                        });
                    icons.Children.Add(icc);
                }
            }
            pnIcons.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// initialBal keeps its last value when the text does not parse.
        /// </summary>
        private void balance_GotFocus(object sender, RoutedEventArgs e)
        {
            double x = 0;
            if (Double.TryParse(balance.Text, out x))
            {
                initialBal = x;
            }
            balance.SelectAll();
        }

        /// <summary>
        /// Only for an existing account whose parsed balance changed: the date becomes today, the
        /// balance is applied to ac in memory and the chart and estimate are redrawn. This handler
        /// itself does not save.
        /// </summary>
        private void balance_LostFocus(object sender, RoutedEventArgs e)
        {
            double x = 0;
            if (ac != null && Double.TryParse(balance.Text, out x) && initialBal != x)
            {
                updated.DATE = DateTime.Today;
                ac.updated = updated.DATE;
                ac.balance = x;
                Global.mybud.CalculateBalances(false);
                imgCash.Source = chart();
                balanceEst.Text = locals.AppResources.balanceToday + ": " + formatAccountCurr(ac.balanceEst, ac.curr);
            }
        }

        /// <summary>
        /// For an existing account with a parsable balance, applies the new date and balance to ac
        /// in memory and redraws. An unparsable balance is coloured instead; a new account with a
        /// valid balance gets nothing.
        /// </summary>
        void updated_dateChanged(object sender, EventArgs e)
        {
            double x = 0;
            if (ac != null && Double.TryParse(balance.Text, out x))
            {
                ac.updated = updated.DATE;
                ac.balance = x;
                Global.mybud.CalculateBalances(false);
                imgCash.Source = chart();
                balanceEst.Text = locals.AppResources.balanceToday + ": " + formatAccountCurr(ac.balanceEst, ac.curr);
            }
            else if (!Double.TryParse(balance.Text, out x))
            {
                balance.Foreground = new SolidColorBrush(App.getColor(4));
            }
        }

        /// <summary>
        /// FLAG is set to 1 before navigating, and OnNavigatedFrom leaves it alone when it is 1.
        /// </summary>
        private void ApplicationBarMenuItem_Click(object sender, EventArgs e)
        {
            App.FLAG = 1;
            this.NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Refuses when only one account is left. After confirmation, counts the transactions
        /// referring to the account in the current data and in each year returned by getYears(0);
        /// if there are any, a second confirmation moves them to account ID 1 before the account is
        /// removed and saved.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            int conteo;
            if (Global.mybud.accounts.Count > 1)
            {
                MessageBoxResult r = MessageBox.Show("", locals.AppResources.confirm, MessageBoxButton.OKCancel);
                if (r == MessageBoxResult.Cancel)
                {
                    return;
                }
                //current master
                conteo = Global.mybud.getTransactions(ac.ID).Count;
                List<torrofen> yearMBs = Global.mybud.getYears(0);
                foreach (torrofen mb in yearMBs)
                {
                    conteo += mb.getTransactions(ac.ID).Count;
                }
                if (conteo > 0)
                {
                    r = MessageBox.Show("\n" + locals.AppResources.assocOps, String.Format(locals.AppResources.involvTrans, conteo.ToString()), MessageBoxButton.OKCancel);
                    if (r == MessageBoxResult.Cancel)
                    {
                        GC.Collect();
                        return;
                    }
                    Global.mybud.getTransactions(ac.ID).ForEach(
                        delegate(_transac t)
                        {
                            // A transaction whose acc is not this account has its accFrom changed
                            // instead.
                            if (ac.ID == t.acc)
                            {
                                t.acc = 1;
                            }
                            else
                            {
                                t.accFrom = 1;
                            }
                        });
                    foreach (torrofen mb in yearMBs)
                    {
                        mb.getTransactions(ac.ID).ForEach(
                        delegate(_transac t)
                        {
                            if (ac.ID == t.acc)
                            {
                                t.acc = 1;
                            }
                            else
                            {
                                t.accFrom = 1;
                            }
                        });
                        // Each year's data is saved after its transactions are moved.
                        mb.save();
                    }
                    // The current year's save reads the other years' files, so their saves finish first.
                    foreach (torrofen mb in yearMBs) while (mb.saving) System.Threading.Thread.Sleep(100);
                }
                // Removal and save happen whether or not any transactions referred to the account.
                Global.mybud.accounts.Remove(ac);
                Global.mybud.saveMaster = true;
                Global.mybud.save();
                // The lists below read those files too.
                while (Global.mybud.saving) System.Threading.Thread.Sleep(100);
                GC.Collect();

                // The panel is closed and the lists rebuilt here even when the panel was opened
                // through a query-string ID.
                closeDetail();
                funds_Loaded(null, null);
            }
            else
            {
                MessageBox.Show("", locals.AppResources.atLeastOne, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// The last item is "[+]" from loadCurrs; choosing it opens rates.xaml.
        /// </summary>
        private void curr_comboClosed(object sender, EventArgs e)
        {
            if (curr.selectedIndex == curr.ITEMS.Count - 1)
            {
                //new currency
                NavigationService.Navigate(new Uri("/rates.xaml", UriKind.Relative));
            }
        }

        /// <summary>
        /// Navigates without setting App.FLAG, unlike listCash_SelectionChanged.
        /// </summary>
        private void monthReport_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/account.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Flips the sign of the parsed balance, e.g. "12.5" becomes "-12.5"; zero or unparsable
        /// text is left unchanged.
        /// </summary>
        private void invert_Click(object sender, RoutedEventArgs e)
        {
            double x = 0;
            Double.TryParse(balance.Text, out x);
            if (x != 0)
            {
                balance.Text = (-x).ToString();
            }
        }

        /// <summary>
        /// Nothing is saved here; changes that balance_LostFocus or updated_dateChanged already
        /// made to ac in memory remain.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (openedLocal)
            {
                closeDetail();
            }
            else
            {
                NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Leaving for a URI containing "Main" sets App.FLAG to -1, unless FLAG is 1 (set by the
        /// menu item) or App.msg is not empty.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            if (App.FLAG != 1 && App.msg == "" && e.Uri.ToString().Contains("Main"))
            {
                App.FLAG = -1;
            }
            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Turning to landscape on any pivot page except the fourth opens the chart page: "dots"
        /// for cards (index 1), "accountPie" for the others, with the pivot index as op. Portrait
        /// does nothing.
        /// </summary>
        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            if ((e.Orientation == PageOrientation.LandscapeLeft || e.Orientation == PageOrientation.LandscapeRight))
            {
                if (pivot.SelectedIndex != 3)
                {
                    String tt = (pivot.SelectedIndex == 1 ? "dots" : "accountPie");
                    this.NavigationService.Navigate(new Uri("/charts/chart.xaml?t=" + tt + "&acc=0&op=" + pivot.SelectedIndex, UriKind.Relative));
                }
            }
        }

        private void goal_GotFocus(object sender, RoutedEventArgs e)
        {
            goal.SelectAll();
        }

        /// <summary>
        /// Row shown in the four lists: ID -1 marks total and placeholder rows, nombre holds the
        /// name with its currency, monto the formatted amount or percentage.
        /// </summary>
        public class acc
        {
            public int ID { get; set; }
            public string nombre { get; set; }
            public string monto { get; set; }
            public WriteableBitmap graph { get; set; }
            public BitmapImage icon { get; set; }
        }

        /// <summary>
        /// Opens the edit panel on this page for the held row's account; rows with ID -1 and
        /// elements with a null DataContext are ignored.
        /// </summary>
        private void listCash_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            FrameworkElement selected = e.OriginalSource as FrameworkElement;
            acc cuenta = (acc)selected.DataContext;
            if (cuenta != null && cuenta.ID > -1)
            {
                //edit account
                this.ac = Global.mybud.accounts.FirstOrDefault(x => x.ID == cuenta.ID);
                openedLocal = true;
                showDetail(ac.type);
            }
        }

        /// <summary>
        /// sort never goes below 1.
        /// </summary>
        private void ordUp_Click(object sender, RoutedEventArgs e)
        {
            if (sort > 1)
            {
                sort--;
            }
            lbOrd.Text = sort.ToString();
        }

        /// <summary>
        /// The upper bound is the account count when editing and one more when adding, since a new
        /// account adds a position; with 5 accounts editing allows up to 5, adding up to 6.
        /// </summary>
        private void ordDown_Click(object sender, RoutedEventArgs e)
        {
            int c = sort;
            int d = Global.mybud.accounts.Count;
            int n = (ac != null) ? 0 : 1;
            if (c < d + n)
            {
                sort++;
            }
            lbOrd.Text = sort.ToString();
        }
    }
}
