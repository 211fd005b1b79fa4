/*
 * Runs a paged tutorial and, on a first run, a setup wizard that collects account balances,
 * income, recurring costs and expense budgets. A single page counter drives everything: navpage
 * moves it one step, shows the matching panel and fills its list, and the end of the range either
 * closes the page or commits the wizard. Sub-pages for accounts, groups and recurring expenses are
 * opened from the wizard. On return, the Loaded handler redraws the current step so edits made
 * there show up. The manualBudgetEdit flag decides whether a group's budget is read back from the
 * current month or rebuilt from its recurring bills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using torroFen.locals;

namespace torroFen
{
    public partial class tutorial : PhoneApplicationPage
    {

        /// <summary>
        /// True: budget lists read each group's budget from the current month. False after adding a
        /// recurring expense: the income and recurring list rebuilds the budget as the sum of that
        /// group's recurrents. Tapping into a group or the add link sets it back to true.
        /// </summary>
        bool manualBudgetEdit = true;

        public tutorial()
        {
            InitializeComponent();
            accTitle.Text = AppResources.accounts.ToUpper();
            lbAddAcc.Text = "+ " + AppResources.addnew;
            navpage(true);
            this.Loaded += tutorial_Loaded;
        }

        /// <summary>
        /// Set once the wizard starts; it changes how the out-of-range end of navpage and the
        /// Loaded handler behave.
        /// </summary>
        bool onWizard;
        /// <summary>
        /// Current step, starting at 0; the constructor's navpage(true) moves it to 1.
        /// </summary>
        int page;

        /// <summary>
        /// Loaded also fires when coming back from a sub-page. Stepping the counter back and
        /// forward redraws the same step. For example, page 9 becomes 8 and then 9 again, which
        /// reloads its list with the edited data.
        /// </summary>
        void tutorial_Loaded(object sender, RoutedEventArgs e)
        {

            if (onWizard)
            {
                page--; navpage(true);
            }
        }

        /// <summary>
        /// Moving forward is blocked on the recurring-costs step only.
        /// </summary>
        private void next_Click(object sender, RoutedEventArgs e)
        {
            if (page == 10)
            {
                // The check applies only when outgoing groups 3 or 4 exist. Their budgets must not
                // add up to zero, or the user gets the setRecur message and stays on the step.
                if (Global.mybud.groupMaster.groups.Where(s => (s.ID == 3 || s.ID == 4) && s.outc).Count() > 0)
                {
                    if (Global.mybud.groupMaster.groups.Where(s => (s.ID == 3 || s.ID == 4) && s.outc).Sum(o => o.budget) == 0)
                    {
                        MessageBox.Show(SettResources.setRecur, SettResources.recur, MessageBoxButton.OK);
                        return;
                    }
                }
            }
            navpage(true);
        }

        private void back_Click(object sender, RoutedEventArgs e)
        {
            navpage(false);
        }


        /// <summary>
        /// Steps the counter forward or back, shows the one panel for the new step and sets the
        /// button captions. Leaving the valid range ends the tutorial or wizard.
        /// </summary>
        void navpage(bool next)
        {

            p1.Visibility = Visibility.Collapsed;
            p2.Visibility = Visibility.Collapsed;
            p3.Visibility = Visibility.Collapsed;
            p4.Visibility = Visibility.Collapsed;
            p5.Visibility = Visibility.Collapsed;
            p6.Visibility = Visibility.Collapsed;
            p7.Visibility = Visibility.Collapsed;
            p8.Visibility = Visibility.Collapsed;
            p9.Visibility = Visibility.Collapsed;
            
            // The counter moves before the range test, so stepping back from 1 gives 0 and
            // stepping past the last step gives max.
            if (next) page++;else page--;

            // With the first-run wizard, steps 1 to 11 are valid and 12 commits. Otherwise only
            // steps 1 to 7 are valid, and step 8 or step 0 just goes back.
            int max = App.showTutorial ? 12 : 8;
            if (page < max && page > 0)
            {
                switch (page)
                {
                    case 1: p1.Visibility = Visibility.Visible; break;
                    case 2: p2.Visibility = Visibility.Visible; break;
                    case 3: p3.Visibility = Visibility.Visible; break;
                    case 4: p4.Visibility = Visibility.Visible; break;
                    case 5: p5.Visibility = Visibility.Visible; break;
                    // Step 6 shows the next button again, because startWizard hides it on step 7.
                    case 6: p6.Visibility = Visibility.Visible; this.next.Visibility = Visibility.Visible; break;
                    case 7: 
                        p7.Visibility = Visibility.Visible;
                        // Reaching page 7 on a first run turns on wizard mode. The first time
                        // it also zeroes budgets and account balances, which the wizard then
                        // collects.
                        if (App.showTutorial)
                            startWizard();

                        break;
                    // Step 8 lists the accounts whose balances startWizard zeroed.
                    case 8: p8.Visibility = Visibility.Visible; 
                        title.Text = SettResources.wizard;
                        loadAccounts(); 
                        accTitle.Text = AppResources.accounts.ToUpper();
                        break;
                    // Steps 9 to 11 share panel p9 and change only its list, titles and add link.
                    // Step 9 shows income groups.
                    case 9:
                        p9.Visibility = Visibility.Visible;
                        lbaddcat.Visibility = Visibility.Visible; lbaddcat.Text = AppResources.addIncome;
                        loadBudgetsRecur(false);
                        budgetsTitle.Text = AppResources.income.ToUpper();
                        budgetsDesc.Text = SettResources.setIncome;
                        break;
                    // Step 10 shows outgoing groups 3 and 4 with their recurring bills, and the
                    // add link is hidden.
                    case 10:
                        p9.Visibility = Visibility.Visible;
                        lbaddcat.Visibility = Visibility.Collapsed;
                        loadBudgetsRecur(true);
                        budgetsTitle.Text = SettResources.recur.ToUpper();
                        budgetsDesc.Text = SettResources.setRecur;
                        break;
                    // Step 11 shows the remaining outgoing groups in the plain budget list.
                    case 11:
                        p9.Visibility = Visibility.Visible;
                        lbaddcat.Visibility = Visibility.Visible;
                        loadBudgets();
                        budgetsTitle.Text = AppResources.expensesType.ToUpper();
                        budgetsDesc.Text = SettResources.setRecur2;
                        break;
                }

                // On step 1 the back button skips the tutorial. It reaches step 0, which leaves
                // the page or, on a first run, jumps to step 7.
                back.Content = page == 1 ? SettResources.skiptutorial : "< " + SettResources.back;
                if (page == 11)
                {
                    this.next.Content = SettResources.start;
                }
                else if (page == 7)
                {
                    this.next.Content = App.showTutorial ? SettResources.wizard : SettResources.start;
                }   else this.next.Content = SettResources.next + " >";

     
            }
            else
            {
                // Committing the wizard clears the tutorial flag and setting, then writes every
                // group's budget into the stored months.
                if (onWizard)
                {
                    App.showTutorial = false;
                    App.settings.setSetting("tutorial", "");
                    // One past the highest order. For example, with a highest order of 5, every
                    // group left with a zero budget gets order 6, above all existing ones.
                    int o = Global.mybud.groupMaster.groups.Max(s => s.order) + 1;
                    foreach (var g in Global.mybud.groupMaster.groups)
                    {
                        // A zero budget becomes NaN, so that group is stored with NaN rather than
                        // 0.
                        if (g.budget == 0)
                        { g.budget = double.NaN; g.order = o; }


                        if (g.outc)
                            foreach (_month m in Global.mybud.months)
                            {
                                // Outgoing groups are written into months and income groups into
                                // monthsIn.
                                m.ensureHasBudget(g.ID, g.budget == 0 ? double.NaN : g.budget);
                            }
                        else
                            foreach (_month m in Global.mybud.monthsIn)
                            {
                                m.ensureHasBudget(g.ID, g.budget == 0 ? double.NaN : g.budget);
                            }

                    }
                    // Sorting and saving come after all budgets and orders are updated, so the
                    // stored data holds the new values.
                    Global.mybud.groupMaster.sort();
                    Global.mybud.save();

                    App.msg = "";
                    App.FLAG = 0;
                    NavigationService.GoBack();
                }
                else
                {
                    // Skipping from step 1 on a first run lands on step 7, because the counter is
                    // set to 6 and then stepped forward.
                    if (App.showTutorial)
                    {
                        page = 6;
                        navpage(true);
                    }
                    else
                        NavigationService.GoBack();
                }
            }

        }

        /// <summary>
        /// The hardware back key steps back one page while past step 1. On step 1 during a first
        /// run it throws instead of letting the page go back.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (page > 1) { navpage(false); e.Cancel = true; }
            else if(App.showTutorial)
                throw new Exception("quit");
        }

        #region wizard

     
        /// <summary>
        /// Shows the wizard start button in place of next. Its reset runs only on the first call,
        /// because onWizard is then set.
        /// </summary>
        void startWizard()
        {
            finaltxt.Text = SettResources.endtutorial + "\n" + SettResources.wizardtxt;
            next.Visibility = Visibility.Collapsed;
            btnstartWizard.Visibility = Visibility.Visible;
            // Back to page 7 from the wizard keeps what the user entered: the reset below runs
            // only when the wizard first starts.
            if (onWizard) return;
            onWizard = true;

            // Zeroes the budgets that the wizard steps ask for: outgoing groups 3 and 4 and every
            // income group.
            foreach (var g in Global.mybud.groupMaster.groups.Where(o => (o.outc && (o.ID == 3 || o.ID == 4)) || !o.outc))
                 g.budget = 0;

            foreach (var a in Global.mybud.accounts)
                a.balance = 0;
           
             
        }

        #region subpage

        /// <summary>
        /// Row model for the accounts list on step 8, with the balance already formatted as
        /// currency.
        /// </summary>
        public class accItem
        {
            public System.Uri img { get; set; }
            public int ID { get; set; }
            public string name { get; set; }
            public string amount { get; set; }
        }

        /// <summary>
        /// Builds step 8's account rows from the current accounts. The icon path is built from each
        /// account's iconID.
        /// </summary>
        void loadAccounts()
        {
            List<accItem> al = new List<accItem>();
            foreach (var a in Global.mybud.accounts)
            {
                al.Add(new accItem
                {
                    ID = a.ID,
                    name = a.name,
                    amount = a.balance.ToString(Global.shortCurr),
                    img = new System.Uri("/icons/a/" + a.iconID + ".png", System.UriKind.Relative)
                });
            }
            lstAccounts.ItemsSource = al;
        }

        /// <summary>
        /// Row model for both budget lists. bills is filled only for the recurring list.
        /// </summary>
        public class bdgItem
        {
            public System.Uri img { get; set; }
            public int ID { get; set; }
            public string name { get; set; }
            public string budget { get; set; }
            public List<billItem> bills { get; set; }
        }

        /// <summary>
        /// One recurring expense shown under its group in the recurring list.
        /// </summary>
        public class billItem
        {
            public int billID = 0;
            public string billname { get; set; }
            public string billamount { get; set; }
        }

        /// <summary>
        /// outc false lists every income group; outc true lists only outgoing groups 3 and 4. Each
        /// row carries its recurrent bills.
        /// </summary>
        void loadBudgetsRecur(bool outc)
        {
            lbColumn.Text = outc ? AppResources.budgeted : AppResources.expecting;
            List<bdgItem> gl = new List<bdgItem>();
            foreach (var g in Global.mybud.groupMaster.groups.Where(o => o.outc == outc && (outc ? o.ID == 3 || o.ID == 4 : true)))
            {

                // First throws when the current month has no budget for the group. The catch then
                // leaves g.budget as it was, for example the zero set by startWizard.
                if (manualBudgetEdit)
                    try
                    {
                        g.budget = Global.mybud.currentMonth(outc).budgets.First(b => b.groupid == g.ID).budget;
                    }
                    catch
                    {

                    }
                else
                    g.budget = 0;

                List<billItem> bi = new List<billItem>();
                // When manualBudgetEdit is false, g.budget was reset to 0 just above, so it ends
                // as the sum of these bill amounts. For example, bills of 40 and 60 give a budget
                // of 100.
                foreach (var r in Global.mybud.recurrents.Where(o => o.groupID == g.ID))
                {
                    bi.Add(new billItem { billID = r.ID, billname = r.name, billamount = r.amount.ToString(Global.shortCurr) });
                    if (!manualBudgetEdit)
                        g.budget += r.amount;
                }
                gl.Add(new bdgItem
                {
                    ID = g.ID,
                    name = g.name,
                    budget = g.budget.ToString(Global.shortCurr),
                    bills = bi,
                    img = new System.Uri("/icons/a/" + g.icon + ".png", System.UriKind.Relative)
                });
            }

            // The recurring and plain lists share a panel, so only one of them is visible at a
            // time.
            lstBudgets.Visibility = Visibility.Collapsed;
            lstBudgetsRecur.Visibility = Visibility.Visible;

            lstBudgetsRecur.ItemsSource = gl;
        }

     

        /// <summary>
        /// Fills step 11 with outgoing groups other than 3 and 4, each with its current-month
        /// budget.
        /// </summary>
        void loadBudgets()
        {
            lbColumn.Text = AppResources.budgeted;
            List<bdgItem> gl = new List<bdgItem>();
            foreach (var g in Global.mybud.groupMaster.groups.Where(o => o.outc && o.ID != 3 && o.ID != 4))
            {
                // When the month has no entry for the group, the exception is swallowed and the
                // group's existing budget is kept.
                try
                {
                    g.budget = Global.mybud.currentMonth(true).budgets.First(b => b.groupid == g.ID).budget;
                }
                catch
                {
                }


                gl.Add(new bdgItem
                {
                    ID = g.ID,
                    name = g.name,
                    budget = g.budget.ToString(Global.shortCurr),
                    img = new System.Uri("/icons/a/" + g.icon + ".png", System.UriKind.Relative)
                });
            }
            lstBudgets.Visibility = Visibility.Visible;
            lstBudgetsRecur.Visibility = Visibility.Collapsed;
            lstBudgets.ItemsSource = gl;

        }

        /// <summary>
        /// Before moving to the expense page, presets it as a recurring entry: type 1, no end date
        /// and no existing recurrence id. The date and paid controls are hidden, and the recurrence
        /// button is labelled for the last day of every month.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {

            if (e.Uri.ToString().Contains("expense"))
            {
                expense ex = e.Content as expense;

                ex.type = 1;
                ex.recEnd = DateTime.MaxValue;
                ex.recurID = -1;
                ex.param = 0;
                ex.date.Visibility = Visibility.Collapsed;
                ex.paid.Visibility = Visibility.Collapsed;
                ex.btnRec.Visibility = Visibility.Visible;
                ex.btnRec.Content = AppResources.last + " " + AppResources.dayOfEvery + " " + AppResources.month;
                ex.paid.IsChecked = false;
            }
            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Bills inside a group row can't be edited here; selecting one only shows the noEdit
        /// message.
        /// </summary>
        private void lstchild_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MessageBox.Show(SettResources.noEdit);
        }

        /// <summary>
        /// Opens the selected group in the group editor and plays the leave animation. The index
        /// check ignores selection being cleared.
        /// </summary>
        private void lstBudgets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {


            ListBox ls = sender as ListBox;
            if (ls.SelectedIndex > -1)
            {
                bdgItem pp = ls.SelectedItem as bdgItem;

                leave.Begin();

                NavigationService.Navigate(new Uri("/groupedit.xaml?ID=" + pp.ID.ToString(), UriKind.Relative));

                // After a group edit, the budget is read back from the month on return instead of
                // being rebuilt from bills.
                manualBudgetEdit = true;
            }
        }
        
        /// <summary>
        /// The add link opens a new account (ID 0) on step 8. On step 9 it opens a new income group
        /// (incom=1), and otherwise a new expense group.
        /// </summary>
        private void TextBlock_Tap(object sender, GestureEventArgs e)
        {
            leave.Begin();
            if (page == 8) { NavigationService.Navigate(new Uri("/funds.xaml?ID=0", UriKind.Relative)); }
            else 
                 NavigationService.Navigate(new Uri("/groupedit.xaml" + (page==9?"?incom=1":""), UriKind.Relative));
             manualBudgetEdit = true;
        }

        /// <summary>
        /// Opens the selected account in the funds page by its ID. Its new balance shows when
        /// Loaded redraws step 8.
        /// </summary>
        private void lstAccounts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstAccounts.SelectedIndex > -1)
            {
                accItem pp = lstAccounts.SelectedItem as accItem;
                
                leave.Begin();
                NavigationService.Navigate(new Uri("/funds.xaml?ID=" + pp.ID.ToString(), UriKind.Relative));

            }
        }

        #endregion

        /// <summary>
        /// Leaves step 7 for step 8 and restores the next button that startWizard hid.
        /// </summary>
        private void btnstartWizard_Click(object sender, RoutedEventArgs e)
        {
            this.next.Visibility = Visibility.Visible;
            navpage(true);
        }   
        #endregion


        /// <summary>
        /// Opens the settings page with the same leave animation used by the other links.
        /// </summary>
        private void btnSetts_Click(object sender, RoutedEventArgs e)
        {
            leave.Begin();
            NavigationService.Navigate(new Uri("/settings.xaml", UriKind.Relative));
        }


        /// <summary>
        /// Both add-recurrent handlers open the expense page for the row's group and set
        /// manualBudgetEdit to false. On return, that group's budget is then recomputed as the sum
        /// of its recurrents.
        /// </summary>
        private void btnAddRec1_Click(object sender, RoutedEventArgs e) //add recurr from budgets
        {
            leave.Begin();
            Button b = sender as Button;
            bdgItem bx = b.DataContext as bdgItem;
            NavigationService.Navigate(new Uri("/expense.xaml?gr=" + bx.ID, UriKind.Relative));
            manualBudgetEdit = false;
        }

        /// <summary>
        /// Same as btnAddRec1_Click, but it is raised by a roundButton, so the sender is cast to
        /// that type.
        /// </summary>
        private void btnAddRec_Click(object sender, RoutedEventArgs e) //add recurr from op
        {
            leave.Begin();
            roundButton b = sender as roundButton;
            bdgItem bx = b.DataContext as bdgItem;
            NavigationService.Navigate(new Uri("/expense.xaml?gr=" + bx.ID, UriKind.Relative));
            manualBudgetEdit = false;
        }


    }
}
