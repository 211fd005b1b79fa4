/*
 * Lists transactions of one kind (expense, income or transfer) between two picked dates,
 * optionally filtered by name, and totals them split into pending and committed amounts.
 * `fillData` is the single place that rebuilds the list. Page load, date changes, closing the
 * operation combo and search edits all call it. It stores its result in `data`, which the CSV
 * export later reads, so an export covers exactly what is on screen. The export writes a file to
 * isolated storage, reads it back and uploads it to Dropbox. It may temporarily load another
 * budget year and then reloads the current month.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using torroFen.locals;

namespace torroFen
{
    public partial class log : PhoneApplicationPage
    {
        /// <summary>
        /// Last result of `fillData`, already narrowed by `filter`; `mnexport_Click` joins over it.
        /// </summary>
        List<_transac> data;
        /// <summary>
        /// Lower-case search text; empty means no name filtering.
        /// </summary>
        string filter = "";
        /// <summary>
        /// Set when leaving the page so that the next `Loaded` skips the reload, unless `App.msg`
        /// is non-null.
        /// </summary>
        bool beBack = false;

        // Constructor
        public log()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(log_Loaded);
            operation.itemHeight = 50;
            // Items are added with values 0, 1 and 2; `fillData` reads 0 as expenses, 1 as income
            // and 2 as transfers.
            operation.addItem(App.pigOut, AppResources.expense, 0, "");
            operation.addItem(App.pigIn, AppResources.incomeTrans, 1, "");
            operation.addItem(App.pigTr, AppResources.transfer.ToLower(), 2, "");
            operation.selectedIndex = 0;
            operation.tag = AppResources.operation;
            title.Text = AppResources.transactions.ToUpper();
            from.A = ApplicationBar;
            to.A = ApplicationBar;
            ((ApplicationBarMenuItem)ApplicationBar.MenuItems[0]).Text = SettResources.export;
        }

        void log_Loaded(object sender, RoutedEventArgs e)
        {
            if (beBack && App.msg == null)
                return;

            beBack = false;

            String id;
            // The optional `f` parameter picks a preset range. Case "3" sets `from` to seven days
            // before today (the 3rd when today is the 10th) and leaves the `to` picker unchanged.
            // Case "1" fills today without touching either picker.
            if (NavigationContext.QueryString.TryGetValue("f", out id))
            {
                switch (id)
                {
                    case "1": //today
                        fillData(DateTime.Today, DateTime.Today);
                        break;
                    case "2": //yesterday
                        from.DATE = to.DATE = DateTime.Today.AddDays(-1);
                        fillData(DateTime.Today.AddDays(-1), DateTime.Today.AddDays(-1));
                        break;
                    case "3": //last 7 days
                        from.DATE = DateTime.Today.AddDays(-7);
                        fillData(DateTime.Today.AddDays(-7), DateTime.Today);
                        break;
                    default:
                        fillData(from.DATE, to.DATE);
                        break;
                }
            }
            else
                fillData(from.DATE, to.DATE);

            // Clearing the query string applies the preset only once; later loads use the picker
            // dates.
            NavigationContext.QueryString.Clear();
        }

        private void listEstimate_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (listTrans.SelectedIndex <= -1)
                return;

            row r = (row)listTrans.SelectedItem;

            // Rows with an ID of zero or less are not opened for editing.
            if (r.ID <= 0)
                return;

            NavigationService.Navigate(new Uri("/expense.xaml?ID=" + r.ID, UriKind.Relative));
            // The selection is reset later on the UI thread, after this handler returns, so that
            // the same row can be tapped again.
            System.Threading.ThreadPool.QueueUserWorkItem((object x) =>
            {
                Dispatcher.BeginInvoke(() =>
                {
                    listTrans.SelectedIndex = -1;
                });
            });
        }

        private void fillData(DateTime from, DateTime to)
        {
            // Both date colours are reset first, so an error mark from an earlier call disappears
            // once the range is valid.
            this.from.DateColor = this.to.DateColor = new SolidColorBrush(App.getColor(1));
            // When `from` is after `to`, only `from` is marked and the list and totals keep their
            // previous contents.
            if (from > to)
            {
                this.from.DateColor = new SolidColorBrush(App.getColor(4));
                return;
            }
                

            // With budget year Y, the range must lie between 1 December of Y-1 and 1 January of
            // Y+1.
            if (!(from >= new DateTime(Global.mybud.YEAR - 1, 12, 1) && to <= new DateTime(Global.mybud.YEAR + 1, 1, 1)))
            {
                MessageBox.Show(AppResources.changeYear, AppResources.transactions, MessageBoxButton.OK);
                return;
            }

            ObservableCollection<row> rows = new ObservableCollection<row>();
            int op = (int)operation.selectedValue;
            // Transfers come from their own query; for the other two kinds, `getLog` gets true for
            // expenses (op 0) and false for income.
            data = op == 2 ? Global.mybud.getLogTransfer(from,to) : Global.mybud.getLog(from, to, op == 0 ? true : false);

            double pend = 0;
            double committ = 0;

            if (filter.Length > 0)
                data = data.Where(o => o.name.ToLower().Contains(filter)).ToList();

            foreach (_transac r in data)
            {
                row item = new row();
                item.ID = r.ID;
                item.fecha = r.effectiveDate.ToString("dd MMM");
                item.nombre = r.name;
                item.monto = r.amount.ToString(Global.longCurr);
                item.color = r.commited ? App.colorblue : App.colorrose;
                // A recurrence marker is bound through this string and is visible only when
                // `recID` is positive.
                item.vis = r.recID > 0 ? "Visible" : "Collapsed";
                item.pig = (op == 2 ? App.pigTr : (op == 0 ? App.pigOut : App.pigIn));
                rows.Add(item);

                // Each amount goes into exactly one total, chosen by the same `commited` flag that
                // picked the row colour.
                if (r.commited)
                    committ += r.amount;
                else
                    pend += r.amount;
            }

            listTrans.ItemsSource = rows;
            // Setting `Text` drops the runs from the previous call before the new ones are
            // appended.
            lbtotal.Text = AppResources.total+" ";

            // A pending total of zero or less is not shown; the committed total always is.
            if (pend > 0)
                lbtotal.Inlines.Add(new Run { Text = pend.ToString(Global.longCurr) + " ", Foreground = new System.Windows.Media.SolidColorBrush(App.getColor(App.colorrose)) });

            lbtotal.Inlines.Add(new Run { Text = committ.ToString(Global.longCurr), Foreground = new System.Windows.Media.SolidColorBrush(App.getColor(App.colorblue)) });
        }

        private void from_dateChanged(object sender, EventArgs e)
        {
            fillData(this.from.DATE, this.to.DATE);
        }

        private void to_dateChanged(object sender, EventArgs e)
        {
            fillData(this.from.DATE, this.to.DATE);
        }

        private void operation_comboClosed(object sender, EventArgs e)
        {
            fillData(this.from.DATE, this.to.DATE);
        }

        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            // Turning to landscape opens the chart page for the same dates, operation and filter;
            // `bdg=0` is always sent.
            if (e.Orientation == PageOrientation.LandscapeLeft || e.Orientation == PageOrientation.LandscapeRight)
                NavigationService.Navigate(new Uri("/charts/chart.xaml?t=dots&d1=" + this.from.DATE.ToShortDateString() + "&d2=" + this.to.DATE.ToShortDateString() + "&op=" + Convert.ToInt32(operation.selectedValue) + "&bdg=0" + (filter.Length > 0 ? "&srch=" + filter:""), UriKind.Relative));
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            beBack = true;
            base.OnNavigatedFrom(e);
        }

        private void search_GotFocus(object sender, RoutedEventArgs e)
        {
            this.search.Foreground = Resources["PhoneBackgroundBrush"] as System.Windows.Media.SolidColorBrush;
            if (this.search.Text == locals.AppResources.search)
                this.search.Text = "";
        }

        private void search_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            string s = this.search.Text.ToLower();
            // The placeholder word never changes the filter; clearing the box clears it.
            if (s != filter && s != locals.AppResources.search.ToLower())
            {
                filter = s;
                System.Threading.ThreadPool.QueueUserWorkItem((object x) =>
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        fillData(this.from.DATE, this.to.DATE);
                    });
                });
            }
        }

        private void mnexport_Click(object sender, EventArgs e)
        {
            // The export requires both dates in one year, because only one budget year can be
            // loaded at a time.
            if (!(this.from.DATE.Year == this.to.DATE.Year))
            {
                MessageBox.Show("Date range must be within the same year.");
                return;
            }

            // Loads the year being exported when it is not the current budget year; the current
            // month is loaded again before the method returns.
            if (Global.mybud.YEAR != this.from.DATE.Year)
                Global.moveMonth(1, this.to.DATE.Year);

            IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication();
            // FileMode.Create replaces any report left by an earlier export.
            IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream("torroFen_Report.csv", System.IO.FileMode.Create, appStorage);

            StreamWriter sw = new StreamWriter(fileStream);

            // The group join is a left join: a transaction with no matching group gets
            // "(Transfer)" as its category. The account join is inner, so a transaction whose
            // account is not found is left out. Embedded quotes are doubled so that each field
            // stays valid quoted CSV.
            var q = from t in data
                    join g in Global.mybud.groupMaster.groups on t.groupID equals g.ID into temps
                    from t2 in temps.DefaultIfEmpty()
                    join a in Global.mybud.accounts on t.acc equals a.ID
                    orderby t.effectiveDate
                    select string.Format("\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\",\"{7}\",\"{8}\",\"{9}\"",
                        t.ID.ToString(),
                        t.name.Replace("\"", "\"\""), 
                        t.Date.ToString(),
                        t.amount.ToString(),
                        t.currAmt != 0 ? t.currAmt + " " + t.curr : "",
                        t.commited ? "Y" : "N",
                        t.commited ? t.comDate.ToString() : "",
                        t2 != null ? t2.name.Replace("\"", "\"\"") : "(Transfer)",
                        a.name.Replace("\"", "\"\""),
                        t.recID == 0 ? "N" : "Y"
                    );

            // The header is upper-cased as a whole, including the localized column names.
            sw.WriteLine(("\"ID\",\"" + locals.AppResources.item + "\",\"" + locals.AppResources.date + "\",\"" + locals.AppResources.amount + "\",\"" + locals.AppResources.currency + "\",\"" + locals.AppResources.paid + "/" + locals.AppResources.received + "\",\"" + locals.AppResources.comdate + "\",\"" + locals.AppResources.category + "\",\"" + locals.AppResources.fromAcc + "\",\"" + locals.AppResources.recurrence+"\"").ToUpper());
            
            foreach (string s in q)
                sw.WriteLine(s);

            // Closing the writer flushes its buffer; without it, the reopened file could be
            // incomplete.
            sw.Close();

            fileStream.Close();
            // The finished file is read back into memory because the upload takes a stream over
            // bytes.
            fileStream = appStorage.OpenFile("torroFen_Report.csv", FileMode.Open);
            
            byte[] file = new byte[fileStream.Length];
            fileStream.Read(file, 0, (int)fileStream.Length);
            fileStream.Close();

            string tok = App.settings.getSetting("dropkey", ""),
                   sec = App.settings.getSetting("dropsec", "");

            // Without a stored token the file stays in storage, nothing is uploaded and the user
            // is offered the settings page.
            if (tok == "")
            {
                if (MessageBox.Show(SettResources.editSettings + "? ", SettResources.cloudSett.Replace(":", ""), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    NavigationService.Navigate(new Uri("/settings.xaml", UriKind.Relative));

                Global.moveMonth(DateTime.Today.Month, DateTime.Today.Year); //retorna al actual
                return;
            }

            Dropbox.WP7Dropbox drop = new Dropbox.WP7Dropbox("YOUR_DROPBOX_APP_KEY", "YOUR_DROPBOX_APP_SECRET");
            // The token and secret saved in settings authorize the upload for this user.
            drop.userToken = new Dropbox.Token { token = tok, secret = sec };

            Stream stream = new MemoryStream(file);
            // The upload runs asynchronously; the month reload below does not wait for it, and the
            // result arrives later through `exportDone`.
            drop.postFile(stream, "torroFen_data", "torroFen_Report.csv", res => exportDone(res));
            Global.moveMonth(DateTime.Today.Month, DateTime.Today.Year); //retorna al actual
        }

        void exportDone(bool res)
        {
            // The result is passed to the UI thread through the Dispatcher before any message box
            // is shown.
            Dispatcher.BeginInvoke(() =>
            {
                if (res)
                    MessageBox.Show(SettResources.okcloud, "Dropbox", MessageBoxButton.OK);
                else
                    MessageBox.Show(SettResources.dropboxFileErr, "Dropbox", MessageBoxButton.OK);
            });
        }

        /// <summary>
        /// Display item for one list row; the date and amount arrive preformatted as strings and
        /// the colour arrives as a value for `App.getColor`.
        /// </summary>
        public class row
        {
            public int ID { get; set; }
            public string fecha { get; set; }
            public string nombre { get; set; }
            public string monto { get; set; }
            public string color { get; set; }
            public string vis { get; set; }
            public ImageSource pig { get; set; }
            public String ovd { get; set; }
        }
    }
}
