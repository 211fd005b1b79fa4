/*
 * Checks a typed password against the stored `pwd` setting before opening the main page. Each key
 * press is recorded in the `pwd` field while the box shows bullets only. Enter or the button
 * encrypts the recorded text and compares it with the setting. Back marks the app locked and
 * throws to leave.
 */
using System;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace torroFen
{
    public partial class _lock : PhoneApplicationPage
    {
        /// <summary>
        /// Holds the characters actually typed, because the visible box text is overwritten with
        /// bullets after every key.
        /// </summary>
        String pwd = "";

        // Constructor
        public _lock()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(_lock_Loaded);
        }

        void _lock_Loaded(object sender, RoutedEventArgs e)
        {
            // Focusing the box on load lets the user type without tapping it first.
            PWD.Focus(); 
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            String ccode = App.settings.getSetting("pwd");
            // The setting holds encrypted output, so the typed text goes through the same
            // `Encrypt` call and the two results are compared as strings.
            if (lic.Encrypt(pwd) == ccode)
            {
                App.LOCKED = false;
                NavigationService.Navigate(new Uri("/mainpage.xaml", UriKind.Relative));
            }
            else
            {
                // On a mismatch, `pwd` is left as typed, so further keys keep appending to it.
                PWD.Foreground = new System.Windows.Media.SolidColorBrush(App.getColor(4));
            }
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Both flags are set before the throw, so they are in place for whatever catches the
            // exception.
            App.LOCKED = true;
            App.FLAG = 1; //quit
            throw new Exception("quit");
        }

        private void PWD_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Unknown) return; //unknown key
            // Shift, Ctrl, Alt, the arrows and the other keys before D0 type no character, except
            // Space; Back and Enter are handled below.
            if (e.Key < Key.D0 && e.Key != Key.Back && e.Key != Key.Enter && e.Key != Key.Space) return;

            if (e.Key == Key.Back)
            {
                // Backspace on an empty `pwd` leaves it empty instead of failing in `Substring`.
                pwd = pwd.Length > 0 ? pwd.Substring(0, pwd.Length - 1) : "";
                return;
            }
            else if (e.Key == Key.Enter)
            {
                // Passing nulls works only because `button1_Click` ignores both arguments.
                button1_Click(null, null);
                return;
            }
            else
            {
                pwd += (char)e.PlatformKeyCode;
            }

            // The typed character is already in the box at this point, so its length is the new
            // count; for example "●●a" (length 3) becomes "●●●". PadLeft never shortens the
            // string, so an empty box still gets one bullet.
            PWD.Text = "●".PadLeft(PWD.Text.Length, '●');
                
            // Moves the caret to the end so the next character lands after the bullets.
            PWD.Select(PWD.Text.Length, 0);
        }
    }
}
