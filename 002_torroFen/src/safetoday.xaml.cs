/*
 * Lists every group whose outc flag is set and whose Fixed flag is clear, each with today's safe
 * amount formatted in the short currency. The row matching Global.safeTodayGroup is preselected.
 * Picking a row stores its group ID both globally and in the "safetoday" setting, and a tap on the
 * list returns to the previous page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using System.Linq;

namespace torroFen
{
    public partial class safetoday : PhoneApplicationPage
    {
        private ObservableCollection<row> _list = new ObservableCollection<row>();
        public safetoday()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(safetoday_Loaded);
        }

        private void safetoday_Loaded(object sender, RoutedEventArgs e)
        {
            // The list is rebuilt on every Loaded, so amounts are recomputed each time the page is
            // shown.
            _list = new ObservableCollection<row>();
            int i = 0;
            // Stays 0 when the stored group is not in the list, so the first row is selected
            // instead.
            int sel = 0;
            Global.mybud.groupMaster.groups.Where(x => x.outc && x.Fixed==false).ToList().
                ForEach(g =>
                    {
                        string err;
                        _list.Add(new row
                        {
                            group = g.name,
                            amount = Global.mybud.safeToday(DateTime.Today,
                                    g.ID, out err).ToString(Global.shortCurr),
                            img = App.getIcon(g.icon),
                            ID = g.ID,
                            color = App.colorgreen,
                        });
                        if (g.ID == Global.safeTodayGroup) sel = i;
                        i++;
                    }
                );
            // With no qualifying groups, a hint is shown and the list is left without items.
            if (i == 0)
            {
                pn.Children.Add(new TextBlock
                {
                    Text = locals.AppResources.flexibleBudget,
                    TextWrapping = TextWrapping.Wrap,
                    Opacity = .5,
                    FontSize = 14,
                });
                return;
            }
            list.ItemsSource = _list;
            // Setting SelectedIndex raises SelectionChanged, which saves the selection. For
            // example, if the stored group 7 is absent, row 0 is selected and its ID replaces 7 in
            // the setting.
            list.SelectedIndex=sel;
        }

        //row class
        public class row
        {
            public int ID { get; set; }
            public ImageSource img { get; set; }
            public string group { get; set; }
            public string amount { get; set; }
            public string color { get; set; }
        }


        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item is read. AddedItems is empty when the selection is
            // cleared, as when Loaded replaces the list, and then nothing is stored.
            if (e.AddedItems.Count == 0) return;
            row a = e.AddedItems[0] as row;
            Global.safeTodayGroup=a.ID;
            App.settings.setSetting("safetoday", Global.safeTodayGroup.ToString());
        }

        private void list_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Any release on the list leaves the page.
            NavigationService.GoBack();
        }
    }
}
