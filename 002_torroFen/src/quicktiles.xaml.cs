/*
 * Lists the quick-entry templates, which are recurrences whose descrip starts with "_PN", and
 * manages their Start tiles, each linked to "/expense.xaml?tpl=" followed by the template ID. On
 * load each template becomes a _uiTile row. "_PN" rows show icons and an amount, while other kinds
 * show a JPEG preview read from Shared/ShellContent. AddTile renders a row's Canvas into a 173x173
 * JPEG in that folder and creates or updates the tile. unpin either deletes a tile together with
 * its template or pins a row that has no tile. Leaving for any page other than expense re-renders
 * tiles for rows without a preview. add creates a sample template of either kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Phone.Controls;
using System.Collections.ObjectModel;
using Microsoft.Phone.Shell;
using Microsoft.Phone;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.IO.IsolatedStorage;
using System.IO;
using System.Windows.Navigation;
using System.Threading;

namespace torroFen
{
    public partial class quicktiles : PhoneApplicationPage
    {        
        /// <summary>
        /// Row model bound to tilelist. line holds "Visible" or "Collapsed" depending on whether a
        /// Start tile exists for the row.
        /// </summary>
        public class _uiTile
        {            
            public int ID { get; set; }            
            public ImageSource t_operation { get; set; }
            public ImageSource t_budget_img { get; set; }
            public ImageSource t_account_img { get; set; }
            public String t_budget { get; set; }
            public String t_account { get; set; }
            public String t_amount { get; set; }
            public String t_name { get; set; }            
            public ImageSource t_budget_view { get; set; }
            public String line { get; set; }
        }

        ObservableCollection<_uiTile> list = new ObservableCollection<_uiTile>();

        public quicktiles()
        {
            InitializeComponent();

            tilelist.ItemsSource = list;
            Loaded += new RoutedEventHandler(quicktiles_Loaded);
            
        }

        void quicktiles_Loaded(object sender, RoutedEventArgs e)
        {
            list.Clear();
            // StartsWith matches both the "_PN" kind and longer kinds such as "_PN_BDG".
            foreach (_recurrent pinned in Global.mybud.recurrents.Where(t => t.descrip.StartsWith("_PN")))
            {
                // Tiles are matched by their exact navigation URI string, so the format built here
                // must match the one Create uses.
                ShellTile mytile = ShellTile.ActiveTiles.FirstOrDefault(u => u.NavigationUri.ToString() == "/expense.xaml?tpl=" + pinned.ID);
                _groupMaster._group _groupInfo = Global.mybud.groupMaster.getGroupByID(pinned.groupID);

                _uiTile uiRecur = new _uiTile
                {
                    ID = pinned.ID,
                    t_budget = _groupInfo == null ? "(" + locals.AppResources.transfer + ")" : _groupInfo.name,
                    t_account = Global.mybud.accounts.FirstOrDefault(a => a.ID == pinned.acc).name,
                    line = mytile == null ? "Collapsed" :"Visible",
                };

                if (pinned.descrip == "_PN")
                {
                    uiRecur.t_name = pinned.name;
                    // Chooses the operation picture: a transfer picture when there is no group,
                    // otherwise outgoing or incoming from the group's outc flag.
                    uiRecur.t_operation = new BitmapImage(new Uri("/icons/p/" + (_groupInfo == null ? "pigtr" : _groupInfo.outc ? "pigout" : "pigin") + ".jpg", UriKind.Relative));
                    // With no group, the source account's icon stands in for the group icon.
                    uiRecur.t_budget_img = new BitmapImage(new Uri("/icons/a/" +
                        (_groupInfo != null ? _groupInfo.icon : Global.mybud.accounts.FirstOrDefault(a => a.ID == pinned.accFrom).iconID)
                        + ".png", UriKind.Relative));
                    uiRecur.t_account_img = new BitmapImage(new Uri("/icons/a/" + Global.mybud.accounts.FirstOrDefault(a => a.ID == pinned.acc).iconID + ".png", UriKind.Relative));
                    // An amount of zero or below shows as blank.
                    uiRecur.t_amount = pinned.amount > 0 ? pinned.amount.ToString(Global.shortCurr) : "";
                }
                else if (pinned.groupID == 0)
                {
                    MessageBox.Show("This type of tile is not supported for Transfers, sorry :(");
                }
                else
                {
                    uiRecur.t_name = _groupInfo.name;
                    // If the preview file is missing or unreadable, t_budget_view stays null, and
                    // OnNavigatedFrom then treats the row as needing a render.
                    try
                    {
                        using (IsolatedStorageFileStream readFileStream = IsolatedStorageFile.GetUserStoreForApplication().OpenFile("/Shared/ShellContent/" + pinned.ID + ".jpg", FileMode.Open, FileAccess.Read))
                            uiRecur.t_budget_view = PictureDecoder.DecodeJpeg(readFileStream);
                    }
                    catch { }
                }

                list.Add(uiRecur);
            }

            if (list.Count > 0)
                lbdesc.Visibility = Visibility.Collapsed;

            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).Text = locals.AppResources.addnew;
        }

        /// <summary>
        /// If a tile exists, the row, tile and template are removed and the master data is saved.
        /// Otherwise the row is marked on screen and pinned from its current list index.
        /// </summary>
        private void unpin_Click(object sender, RoutedEventArgs e)
        {
            _uiTile del = (sender as roundButton).DataContext as _uiTile;
            ShellTile mytile = ShellTile.ActiveTiles.FirstOrDefault(u => u.NavigationUri.ToString() == "/expense.xaml?tpl=" + del.ID);
            if (mytile != null)
            {
                list.Remove(del);
                mytile.Delete();

                Global.mybud.cleanRecurrences(del.ID, false);
                Global.mybud.saveMaster = true;
                Global.mybud.save();
            }
            else
            {
                ListBoxItem myitem = tilelist.ItemContainerGenerator.ContainerFromItem(del) as ListBoxItem;
                System.Windows.Shapes.Path marker = FindFirstElementInVisualTree<System.Windows.Shapes.Path>(myitem);
                marker.Visibility = Visibility.Visible;
                AddTile(del, tilelist.Items.IndexOf(del), true);
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            pnStyle.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// i must be the row's index in tilelist so ContainerFromIndex returns the row being
        /// rendered. When create is false, only an existing tile is updated.
        /// </summary>
        private void AddTile(_uiTile item, int i, bool create)
        {
            StandardTileData tile = new StandardTileData();
            // 173 pixels is used for both the bitmap and the saved JPEG, so the render is not
            // rescaled.
            WriteableBitmap bmp = new WriteableBitmap(173, 173);                        
            ListBoxItem myitem = tilelist.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
            Canvas can = FindFirstElementInVisualTree<Canvas>(myitem);

            bmp.Render(can, new TranslateTransform
            {
                X = 0,
                Y = 0,
                
            });
            bmp.Invalidate();
            
            using (IsolatedStorageFileStream file = new IsolatedStorageFileStream("Shared/ShellContent/" + item.ID + ".jpg", FileMode.Create, IsolatedStorageFile.GetUserStoreForApplication()))
            {
                // Written with orientation 0 and quality 96 to the path the tile's isostore URI
                // points at.
                bmp.SaveJpeg(file, 173, 173, 0, 96);
                file.Close();

            }

            tile.BackgroundImage = new Uri("isostore:/Shared/ShellContent/" + item.ID + ".jpg");
            
            tile.BackTitle = "torroFen";
            tile.BackContent = locals.SettResources.addquick + " " + item.t_name; 

            ShellTile mytile = ShellTile.ActiveTiles.FirstOrDefault(o => o.NavigationUri.ToString() == "/expense.xaml?tpl=" + item.ID);
            if (mytile == null)
            {
                if (create)
                    ShellTile.Create(new Uri("/expense.xaml?tpl=" + item.ID, UriKind.Relative), tile);
            }
            else
            {
                mytile.Update(tile);
            }
        }

        /// <summary>
        /// Depth-first search in child order that tests each child before its descendants. It
        /// returns the first match, or null if there is none.
        /// </summary>
        private T FindFirstElementInVisualTree<T>(DependencyObject parentElement) where T : DependencyObject
        {
            var count = VisualTreeHelper.GetChildrenCount(parentElement);
            if (count == 0) return null;

            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parentElement, i);

                if (child != null && child is T)
                {
                    return (T)child;
                }
                else
                {
                    var result = FindFirstElementInVisualTree<T>(child);
                    if (result != null) return result;
                }
            }
            return null;
        }

        private void tilelist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tilelist.SelectedIndex > -1)
            {
                // edit=1 opens the template for editing. Clearing the selection lets a second tap
                // on the same row raise SelectionChanged again.
                NavigationService.Navigate(new Uri("/expense.xaml?tpl=" + ((_uiTile)(tilelist.SelectedItem)).ID.ToString() + "&edit=1", UriKind.Relative));
                tilelist.SelectedIndex = -1;
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            if (!e.Uri.ToString().Contains("expense"))
            {
                int i = 0;
                foreach (_uiTile item in tilelist.Items)
                {

                    // Rows with a stored preview are skipped. Every other row is re-rendered, and
                    // only tiles that already exist are updated.
                    if (item.t_budget_view == null)
                    {
                        AddTile(item, i, false);
                    }
                    i++;
                }
            }
            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Set by the two add buttons just before add reads it to choose the template kind.
        /// </summary>
        bool budgetTile=true;

        private void btnAdd1_Click(object sender, RoutedEventArgs e)
        {
            budgetTile = false;
            add();            
        }

        private void btnAdd2_Click(object sender, RoutedEventArgs e)
        {
            budgetTile = true;
            add();
        }

        /// <summary>
        /// Creates a recurrence using the first outgoing group and the first account that is not
        /// a goal; budgetTile picks the "_PN_BDG" kind with amount 0 or the "_PN" kind with amount
        /// 2. Both calls to First throw when no outgoing group or no such account exists.
        /// </summary>
        private void add()
        {
            MessageBox.Show(locals.SettResources.sampletile + (!budgetTile ? "\n\n" + locals.SettResources.sampletilecoke : ""), locals.SettResources.quicktiles, MessageBoxButton.OK);            
            _recurrent newrecur = Global.mybud.addRecurrence(DateTime.MinValue, DateTime.MinValue, -1, 0,           
                Global.mybud.groupMaster.groups.First(o => o.outc).ID, budgetTile ? 
                Global.mybud.groupMaster.groups.First(o => o.outc).name : locals.SettResources.coke, budgetTile ? "_PN_BDG" : "_PN",
                budgetTile ? 0:2 , false, Global.CURR, Global.mybud.accounts.First(x => x.type != (int)accType.goal).ID, 0, 0, 0, -1);
            Global.mybud.save();

            _uiTile newtile = new _uiTile
            {
                ID = newrecur.ID,
                t_name = newrecur.name,
                t_budget = Global.mybud.groupMaster.groups.First(o => o.outc).name,
                t_account = Global.mybud.accounts.First(a => a.ID == newrecur.acc).name,                
                t_operation = new BitmapImage(new Uri("/icons/p/pigout.png", UriKind.Relative)),
                t_budget_img = new BitmapImage(new Uri("/icons/a/" + Global.mybud.groupMaster.groups.First(o => o.outc).icon + ".png", UriKind.Relative)),                
                t_account_img = new BitmapImage(new Uri("/icons/a/" + Global.mybud.accounts.FirstOrDefault(a => a.ID == newrecur.acc).iconID + ".png", UriKind.Relative)),
                t_amount = newrecur.amount.ToString(Global.shortCurr)
            };

            if (budgetTile)
            {
                while (Global.mybud.saving) Thread.Sleep(500);
                    App.setNotifications();

                ShellTile.Create(new Uri("/expense.xaml?tpl=" + newrecur.ID, UriKind.Relative), new StandardTileData());
                // Reads the preview from the same path the load step uses. OpenFile throws if no
                // file is there.
                IsolatedStorageFileStream readFileStream = IsolatedStorageFile.GetUserStoreForApplication().OpenFile("/Shared/ShellContent/" + newrecur.ID + ".jpg", FileMode.Open, FileAccess.Read);
                newtile.t_budget_view = PictureDecoder.DecodeJpeg(readFileStream);
                readFileStream.Close();
            }

            list.Add(newtile);

            // For the "_PN" kind, a pool thread waits for the save to finish. The UI thread then
            // renders and pins the last row, which is the one just added.
            if (!budgetTile)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(delegate(object d)
                {
                    while (Global.mybud.saving) Thread.Sleep(500);                    
                    Dispatcher.BeginInvoke(() => AddTile(newtile, list.Count - 1, true));                   

                });
            }

            pnStyle.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// When the style picker is open, Back closes it instead of leaving the page.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (pnStyle.Visibility == Visibility.Visible)
            {
                pnStyle.Visibility = Visibility.Collapsed;
                e.Cancel = true;
            }
        }
}
}
