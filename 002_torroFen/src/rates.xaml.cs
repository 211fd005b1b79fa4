using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using torroFen.locals;

namespace torroFen
{
    /// <summary>
    /// Currency rates: a rate is how many units of the currency one unit of the main currency buys.
    /// A code already listed has its rate changed; any other code is added.
    /// </summary>
    public partial class rates : PhoneApplicationPage
    {
        bool added = false;
        List<_currency> cl;

        public rates()
        {
            InitializeComponent();
            title.Text = SettResources.currRate;
            lbmain.Text = AppResources.currency + " / " + SettResources.rate + " (1 " + Global.CURR + ")";
            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).Text = AppResources.save;
            loadRates();
        }

        void loadRates()
        {
            cl = Global.mybud.currencies.Values.ToList();
            list.ItemsSource = cl.Select(c => c.name + "  " + c.rate.ToString()).ToList();
        }

        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (list.SelectedIndex < 0) return;
            curr.Text = cl[list.SelectedIndex].name;
            rate.Text = cl[list.SelectedIndex].rate.ToString();
            list.SelectedIndex = -1;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            rate.Text = rate.Text.Replace(".", Global.dot);
            string code = curr.Text.Trim().ToUpper();
            double x = 0;
            // An empty code or the main currency aborts without marking anything. A rate that is not
            // a positive number turns red.
            if (code == "" || code == Global.CURR) return;
            if (!double.TryParse(rate.Text, out x) || x <= 0)
            {
                rate.Foreground = new SolidColorBrush(App.getColor(4));
                return;
            }
            if (Global.mybud.currencies.ContainsKey(code))
            {
                Global.mybud.currencies[code].rate = x;
                Global.mybud.currencies[code].updated = DateTime.Today;
                Global.mybud.saveMaster = true;
                Global.mybud.save();
            }
            else
            {
                Global.mybud.AddCurrency(new _currency(code, x, DateTime.Today, ""));
                added = true;
            }
            curr.Text = rate.Text = "";
            rate.Foreground = new SolidColorBrush(Colors.Black);
            loadRates();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Back on the account editor the currency list is rebuilt, with the newest currency
            // selected when one was added, so "[+]" is never left selected.
            if (e.Content is funds) ((funds)e.Content).loadCurrs(added);
            base.OnNavigatedFrom(e);
        }
    }
}
