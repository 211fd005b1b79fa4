/*
 * A Windows Phone page for creating, editing, paying, copying and deleting a single transaction
 * (expense, income or transfer) or a recurring series, plus prefilling a new entry from a
 * recurrence template. The constructor fills the operation picker and application bar texts and
 * builds the title autocomplete on a pool thread. The Loaded handler fills the currency and
 * account pickers, then branches on the query string: "ID" loads an existing transaction, "tpl"
 * loads a recurrence, and otherwise a blank entry is prefilled from "gr" and "ac". The fields
 * editID (null for a new record), recurID (nonzero for series operations), uiDate and uiDateCom
 * (DateTime.MinValue when unset) and fixedTC are shared across the handlers and decide what the
 * save handler does. The save handler validates, writes through Global.mybud, saves, re-sorts the
 * month on a pool thread, then recomputes budgets on the UI thread and navigates back.
 */
using System;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Input;
using System.Threading;

namespace torroFen
{
    public partial class expense : PhoneApplicationPage
    {
        /// <summary>
        /// uiDate is the due date and uiDateCom the commit (paid) date. DateTime.MinValue means
        /// "not set", and setDateControl, fileName and the save handler all test for it.
        /// </summary>
        DateTime uiDate = DateTime.MinValue, uiDateCom = DateTime.MinValue;
        /// <summary>
        /// Stays null until the work item queued in the constructor has built it; the save callback
        /// uses it to remember the title with its group and account.
        /// </summary>
        private AutoCompleteTransacs _auto;
        /// <summary>
        /// Loaded also reuses it as scratch space for the "tpl" and "edit" query values and clears
        /// it afterwards on the template path.
        /// </summary>
        public String editID = null;// CAN BE NULL!! stands for new expense
        /// <summary>
        /// When nonzero, save, delete and the recurrence page act on the series with this ID rather
        /// than on one transaction. mode, load and btntrans_Click reset it to 0.
        /// </summary>
        public int recurID = 0;
        public int type = 0;
        /// <summary>
        /// The schedule kind and its packed parameter. recurText decodes param: values above 99
        /// hold the interval in the hundreds and the day in the rest. Both are handed to the
        /// recurrence page and to addRecurrence.
        /// </summary>
        public int param = 0;
        public int goalID = 0;
        /// <summary>
        /// Exchange rate (home amount / foreign amount) of a committed foreign-currency record.
        /// While it isn't NaN, save passes this rate as a string in place of the currency name;
        /// typing a digit or clearing the amount resets it to NaN.
        /// </summary>
        double fixedTC = double.NaN;
        public DateTime recEnd;
        /// <summary>
        /// When set on a new single transaction, save copies receipts\temp.jpg to a receipt file
        /// named after the new record.
        /// </summary>
        public bool hasReceipt = false;
        /// <summary>
        /// The notes text; it is handed to the notes page and saved with the record.
        /// </summary>
        public string descrip = "";
        /// <summary>
        /// Set when navigating to the recurrence or notes page, so Loaded returns at once on coming
        /// back and the form keeps its edits instead of being rebuilt.
        /// </summary>
        bool willbeback = false;

        public expense()
        {
            InitializeComponent();
            operation.itemHeight =50;
            // The item values 0, 1 and 2 match the typeTrans indexes (expense, income, transfer)
            // that the rest of the page compares against selectedIndex.
            operation.addItem(App.pigOut, torroFen.locals.AppResources.expense, 0, "");
            operation.addItem(App.pigIn, torroFen.locals.AppResources.incomeTrans, 1, "");
            operation.addItem(App.pigTr, torroFen.locals.AppResources.transfer.ToLower(), 2, "");
            operation.selectedIndex = 0;
            operation.tag = torroFen.locals.AppResources.operation;
            SIPButton siphider = new SIPButton(this,this.ApplicationBar);
            date.A = this.ApplicationBar;
            this.operation.comboClosed += new EventHandler(operation_comboClosed);

            // Building the autocomplete source is kept off the UI thread; the ItemsSource
            // assignment goes through the Dispatcher because controls may only be touched on the
            // UI thread.
            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                _auto = new torroFen.AutoCompleteTransacs();
                this.Dispatcher.BeginInvoke(delegate { this.title.ItemsSource = _auto.AsEnumerable(); });
            });

            dot.Content = Global.dot;
            this.group.tag = torroFen.locals.AppResources.category;

            InputScope scope = new InputScope();
            InputScopeName NameValue = new InputScopeName();
            NameValue.NameValue = InputScopeNameValue.PersonalFullName;
            scope.Names.Add(NameValue);
            this.title.InputScope = scope;

            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).Text = torroFen.locals.AppResources.save;
            ((ApplicationBarIconButton)ApplicationBar.Buttons[1]).Text = torroFen.locals.AppResources.cancel;

            ((ApplicationBarMenuItem)ApplicationBar.MenuItems[0]).Text = torroFen.locals.AppResources.notes + "...";
            ((ApplicationBarMenuItem)ApplicationBar.MenuItems[1]).Text = torroFen.locals.AppResources.recurrence + "...";
            ((ApplicationBarMenuItem)ApplicationBar.MenuItems[2]).Text = torroFen.locals.AppResources.feedGoal + "...";
            ((ApplicationBarMenuItem)ApplicationBar.MenuItems[3]).Text = torroFen.locals.AppResources.copyRecord;
            ((ApplicationBarMenuItem)ApplicationBar.MenuItems[4]).Text = torroFen.locals.AppResources.deleteRecord;
            ((ApplicationBarMenuItem)ApplicationBar.MenuItems[5]).Text = torroFen.locals.AppResources.pintostart+" / "+ torroFen.locals.SettResources.email;
            date.WithReminder = true;
        }


        /// <summary>
        /// Refills the category list for the chosen operation. loadGroups also resets the selection
        /// to the first item.
        /// </summary>
        void operation_comboClosed(object sender, EventArgs e)
        {
            loadGroups(operation.selectedIndex);
        }

        private void phoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Coming back from the notes or recurrence page keeps the current form.
            if (willbeback) return;
            //load currency picker
            curr.addItem(Global.CURR, 0, "");
            // The home currency comes first, then every other currency in the budget.
            foreach (_currency c in Global.mybud.currencies.Values) curr.addItem(c.name, 0, "");

            // Goal accounts are left out. The subtitle shows the home-currency balance in
            // Global.shortCurr format, or a foreign code plus a whole number; credit cards add the
            // days left to their cutoff.
            Global.mybud.accounts.ForEach(x =>
                {
                    if (x.type != (int)accType.goal) account.addItem(App.getIcon(x.iconID), x.name + " (" + (x.curr == null ? Global.CURR : x.curr) + ")", x.ID,
                             (x.curr == null ? x.balanceEst.ToString(Global.shortCurr) : x.curr + " " + x.balanceEst.ToString("0")) + (x.type == (int)accType.cc ?
                             " | " + torroFen.locals.AppResources.cutOffshort + ": " + string.Format(torroFen.locals.AppResources.inXdays, calcCutoff(x.cutoff)) : " " + torroFen.locals.AppResources.available)); 
                });
            calc.reset();
            // TryGetValue leaves editID null when "ID" is absent, which selects one of the
            // new-entry paths below.
            NavigationContext.QueryString.TryGetValue("ID", out editID);
            if (editID != null)
            {
                _transac T= Global.mybud.getTransaction(Convert.ToInt32(editID));
                if (T != null)
                {
                    // An unpaid transaction that is due today or earlier opens in pay mode.
                    // Because mode checks "paid", load keeps it checked, so the date shows the
                    // commit date, or now when none is stored.
                    if (!T.commited && T.Date.Date <= DateTime.Today)
                    {
                        mode(true);
                        load(false, T);
                        // mode ran before load set the operation: a transfer keeps its source account shown.
                        if (operation.selectedIndex == (int)typeTrans.transfer) this.group.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Otherwise the record loads for ordinary editing. One that belongs to a
                        // recurrence then asks whether to edit it alone or the whole series.
                        load(false, T);

                        if (T.recID > 0)
                        {
                            promptEdit(T);
                        }
                    }
                }
                else
                {
                    // The record no longer exists, so the page leaves with no success message.
                    MessageBox.Show(torroFen.locals.AppResources.notFound, "Oops", MessageBoxButton.OK);
                    App.msg = null;
                    this.NavigationService.GoBack();
                }

                // A black title marks text as the user's own: group_comboClosed only overwrites
                // the title while its foreground isn't black.
                title.Foreground = new SolidColorBrush(Colors.Black);
                return;
            }

            // New entries start as paid, so the date shows the commit date.
            paid.IsChecked = true;
            date.DateColor = new SolidColorBrush(App.getColor(App.colorblue));
            // "tpl" carries the ID of a recurrence template.
            this.NavigationContext.QueryString.TryGetValue("tpl", out editID);
            if (editID != null)
            {
                recurID = Convert.ToInt32(editID);

                _recurrent T = Global.mybud.recurrents.FirstOrDefault((o) => o.ID == recurID);
                if (T == null) throw new Exception("quit");
                this.NavigationContext.QueryString.TryGetValue("edit", out editID);
                // "edit" equal to "1" edits the series itself: the save icon becomes a pin and the
                // menu is locked.
                if (editID == "1")
                {
                    // load copies T.recID into recurID, and loadRecurrent looks the recurrence up
                    // by recurID, so this keeps the series ID in place.
                    T.recID = recurID;
                    load(true, T);
                    ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IconUri = new Uri("/icons/pin.png", UriKind.Relative);
                    this.ApplicationBar.IsMenuEnabled = false;
                    // This must come after load, because loadRecurrent makes btnRec visible.
                    btnRec.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Otherwise the template only prefills a new single transaction. editID still
                    // holds the "edit" query value here, so it is cleared for save to add a new
                    // record.
                    load(false, T);
                    recurID = 0;
                    editID = null;
                    lbtitle.Text = torroFen.locals.AppResources.addnew;
                    descrip = "";
                }

                // load locks the operation picker; template-based entries may still change it.
                operation.IsEnabled = true;
                return;
            }

            // Blank new entry: amount 0 in the home currency.
            money.Text = calc.init("0");
            lbtitle.Text = torroFen.locals.AppResources.addnew;
            curr.selectedItem = Global.CURR;

            // The first non-goal account is the default. First throws InvalidOperationException if
            // every account is a goal.
            account.selectedValue = Global.mybud.accounts.First(x => x.type != (int)accType.goal).ID;
 
            string s = null;
            this.NavigationContext.QueryString.TryGetValue("gr", out s);
            // "gr" preselects a category, and its outc flag picks the list. For example, a
            // category with outc true loads the expense list (0) and selects that category;
            // without "gr" the expense list loads with its first item selected.
            loadGroups(s == null ? 0 : (Global.mybud.groupMaster.getGroupByID(Convert.ToInt32(s)).outc ? 0 : 1));
            if (s != null) this.group.selectedValue = Convert.ToDouble(s);
            else this.group.selectedIndex = 0;

            s = null;
            this.NavigationContext.QueryString.TryGetValue("ac", out s);
            if (s != null)
            {
                // "ac" preselects an account. When more than one currency exists, the currency
                // picker follows that account's currency.
                account.selectedValue = Convert.ToDouble(s);
                if (curr.ITEMS.Count > 1) curr.selectedItem = Global.mybud.accounts.First(o => o.ID == Convert.ToInt16(s)).curr;
            }

             // The default title is "To <account>" for transfers, otherwise the category name. It
             // isn't black yet, so later category changes replace it.
             title.Text = (operation.selectedIndex == (int)typeTrans.transfer) ? "To " + account.selectedItem : group.selectedItem;
        }

        /// <summary>
        /// Days until a card's cutoff day p, treating every month as 30 days. For example, on the
        /// 10th with cutoff 25 this gives 15; on the 28th with cutoff 5 it gives 30 - 28 + 5 = 7; a
        /// cutoff equal to today gives 30.
        /// </summary>
        private string calcCutoff(double p)
        {
            return p > DateTime.Today.Day ? (p - DateTime.Today.Day).ToString() : (30 - DateTime.Today.Day + p).ToString();
        }

        /// <summary>
        /// Fills the form from T. With loadRecur, the amounts and schedule come from the recurrence
        /// recurID instead of T's own fields.
        /// </summary>
        private void load(bool loadRecur, _transac T)
        {
            if (T == null) return;
            recurID = T.recID;
            lbtitle.Text = torroFen.locals.AppResources.edit;
           
            // groupID 0 marks a transfer (list 2); otherwise the category's outc flag picks
            // expense (0) or income (1). loadGroups also sets the operation picker.
            loadGroups(T.groupID == 0 ? 2 : (Global.mybud.groupMaster.getGroupByID(T.groupID).outc ? 0 : 1));
            if (loadRecur) loadRecurrent();
            else
            {
                // The amount is shown in the record's own currency: currAmt for foreign records,
                // amount otherwise.
                money.Text = calc.init(T.curr == null ? T.amount.ToString() : T.currAmt.ToString());
                // For example, amount 110 against currAmt 100 keeps the rate 1.1, so re-saving
                // doesn't reconvert at a new rate.
                if (T.curr != null && T.commited) fixedTC = T.amount / T.currAmt;
                curr.selectedItem = T.curr == null ? Global.CURR : T.curr;
                this.group.selectedValue = T.groupID;
                title.Text = T.name;
                uiDate = T.Date;
                // The commit date falls back to now when none was recorded.
                uiDateCom = T.comDate == DateTime.MinValue ? DateTime.Now : T.comDate;

                this.account.selectedValue = T.acc;

                // This only raises the checkbox: if pay mode or a new entry already checked it, it
                // stays checked.
                if (paid.IsChecked == false) paid.IsChecked = T.commited;
                setDateControl(paid.IsChecked.Value);


                // A transaction that belongs to a series disables the recurrence menu item.
                // recurID is then cleared so save edits the single record; btnseries_Click reloads
                // the series when the user chooses it.
                if (recurID > 0) ((ApplicationBarMenuItem)ApplicationBar.MenuItems[1]).IsEnabled = false;
                recurID = 0;
                goalID = T.goalID;
                descrip = T.descrip;
                date.reminderSet = T.remind;
            }

            // For transfers the group picker lists accounts, so it holds the source account.
            // Otherwise the account label depends on expense paid/unpaid versus income.
            if (operation.selectedIndex == (int)typeTrans.transfer) this.group.selectedValue = T.accFrom;
            else account.tag = operation.selectedIndex == (int)typeTrans.expense ? (paid.IsChecked.Value && recurID == 0 ? torroFen.locals.AppResources.paidwith : torroFen.locals.AppResources.tobepaid) : torroFen.locals.AppResources.paidTo;
            // An existing record can't change its operation.
            operation.IsEnabled = false;

            // The copy, delete and pin/email items are enabled only for notes that don't start
            // with "_PN".
            if (!T.descrip.StartsWith("_PN"))
            {
                ((ApplicationBarMenuItem)ApplicationBar.MenuItems[3]).IsEnabled = true;
                ((ApplicationBarMenuItem)ApplicationBar.MenuItems[4]).IsEnabled = true;
                ((ApplicationBarMenuItem)ApplicationBar.MenuItems[5]).IsEnabled = true;
            }
        }

        /// <summary>
        /// Hides the application bar until btntrans_Click or btnseries_Click answers the
        /// single-or-series question.
        /// </summary>
        private void promptEdit(_transac T)
        {
            pnAskEdit.Visibility = Visibility.Visible;
            this.ApplicationBar.IsVisible = false;
            trName.Text = T.name;
        }

        /// <summary>
        /// A paid record shows the commit date; if none is set, new entries show the due date and
        /// edits show now. An unpaid record shows the due date, colored red when past and rose
        /// otherwise, except in pay mode, where the color is left as it is.
        /// </summary>
        private void setDateControl(bool comited)
        {
            if (comited)
            {
                date.DATE = uiDateCom == DateTime.MinValue ? (editID == null ? uiDate : DateTime.Now) : uiDateCom;
                date.DateColor = new SolidColorBrush(App.getColor(App.colorblue));
            }
            else
            {
                date.DATE = uiDate;
                if (this.btnPay.Visibility == Visibility.Collapsed)
                    date.DateColor = new SolidColorBrush(App.getColor(uiDate < DateTime.Now ? App.colorred : App.colorrose));
            }
        }
       
        /// <summary>
        /// The parameter shadows the operation picker field, which is why the picker is reached
        /// through this.operation below.
        /// </summary>
        private void loadGroups(int operation)
        {
            this.group.Clear();
            
            // For transfers, the group picker lists the non-goal accounts as source accounts, and
            // the labels switch to from/to wording.
            if (operation == (int)typeTrans.transfer) { this.group.tag = torroFen.locals.AppResources.fromAcc; this.account.tag = torroFen.locals.AppResources.toAcc; paid.Content = torroFen.locals.AppResources.done; btnPay.Content = torroFen.locals.AppResources.transfer; Global.mybud.accounts.ForEach(x => { if (x.type != (int)accType.goal) this.group.addItem(App.getIcon(x.iconID), x.name + " (" + (x.curr == null ? Global.CURR : x.curr) + ")", x.ID, (x.curr == null ? x.balanceEst.ToString(Global.shortCurr) : x.curr + " " + x.balanceEst) + " " + torroFen.locals.AppResources.available); }); }
            else
            {
                string firstline = "";
                string normal = operation == (int)typeTrans.expense ? torroFen.locals.AppResources.available : torroFen.locals.AppResources.expecting;
                string warn = operation == (int)typeTrans.expense ? torroFen.locals.AppResources.overspent : torroFen.locals.AppResources.surplus;
                Global.mybud.groupMaster.groups.ForEach
                    (
                        x =>
                        {
                            // The remainder is budget - spent - notspent, with the sign flipped
                            // for income. For example, an expense budget 500, spent 320 and
                            // notspent 30 shows 150 with the normal label; an income budget 1000
                            // with 1200 received gives -200, shown as 200 with the warn label.
                            if (!x.yearly)
                                firstline = ((x.budget - x.spent - x.notspent) * (operation == (int)typeTrans.expense ? 1 : -1)).ToString(Global.shortCurr) + " " + ((x.budget - x.spent - x.notspent) < 0 ? warn : normal);
                    
                                // Only categories whose outc flag matches expense (true) or income
                                // (false) are listed.
                                if(x.outc == (operation == (int)typeTrans.expense)) this.group.addItem(App.getIcon(x.icon), x.name, x.ID,firstline);
                        }
                    );
                
                paid.Content = operation == (int)typeTrans.expense ? torroFen.locals.AppResources.paid : torroFen.locals.AppResources.received;
                this.account.tag = operation == (int)typeTrans.expense ? (paid.IsChecked.Value && recurID == 0 ? torroFen.locals.AppResources.paidwith : torroFen.locals.AppResources.tobepaid) : torroFen.locals.AppResources.paidTo;
                btnPay.Content = operation == (int)typeTrans.expense ? torroFen.locals.AppResources.pay : torroFen.locals.AppResources.receive;
            }
            this.group.selectedIndex = 0;

            // Keeps the picker in step when load or Loaded choose the list from a record.
            this.operation.selectedIndex = operation;
        }

        /// <summary>
        /// Cancel: with App.msg null, OnNavigatedFrom sets App.FLAG to -1.
        /// </summary>
        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            App.msg = null;

            if (NavigationService.CanGoBack) NavigationService.GoBack();
            else throw new Exception("quit");
        }
                
        /// <summary>
        /// Pay mode hides the title, the notes label and (for non-transfers) the category, shows
        /// the pay and edit buttons, checks "paid" and disables save and the menu.
        /// </summary>
        void mode(bool paymode)
        {
            title.Visibility = paymode ? Visibility.Collapsed : Visibility.Visible;
            this.group.Visibility = (paymode && operation.selectedIndex < (int)typeTrans.transfer) ? Visibility.Collapsed : Visibility.Visible;
            btnPay.Visibility = paymode ? Visibility.Visible : Visibility.Collapsed;
            btnEdit.Visibility = paymode ? Visibility.Visible : Visibility.Collapsed;
            // Pay mode always acts on the single transaction, never on its series.
            if (paymode) recurID = 0;
            ApplicationBar.IsMenuEnabled = ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = !paymode;
            paid.IsChecked = paymode;
            lbdesc.Visibility = paymode ? Visibility.Collapsed : Visibility.Visible;
            // Leaving pay mode unchecks "paid", so the date control switches to the due date.
            if (!paymode) setDateControl(paymode);
        }

        private void ApplicationBarIconButton_Click_1(object sender, EventArgs e)
        {
            // More than 15 days past Global.firstDay without a license sends the user to the
            // settings page instead of saving.
            if ((DateTime.Today - Global.firstDay).TotalDays > 15 && !lic.hasLicense())
            {
                MessageBox.Show(torroFen.locals.AppResources.trialmsg2, ":(", MessageBoxButton.OK);
                this.NavigationService.Navigate(new Uri("/settings.xaml?page=2", UriKind.Relative));
                return;
            }

            double amt = 0;
            double.TryParse(money.Text, out amt);
            // This reads as (note doesn't start with "_PN" and amount is 0) or amount >
            // int.MaxValue. Unparsable text leaves amt at 0, so "abc" is rejected and the amount
            // turns color 4.
            if (!descrip.StartsWith("_PN") && amt == 0 || amt > int.MaxValue) { money.Foreground = new SolidColorBrush(App.getColor(4)); return; }
            // Both pickers list the same non-goal accounts in the same order, so equal indexes
            // mean a transfer to itself.
            if (operation.selectedIndex == (int)typeTrans.transfer && account.selectedIndex == this.group.selectedIndex) { MessageBox.Show("", torroFen.locals.AppResources.destination, MessageBoxButton.OK); return; }

            // Paid records get a commit date (now if none); unpaid ones have it cleared.
            if (paid.IsChecked.Value) { if (DateTime.MinValue == uiDateCom) uiDateCom = DateTime.Now; }
            else uiDateCom = DateTime.MinValue;

            // A missing due date takes the commit date when paid, or now otherwise.
            if (DateTime.MinValue == uiDate) uiDate = paid.IsChecked.Value ? uiDateCom : DateTime.Now;
           
            // A single record dated outside the loaded year first moves the budget to that month.
            // If the year still differs afterwards, nothing is saved.
            if (recurID == 0 && uiDate.Year != Global.mybud.YEAR)
            {
                Global.moveMonth(uiDate.Month, uiDate.Year);
               if(uiDate.Year != Global.mybud.YEAR) return;
            }

            entered.Begin();
            int group = (int)this.group.selectedValue;
            
            int accFrom = 0;
            // Transfers are stored with group 0 and the source account taken from the group
            // picker, matching load's groupID == 0 test.
            if (operation.selectedIndex == (int)typeTrans.transfer) { group = 0; accFrom = (int)this.group.selectedValue; }
            _transac T = null;
            if (editID == null)
            {
                if (recurID == 0)
                {
                    T = Global.mybud.AddExpense(group, uiDate, title.Text, descrip, amt, paid.IsChecked.Value, curr.selectedItem, (int)account.selectedValue, accFrom, uiDateCom, operation.selectedIndex == (int)typeTrans.expense, goalID,date.reminderSet);
                    // The temporary receipt is decoded and re-encoded at quality 100 under a name
                    // built from the new record's title, date and ID, then queued for sync.
                    if (hasReceipt)
                    {
                        IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                        if (isf.FileExists("receipts\\temp.jpg"))
                        {
                            IsolatedStorageFileStream IsolatedFileStream = isf.OpenFile("receipts\\temp.jpg", System.IO.FileMode.Open, System.IO.FileAccess.Read);
                            WriteableBitmap wb = PictureDecoder.DecodeJpeg(IsolatedFileStream);
                            IsolatedFileStream.Close();

                            string filename = "receipts\\" + fileName(T.name, T.ID.ToString());
                            IsolatedFileStream = isf.CreateFile(filename);
                            wb.SaveJpeg(IsolatedFileStream, wb.PixelWidth, wb.PixelHeight, 0, 100);
                            IsolatedFileStream.Close();
                            App.queueSync(filename, false);
                        }
                        isf.Dispose();
                    }
                }
                else
                {
                    // A new series starts on the picker's date and uses the schedule from the
                    // recurrence page.
                    Global.mybud.addRecurrence(date.DATE, recEnd, type, param, group, title.Text, descrip, amt, false, curr.selectedItem, (int)account.selectedValue, accFrom, 0, goalID,date.reminderSet);
                    // Receipts are not attached to series, so the user is told.
                    if (hasReceipt) MessageBox.Show(torroFen.locals.AppResources.noreceiptrec, torroFen.locals.AppResources.notes, MessageBoxButton.OK);
                }

                App.msg = torroFen.locals.AppResources.transAdded;
            }
            else
            {
                if (recurID == 0)
                {
                    // While fixedTC is set, its rate text goes in place of the currency name.
                    T = Global.mybud.EditExpense(Convert.ToInt32(editID), uiDate, title.Text, descrip, amt, paid.IsChecked.Value, (double.IsNaN(fixedTC) ? curr.selectedItem : fixedTC.ToString()), (int)account.selectedValue, group, accFrom, uiDateCom, goalID, date.reminderSet);
                    App.msg = torroFen.locals.AppResources.transEdited;
                }
                else
                {
                    // A series edit asks about the timeline; Cancel passes byfar as true. Notes
                    // starting with "_PN" skip the question.
                    bool byfar = !descrip.StartsWith("_PN") && MessageBox.Show(torroFen.locals.AppResources.timeline, torroFen.locals.AppResources.timeliteT, MessageBoxButton.OKCancel) == MessageBoxResult.Cancel;

                    Global.mybud.editRecurrence(recurID, title.Text, (int)account.selectedValue, accFrom, group, amt, double.IsNaN(fixedTC) ? curr.selectedItem : fixedTC.ToString(), descrip, byfar, goalID,date.reminderSet);
                }
            }
            // Data is saved before the background sort and the budget recalculation.
            Global.mybud.save();
            // The month's transactions are sorted newest first on a pool thread; the UI work
            // follows through the Dispatcher.
            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                Global.mybud.currentMonth(true).transac.Sort(new Comparison<_transac>((t1, t2) => t2.Date.CompareTo(t1.Date)));
                App.settings.setSetting("lasttrans", DateTime.Today.ToString(System.Globalization.CultureInfo.InvariantCulture));
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Transfers skip the budget and trend recalculation.
                    if (operation.selectedIndex < (int)typeTrans.transfer)
                    {
                        Global.mybud.calcMontlyBudgets();
                        Global.mybud.calcTrends(DateTime.Today);
                    }
                  // Remembers the title with its group and account for later autocomplete picks.
                  _auto.setSetting(title.Text, group, (int)account.selectedValue);
                // With no page to return to, it waits in 300 ms steps while Global.mybud.saving is
                // true before throwing.
                if (this.NavigationService.CanGoBack) { this.NavigationService.GoBack(); return; }

                while (Global.mybud.saving) Thread.Sleep(300);
                throw new Exception("quit");
            }));
            });
        }

        /// <summary>
        /// Sends the button's digit to calc and shows the text it returns; the font shrinks beyond
        /// 7 characters. Typing clears fixedTC, so save then passes the currency name instead of
        /// the stored rate.
        /// </summary>
        private void b1_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            money.Text = calc.input(Convert.ToInt32(b.Content));
            if (money.Text.Length > 7) money.FontSize = 38;
            fixedTC = double.NaN;
        }

        private void bdiv_Click(object sender, RoutedEventArgs e)
        {
            // calc holds the expression; each operator key shows whatever text calc returns.
            money.Text = calc.in_OP("/");
        }

        private void btimes_Click(object sender, RoutedEventArgs e)
        {
            money.Text = calc.in_OP("*");
        }

        private void bmin_Click(object sender, RoutedEventArgs e)
        {
            money.Text = calc.in_OP("-");
        }

        private void bplus_Click(object sender, RoutedEventArgs e)
        {
            money.Text = calc.in_OP("+");
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            money.Text = calc.in_OP("=");
        }

        private void dot_Click(object sender, RoutedEventArgs e)
        {
            // -1 is the value the dot key passes to calc.input.
            money.Text = calc.input(-1);
        }

        private void ApplicationBarMenuItem_Click(object sender, EventArgs e)
        {
            // OnNavigatedFrom hands the recurrence page the schedule, dates and IDs.
            this.NavigationService.Navigate(new Uri("/recurrent.xaml", UriKind.Relative));
        }

        private void btnPay_Click(object sender, RoutedEventArgs e)
        {
            // Pay mode has already checked "paid", so saving here commits the transaction.
            ApplicationBarIconButton_Click_1(sender, e);
        }

        /// <summary>
        /// Leaves pay mode for full editing. A transaction in a series restores recurID and asks
        /// single-or-series.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            mode(false);
            _transac T = Global.mybud.getTransaction(Convert.ToInt32(editID));
            if (T != null)
            {
                recurID = T.recID;
                if (recurID > 0) promptEdit(T);
            }
         }

        /// <summary>
        /// Single throws if no recurrence, or more than one, has this ID.
        /// </summary>
        private void loadRecurrent()
        {
            _recurrent T = Global.mybud.recurrents.Single(x => x.ID == recurID);
            money.Text = T.curr == null ? T.amount.ToString() : T.currAmt.ToString();
            // calc starts from the same text so further keys extend the loaded amount.
            calc.init(money.Text);
            if (T.curr != null && T.commited) fixedTC = T.amount / T.currAmt;

            curr.selectedItem = T.curr == null ? Global.CURR : T.curr;
            this.group.selectedValue = T.groupID;
            this.type = T.type;
            param = T.param;
            this.recEnd = T.end;
            title.Text = T.name;
            uiDate = T.Date;
            this.account.selectedValue = T.acc;

            // The schedule button replaces the date and "paid" controls for a series.
            date.Visibility=paid.Visibility= Visibility.Collapsed;
            goalID = T.goalID;
            descrip = T.descrip;
            date.reminderSet = T.remind;
            this.btnRec.Visibility = Visibility.Visible;
            this.btnRec.Content = recurText(type, param);
        }

        /// <summary>
        /// Decodes param as interval * 100 + day. Monthly 215 gives "15° ... every 2 months";
        /// weekly 3 gives interval 1, day 3.
        /// </summary>
        private string recurText(int type, int param)
        {
            string recur = "";
            int months = param > 99 ? param / 100 : 1;
            int day = (param > 99 ? param % 100 : (param));
            if (type == (int)repeatType.monthly || type == (int)repeatType.last)
                recur = (type == (int)repeatType.last ? torroFen.locals.AppResources.last : day.ToString() + "°") +
                    " " + torroFen.locals.AppResources.dayOfEvery + " " + months + " " + (months == 1 ? torroFen.locals.AppResources.month : torroFen.locals.AppResources.months);
            else
            {
                // Today minus its DayOfWeek is this week's Sunday (DayOfWeek.Sunday is 0); adding
                // day gives the weekday, named in the current culture. For example, day 3 gives
                // Wednesday.
                string d = (DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek + day)).ToString("dddd");
                recur = d + " " + torroFen.locals.AppResources.ofEvery + " " + months + " " + (months == 1 ? torroFen.locals.AppResources.week : torroFen.locals.AppResources.weeks);
            }

            return recur;
        }

        /// <summary>
        /// Clears the amount and drops any kept exchange rate.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            calc.reset();
            money.Text = calc.init("0");
            fixedTC = double.NaN;
        }

        /// <summary>
        /// Series go to removeRecurrence. Otherwise the transaction and its receipt are deleted and
        /// the page goes back; the budget recalculation below runs after the GoBack call.
        /// </summary>
        private void ApplicationBarMenuItem_Click_1(object sender, EventArgs e)
        {
            if (recurID != 0) removeRecurrence();
            else
            {
                Global.mybud.deleteExpense(Convert.ToInt32(editID));
                App.msg = torroFen.locals.AppResources.transDeleted;

                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                // The receipt is found by "(ID)" in its name, as the notes page finds it, and its
                // deletion is queued for sync.
                if (isf.DirectoryExists("receipts"))
                    foreach (string path in isf.GetFileNames("receipts\\*.*"))
                        if (path.Contains("(" + editID + ")"))
                        {
                            isf.DeleteFile("receipts\\" + path);
                            App.queueSync("receipts\\" + path, true);
                            break;
                        }
                isf.Dispose();
                if (this.NavigationService.CanGoBack) this.NavigationService.GoBack();
                else throw new Exception("quit");
            }
            if (operation.selectedIndex < (int)typeTrans.transfer)
            {
                Global.mybud.calcMontlyBudgets();
                Global.mybud.calcTrends(DateTime.Today);
            }
        }

        /// <summary>
        /// After confirming, a series that already has committed records asks again; Cancel there
        /// sets delcomm to true for cleanRecurrences.
        /// </summary>
        private void removeRecurrence()
        {
            if (MessageBox.Show("", torroFen.locals.AppResources.confRemRecc, MessageBoxButton.OKCancel) != MessageBoxResult.OK) return;

            bool delcomm = !Global.mybud.RecurrenceIsVirgin(recurID) && (MessageBox.Show(torroFen.locals.AppResources.keepCommited, torroFen.locals.AppResources.hasCommited, MessageBoxButton.OKCancel) == MessageBoxResult.Cancel);
            Global.mybud.cleanRecurrences(recurID, delcomm);

            // Clears the IDs and re-enables save before saving with saveMaster set.
            recurID = 0;
            editID = null;
            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = true;
            Global.mybud.saveMaster = true;
            Global.mybud.save();
            App.msg = torroFen.locals.AppResources.transDeleted;
            NavigationService.GoBack();
        }

        /// <summary>
        /// Dims the date fields for the flick animation; they are restored when it completes.
        /// </summary>
        private void paid_Click(object sender, RoutedEventArgs e)
        {
            date.day.Opacity = 0.1;
            date.month.Opacity = 0.1;
            date.year.Opacity = 0.1;

            // Checking "paid" fills a missing commit date with now; unchecking fills a missing due
            // date with now.
            if (paid.IsChecked == true) { if (uiDateCom == DateTime.MinValue) uiDateCom = DateTime.Now; }
            else if (uiDate == DateTime.MinValue) uiDate = DateTime.Now;

            setDateControl(paid.IsChecked.Value);

            if (operation.selectedIndex == (int)typeTrans.expense)
                account.tag = paid.IsChecked.Value ? torroFen.locals.AppResources.paidwith : torroFen.locals.AppResources.tobepaid;

            // AutoReverse is false only before the first click, so the completion handler is
            // attached once.
            if (!date_Flick.AutoReverse)
                date_Flick.Completed += (no, ne) =>
                {
                    date.day.Opacity = 1;
                    date.month.Opacity = 1;
                    date.year.Opacity = 1;
                };

            // A reminder is offered only while the record is unpaid.
            date.WithReminder = !paid.IsChecked.Value;
            date_Flick.AutoReverse = true;
            date_Flick.Begin();
        }

        /// <summary>
        /// A new entry with no commit date that gets a future date is unchecked as unpaid. The date
        /// then goes to the commit date (and to an empty due date) when paid, otherwise to the due
        /// date.
        /// </summary>
        public void date_dateChanged(object sender, EventArgs e)
        {
            if (uiDateCom == DateTime.MinValue && editID == null && date.DATE > DateTime.Today) paid.IsChecked = false;

            if (paid.IsChecked == true) { uiDateCom = date.DATE; if (uiDate == DateTime.MinValue) uiDate = uiDateCom; }
            else uiDate = date.DATE;

            setDateControl(paid.IsChecked.Value);
        }

        /// <summary>
        /// An autocomplete entry carries the group and account it was last saved with.
        /// </summary>
        private void title_PickListPicked(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            entry s = (entry)title.SelectedItem;
            if (s != null)
            {
                this.group.selectedValue = s.grp;
                this.account.selectedValue = s.acc;

                // The focus change is posted through the Dispatcher from a new thread, so it runs
                // after the current selection handling.
                ThreadStart start = delegate
                {
                    Dispatcher.BeginInvoke(delegate { this.Focus(); });
                };

                new Thread(start).Start();
            }
        }

        /// <summary>
        /// Needs at least one goal account. The panel named "pngoal" is built on the first call and
        /// only shown again afterwards.
        /// </summary>
        void goalPanel()
        {
            if (Global.mybud.accounts.Count(x => x.type == (int)accType.goal) == 0)
            {
                MessageBox.Show(torroFen.locals.AppResources.noGoals);
                return;
            }

            if (LayoutRoot.FindName("pngoal") == null)
            {
                StackPanel sk = new StackPanel();
                Button cross = new Button();
                cross.Content = "-";
                cross.FontSize = 60;
                cross.BorderThickness = new Thickness(0);
                cross.Margin = new Thickness(-12,-30,0,-30);
                cross.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                cross.Foreground = new SolidColorBrush(Colors.Black);
                cross.Click += (no, ne) => (LayoutRoot.FindName("pngoal") as Border).Visibility = Visibility.Collapsed;
                sk.Children.Add(cross);
                sk.Children.Add(new TextBlock() { Text = torroFen.locals.AppResources.pickGoal, Foreground= new SolidColorBrush(Colors.Black), Margin = new Thickness(10) });

                ComboBox cbo = new ComboBox() { tag = "goal", Width = 380 };
                // Closing the list stores the choice in goalID (0 is "(none)") and hides the
                // panel.
                cbo.comboClosed += (no, ne) => { goalID = (int)cbo.selectedValue; (LayoutRoot.FindName("pngoal") as Border).Visibility = Visibility.Collapsed; };
                cbo.addItem("(" + torroFen.locals.AppResources.none + ")", 0, "");
                foreach (_account acc in Global.mybud.accounts.Where(x => x.type == (int)accType.goal)) cbo.addItem(App.getIcon(acc.iconID), acc.name, acc.ID, "");
                cbo.selectedValue = goalID;
                sk.Children.Add(cbo);

                Border b = new Border();
                b.CornerRadius = new CornerRadius(20);
                b.Name = "pngoal";
                b.BorderThickness = new Thickness(1);
                b.BorderBrush = new SolidColorBrush(Colors.Gray);
                b.Background = new SolidColorBrush(Colors.White);
                b.Width = 400;
                b.Height = 400;
                b.Margin = new Thickness(0, 290, 0, 0);
                b.Child = sk;
                LayoutRoot.Children.Add(b);
            }
            else
                (LayoutRoot.FindName("pngoal") as Border).Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Back closes the goal panel, an open picker or the date popup first, each time cancelling
        /// the navigation.
        /// </summary>
        private void phoneApplicationPage_BackKeyPress(object sender, CancelEventArgs e)
        {
            Border b;
            if (((b = LayoutRoot.FindName("pngoal") as Border) != null) && (b.Visibility == Visibility.Visible))
            {
                b.Visibility = Visibility.Collapsed;
                e.Cancel = true;
                return;
            }

            if (curr.pop.IsOpen || group.pop.IsOpen || operation.pop.IsOpen || account.pop.IsOpen) { e.Cancel = true; this.Focus(); return; }
            if (date.pop.IsOpen) { date.hide(); e.Cancel = true; return; }

            // App.FLAG equal to 1 sends Back to the main page instead, resetting the flag.
            if (App.FLAG == 1)
            {
                e.Cancel = true;
                App.FLAG = 0;
                this.NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                return;
            }

            App.msg = null;
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Leaving without a success message sets App.FLAG to -1.
            if (App.msg == null) App.FLAG = -1;

            base.OnNavigatedFrom(e);
            if (e.Uri.ToString().Contains("recurrent"))
            {
                // The recurrence page receives the IDs, the schedule, the start date and the
                // reminder; willbeback keeps this form intact for the return.
                recurrent r = (recurrent)e.Content;
                r.recurID = recurID;
                r.editID = editID;
                r.recEnd.DATE = recEnd;
                r.recStart.DATE = date.DATE;
                r.type = type;
                r.param = param;
                r.reminderSet = date.reminderSet;
                willbeback = true;
            }
            else if (e.Uri.ToString().Contains("notes"))
            {
                notes n = (notes)e.Content;
                if (descrip != null) n.note.Text = descrip;
                // Series get no notes ID; a new entry with a receipt uses "temp", otherwise editID
                // (null for a new entry). Attachments are allowed only for single transactions.
                if (this.recurID == 0) n.ID = (hasReceipt && editID == null) ? "temp" : editID;
                n.canAttch = this.recurID == 0;
                n.filename = fileName(this.title.Text, editID);
                n.lbtitle.Text = torroFen.locals.AppResources.notes + ": " + (this.title.Text.Length > 0 ? this.title.Text : "(unnamed)");
                willbeback = true;
            }
        }

        /// <summary>
        /// A null ID yields empty parentheses, " ().jpg".
        /// </summary>
        string fileName(string name, string ID)
        {
            // The file name is the commit date (or the due date if unpaid), then the title with ?
            // \ / " : * < > | removed, then the ID, e.g. "2024-3-7 Lunch (42).jpg".
            DateTime dt = uiDateCom == DateTime.MinValue ? uiDate : uiDateCom;
            return dt.Year + "-" + dt.Month + "-" + dt.Day + " " + name.Replace("?", "").Replace("\\", "").Replace("/", "")
                .Replace("\"", "").Replace(":", "").Replace("*", "").Replace("<", "").Replace(">", "").Replace("|", "") + " (" + ID + ").jpg";
        }

        private void ApplicationBarMenuItem_Click_2(object sender, EventArgs e)
        {
            goalPanel();
        }

        /// <summary>
        /// Clearing editID makes the next save add a new transaction with the current fields. Copy,
        /// delete and pin stay disabled until it exists.
        /// </summary>
        private void copy_Click(object sender, EventArgs e)
        {
            editID = null;
            title.Text += " (" + torroFen.locals.AppResources.copy + ")";
            ((ApplicationBarMenuItem)ApplicationBar.MenuItems[1]).IsEnabled = true;
            ((ApplicationBarMenuItem)ApplicationBar.MenuItems[3]).IsEnabled = false;
            ((ApplicationBarMenuItem)ApplicationBar.MenuItems[4]).IsEnabled = false;
            ((ApplicationBarMenuItem)ApplicationBar.MenuItems[5]).IsEnabled = false;
        }

        /// <summary>
        /// The dates use the custom "MM/dd/yyyy" format, whose "/" is the current culture's date
        /// separator; unset dates are sent as DateTime.MinValue.
        /// </summary>
        private void sndsms_Click(object sender, EventArgs e)
        {
            // The texts are encoded, so an "&", "=" or "#" in the title or a name stays in its own
            // parameter.
            string nav = "";
            nav += "ID="+editID+"&";
            nav += "paid=" + paid.IsChecked.Value + "&";
            nav += "uiDate=" + uiDate.ToString("MM/dd/yyyy") + "&";
            nav += "uiDateCom=" + uiDateCom.ToString("MM/dd/yyyy") + "&";
            nav += "operation=" + operation.selectedIndex+"&";
            nav += "title=" + Uri.EscapeDataString(title.Text) + "&";
            nav += "money=" + Uri.EscapeDataString(money.Text) + "&";
            nav += "groupAction=" + Uri.EscapeDataString(this.group.tag) + "&";
            nav += "group=" + Uri.EscapeDataString(this.group.selectedItem) + "&";
            nav += "accAction=" + Uri.EscapeDataString(account.tag) + "&";
            nav += "acc=" + Uri.EscapeDataString(account.selectedItem);
            this.NavigationService.Navigate(new Uri("/sendout.xaml?" + nav, UriKind.Relative));
        }

        /// <summary>
        /// Edit only this transaction: the series ID is dropped.
        /// </summary>
        private void btntrans_Click(object sender, RoutedEventArgs e)
        {
            recurID = 0;
            this.ApplicationBar.IsVisible = true;
            pnAskEdit.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Reloads as the series: load takes recurID from the transaction's recID and loadRecurrent
        /// fills the form from it.
        /// </summary>
        private void btnseries_Click(object sender, RoutedEventArgs e)
        {
            load(true, Global.mybud.getTransaction(Convert.ToInt32(editID)));
            this.ApplicationBar.IsVisible = true;
            pnAskEdit.Visibility = Visibility.Collapsed;
            ((ApplicationBarMenuItem)ApplicationBar.MenuItems[1]).IsEnabled = true;
        }

        private void notes_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/notes.xaml", UriKind.Relative));
        }

        /// <summary>
        /// From now on the title counts as the user's own text.
        /// </summary>
        private void title_GotFocus(object sender, RoutedEventArgs e)
        {
            title.Foreground = new SolidColorBrush(Colors.Black);
        }

        private void btnRec_Click(object sender, RoutedEventArgs e)
        {
            ApplicationBarMenuItem_Click(null, null);
        }

        private void group_comboClosed(object sender, EventArgs e)
        {
            // The title follows the category name until the user has focused it.
            if (((SolidColorBrush)title.Foreground).Color != Colors.Black) title.Text = group.selectedItem;
        }
    }
}
