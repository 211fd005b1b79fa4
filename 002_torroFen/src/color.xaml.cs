/*
 * Shows a fixed list of four-color palettes. Picking one stores the chosen row in Color and
 * navigates back. When the page is left, the four colors are applied to the page being navigated
 * to. Color is shared between the selection handler and OnNavigatedFrom, so the selection must
 * happen before the navigation for anything to be applied.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;

namespace torroFen
{
    public partial class color : PhoneApplicationPage
    {
      /// <summary>
      /// Stays null until the user picks a row, so leaving the page without a choice leaves the
      /// other page untouched.
      /// </summary>
      row Color;
      /// <summary>
      /// One palette of four "#RRGGBB" strings, which are turned into colors through App.getColor
      /// when applied.
      /// </summary>
      public class row
      {
        public string c1 { get; set; }
        public string c2 { get; set; }
        public string c3 { get; set; }
        public string c4 { get; set; }
      }

      public color()
      {
        InitializeComponent();
        // The list is built and bound to collist once, in the constructor, so the palettes never
        // change while the page is open.
        List<row> col = new List<row>();
        col.Add(new row() { c1 = "#6699FF", c2 = "#CD98A6", c3 = "#66CC66", c4 = "#CC0000" });
        col.Add(new row() { c1 = "#7A5B3E", c2 = "#FAFAFA", c3 = "#CDBDAE", c4 = "#FA4B00" });
        col.Add(new row() { c1 = "#595643", c2 = "#4E6B66", c3 = "#EBCC6E", c4 = "#ED834E" });
        col.Add(new row() { c1 = "#86B8B1", c2 = "#BBBB88", c3 = "#F2D694", c4 = "#FA2A00" });
        col.Add(new row() { c1 = "#0FAD00", c2 = "#FF6600", c3 = "#FFFFFF", c4 = "#C5007C" });
        col.Add(new row() { c1 = "#1BA1E2", c2 = "#75C7EE", c3 = "#97F51D", c4 = "#FF831E" });
        col.Add(new row() { c1 = "#5E9FA3", c2 = "#DCD1B4", c3 = "#FAB87F", c4 = "#F87E7B" });
        col.Add(new row() { c1 = "#028F76", c2 = "#B3E099", c3 = "#FFEAAD", c4 = "#D14334" });
        col.Add(new row() { c1 = "#CFFFDD", c2 = "#B4DEC1", c3 = "#A85163", c4 = "#FF1F4C" });
        col.Add(new row() { c1 = "#D4F7DC", c2 = "#DBC092", c3 = "#E0846D", c4 = "#F51441" });
        col.Add(new row() { c1 = "#96875A", c2 = "#E3C77B", c3 = "#E3A56B", c4 = "#E36B6B" });
        col.Add(new row() { c1 = "#566965", c2 = "#948A71", c3 = "#CC9476", c4 = "#FF7373" });
        col.Add(new row() { c1 = "#82837E", c2 = "#E0E0E0", c3 = "#94B053", c4 = "#BDEB07" });
        col.Add(new row() { c1 = "#1F6764", c2 = "#92B35A", c3 = "#E7C049", c4 = "#C94D65" });
        col.Add(new row() { c1 = "#E2FF9E", c2 = "#C4ED68", c3 = "#9ED54C", c4 = "#59A80F" });
        col.Add(new row() { c1 = "#D1C368", c2 = "#8D9055", c3 = "#4A5D43", c4 = "#901D0A" });
        col.Add(new row() { c1 = "#93DFB8", c2 = "#FFC8BA", c3 = "#B5D8EB", c4 = "#E3AAD6" });
        col.Add(new row() { c1 = "#FD8603", c2 = "#F4F328", c3 = "#00DA3C", c4 = "#DF151A" });
        col.Add(new row() { c1 = "#C5E65C", c2 = "#7FB8B0", c3 = "#E8591C", c4 = "#DB1414" });
        col.Add(new row() { c1 = "#8EADD9", c2 = "#EEF196", c3 = "#3A6339", c4 = "#D8A9B1" });
        collist.ItemsSource = col;
      }



      private void collist_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
        // SelectedIndex is -1 when the selection is cleared, and that case must not store anything
        // or navigate.
        if (collist.SelectedIndex > -1)
        {
          Color = collist.SelectedItem as row;
          NavigationService.GoBack();
        }
      }

      protected override void OnNavigatedFrom(NavigationEventArgs e)
      {
        if (Color != null)
        {
          // e.Content is the page being navigated to, cast to settingsPage. Its c1 to c4 Fill
          // brushes receive the palette's c1 to c4 colors in the same order.
          settingsPage page = e.Content as settingsPage;
          page.c1.Fill = new SolidColorBrush(App.getColor(Color.c1));
          page.c2.Fill = new SolidColorBrush(App.getColor(Color.c2));
          page.c3.Fill = new SolidColorBrush(App.getColor(Color.c3));
          page.c4.Fill = new SolidColorBrush(App.getColor(Color.c4));
        }
      }

      private void lbcustom_Tap(object sender, GestureEventArgs e)
      {
      }
      
    }
}
