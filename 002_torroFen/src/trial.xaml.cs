/*
 * Trial page that offers a full-version purchase through the Marketplace or through PayPal in an
 * embedded browser. The load handler shows PayPal controls and a sale price from App flags. The
 * PayPal button opens checkout in the browser and swaps the Back button for a status label. When a
 * loaded HTTPS PayPal page contains the checkout-done marker, the device ID and an encrypted token
 * go to the web service. Success stores the device ID under "cil" and shows the success panel.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using System.ComponentModel;
using Microsoft.Devices;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Windows.Input;

namespace torroFen {
    public partial class trial : PhoneApplicationPage {
        public trial() { InitializeComponent(); Loaded += trial_Loaded; }
        private void trial_Loaded(object sender, RoutedEventArgs e)
        {
            // PayPal controls stay in their markup state unless App.PPenabled is set.
            if (App.PPenabled)
            {
                imgPP.Visibility = Visibility.Visible;
                lbPP.Visibility = Visibility.Visible;
                btnPaypal.Visibility = Visibility.Visible;
            }
            // An empty SalePrice means no sale, so both sale price lines stay in their markup
            // state.
            if (App.SalePrice != "")
            {
                newPrice.Text = "$" + App.SalePrice;
                newpriceline.Visibility = Visibility.Visible;
                if (App.PPenabled)
                {
                    newpriceline2.Visibility = Visibility.Visible;
                    // The PayPal price comes from the Marketplace price by text replacement, so
                    // "2.99" shows as "$2.90", while a price not containing ".99" is shown
                    // unchanged.
                    newPrice2.Text = "$" + App.SalePrice.Replace(".99", ".90");
                }
            }
        }

        private void btnMkt_Click(object sender, RoutedEventArgs e) { lic.buyMarketplace(); }
        private void btnPaypal_Click(object sender, RoutedEventArgs e)
        {
            url.Text = "https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=" + lic.ppID;
            
            bar.Visibility = Visibility.Visible;
            browser.Navigate(new Uri(url.Text));
            pnPaypal.Visibility = Visibility.Visible;
            
            lbstatus.Visibility = Visibility.Visible;
            btnBack.Visibility = Visibility.Collapsed;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (!url.Text.StartsWith("http"))
                {
                    url.Text = "http://" + url.Text;
                }
                browser.Navigate(new Uri(url.Text));
                // Moving focus to the page takes it off the text box.
                this.Focus();
            }
        }

        private void url_GotFocus(object sender, RoutedEventArgs e)
        {
            url.SelectAll();
        }

        /// <summary>
        /// The address box follows the browser's actual location, and the progress bar is shown
        /// only while the address contains "paypal".
        /// </summary>
        private void browser_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            url.Text = e.Uri.AbsoluteUri.ToString();
            if (url.Text.Contains("paypal"))
            {
                bar.Visibility = Visibility.Visible;
            }
            else
            {
                bar.Visibility = Visibility.Collapsed;
            }
            lbstatus.Visibility = Visibility.Collapsed;
        }

        private void browser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {            
            animbar.Stop();
            // Pages not served over HTTPS from a PayPal host are never scanned for the completion
            // marker.
            if (!IsPaypalPage(e.Uri))
            {
                return;
            }
            string fullPage = browser.SaveToString();
            // A marker found at index 0 is not treated as a match, because only a result greater
            // than 0 counts.
            if (fullPage.IndexOf("xpt/Checkout/wps/Done") > 0)
            {
                bar.Visibility = Visibility.Collapsed;
                string devid = lic.GetDeviceUniqueID();
                // The token joins fixed text, the literal 2 and the device ID, then passes it
                // through lic.Encrypt. The same 2 is sent as the second argument on the next call.
                string client = lic.Encrypt("SALT_PREFIX_PLACEHOLDER" + 2.ToString() + devid + "SALT_SUFFIX_PLACEHOLDER");
                ws.appSoapClient cals = new ws.appSoapClient();
                cals.InnerChannel.OperationTimeout = new TimeSpan(0, 0, 20);
                cals.cilgerAsync(devid, 2, client);
                cals.cilgerCompleted += (a, c) =>
                {
                    // A false result leaves the page unchanged, with no message and no stored
                    // setting.
                    if (c.Result)
                    {
                        App.settings.setSetting("cil", devid);
                        pnSuccess.Visibility = Visibility.Visible;
                        txtresult.Text = locals.SettResources.order;
                    }
                };
                cals.CloseAsync();
            }
        }

        private void btnfullver_Click(object sender, RoutedEventArgs e)
        {
            lic.buyMarketplace();
        }

        private static bool IsPaypalPage(Uri uri)
        {
            if (uri == null || !uri.IsAbsoluteUri || uri.Scheme != Uri.UriSchemeHttps)
            {
                return false;
            }
            string host = uri.Host.ToLowerInvariant();
            return host == "paypal.com" || host.EndsWith(".paypal.com");
        }

        /// <summary>
        /// Saves the App values into page State so they can be restored when the page is navigated
        /// to again.
        /// </summary>
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            State["PPenabled"] = App.PPenabled;
            State["SalePrice"] = App.SalePrice;
            base.OnNavigatedFrom(e);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Both keys are written together in OnNavigatedFrom, so checking one is taken to cover
            // the other.
            if (State.ContainsKey("PPenabled"))
            {
                App.PPenabled = (bool)State["PPenabled"];
                App.SalePrice = (string)State["SalePrice"];
             }
            base.OnNavigatedTo(e);
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, CancelEventArgs e)
        {
            // After a successful order, Back leaves the page normally. While PayPal is open, Back
            // only closes the browser panel.
            if (pnSuccess.Visibility == Visibility.Visible)
            {
                e.Cancel = false;
            }
            else
            {
                if (pnPaypal.Visibility == Visibility.Visible)
                {
                    pnPaypal.Visibility = Visibility.Collapsed;
                    bar.Visibility = Visibility.Collapsed;
                    btnBack.Visibility = Visibility.Visible;
                    animbar.Stop();
                    e.Cancel = true;
                }
            }
        }

        private void share_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/about.xaml?share=1", UriKind.Relative));
            // RemoveBackEntry is posted through the thread pool and dispatcher so it runs after
            // Navigate returns, which can drop this page from the back stack.
            ThreadPool.QueueUserWorkItem((d) => { Dispatcher.BeginInvoke(new Action(() => { NavigationService.RemoveBackEntry(); })); });
        }

        private void browser_Navigating(object sender, NavigatingEventArgs e)
        {
            animbar.Begin();
        }

    }    
}
