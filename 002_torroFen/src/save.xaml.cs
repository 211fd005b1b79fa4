/*
 * Offers to move a month's surplus from a cash account into a savings account, optionally linked
 * to a goal. On load, the month number comes from the ID query value. Two totals are built from
 * getMonth with false and then true, and their difference is shown as the net and prefilled as the
 * amount. Saving needs a positive amount and both accounts selected. It then records the amount on
 * the month, adds a transfer entry dated today, persists the budget and navigates back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using torroFen.locals;
using Microsoft.Phone.Shell;
using System.Windows.Navigation;

namespace torroFen
{
    public partial class save : PhoneApplicationPage
    {
        /// <summary>
        /// Holds the month from the second getMonth call in save_Loaded, which btnsave_Click later
        /// gives the saved amount.
        /// </summary>
        _month m;
        string monthName = "";
        /// <summary>
        /// Income total minus spent total, computed once per load.
        /// </summary>
        double net = 0;
        public save()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(save_Loaded);

            accFrom.tag = AppResources.fromAcc;
            accTo.tag = AppResources.toAcc + " (" + AppResources.savings+")";
            goal.tag = AppResources.feedGoal;
            // Only cash accounts can be the source. Each label shows the account's currency, or
            // Global.CURR when the account has none.
            Global.mybud.accounts.Where(x => x.type == (int)accType.cash).ToList().ForEach(x => {
                accFrom.addItem(App.getIcon(x.iconID), x.name+" ("+(x.curr==null?Global.CURR:x.curr)+")", x.ID, "");
            });
            Global.mybud.accounts.Where(x => x.type == (int)accType.saving).ToList().ForEach(x =>
            {
                accTo.addItem(App.getIcon(x.iconID), x.name + " (" + (x.curr == null ? Global.CURR : x.curr) + ")", x.ID, "");
            });
            Global.mybud.accounts.Where(x => x.type == (int)accType.goal).ToList().ForEach(x =>
            {
                goal.addItem(App.getIcon(x.iconID), x.name, x.ID, "");
            });

            lbnet.Foreground = new SolidColorBrush(App.getColor(App.colorgreen));
            new SIPButton(this, ApplicationBar);
            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).Text = AppResources.ok;
            ((ApplicationBarIconButton)ApplicationBar.Buttons[1]).Text = AppResources.cancel;

        }

        void save_Loaded(object sender, RoutedEventArgs e)
        {
            string mm = "";
            NavigationContext.QueryString.TryGetValue("ID", out mm);
            // The year is irrelevant because only the localized month name is kept.
            monthName = new DateTime(2000, Convert.ToInt32(mm), 1).ToString("MMMM");
            lb.Text = string.Format(AppResources.outCome, monthName);
            m = Global.mybud.getMonth(Convert.ToInt32(mm),false);
            double spent = 0;
            double d = 0;
            // The total adds the balance to the value written through d. For example, a balance of
            // 800 with d set to 200 shows 1000.
            spent = net = m.getMonthBalance(ref d) + d;
            lbIncome.Text = spent.ToString(Global.longCurr);

            m = Global.mybud.getMonth(Convert.ToInt32(mm),true);
            d = 0;
            spent = m.getMonthBalance(ref d) + d;
            lbspent.Text = spent.ToString(Global.longCurr);
            // For example, 1000 income and 700 spent leave a net of 300, which is prefilled as
            // "300".
            net -= spent;
            lbnet.Text = net.ToString(Global.longCurr);
            amount.Text = net.ToString();
        }

        private void btnsave_Click(object sender, EventArgs e)
        {
            double d = 0;
            double.TryParse(amount.Text, out d);
            // Unparsable text, a non-positive value or a missing account all reduce d to 0.
            // Nothing is then saved, and the page stays open.
            if (d <= 0 || accFrom.selectedIndex<=-1 || accTo.selectedIndex<=-1)
                d = 0;
            if (d > 0)
            {
                m.saved = d;
                DateTime dt = DateTime.Today;
                Global.moveMonth(dt.Month, DateTime.Today.Year);
                if (d > 0)
                {
                    // The savings account ID is passed before the cash account ID, and 0 is passed
                    // for the goal when none is selected.
                    Global.mybud.AddExpense(0, DateTime.Today, monthName + " " + AppResources.saveEarn,
                            "", d, false, "",(int)accTo.selectedValue,(int)accFrom.selectedValue,DateTime.MinValue,false, goal.selectedIndex>-1?(int)goal.selectedValue:0, -1);
                }
                Global.mybud.save();
                NavigationService.GoBack();
            }            
        }

        private void btncancel_Click(object sender, EventArgs e)
        {
            NavigationService.GoBack();
        }

        private void amount_TextChanged(object sender, TextChangedEventArgs e)
        {
            double d = 0;
            double.TryParse(amount.Text, out d);
        }
    }
}
