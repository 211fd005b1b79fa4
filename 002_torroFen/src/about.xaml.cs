/*
 * Drives the About page. It shows the name, edition and version, then either a one-time poll for
 * licensed users or an animated offer to buy the full version. The constructor also starts a
 * web-service call whose result fills a list of other apps. On Loaded the page either opens the
 * share task, when a "share" query value is present, or loads an updates page into the embedded
 * browser. The remaining handlers launch marketplace, browser, e-mail and share tasks. The poll
 * answer is remembered through the "poll" entry in App.settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using Microsoft.Phone.Tasks;
using System.Windows.Input;
using System.Threading;

namespace torroFen
{
    public partial class about : PhoneApplicationPage
    {
        /// <summary>
        /// Filled by the web-service callback and bound to applist only once every result has been
        /// parsed.
        /// </summary>
        public List<app> apps = new List<app>();
        public about()
        {
            InitializeComponent();
            lbapp.Text = "torroFen";
            if (lic.hasLicense())
            {
                lbedition.Text = locals.SettResources.fullversion;
                // An empty or missing "poll" value means no answer has been given yet.
                // RadioButton_Checked stores "1", which hides the panel on later visits.
                if (App.settings.getSetting("poll", "") == "")
                {
                    pnPoll.Visibility = Visibility.Visible;
                }
            }
            else
            {
                getfull.Text = locals.SettResources.getFull;
                pnGetFull.Visibility = Visibility.Visible;
                lbedition.Text = locals.SettResources.trial;
                getfullanim.RepeatBehavior = RepeatBehavior.Forever;
                getfullanim.Begin();
            }

            happyfull.RepeatBehavior = RepeatBehavior.Forever;
            happyfull.Begin();

            version.Text = "version " + lic.getVersion();
            Loaded += new RoutedEventHandler(about_Loaded);

            ws.appSoapClient ws = new ws.appSoapClient();
            ws.getotherAsync(2, false);
            ws.getotherCompleted += (n, b) =>
            {
                // Each result string is "name,id,path". The path is used as the host name for the
                // logo URL, and the id is the marketplace content identifier opened on selection.
                // A failed call (offline) has no result: the list stays empty.
                if (b.Error != null)
                    return;
                foreach(string a in b.Result)
                {
                    string[] ss = a.Split(',');
                    apps.Add(new app { name = ss[0], id = ss[1], path = ss[2],
                        img = new Uri("http://" + ss[2] + ".appmaker.example/i/logo.jpg", UriKind.Absolute)
                    });
                }
                // ItemsSource is assigned after the loop because a plain List does not notify the
                // list box of later additions.
                applist.ItemsSource = apps;
            };
        }

        /// <summary>
        /// Any "share" value in the query string triggers sharing instead of loading the updates
        /// page. The browser stays hidden until brUpdates_LoadCompleted shows it.
        /// </summary>
        private void about_Loaded(object sender, RoutedEventArgs e)
        {
            string share;
            NavigationContext.QueryString.TryGetValue("share", out share);
            if (share != null)
            {
                share_Click(null,null);
            }
            else
            {
                brUpdates.Navigate(new Uri("http://appmaker.example/appdates.aspx?appid=2&m=1&p=1"));
            }
        }

        // custom class with app properties to bind the listbox of other apps
        public class app
        {
            public string name { get; set; }
            public string id;
            public string path;
            public Uri img { get; set; }
        }

        /// <summary>
        /// While the feedback panel is open, Back only closes the panel and the page stays put.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (pnfb.Visibility == Visibility.Visible)
            {
                pnfb.Visibility = Visibility.Collapsed;
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The tapped button's Tag is sent as the survey answer. The poll panel is then replaced by
        /// a thank-you line, so no second answer can be sent from this visit.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton btn = sender as RadioButton;
            string val = (string)btn.Tag;
            ws.appSoapClient ws = new ws.appSoapClient();
            ws.surveyAsync(2, val);
            App.settings.setSetting("poll", "1");
            pnPoll.Children.Clear();
            pnPoll.Children.Add(new TextBlock { Text = locals.SettResources.thanks, FontSize = 40 });
        }

        private void applist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index -1 means the selection was cleared, so no marketplace page is opened.
            if (applist.SelectedIndex > -1)
            {
                
                app a = applist.SelectedItem as app;
                MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
                marketplaceDetailTask.ContentType = MarketplaceContentType.Applications;
                // The id taken from the web-service result is the marketplace content identifier.
                marketplaceDetailTask.ContentIdentifier = a.id;
                marketplaceDetailTask.Show();
            }
        }

        private void reach_Tap(object sender, GestureEventArgs e)
        {
            var wbtask = new WebBrowserTask();
            wbtask.Uri = new Uri("http://appmaker.example/reach.aspx?app=2", UriKind.Absolute);
            wbtask.Show();
        }

        private void contact_Tap(object sender, GestureEventArgs e)
        {
            var em = new EmailComposeTask();
            // version.Text already holds "version …", so the subject reads "About torroFen version
            // …".
            em.Subject = "About torroFen " + version.Text;
            em.To = "mail@appmaker.example";
            em.Show();
            
        }

        private void brUpdates_LoadCompleted(object sender, NavigationEventArgs e)
        {
            brUpdates.Visibility = Visibility.Visible;
        }

        private void stars_Tap(object sender, GestureEventArgs e)
        {
            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
            marketplaceReviewTask.Show();
        }

        private void getfull_Tap(object sender, GestureEventArgs e)
        {
            lic.buyMarketplace();
        }

        private void lnkRate_Click(object sender, RoutedEventArgs e)
        {
            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
            marketplaceReviewTask.Show();
        }

        private void like_Click(object sender, RoutedEventArgs e)
        {
            var wbtask = new WebBrowserTask();
            wbtask.Uri = new Uri("http://torrofen.appmaker.example/like", UriKind.Absolute);
            wbtask.Show();
        }

        /// <summary>
        /// Also called with null arguments from about_Loaded when the page is opened with a "share"
        /// query value.
        /// </summary>
        private void share_Click(object sender, RoutedEventArgs e)
        {
            var shareTask = new ShareLinkTask();
                shareTask.Title = "torroFen for Windows Phone 7";
                shareTask.LinkUri = new Uri ("http://torrofen.appmaker.example", UriKind.Absolute);
                shareTask.Message = "Excellent app for personal finances. Budgeting, expense tracking, accounts, reminders, tiles, etc. I recommend this app!";
                shareTask.Show();
                
            // Waits about a second on a pool thread, then shows the feedback panel through the
            // Dispatcher, because the panel may only be changed on the UI thread.
            ThreadPool.QueueUserWorkItem((d) =>
            {
                Thread.Sleep(1000);
                this.Dispatcher.BeginInvoke(() =>
                {
                    pnfb.Visibility = Visibility.Visible;
                });
            });
        }

        private void fblike_Tap(object sender, GestureEventArgs e)
        {
            // Reuses like_Click, so the panel and the link open the same page.
            like_Click(null, null);
        }

    }
}
