using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using torroFen.locals;

namespace torroFen
{
    /// <summary>
    /// Category editor. ?ID=G edits category G; with no ID, or one that is not a category such as
    /// -1, a new one is added, an income category with ?incom=1.
    /// </summary>
    public partial class groupedit : PhoneApplicationPage
    {
        _groupMaster._group g;
        bool outc = true;
        int iconID = 0;

        public groupedit()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(groupedit_Loaded);
            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).Text = AppResources.save;
            ((ApplicationBarIconButton)ApplicationBar.Buttons[1]).Text = AppResources.delete;
        }

        void groupedit_Loaded(object sender, RoutedEventArgs e)
        {
            string id, incom;
            NavigationContext.QueryString.TryGetValue("ID", out id);
            NavigationContext.QueryString.TryGetValue("incom", out incom);
            g = id == null ? null : Global.mybud.groupMaster.getGroupByID(Convert.ToInt32(id));
            if (g == null)
            {
                //adding
                outc = incom != "1";
                title.Text = outc ? AppResources.newCateg : AppResources.addIncome;
                budget.Text = "0";
                ((ApplicationBarIconButton)ApplicationBar.Buttons[1]).IsEnabled = false;
            }
            else
            {
                //editing: a monthly budget is the one of the month shown, a yearly one the category's
                outc = g.outc;
                title.Text = AppResources.editBudget;
                name.Text = g.name;
                desc.Text = g.description;
                double b = g.yearly ? g.budget : g.totalBudget;
                budget.Text = (double.IsNaN(b) ? 0 : b).ToString();
                yearly.IsChecked = g.yearly;
                flexible.IsChecked = !g.Fixed;
                iconID = g.icon;
            }
            App.addIcon(iconID);
            img.Source = App.getIcon(iconID);
        }

        private void img_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The 80 icons are listed once, on first open; an icon's number is its place in the list.
            if (icons.ItemsSource == null)
            {
                List<BitmapImage> l = new List<BitmapImage>();
                for (int i = 0; i < 80; i++) l.Add(new BitmapImage(new Uri("/icons/a/" + i.ToString() + ".png", UriKind.Relative)));
                icons.ItemsSource = l;
            }
            icons.Visibility = Visibility.Visible;
        }

        private void icons_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (icons.SelectedIndex < 0) return;
            iconID = icons.SelectedIndex;
            App.addIcon(iconID);
            img.Source = App.getIcon(iconID);
            icons.Visibility = Visibility.Collapsed;
            icons.SelectedIndex = -1;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // The text is parsed with the current culture, so "." typed by the user is first turned
            // into the culture's decimal separator.
            budget.Text = budget.Text.Replace(".", Global.dot);
            double x = 0;
            // An empty name aborts without marking anything. A bad budget with a name present turns
            // the budget red.
            if (!double.TryParse(budget.Text, out x) || name.Text == "")
            {
                if (name.Text != "") budget.Foreground = new SolidColorBrush(App.getColor(4));
                return;
            }
            // A new category goes last; the budget is its budget for every month of this year and
            // of the later years.
            if (g == null)
                Global.mybud.AddGroup(new _groupMaster._group(name.Text, desc.Text, -1, x, !flexible.IsChecked.Value, yearly.IsChecked.Value, outc,
                    Global.mybud.groupMaster.groups.Max(o => o.order) + 1, iconID));
            else
                Global.mybud.editGroup(g.ID, future.IsChecked.Value, name.Text, desc.Text, (int)x, yearly.IsChecked.Value, !flexible.IsChecked.Value, iconID, g.order);
            Global.mybud.calcMontlyBudgets();
            NavigationService.GoBack();
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            // The category's transactions of this year go with it.
            if (MessageBox.Show("", AppResources.confirm, MessageBoxButton.OKCancel) == MessageBoxResult.Cancel) return;
            Global.mybud.deleteGroup(g.ID);
            Global.mybud.calcMontlyBudgets();
            NavigationService.GoBack();
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The back key first closes the icon list.
            if (icons.Visibility == Visibility.Visible)
            {
                e.Cancel = true;
                icons.Visibility = Visibility.Collapsed;
            }
        }
    }
}
