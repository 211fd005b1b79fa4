/*
 * Shows a promotional image taken from the application resources and offers the app named by
 * App.adUri in the Marketplace. Tapping the image or the install button opens its Marketplace
 * details page. When no adUri is set, the page returns at once on load instead of showing
 * anything. The continue control goes back, and the text block opens the trial page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace torroFen
{
    public partial class Ad : PhoneApplicationPage
    {
        public Ad()
        {
            InitializeComponent();
            // The cast uses as, so a resource of another type leaves the image with no source.
            adsrc.Source = Application.Current.Resources["AD"] as System.Windows.Media.Imaging.WriteableBitmap;
            adsrc.MouseLeftButtonDown += (no, ne) => { doInstall(); };
            Loaded += new RoutedEventHandler(Ad_Loaded);
        }

        void Ad_Loaded(object sender, RoutedEventArgs e)
        {
            // With no app identifier there is nothing to install, so the page leaves before the
            // intro animation starts.
            if (App.adUri == null)
            {
                NavigationService.GoBack();
                return;
            }
            adin.Begin();
        }

        private void _continue_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            NavigationService.GoBack();
        }

        void doInstall()
        {
            MarketplaceDetailTask m = new MarketplaceDetailTask();
            m.ContentIdentifier = App.adUri;
            m.ContentType = MarketplaceContentType.Applications;
            m.Show();
        }

        private void install_Click(object sender, RoutedEventArgs e)
        {
            doInstall();
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            NavigationService.Navigate(new Uri("/trial.xaml", UriKind.Relative));
        }

    }
}
