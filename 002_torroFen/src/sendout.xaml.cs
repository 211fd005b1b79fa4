/*
 * Shows one entry passed in through the query string and lets the user share it as a Start tile,
 * an email or an SMS. Loaded copies every query value into fields. prepareTosend builds a subject
 * and a multi-line body from those fields, and each share button uses the two parts its own way.
 * Dates are parsed with the invariant culture, so the calling page must send them in that format.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace torroFen
{
    public partial class sendout : PhoneApplicationPage
    {
        private string ID;
        private bool paid;
        private DateTime uiDate;
        private int operation;
        private string title;
        private string money;
        private string group;
        private string acc;
        private DateTime uiDateCom;
        private string groupAction;
        private string accAction;
        
        public sendout()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(sendout_Loaded);            
        }

        void sendout_Loaded(object sender, RoutedEventArgs e)
        {
            string value;
            // A missing key leaves value null. Convert then gives false for paid, 0 for operation
            // and DateTime.MinValue for the dates, while a null title throws at ToUpper.
            NavigationContext.QueryString.TryGetValue("ID", out value);
            ID = value;

            NavigationContext.QueryString.TryGetValue("paid", out value);
            paid = Convert.ToBoolean(value);

            NavigationContext.QueryString.TryGetValue("uiDate", out value);
            uiDate = Convert.ToDateTime(value, System.Globalization.CultureInfo.InvariantCulture);

            NavigationContext.QueryString.TryGetValue("uiDateCom", out value);
            uiDateCom = Convert.ToDateTime(value, System.Globalization.CultureInfo.InvariantCulture);

            NavigationContext.QueryString.TryGetValue("operation", out value);
            operation = Convert.ToInt32(value);

            NavigationContext.QueryString.TryGetValue("title", out value);
            title = value;

            NavigationContext.QueryString.TryGetValue("money", out value);
            money = value;

            NavigationContext.QueryString.TryGetValue("group", out value);
            group = value;

            NavigationContext.QueryString.TryGetValue("acc", out value);
            acc = value;

            NavigationContext.QueryString.TryGetValue("groupAction", out value);
            groupAction = value;

            NavigationContext.QueryString.TryGetValue("accAction", out value);
            accAction = value;

            lb.Text = title.ToUpper() + " (" + money + ")";
        }

        /// <summary>
        /// Returns the body and passes the subject out through the out parameter. The action word
        /// is added only to an unpaid entry due today or earlier, chosen by operation type: an
        /// unpaid expense dated yesterday gets the uppercased pay text, then title and amount.
        /// </summary>
        private string prepareTosend(out string subject)
        {
            string res = "";
            subject = "";
            if (!paid && uiDate <= DateTime.Today)
            {
                subject = (operation == (int)typeTrans.expense ? locals.AppResources.pay :
                        operation == (int)typeTrans.income ? locals.AppResources.receive :
                            locals.AppResources.transfer).ToUpper() + " ";
            }

            // money is parsed with the current culture and shown in the long currency format.
            subject += title + ": " + Convert.ToDouble(money).ToString(Global.longCurr);

            res += locals.AppResources.item.ToUpper() + ": " + title + "\n";
            res += locals.AppResources.amount.ToUpper() + ": " + Convert.ToDouble(money).ToString(Global.longCurr) + "\n";
            res += groupAction.ToUpper() + ": " + group + "\n";
            res += locals.AppResources.date.ToUpper() + ": " + uiDate.ToShortDateString() + "\n";
            
            if (paid)
                res += locals.AppResources.comdate.ToUpper() + ": " + (uiDateCom == DateTime.MinValue ? uiDate : uiDateCom).ToShortDateString() + "\n";
            res += accAction.ToUpper() + ": " + acc;

            return res;
        }

        private void btnPin_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {            
            StandardTileData tile = new StandardTileData();
            
            tile.BackTitle = "torroFen";
            tile.Title = Convert.ToDouble(money).ToString(Global.longCurr);
            // Count 1 puts a badge of one on the tile, and the back of the tile carries the
            // subject line.
            tile.Count = 1;
            string subject = "";
            prepareTosend(out subject);
            tile.BackContent = subject;

            // The tile link uses ID=, unlike quick tiles, which use tpl=, so it opens the entry
            // itself. An entry already pinned has its tile updated instead.
            ShellTile mytile = ShellTile.ActiveTiles.FirstOrDefault(o => o.NavigationUri.ToString() == "/expense.xaml?ID=" + ID);
            if (mytile == null)
                ShellTile.Create(new Uri("/expense.xaml?ID="+ID, UriKind.Relative), tile); 
            else
                mytile.Update(tile);
        }

        private void btnEmail_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            EmailComposeTask email = new EmailComposeTask();
            string subject = "";
            
            // The recipient comes from the backupemail setting and is empty when that setting is
            // absent.
            email.To = App.settings.getSetting("backupemail", "");
            email.Body = prepareTosend(out subject);
            email.Subject = subject;
            email.Show();
        }

        private void btnSms_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            SmsComposeTask sms = new SmsComposeTask();
            string subject="";
            sms.Body = prepareTosend(out subject);
            // An SMS has no subject field, so the subject becomes the first line of the message.
            sms.Body = subject + "\n" + sms.Body;
            sms.Show();
        }
    }
}
