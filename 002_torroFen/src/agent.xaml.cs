/*
 * Binds three checkboxes on a settings page to values stored through App.settings. The background
 * agent flag is stored as "1" or an empty string. It defaults to "1", so the agent counts as
 * enabled until the user turns it off. Turning it off also unregisters the scheduled action named
 * torroFen_Agent.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using torroFen.locals;

namespace torroFen
{
    public partial class agent : PhoneApplicationPage
    {
        public agent()
        {
            InitializeComponent();
            chkAgent.IsChecked = App.settings.getSetting("agent", "1") == "1";
            // The stored value is the localized reminder text, so the box counts as checked
            // whenever that text is non-empty.
            chkRemindAdd.IsChecked = App.settings.getSetting("loc_notransacs", "").Length > 0;
            chkReminders.IsChecked = true;
        }

        private void chkRemindAdd_Unchecked(object sender, RoutedEventArgs e)
        {
            App.settings.setSetting("loc_notransacs", "");
        }

        private void chkRemindAdd_Checked(object sender, RoutedEventArgs e)
        {
            // Checking stores the localized text itself rather than a flag, and the constructor
            // reads that text back.
            App.settings.setSetting("loc_notransacs", SettResources.notransacs);
        }

        private void chkAgent_Checked(object sender, RoutedEventArgs e)
        {
            App.settings.setSetting("agent", "1");
        }

        private void chkAgent_Unchecked(object sender, RoutedEventArgs e)
        {
            App.settings.setSetting("agent", "");
            // Remove is only called after Find reports a registered action with this name.
            if (ScheduledActionService.Find("torroFen_Agent") != null)
                ScheduledActionService.Remove("torroFen_Agent");
        }

        private void chkReminders_Checked(object sender, RoutedEventArgs e)
        {
        }
    }
}
