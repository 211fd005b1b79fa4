/*
 * Edits and stores the app's options on a phone settings page, and runs manual backup and restore
 * of the app's local XML data files through Dropbox or through an e-mail web service. Loaded fills
 * the controls from App.settings. The save button writes them back, calls App.settings.Save and
 * App.load, then leaves the page. The willbeback flag makes Loaded skip that refill when the user
 * returns from a child page, so unsaved edits survive. Password boxes never hold the typed text:
 * buildpass collects it into the fields pwd_1 to pwd_4 and shows dots. Backup optionally encrypts
 * each .xml file into a .sxml copy, zips the files into a .mobak file and uploads it and pending
 * receipt files one at a time; restore downloads the newest .mobak, checks its password, replaces
 * the data files, decrypts them and creates empty placeholders for remote receipts before
 * reloading the app.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using Agent;
using Microsoft.Phone.Tasks;
using System.Windows.Media;
using System.Windows.Input;
using System.Globalization;
using Dropbox;
namespace torroFen
{
    public partial class settingsPage : PhoneApplicationPage
    {
        /// <summary>
        /// Set when the page navigates to the agent, quick tiles, rates or color page. The next
        /// Loaded event then clears it and returns at once, so the controls keep the user's unsaved
        /// edits instead of being refilled from settings.
        /// </summary>
        bool willbeback = false;
        public settingsPage()
        {
            InitializeComponent();
            // The currency list shows only the ISO currency symbol of the region named by
            // App.CULTURE; okculture_Click rebuilds it the same way when the culture changes.
            RegionInfo ri = new RegionInfo(App.CULTURE);
            curr.addItem(ri.ISOCurrencySymbol, 0, "");
            curr.selectedIndex = 0;
            this.Loaded += new RoutedEventHandler(settingsPage_Loaded);
            SIPButton sip = new SIPButton(this, ApplicationBar);
            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).Text = locals.AppResources.save;
            ((ApplicationBarIconButton)ApplicationBar.Buttons[1]).Text = locals.AppResources.cancel;
            opDrop.Content += " (Dropbox)";
            // During the tutorial no backup can be started from this page.
            if (App.showTutorial)
                btnBackup.IsEnabled = false;
        }

        /// <summary>
        /// Loaded can fire again when the page is shown after a back navigation, not only on first
        /// display, which is why willbeback exists.
        /// </summary>
        void settingsPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (willbeback)
            {
                willbeback = false;
                return;
            }
            // Each option is kept as the text of a bool. The second argument is the default used
            // when the key is absent, so tabPipe and tabAccounts start off and tabBalance and
            // tabBudgets start on.
            tabPipe.IsChecked = Convert.ToBoolean(App.settings.getSetting("tabPipe", "False"));
            tabBalance.IsChecked = Convert.ToBoolean(App.settings.getSetting("tabBalance", "True"));
            tabBudgets.IsChecked = Convert.ToBoolean(App.settings.getSetting("tabBudgets", "True"));
            tabAccounts.IsChecked = Convert.ToBoolean(App.settings.getSetting("tabAccounts", "False"));
            // A lockWhen of -1 means no lock; any other value is the index in the lockWhen list.
            // Calling uselock_Click directly brings the enabled state of the two lock lists in
            // line with the checkbox.
            uselock.IsChecked = App.lockWhen > -1;
            uselock_Click(null, null);
            lockWhen.SelectedIndex = App.lockWhen > -1 ? App.lockWhen : 0;
            protectmode.SelectedIndex = Convert.ToInt16(App.settings.getSetting("protectmode", "0"));
            // The stored password is never shown; ten dots only signal that one exists. The
            // characters the user types later go into pwd_1 and pwd_2 through buildpass.
            if (App.settings.getSetting("pwd","") != "")
            {
                pwd.Text = "●●●●●●●●●●";
                pwd2.Text = "●●●●●●●●●●";
            }
            // The default "06" checks the boxes at index 0 and 6, which setweekdays labels as
            // Sunday and Saturday.
            setweekdays(App.settings.getSetting("notwork", "06"));
            daysUpcom.Text = App.settings.getSetting("daysUpcom", "5");            
            email.Text = App.settings.getSetting("backupemail", ""); 
            // lastBU and lastRE are written with the invariant culture by backupDone and
            // catchBackup, so they are parsed back with it and then shown in the local format.
            string d = App.settings.getSetting("lastBU", "");
            if (d.Length > 0)
                lastbackup.Text = string.Format(locals.SettResources.lastbackup, DateTime.Parse(d, CultureInfo.InvariantCulture).ToString("dd ddd h:mm tt"));
            d = App.settings.getSetting("lastRE", "");
            if (d.Length > 0)
                lastrestore.Text = string.Format(locals.SettResources.lastbackup, DateTime.Parse(d, CultureInfo.InvariantCulture).ToString("dd ddd h:mm tt"));
            // When a page query value is present, it opens that pivot item directly. For example,
            // page=1 selects the item where Pivot_SelectionChanged shows the restore password box.
            string page = null;
            NavigationContext.QueryString.TryGetValue("page", out page);
            if (page != null)
                pivot.SelectedIndex = Convert.ToInt16(page);

            // Any non-empty cloudbackup value means Dropbox. E-mail is set to the opposite, so
            // exactly one of the two options is checked.
            opDrop.IsChecked = App.settings.getSetting("cloudbackup", "") != "";
            ckautobackup.IsChecked = App.settings.getSetting("autoBU", "").Length > 0;
            ckonlywifi.IsChecked = App.settings.getSetting("wifiBU", "").Length > 0;
            opEmail.IsChecked = !opDrop.IsChecked.Value;
            c1.Fill = new SolidColorBrush(App.getColor(1));
            c2.Fill = new SolidColorBrush(App.getColor(2));
            c3.Fill = new SolidColorBrush(App.getColor(3));
            c4.Fill = new SolidColorBrush(App.getColor(4));
        }

        /// <summary>
        /// The days string holds one digit for each checked day. wd starts at the most recent
        /// Sunday (DayOfWeek is 0 for Sunday), so d0 gets Sunday's short name and d6 gets
        /// Saturday's, in the current culture. For example, "15" checks d1 and d5, Monday and
        /// Friday. Boxes are only ever checked here, never cleared.
        /// </summary>
        void setweekdays(string days)
        {
            DateTime wd = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
            for (int i = 0; i < 7; i++, wd = wd.AddDays(1))
                switch (i)
                {
                    case 0:
                        d0.Content = wd.ToString("ddd");
                        if (days.IndexOf("0") > -1)
                            d0.IsChecked = true;
                        break;
                    case 1:
                        d1.Content = wd.ToString("ddd");
                        if (days.IndexOf("1") > -1)
                            d1.IsChecked = true;
                        break;
                    case 2:
                        d2.Content = wd.ToString("ddd");
                        if (days.IndexOf("2") > -1)
                            d2.IsChecked = true;
                        break;
                    case 3:
                        d3.Content = wd.ToString("ddd");
                        if (days.IndexOf("3") > -1)
                            d3.IsChecked = true;
                        break;
                    case 4:
                        d4.Content = wd.ToString("ddd");
                        if (days.IndexOf("4") > -1)
                            d4.IsChecked = true;
                        break;
                    case 5:
                        d5.Content = wd.ToString("ddd");
                        if (days.IndexOf("5") > -1)
                            d5.IsChecked = true;
                        break;
                    case 6:
                        d6.Content = wd.ToString("ddd");
                        if (days.IndexOf("6") > -1)
                            d6.IsChecked = true;
                        break;
                }
        }

        /// <summary>
        /// This is the inverse of setweekdays: digits are appended in box order. Checking Monday
        /// and Friday gives "15", and no checked day gives an empty string.
        /// </summary>
        string getweekdays()
        {
            string res = "";
            if (d0.IsChecked.Value) res += "0";
            if (d1.IsChecked.Value) res += "1";
            if (d2.IsChecked.Value) res += "2";
            if (d3.IsChecked.Value) res += "3";
            if (d4.IsChecked.Value) res += "4";
            if (d5.IsChecked.Value) res += "5";
            if (d6.IsChecked.Value) res += "6";
            return res;
        }

        /// <summary>
        /// Blocked during the tutorial. Otherwise it sets App.pinmode and App.msg and opens the
        /// main page.
        /// </summary>
        void Button_Click(object sender, RoutedEventArgs e)
        {
            if (App.showTutorial)
            {
                MessageBox.Show(locals.SettResources.noEdit, locals.SettResources.setIndicators, MessageBoxButton.OK);
                return;
            }
            App.pinmode = true;
            App.msg = locals.SettResources.setIndicators;
            NavigationService.Navigate(new Uri("/mainpage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// True once a character has been typed into pwd or pwd2, but not the backup or restore
        /// boxes. Only then is a new password saved.
        /// </summary>
        bool pwdSet=false;
        /// <summary>
        /// Save button of the application bar. While the Dropbox login dialog is open, the same
        /// button confirms that dialog instead of saving.
        /// </summary>
        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            if (drop_dialog.Visibility == Visibility.Visible)
            {
                drop_ok_Click();
                return;
            }

            if (pwdSet || uselock.IsChecked.Value)
            {
                // When the lock is on or a new password was typed, both entries must match and the
                // box must be non-empty, or nothing is saved.
                if (pwd_1 != pwd_2 || pwd.Text == "")
                {
                    MessageBox.Show(torroFen.locals.SettResources.pwdNoMatch);
                    return;
                }
            }
            App.settings.manualSave = true;
            // Bools are stored as "True" or "False", which is the form Convert.ToBoolean reads
            // back in Loaded.
            App.settings.setSetting("tabPipe", tabPipe.IsChecked.Value.ToString());
            App.settings.setSetting("tabBalance", tabBalance.IsChecked.Value.ToString());
            App.settings.setSetting("tabBudgets", tabBudgets.IsChecked.Value.ToString());
            App.settings.setSetting("tabAccounts", tabAccounts.IsChecked.Value.ToString());
            App.settings.setSetting("CULTURE", App.CULTURE);
            // The protect mode is stored only while the lock is on. Turning the lock off writes
            // lockWhen as -1 and keeps the old protectmode value.
            if (uselock.IsChecked.Value)
            {
                App.settings.setSetting("lockWhen", lockWhen.SelectedIndex.ToString());
                App.lockWhen = lockWhen.SelectedIndex;
                App.settings.setSetting("protectmode", protectmode.SelectedIndex.ToString());
            }
            else
            {
                App.settings.setSetting("lockWhen", "-1");
                App.lockWhen = -1;
            }

            // Only a newly typed password is stored, in the form lic.Encrypt returns.
            // btnBackup_Click compares a typed backup password against this same encrypted form.
            if (pwdSet)
                App.settings.setSetting("pwd", lic.Encrypt(pwd_1)); 
            
            App.settings.setSetting("notwork", getweekdays());
            int days = 0;
            // Text that is not a number leaves the old value. Larger numbers are capped, so "20"
            // is stored as "15".
            if (int.TryParse(daysUpcom.Text, out days))
                App.settings.setSetting("daysUpcom", Math.Min(days, 15).ToString());
            // Auto backup stays on only while Dropbox is chosen.
            App.settings.setSetting("cloudbackup", opDrop.IsChecked.Value ? "1" : "");
            App.settings.setSetting("autoBU", (opDrop.IsChecked.Value && ckautobackup.IsChecked.Value) ? "1" : "");
            App.settings.setSetting("wifiBU", ckonlywifi.IsChecked.Value ? "1" : "");
            // Color.ToString gives "#AARRGGBB", and Substring(3) drops the "#" and the alpha pair.
            // For example, #FF3366CC is stored as "#3366CC".
            App.settings.setSetting("c1", "#" + ((SolidColorBrush)c1.Fill).Color.ToString().Substring(3));
            App.settings.setSetting("c2", "#" + ((SolidColorBrush)c2.Fill).Color.ToString().Substring(3));
            App.settings.setSetting("c3", "#" + ((SolidColorBrush)c3.Fill).Color.ToString().Substring(3));
            App.settings.setSetting("c4", "#" + ((SolidColorBrush)c4.Fill).Color.ToString().Substring(3));
            App.settings.Save();
            App.load();
            // In the tutorial the page returns to where it came from; otherwise it goes to the
            // main page.
            if (App.showTutorial)
            {
                NavigationService.GoBack();
                return;
            }
            NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Also called with null arguments from Loaded. It reads only the checkbox, so the
        /// arguments are never used.
        /// </summary>
        private void uselock_Click(object sender, RoutedEventArgs e)
        {
            lockWhen.IsEnabled = uselock.IsChecked.Value;
            protectmode.IsEnabled = uselock.IsChecked.Value;
        }

        private void rates_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/rates.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Cancel button. It closes the Dropbox dialog if that is open; otherwise it leaves the
        /// page without saving anything.
        /// </summary>
        void btnCancel_Click(object sender, EventArgs e)
        {
            if (drop_dialog.Visibility == Visibility.Visible)
            {
                drop_cancel_Click();
                return;
            }

            NavigationService.GoBack();
        }

        /// <summary>
        /// Shared by the four password boxes. res is the field holding the real text for that box,
        /// passed by ref so the field itself changes, while the box shows only dots of the same
        /// length. For example, typing "ab" leaves res as "ab" and the box showing "●●".
        /// </summary>
        void buildpass(ref string res, KeyEventArgs e, TextBox pwd)
        {
            // Key.Unknown is ignored and changes nothing in the buffer.
            if (e.Key == Key.Unknown) return;
            // Shift, Ctrl, Alt, the arrows and the other keys before D0 type no character, except
            // Space, as on the lock page.
            if (e.Key < Key.D0 && e.Key != Key.Back && e.Key != Key.Enter && e.Key != Key.Space) return;
            // Back drops the last collected character; an empty buffer stays empty.
            if (e.Key == Key.Back)
            {
                res = res.Length > 0 ? res.Substring(0, res.Length - 1) : "";
                return;
            }
            // Enter acts as the save button, even when pressed in the backup or restore boxes.
            if (e.Key == Key.Enter)
            {
                ApplicationBarIconButton_Click(null, null);
                return;
            }
            // The character comes from the platform key code. The box text is then masked and the
            // caret moved to its end, so further typing appends.
            res += (char)(e.PlatformKeyCode);
            pwd.Text = "".PadLeft(pwd.Text.Length, '●');
            pwd.Select(pwd.Text.Length, 0);
            // Only the lock password boxes mark a new password to save. The backup and restore
            // boxes only feed pwd_3 and pwd_4.
            if (pwd.Name != "pwdBackup" && pwd.Name != "pwdRestore")
                pwdSet = true;
        }
        /// <summary>
        /// pwd_1 and pwd_2 hold the two entries of the new lock password, and save requires them to
        /// be equal.
        /// </summary>
        string pwd_1 = "";
        private void pwd_KeyUp(object sender, KeyEventArgs e)
        {
            buildpass(ref pwd_1, e, sender as TextBox);
        }
        string pwd_2 = "";
        private void pwd2_KeyUp(object sender, KeyEventArgs e)
        {
            buildpass(ref pwd_2, e, sender as TextBox);
        }
        /// <summary>
        /// Password typed for backup encryption; an empty value means the backup is not encrypted.
        /// </summary>
        string pwd_3 = "";
        /// <summary>
        /// Builds a .mobak zip of the data files and sends it through Dropbox or by e-mail. A typed
        /// backup password must equal the stored lock password, which is checked by comparing their
        /// encrypted forms.
        /// </summary>
        private void btnBackup_Click(object sender, RoutedEventArgs e)
        { 
            // create encrypted backup file and byte array
            bool encrypt = pwd_3.Length > 0;
            if (encrypt && App.settings.getSetting("pwd", "") != lic.Encrypt(pwd_3))
            {
                MessageBox.Show(locals.SettResources.wrongPwd + " " + locals.SettResources.noPwd,
                    locals.SettResources.encrypt, MessageBoxButton.OK);
                return;
            }

            // The name is the format MMM_dd_yyyy, plus "_Encrypted" only for an encrypted e-mail
            // backup, then .mobak. A second backup on the same day reuses the same name.
            string filename = DateTime.Today.ToString("MMM_dd_yyyy") +
                ((encrypt && opEmail.IsChecked.Value) ? "_Encrypted" : "") + ".mobak";

            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();

            // A non-empty dobackup setting means the data file itself must be uploaded to Dropbox.
            // backupDone clears it after a full success.
            bool mbfile = App.settings.getSetting("dobackup", "").Length > 0;

            // Each .xml file is loaded, its root element is encrypted with pwd_3, and the result
            // is written as an "encrypted" element to a .sxml file with the same name. The .xml
            // originals are left in place.
            if (encrypt)
            {
                // encrypt the xml files
                IsolatedStorageFileStream isoStream = null;
                string[] files = store.GetFileNames("*.xml");
                if (files.Length > 0)
                    for (int i = 0; i < files.Length; i++)
                        if (files[i].EndsWith(".xml"))
                        {
                            isoStream = new IsolatedStorageFileStream(files[i],
                                    FileMode.Open,
                                   store);
                            XDocument doc = XDocument.Load(isoStream);
                            isoStream.Close();
                            security sec = new security();
                            string enc = sec.Encrypt(doc.Root.ToString(), pwd_3);
                            doc = new XDocument(new XElement("encrypted", enc));
                            isoStream = new IsolatedStorageFileStream(files[i].Replace(".xml", ".sxml"),
                                                FileMode.Create,
                                               store);
                            doc.Save(isoStream);
                            isoStream.Close();
                        }
            }
            Agent.Zip2 zp = new Agent.Zip2();
            // The pattern passed to Zip2 is .*\.xml, or .*\.sxml when encrypting.
            zp.Zip(filename, ".*\\." + (encrypt ? "s" : "") + "xml");
            // The whole zip is read into res, which the e-mail path passes to sendMailAsync
            // together with the file name.
            IsolatedStorageFileStream isoS = store.OpenFile(filename, FileMode.Open);
            byte[] res = new byte[isoS.Length];
            isoS.Read(res, 0, (int)isoS.Length);
            isoS.Close();
            isoS.Dispose();
            // Idle detection is turned off while the upload runs, and backupDone turns it on
            // again.
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;

            if (opDrop.IsChecked.Value)
            {
                string tok = App.settings.getSetting("dropkey", "");
                string sec = App.settings.getSetting("dropsec", "");
                // Without a stored token the login dialog opens and nothing is sent, so the backup
                // must be started again.
                if (tok == "")
                {
                    drop_dialog.Visibility = Visibility.Visible;
                    return;
                }
                pnWait.Visibility = Visibility.Visible;
                WP7Dropbox box = new WP7Dropbox("YOUR_DROPBOX_APP_KEY", "YOUR_DROPBOX_APP_SECRET");
                box.userToken = new Token() { token = tok, secret = sec };
                // queue lists every file to upload, in order: the .mobak first when mbfile is set,
                // then the receipt entries added below.
                List<string> queue = new List<string>();
                Stream memstr = null;
                if (mbfile)
                    queue.Add(filename);
                // Each application setting whose value is false adds its key, which is then used
                // as a file path in the store. A key is removed from those settings only after its
                // own upload succeeds.
                IsolatedStorageSettings.ApplicationSettings.Where(pkg => !(bool)pkg.Value).ToList().ForEach(f => queue.Add(f.Key));
                // Nothing pending counts as a successful backup.
                if (queue.Count == 0)
                {
                    backupDone(true);
                    return;
                }
                string dir = App.settings.getSetting("dropdir", "My receipts");
                // The callback below shares index. Each fileUploadedGeneric event handles
                // queue[index], then opens and posts the next file, so uploads run one after
                // another.
                int index = 0;
                box.fileUploadedGeneric += (bool uploaded) =>
                    {
                        if (uploaded)
                        {
                            // When mbfile is set, position 0 is the .mobak itself, which is not a
                            // settings key, so only receipt entries are removed.
                            if (!mbfile || index !=0)
                            {
                                IsolatedStorageSettings.ApplicationSettings.Remove(queue[index]);
                                IsolatedStorageSettings.ApplicationSettings.Save();
                            }
                            // A sent entry is blanked, and any entry still non-empty at the end
                            // marks a failed upload. For example, queue [backup, a, b] with b
                            // failing leaves er as "x" and calls backupDone(false).
                            queue[index] = "";
                        }
                        index++;
                        // The file just sent is closed before the next one is opened or the backup ends.
                        memstr.Close();
                        if (index >= queue.Count)
                        {
                            string er = "";
                            foreach (string s in queue)
                                if (s.Length > 0)
                                    er += "x";
                            // backupDone changes controls and shows a message, so it is run
                            // through the Dispatcher.
                            Dispatcher.BeginInvoke(() => 
                            { 
                                backupDone(er.Length == 0); 
                            });
                            return;
                        }
                        memstr = store.OpenFile(queue[index], FileMode.Open);
                        // Receipts go to the dropdir folder, named without their local "receipts\"
                        // prefix.
                        box.postFile(memstr, dir, queue[index].Replace(@"receipts\", ""));
                    };
                // Posting the first queue entry starts the chain. The .mobak goes to the
                // torroFen_data folder, which restore lists, and receipts go to dropdir.
                if (mbfile)
                {
                    memstr = store.OpenFile(filename, FileMode.Open);
                    box.postFile(memstr, "torroFen_data", filename);
                }
                else
                {
                    memstr = store.OpenFile(queue[index], FileMode.Open);
                    box.postFile(memstr, dir, queue[index].Replace(@"receipts\", ""));
                }
            }
            // if email chosen send email now
            else if (email.Text.Contains("@"))
            {
                // Reached only when e-mail is chosen and the address contains "@". Otherwise
                // nothing is sent, though the lines after this branch still run.
                pnWait.Visibility = Visibility.Visible;
                isoS.Close();
                // The web service call gets 60 seconds, and f_sendMailCompleted reports the result
                // and hides the wait panel.
                torroFen.mbbu.mbbuSoapClient client = new torroFen.mbbu.mbbuSoapClient();
                client.InnerChannel.OperationTimeout = new TimeSpan(0, 0, 60);
                client.sendMailAsync(email.Text,
                     "torroFen Backup (" + DateTime.Today.ToString("MMM-dd-yyyy") + ")",
                     "Manual backup",
                     res,
                     filename,
                     DateTime.Now.ToString());

                client.sendMailCompleted += new EventHandler<torroFen.mbbu.sendMailCompletedEventArgs>(f_sendMailCompleted);
            }

            // Reached after the e-mail request starts or when nothing was sent. The address and
            // the backup choice are stored for next time.
            this.Focus();
            App.settings.setSetting("backupemail", email.Text);
            App.settings.setSetting("cloudbackup", opDrop.IsChecked.Value ? "1" : "");
        }

        /// <summary>
        /// Ends a Dropbox backup. On success it clears all application settings, which drops every
        /// pending receipt key, resets dobackup, records lastBU and disables the backup button. In
        /// either case it hides the wait panel and turns idle detection back on.
        /// </summary>
        void backupDone(bool ok)
        {
            if (ok)
            {
                IsolatedStorageSettings.ApplicationSettings.Clear();
                IsolatedStorageSettings.ApplicationSettings.Save();
                lbreceipts.Text = string.Format(locals.SettResources.backuprcpt, "0");
                App.settings.setSetting("dobackup", "");
                // Written in a fixed 24-hour format with the invariant culture, because Loaded
                // parses it with the invariant culture.
                App.settings.setSetting("lastBU", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
                // Shown right away in the same local format that Loaded uses.
                lastbackup.Text = string.Format(locals.SettResources.lastbackup,
                    DateTime.Now.ToString("dd ddd h:mm tt"));
                btnBackup.IsEnabled = false;
                this.Focus();
                MessageBox.Show(locals.SettResources.okcloud, "Dropbox", MessageBoxButton.OK);
            }
            else
            {
                MessageBox.Show(locals.SettResources.dropboxFileErr, "Dropbox", MessageBoxButton.OK);
            }
            pnWait.Visibility = System.Windows.Visibility.Collapsed;
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled;
        }

        /// <summary>
        /// Success needs both no transport error and a true result from the service.
        /// </summary>
        void f_sendMailCompleted(object sender, torroFen.mbbu.sendMailCompletedEventArgs e)
        {
            if ((e.Error == null) && (e.Result))
                MessageBox.Show(email.Text, torroFen.locals.SettResources.sentTo, MessageBoxButton.OK);
            else
                MessageBox.Show(torroFen.locals.SettResources.uploadError);
            pnWait.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Password typed for restoring an encrypted backup. Its box is shown only when a lock
        /// password is stored.
        /// </summary>
        string pwd_4 = "";
        /// <summary>
        /// Asks for confirmation, then fetches a backup. It uses Dropbox, or the e-mail service
        /// when the token is longer than three characters, and hands the bytes to catchBackup.
        /// </summary>
        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("", locals.SettResources.doRestore + "?", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;

            if (opDrop.IsChecked.Value)
            {
                string tok = App.settings.getSetting("dropkey", "");
                string sec = App.settings.getSetting("dropsec", "");
                if (tok == "")
                {
                    drop_dialog.Visibility = Visibility.Visible;
                    return;
                }
                WP7Dropbox box = new WP7Dropbox("YOUR_DROPBOX_APP_KEY", "YOUR_DROPBOX_APP_SECRET");
                box.userToken = new Token() { token = tok, secret = sec };
                // A failed listing or download ends the wait with Dropbox's error.
                Action failed = () => Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show(locals.SettResources.dropboxerror, "Dropbox", MessageBoxButton.OK);
                    pnWait.Visibility = Visibility.Collapsed;
                });
                box.Failed += failed;
                // The first step lists torroFen_data, the folder where backups are uploaded.
                box.MetadataComplete += (FolderMetadata response) =>
                {
                    if (response.Contents.Any(x => x.path.EndsWith("mobak")))
                    {
                        // Takes the most recently modified .mobak file.
                        FileMetadata m = (from x in response.Contents
                                          where x.path.EndsWith("mobak")
                                          orderby x.modified
                                          select x).Last();
                        string filename = m.path;
                        // The progress handler does nothing; the completion handler reads the
                        // whole download into restore.
                        box.filesget(filename, new DownloadProgressChangedEventHandler((object a, DownloadProgressChangedEventArgs b) => { }),
                            new OpenReadCompletedEventHandler((object c, OpenReadCompletedEventArgs d) =>
                            {
                                if (d.Error != null)
                                {
                                    failed();
                                    return;
                                }
                                byte[] restore = new byte[d.Result.Length];
                                d.Result.Read(restore, 0, (int)d.Result.Length);
                                // A new client with the same token lists the receipt folder
                                // dropdir. Its listing and the downloaded bytes go together to
                                // catchBackup.
                                box = new WP7Dropbox("YOUR_DROPBOX_APP_KEY", "YOUR_DROPBOX_APP_SECRET");
                                box.userToken = new Token() { token = tok, secret = sec };
                                box.Failed += failed;
                                box.MetadataComplete += (FolderMetadata response2) => { catchBackup(restore, response2); };
                                box.metadata(App.settings.getSetting("dropdir", "My receipts"), null, true, 0);
                            })
                        );
                    }
                    // A folder with no .mobak file holds no backup: catchBackup tells so.
                    else
                        catchBackup(null, null);
                };
                // Starts the chain: listing, then download, then receipt listing, then
                // catchBackup.
                box.metadata("torroFen_data", null, true, 0);
                pnWait.Visibility = Visibility.Visible;
            }
            else if (token.Text.Length > 3)
            {
                // The token text goes to the service's getrestore call, with a 60 second limit.
                torroFen.mbbu.mbbuSoapClient client = new torroFen.mbbu.mbbuSoapClient();
                client.InnerChannel.OperationTimeout = new TimeSpan(0, 0, 60);
                client.getrestoreCompleted += new EventHandler<torroFen.mbbu.getrestoreCompletedEventArgs>(rest_getrestoreCompleted);
                client.getrestoreAsync(token.Text);
                pnWait.Visibility = Visibility.Visible;
            }
            this.Focus();
        }

        /// <summary>
        /// Hands the returned bytes to catchBackup with a newly constructed FolderMetadata in place
        /// of a receipt listing. A transport error shows noConnection instead.
        /// </summary>
        void rest_getrestoreCompleted(object sender, torroFen.mbbu.getrestoreCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                catchBackup(e.Result, new FolderMetadata());
            }
            else
            {
                MessageBox.Show(torroFen.locals.SettResources.noConnection);
            }
            pnWait.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Restores from the .mobak bytes. It saves them as backup.mobak, unzips them, replaces the
        /// data files and, for encrypted backups, decrypts each .sxml into its .xml. receipts is
        /// the listing of the Dropbox receipt folder. All its control changes go through the
        /// Dispatcher because it is called from service and Dropbox callbacks, and any exception
        /// shows the no-connection message.
        /// </summary>
        void catchBackup(byte[] result, FolderMetadata receipts)
        {
            try
            {
                // A null result means no backup was found: none for the e-mail token, or no .mobak
                // file on Dropbox.
                if (result != null)
                {
                    IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
                    IsolatedStorageFileStream fs = new IsolatedStorageFileStream("backup.mobak",
                       FileMode.Create, FileAccess.Write, store);
                    fs.Write(result, 0, result.Length);
                    fs.Close();
                    // An encrypted backup is tried before anything is deleted: unzipped once over the
                    // store (whose .sxml copies from its own backups go first), its appsettings.sxml
                    // must open with the restore password, or the old files stay.
                    foreach (string f in store.GetFileNames("*.sxml"))
                        store.DeleteFile(f);
                    Agent.Zip2 p = new Agent.Zip2();
                    p.unZip("backup.mobak");
                    if (store.FileExists("appsettings.sxml"))
                    {
                        fs = new IsolatedStorageFileStream("appsettings.sxml", FileMode.Open, store);
                        XDocument sdoc = XDocument.Load(fs);
                        fs.Close();
                        if (pwd_4.Length == 0 || new security().Decrypt(sdoc.Element("encrypted").Value, pwd_4) == null)
                        {
                            Dispatcher.BeginInvoke(() =>
                            {
                                MessageBox.Show(torroFen.locals.SettResources.decryptError);
                                pnWait.Visibility = Visibility.Collapsed;
                                btnRestore.IsEnabled = true;
                            });
                            return;
                        }
                    }
                    // At this point the password fits, or the backup is plain. Files starting with
                    // master, torrofen or appsettings are deleted, including any the first unzip
                    // wrote, and the second unzip writes the backup's versions onto a clean set.
                    string[] files = store.GetFileNames();
                    if (files.Length > 0)
                        for (int i = 0; i < files.Length; i++)
                            if (files[i].StartsWith("master") || files[i].StartsWith("torrofen") ||
                                files[i].StartsWith("appsettings"))
                                store.DeleteFile(files[i]);

                    p.unZip("backup.mobak");

                    // Each .sxml is decrypted with pwd_4, parsed as XML and saved as the .xml of
                    // the same name, replacing any file the unzip wrote.
                    if (pwd_4.Length > 0)
                    {
                        files = store.GetFileNames("*.sxml");
                        if (files.Length > 0)
                            for (int i = 0; i < files.Length; i++)
                                if (files[i].EndsWith("sxml"))
                                {
                                    fs = new IsolatedStorageFileStream(files[i],
                                          FileMode.Open,
                                         store);
                                    XDocument doc = XDocument.Load(fs);
                                    fs.Close();
                                    security sec = new security();
                                    string e = sec.Decrypt(doc.Element("encrypted").Value, pwd_4);
                                    // A null result means the password did not fit.
                                    if (e == null)
                                    {
                                        Dispatcher.BeginInvoke(() =>
                                        {
                                            MessageBox.Show(torroFen.locals.SettResources.decryptError);
                                            pnWait.Visibility = Visibility.Collapsed;
                                            btnRestore.IsEnabled = true;
                                        });
                                        return;
                                    }
                                    doc = new XDocument();
                                    doc = XDocument.Parse(e);
                                    fs = new IsolatedStorageFileStream(files[i].Replace(".sxml", ".xml"),
                                                FileMode.Create,
                                               store);
                                    doc.Save(fs);
                                    fs.Close();
                                }
                    }
                    else if (store.FileExists("appsettings.sxml"))
                    {
                        Dispatcher.BeginInvoke(() =>
                        {
                            MessageBox.Show(torroFen.locals.SettResources.decryptError);
                            pnWait.Visibility = Visibility.Collapsed;
                        });
                        return;
                    }

                    // sync differences
                    string dir = App.settings.getSetting("dropdir", "My receipts");
                    // Every entry in the receipt listing gets an empty local file if none exists.
                    // For example, with dropdir "My receipts", the path "My receipts/a.jpg"
                    // becomes "receipts\a.jpg".
                    if (!store.DirectoryExists("receipts"))
                        store.CreateDirectory("receipts");
                    foreach (FileMetadata f in receipts.Contents)
                    {
                        string name = f.path.Replace(dir, "receipts").Replace("/", @"\");
                        if (!store.FileExists(name))
                        {
                            Stream memstr = store.CreateFile(name);
                            memstr.Close();
                        }
                    }
                    // App.settings is replaced by a new settings object before App.load runs on
                    // the UI thread.
                    App.settings = new settings();
                    Dispatcher.BeginInvoke(() =>
                    {
                        App.load();
                        NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                        // Stored after the new settings object is created, so it is kept with the
                        // restored settings. Written like lastBU, as Loaded parses it with the
                        // invariant culture.
                        App.settings.setSetting("lastRE", DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture));
                        MessageBox.Show("", locals.SettResources.backupRestored, MessageBoxButton.OK);
                    });
                }
                else
                    Dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show(locals.SettResources.decryptError, locals.SettResources.restore, MessageBoxButton.OK);
                        pnWait.Visibility = Visibility.Collapsed;
                    });
            }
            catch
            {
                Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show(locals.SettResources.noConnection);
                    pnWait.Visibility = Visibility.Collapsed;
                });
            }
        }

        /// <summary>
        /// Pivot item 1 shows the restore password box only when a lock password is stored. Item 2
        /// opens the about page, and a queued work item then selects item 0 again, so coming back
        /// does not land on item 2.
        /// </summary>
        private void Pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (pivot.SelectedIndex == 1)
            {
                if (App.settings.getSetting("pwd", "") != "")
                    pwdRestore.Visibility = Visibility.Visible;
            }
            else if (pivot.SelectedIndex == 2)
            {
                NavigationService.Navigate(new Uri("/about.xaml", UriKind.Relative));
                System.Threading.ThreadPool.QueueUserWorkItem((d) =>
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        pivot.SelectedIndex = 0;
                    });
                });
            }
        }

        private void pwdBackup_KeyUp(object sender, KeyEventArgs e)
        {
            buildpass(ref pwd_3, e, sender as TextBox);
        }

        private void pwdRestore_KeyUp(object sender, KeyEventArgs e)
        {
            buildpass(ref pwd_4, e, sender as TextBox);
        }

        /// <summary>
        /// Tapping the currency opens the culture panel; okculture_Click or cancel_Click closes it.
        /// </summary>
        private void curr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            pnculture.Visibility = Visibility.Visible;
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            pnculture.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Both constructors throw on a name they do not accept, and the catch shows invalidCult. A
        /// valid name becomes App.CULTURE, which the save button stores as CULTURE, and the
        /// currency list is rebuilt.
        /// </summary>
        private void okculture_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RegionInfo ri = new RegionInfo(culture.Text);
                CultureInfo ci = new CultureInfo(culture.Text);

                App.CULTURE = culture.Text;
                curr.Clear();
                curr.addItem(ri.ISOCurrencySymbol, 0, "");
                curr.selectedIndex = 0;
                pnculture.Visibility = Visibility.Collapsed;
            }
            catch
            {
                MessageBox.Show(locals.SettResources.invalidCult);
            }
        }

        /// <summary>
        /// E-mail mode shows the address and e-mail restore fields and hides the Dropbox settings
        /// and both auto backup boxes.
        /// </summary>
        private void opEmail_Checked(object sender, RoutedEventArgs e)
        {
            email.Visibility = Visibility.Visible;
            lbreceipts.Text = locals.SettResources.nobackuprcpt;
            drop_sett.Visibility = Visibility.Collapsed;
            pnEmailRest.Visibility = Visibility.Visible;
            ckautobackup.Visibility = ckonlywifi.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Dropbox mode shows a receipt count: the number of application settings whose value is
        /// false, the same entries btnBackup_Click queues. With no stored Dropbox login, the login
        /// dialog opens at once.
        /// </summary>
        private void opDrop_Checked(object sender, RoutedEventArgs e)
        {
            email.Visibility = Visibility.Collapsed;
            lbreceipts.Text = string.Format(locals.SettResources.backuprcpt,
                IsolatedStorageSettings.ApplicationSettings.Count(pkg => !(bool)pkg.Value));
            drop_sett.Visibility = Visibility.Visible;
            pnEmailRest.Visibility = Visibility.Collapsed;
            ckautobackup.Visibility = ckonlywifi.Visibility = Visibility.Visible;
            if (App.settings.getSetting("droplogin", "") == "")
            {
                showDropDlg();
            }
        }

        /// <summary>
        /// With a stored login, the password box gets the fixed text "---dummy---". drop_ok_Click
        /// treats that text as no new password and keeps the existing token.
        /// </summary>
        void showDropDlg()
        {
            drop_login.Text = App.settings.getSetting("droplogin", "");
            if (drop_login.Text.Length > 0) drop_pwd.Password = "---dummy---";
            drop_dialog.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Runs from the save button while the dialog is open, and stores the login and folder at
        /// once. A new password clears dropkey, disables the save button and requests a token.
        /// TokenComplete stores the token and secret and closes the dialog, while Failed shows an
        /// error; both enable the button again.
        /// </summary>
        private void drop_ok_Click()
        {
            this.Focus();
            App.settings.setSetting("droplogin", drop_login.Text);
            App.settings.setSetting("dropdir", drop_dir.Text);
            if (drop_pwd.Password != "---dummy---")
            {
                ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = false;
                App.settings.setSetting("dropkey", "");
                WP7Dropbox box = new WP7Dropbox("YOUR_DROPBOX_APP_KEY", "YOUR_DROPBOX_APP_SECRET");
                box.TokenComplete += (Token resp) =>
                {
                    App.settings.setSetting("dropkey", resp.token);
                    App.settings.setSetting("dropsec", resp.secret);
                    Dispatcher.BeginInvoke(() =>
                    {
                        drop_dialog.Visibility = Visibility.Collapsed;
                        ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = true;
                    });
                };
                box.Failed += () => Dispatcher.BeginInvoke(() => {
                    MessageBox.Show(locals.SettResources.dropboxerror, "Dropbox", MessageBoxButton.OK);
                    ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = true;
                });
                box.token(drop_login.Text, drop_pwd.Password);
            }
            else
                drop_dialog.Visibility = Visibility.Collapsed;
        }

        private void drop_cancel_Click()
        {
            this.Focus();
            drop_dialog.Visibility = Visibility.Collapsed;
        }

        private void translnk_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WebBrowserTask wb = new WebBrowserTask();
            wb.URL = locals.SettResources.translatedbyurl;
            wb.Show();
        }

        /// <summary>
        /// Back first closes an open culture panel or Dropbox dialog instead of leaving the page.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (pnculture.Visibility == Visibility.Visible)
            {
                pnculture.Visibility = Visibility.Collapsed;
                e.Cancel = true;
                return;
            }
            if (drop_dialog.Visibility == Visibility.Visible)
            {
                drop_dialog.Visibility = Visibility.Collapsed;
                e.Cancel = true;
            }
        }

        private void btnTiles_Click(object sender, RoutedEventArgs e)
        {
            if (App.showTutorial)
            {
                MessageBox.Show(locals.SettResources.noEdit, locals.SettResources.setupTiles, MessageBoxButton.OK);
                return;
            }
            NavigationService.Navigate(new Uri("/quicktiles.xaml", UriKind.Relative));
        }

        private void btnAgent_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/agent.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Sets willbeback for child pages that lead back here, so Loaded keeps the current edits.
        /// colorpane_Tap sets the flag itself before opening the color page.
        /// </summary>
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);
            if (e.Uri.ToString().Contains("agent") ||
                e.Uri.ToString().Contains("quicktiles") || e.Uri.ToString().Contains("rates"))
                willbeback = true;
        }
        private void upgrade_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/trial.xaml", UriKind.Relative));
        }

        private void tut_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            App.FLAG = 1;
            NavigationService.Navigate(new Uri("/tutorial.xaml", UriKind.Relative));
        }

        private void drop_sett_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            showDropDlg();
        }

        /// <summary>
        /// Wi-Fi only can be changed only while auto backup is checked.
        /// </summary>
        private void ckautobackup_Unchecked(object sender, RoutedEventArgs e)
        {
            ckonlywifi.IsEnabled = false;
        }

        private void ckautobackup_Checked(object sender, RoutedEventArgs e)
        {
            ckonlywifi.IsEnabled = true;
        }
        private void colorpane_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            willbeback = true;
            NavigationService.Navigate(new Uri("/color.xaml", UriKind.Relative));
        }

    }
}
