/*
 * Swaps the page's application bar for a single hide-keyboard button while a text or password box
 * has focus, and restores the original bar when focus moves elsewhere. The constructor hooks the
 * page's GotFocus event, which bubbles up from child controls, so one handler sees focus changes
 * inside the page. Clicking the button focuses the page itself, which runs the restore branch. The
 * saved buttons, visibility and menu flag pass from the swap branch to the restore branch, and
 * SIPshown stops a second text box from overwriting them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Microsoft.Phone;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Controls;

namespace torroFen
{
    public class SIPButton
    {
        private ApplicationBarIconButton SIPbtn;
        private List<ApplicationBarIconButton> tempBarbtns;
        private bool SIPshown = false;
        private bool hadMenu;
        private bool hadAPPbar;
        private PhoneApplicationPage P;
        private IApplicationBar A;

        public SIPButton (PhoneApplicationPage pageHost, IApplicationBar appBar)
        {
            A = appBar;
            P = pageHost;
            P.GotFocus += new RoutedEventHandler(image_GotFocus);

            SIPbtn = new ApplicationBarIconButton();
            SIPbtn.IconUri = new Uri("icons/appbar.download.rest.png", UriKind.Relative);
            SIPbtn.Text = locals.AppResources.hideSIP;
            SIPbtn.Click += delegate(object s, EventArgs a)
            {
                P.Focus();
            };
        }

        private void image_GotFocus(object sender, RoutedEventArgs e)
        {
            // The types are compared exactly, so a control derived from TextBox or PasswordBox
            // takes the restore branch instead.
            if 
            (e.OriginalSource.GetType().Equals(new TextBox().GetType())
            || e.OriginalSource.GetType().Equals(new PasswordBox().GetType()))
            {
                if (SIPshown == false)
                {
                    hadAPPbar = A.IsVisible; hadMenu = A.IsMenuEnabled;
                    // The bar is forced visible so the button can be reached even on a page that
                    // hid it, and the menu is turned off while the keyboard is up.
                    A.IsVisible = true; A.IsMenuEnabled = false;
                    tempBarbtns = new List<ApplicationBarIconButton>();
                    int intbtn = A.Buttons.Count;
                    // Walking backwards keeps RemoveAt from shifting indexes not yet visited, and
                    // Insert(0) rebuilds the saved list in its original order.
                    for (int i = intbtn - 1; i >= 0; i--)
                    {
                        tempBarbtns.Insert(0, (ApplicationBarIconButton)A.Buttons[i]);
                        A.Buttons.RemoveAt(i);
                    }
                    A.Buttons.Add(SIPbtn);
                    SIPshown = true;
                }
            }
            else
            {
                if (SIPshown)
                {
                    A.IsVisible = hadAPPbar; 
                    A.IsMenuEnabled = hadMenu;
                    A.Buttons.Clear();
                    foreach (ApplicationBarIconButton btnn in tempBarbtns)
                    { A.Buttons.Add(btnn); }
                    SIPshown = false;

                }
            }
        }

    }
}
