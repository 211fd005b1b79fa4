/*
 * Sets up the phone app's shared state. On construction it reads stored settings to pick the
 * culture and currency, gives the sample accounts and groups localized names on first use, puts
 * four theme colours into the resource dictionary, caches icon bitmaps, and queues a background
 * copy of the master and current-year XML files to ".auto" backups. The lifecycle handlers link
 * the LOCKED flag to the lockWhen setting: deactivation either locks at once or records the time,
 * and activation checks the elapsed seconds and raises the activated event. If an exception
 * escapes before loading finishes, the backups are copied back and a "crash" flag makes the next
 * start show a recovery message.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;

namespace torroFen
{
    public partial class App : Application
    {
        #region config tutorial
        /// <summary>
        /// Set by load from the "tutorial" setting, which counts as "1" when it is missing.
        /// </summary>
        public static bool showTutorial = false;
        public static bool inputStart;
        #endregion
        public static int FLAG = 0;
        public static bool pinmode = false;
        /// <summary>
        /// Read by load from the "lockWhen" setting, with -1 when absent. 1 locks on every
        /// deactivation. 2 gives a 30 second grace period, 3 gives 60 seconds, and any larger value
        /// gives 300 seconds. A value of 0 or less turns off the relock check in
        /// Application_Activated.
        /// </summary>
        public static int lockWhen = -1;
        public static string msg = "";
        /// <summary>
        /// Written to the "hasWarning" setting by setNotifications just before the background agent
        /// is invoked.
        /// </summary>
        public static int warnings = 0;
        /// <summary>
        /// Shared settings store. The code treats a null from getSetting as "never stored", and the
        /// overload with two arguments returns its second argument in that case.
        /// </summary>
        public static settings settings = new settings();
        /// <summary>
        /// While true, deactivation skips locking and notifications, and the next activation skips
        /// the lock check. Application_Activated always resets it to false.
        /// </summary>
        public static bool onChooser = false;
        private static bool _locked = false;
        /// <summary>
        /// Ad download state: 0 for none or failed, 1 once the service returned an image name and
        /// the download started, 2 once the bitmap is set into the "AD" resource.
        /// </summary>
        public static int dlStat = 0;
        public static bool PPenabled = false;
        public static string SalePrice = "";
        /// <summary>
        /// Bitmaps keyed by icon id. getIcons replaces the whole dictionary, and addIcon fills it
        /// on demand.
        /// </summary>
        public static Dictionary<int, BitmapImage> groupimages = new Dictionary<int, BitmapImage>(10);

        #region theme colors
        /// <summary>
        /// Hex strings such as "#6699FF". load fills them from settings c1 to c4, and getColor(int)
        /// maps a code to one of them.
        /// </summary>
        public static string colorred;
        public static string colorblue;
        public static string colorgreen;
        public static string colorrose;
        #endregion
        /// <summary>
        /// Stays false until load reaches the backup step. Application_UnhandledException uses it
        /// to choose between restoring the backups and simply swallowing the error.
        /// </summary>
        static bool loadedOK = false;

        /// <summary>
        /// Culture name, either stored or taken from the thread at first load.
        /// Application_Activated reapplies it to the current thread.
        /// </summary>
        public static string CULTURE;
        #region icons
        /// <summary>
        /// The five pig icons come from "/icons/p/w/" under a light theme and from "/icons/p/"
        /// otherwise, chosen once in load.
        /// </summary>
        public static BitmapImage pigIn;
        public static BitmapImage pigOut;
        public static BitmapImage pigTr;
        public static BitmapImage pigBl;
        public static BitmapImage pigAc;
        #endregion
        #region activsted event
        public delegate void activatedHandler();
        /// <summary>
        /// Raised by Application_Activated when the lock screen should appear. lockWhen 1 raises it
        /// on every activation, and larger values raise it only after the grace period.
        /// </summary>
        public static event activatedHandler activated;
        #endregion
        #region hex 2 color
        /// <summary>
        /// Swaps "#" for "0x" so Convert.ToInt32 with base 16 accepts the string, then masks out
        /// the bytes. For example, "#6699FF" gives 0x6699FF, so r=102, g=153 and b=255. Only the
        /// low 24 bits are used, so the colour is always fully opaque.
        /// </summary>
        public static System.Windows.Media.Color getColor(string hex)
        {
            int clrInt = System.Convert.ToInt32(hex.Replace("#", "0x"), 16);
            byte r = (byte)((clrInt & 0xFF0000) >> 16);
            byte g = (byte)((clrInt & 0xFF00) >> 8);
            byte b = (byte)(clrInt & 0xFF);
            return System.Windows.Media.Color.FromArgb(byte.MaxValue, r, g, b);
        }
        #endregion
        #region color from ddl code
        public static System.Windows.Media.Color getColor(int code)
        {
            // Code 1 gives blue, 2 rose and 3 green. Every other value gives red, including the 4
            // that load passes for "c4".
            switch (code)
            {
                case 1:
                    return getColor(colorblue);
                case 2:
                    return getColor(colorrose);
                case 3:
                    return getColor(colorgreen);
                default:
                    return getColor(colorred);
            }
        }
        #endregion
        #region locked
        /// <summary>
        /// LOCK or UNLOCK the hidden values... and actually does it in a shadow fashion
        /// </summary>
        public static bool LOCKED
        {
            get { return _locked; }
            set
            {
                _locked = value;
                // When locking, unless "protectmode" is "1", both currency format strings become
                // "●●●". Amounts formatted with them, as in setNotifications, then show the mask
                // instead of digits.
                if (value)//lock
                {
                    if (settings.getSetting("protectmode") != "1")
                    {
                        Global.longCurr = Global.shortCurr = "●●●";
                    }
                }
                else
                {
                    // Unlocking restores the fixed formats "C" and "c0" only if the mask is still
                    // in place. Formats changed elsewhere in the meantime are left alone.
                    if (Global.shortCurr == "●●●")
                    {
                        Global.longCurr = "C";
                        Global.shortCurr = "c0";
                    }
                }
                // Reads back through the getter, so the stored "1" or "0" always matches the value
                // just assigned.
                settings.setSetting("LOCKED", LOCKED ? "1" : "0");
            }
        }

        #endregion
        public PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            // The handler is attached before InitializeComponent and load, so a failure during
            // first loading reaches the backup-restore branch while loadedOK is still false.
            UnhandledException += Application_UnhandledException;

            InitializeComponent();
            InitializePhoneApplication();
            load();
        }
        #region funcs
        #region load
        public static void load()
        {
            // The culture name feeds RegionInfo, whose ISO currency symbol becomes the main
            // currency for the current year.
            CULTURE = settings.getSetting("CULTURE");
            if (CULTURE == null)
            {
                CULTURE = Thread.CurrentThread.CurrentCulture.Name;
            }

            RegionInfo loc = new RegionInfo(CULTURE);
            Global.setMain(DateTime.Today.Year, loc.ISOCurrencySymbol);

            // "sdy" holds the number of ticks since 2009-01-01. When the setting is missing, today
            // is used instead, which also sends control into the first-run block.
            Global.firstDay = settings.getSetting("sdy") == null ? DateTime.Today : getDay(settings.getSetting("sdy"));

            if (Global.firstDay == DateTime.Today)
            {
                DateTime zeroTime = new DateTime(2009, 1, 1);
                // Stores today as ticks since 2009-01-01. For example, 2009-01-11 is 10 days, or
                // 8,640,000,000,000 ticks. getDay reverses this.
                settings.setSetting("sdy", ((DateTime.Today - zeroTime).Ticks).ToString());
                #region put some sample accounts and some groups
                // The "sampLoc" guard limits this to one run. It renames accounts 1 and 2 and
                // groups 1 to 5 to localized sample names. For euro regions it also replaces the
                // EUR currency entry with USD at rate 1.33.
                if (settings.getSetting("sampLoc", "") == "")
                {
                    Global.mybud.accounts.Where(x => x.ID == 1).First().name = torroFen.locals.SettResources.sample_wallet;
                    Global.mybud.accounts.Where(x => x.ID == 2).First().name = torroFen.locals.SettResources.sample_bank;
                    Global.mybud.groupMaster.getGroupByID(1).name = torroFen.locals.SettResources.sample_dailyStuff;
                    Global.mybud.groupMaster.getGroupByID(2).name = torroFen.locals.SettResources.sample_food;
                    Global.mybud.groupMaster.getGroupByID(3).name = torroFen.locals.SettResources.sample_household;
                    Global.mybud.groupMaster.getGroupByID(4).name = torroFen.locals.SettResources.sample_bills;
                    Global.mybud.groupMaster.getGroupByID(5).name = torroFen.locals.SettResources.sample_salary;
                    if (loc.ISOCurrencySymbol == "EUR")
                    {
                        Global.mybud.currencies.Remove("EUR");
                        Global.mybud.currencies.Add("USD", new _currency("USD", 1.33, DateTime.Today, ""));
                    }
                    // saveMaster is raised before save, as the v35 migration below also does.
                    Global.mybud.saveMaster = true;
                    Global.mybud.save();
                    settings.setSetting("sampLoc", "1");
                    // Copies localized strings into settings under "loc_" keys. The v35 migration
                    // rewrites "loc_overspending" again.
                    settings.setSetting("loc_takeaction", torroFen.locals.SettResources.takeaction);
                    settings.setSetting("loc_overdue", torroFen.locals.AppResources.overdue);
                    settings.setSetting("loc_reminders", torroFen.locals.SettResources.reminders);
                    settings.setSetting("loc_alerts", torroFen.locals.SettResources.alerts);
                    settings.setSetting("loc_upcoming", torroFen.locals.SettResources.upcoming);
                    settings.setSetting("loc_expense", torroFen.locals.AppResources.expense);
                    settings.setSetting("loc_income", torroFen.locals.AppResources.income);
                    settings.setSetting("loc_saveSpend", torroFen.locals.AppResources.saveSpend);
                    settings.setSetting("loc_overspending", torroFen.locals.AppResources.overspending);
                }
                #endregion
            }
            // Each colour falls back to the default shown when its setting is missing.
            colorblue = settings.getSetting("c1", "#6699FF");
            colorrose = settings.getSetting("c2", "#CD98A6");
            colorgreen = settings.getSetting("c3", "#66CC66");
            colorred = settings.getSetting("c4", "#CC0000");
            // ResourceDictionary.Add throws on a key that already exists, so each key is removed
            // first. This lets the public load run more than once.
            Application.Current.Resources.Remove("c1");
            Application.Current.Resources.Remove("c2");
            Application.Current.Resources.Remove("c3");
            Application.Current.Resources.Remove("c4");
            Application.Current.Resources.Add("c1", getColor(1));
            Application.Current.Resources.Add("c2", getColor(2));
            Application.Current.Resources.Add("c3", getColor(3));
            Application.Current.Resources.Add("c4", getColor(4));
            #region settings
            // Passes the raw stored strings, which may be null if the settings were never saved.
            Global.LoadSettings(settings.getSetting("safetoday"), settings.getSetting("notwork"), settings.getSetting("daysUpcom"));
            // Icons are rebuilt whenever the year changes, because the groups and accounts behind
            // them can differ by year.
            Global.onYearChanged += (int year) => { getIcons(); };
            #endregion

            #region lockedmode
            // A stored value that does not parse as a 16-bit integer throws here.
            lockWhen = System.Convert.ToInt16(settings.getSetting("lockWhen", "-1"));
            #endregion
            getIcons();
            // Read once so all five pig icons come from the same theme folder.
            bool light = isLight();
            pigIn = new BitmapImage(new Uri("/icons/p" + (light ? "/w" : "") + "/pigIn.png", UriKind.Relative));
            pigOut = new BitmapImage(new Uri("/icons/p" + (light ? "/w" : "") + "/pigOut.png", UriKind.Relative));
            pigTr = new BitmapImage(new Uri("/icons/p" + (light ? "/w" : "") + "/pigTr.png", UriKind.Relative));
            pigBl = new BitmapImage(new Uri("/icons/p" + (light ? "/w" : "") + "/pigBl.png", UriKind.Relative));
            pigAc = new BitmapImage(new Uri("/icons/p" + (light ? "/w" : "") + "/pigAc.png", UriKind.Relative));
            #region check for autobackup
            showTutorial = settings.getSetting("tutorial", "1") == "1";
            // Set just before queuing the backup worker, which checks it again on its own thread.
            loadedOK = true;
            ThreadPool.QueueUserWorkItem(x =>
            {
                if (loadedOK)
                {
                    // After a three-second pause, master.xml is parsed and saved again as
                    // master.auto. The file is parsed before the backup is opened with
                    // FileMode.Create, so a file that does not load as XML throws on this thread
                    // and leaves the previous backup untouched.
                    Thread.Sleep(3000);
                    IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();
                    IsolatedStorageFileStream reader;
                    System.Xml.Linq.XDocument xmlDoc;
                    string fn;
                    fn = "master.xml";
                    if (iso.FileExists(fn))
                    {
                        reader = new IsolatedStorageFileStream(fn, FileMode.Open, iso);
                        xmlDoc = System.Xml.Linq.XDocument.Load(reader);
                        reader.Close();
                        reader = new IsolatedStorageFileStream("master.auto", FileMode.Create, iso);
                        xmlDoc.Save(reader);
                        reader.Close();
                    }
                    // fn is reassigned inside the condition, so the same name is used for the
                    // existence check and the read.
                    if (iso.FileExists(fn = "torrofen" + System.DateTime.Today.Year + ".xml"))
                    {
                        reader = new IsolatedStorageFileStream(fn, FileMode.Open, iso);
                        xmlDoc = System.Xml.Linq.XDocument.Load(reader);
                        reader.Close();
                        // The year backup is stored without the year in its name, so it is always
                        // the current calendar year's file, the one a start loads and recovery
                        // writes back, whatever year is shown.
                        reader = new IsolatedStorageFileStream("torrofen" + ".auto", FileMode.Create, iso);
                        xmlDoc.Save(reader);
                        reader.Close();
                    }
                    // The "crash" flag comes from the recovery path in
                    // Application_UnhandledException. It is cleared first so the message appears
                    // once, and the MessageBox goes through the dispatcher because this code runs
                    // on a pool thread.
                    if (settings.getSetting("crash", "").Length > 0)
                    {
                        settings.setSetting("crash", "");
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                            {
                                MessageBox.Show(torroFen.locals.SettResources.autorecover, "Auto recover", MessageBoxButton.OK);
                            });
                    }

                }
            });
            #endregion check for autobackup
            // Reapplies the stored lock state. The setter also masks the currency formats and
            // writes the setting back.
            LOCKED = settings.getSetting("LOCKED") == "1";
            // One-time migration guarded by "v35". Cards with cutoff 0 get 31.
            if (settings.getSetting("v35", "") == "")
            {
                settings.setSetting("v35", "1");
                settings.setSetting("loc_overspending", torroFen.locals.AppResources.overspending);
                foreach (_account ac in Global.mybud.accounts.Where(o => o.type == (int)accType.cc))
                {
                    if (ac.cutoff == 0) ac.cutoff = 31;
                }
                Global.mybud.saveMaster = true;
                Global.mybud.save();
            }
        }
        /// <summary>
        /// Adds the stored tick count to 2009-01-01. It throws if the string is not a valid Int64.
        /// </summary>
        private static DateTime getDay(string ticks)
        {
            DateTime Date1 = new DateTime(2009, 1, 1);
            Date1 += TimeSpan.FromTicks(Convert.ToInt64(ticks));
            return Date1;
        }
        #endregion
        /// <summary>
        /// Color.ToString gives "#AARRGGBB". A pure white foreground means the dark theme, so any
        /// other foreground colour counts as light.
        /// </summary>
        public static bool isLight()
        {
            return ((Color)Application.Current.Resources["PhoneForegroundColor"]).ToString() != "#FFFFFFFF";
        }
        #region ads checking
        public static string adUri;
        /// <summary>
        /// Starts the ad query with a 20-second timeout. If the result is not null, it downloads
        /// the named image into a 400x400 WriteableBitmap stored as the "AD" resource. Any
        /// exception on the way sets dlStat back to 0.
        /// </summary>
        public static void getAds()
        {
            ws.appSoapClient wx = new ws.appSoapClient();
            try
            {
                wx.InnerChannel.OperationTimeout = new TimeSpan(0, 0, 20);
                wx.agetAsync(2, lic.getVersion());
                wx.agetCompleted += new EventHandler<ws.agetCompletedEventArgs>((a, b) =>
                {
                    try
                    {
                        if (b.Result != null)
                        {
                            dlStat = 1;
                            System.Net.WebClient w = new WebClient();
                            w.OpenReadCompleted += new OpenReadCompletedEventHandler((no, res) =>
                            {
                                try
                                {
                                    WriteableBitmap wb = new WriteableBitmap(400, 400);
                                    Application.Current.Resources.Add("AD", wb);
                                    wb.SetSource(res.Result);
                                    dlStat = 2;
                                }
                                catch { dlStat = 0; }
                            });
                            w.OpenReadAsync(new Uri("http://budgetapp.example/ads/" + b.Result));
                            // The same response also supplies the ad link, the PP flag, the sale
                            // price and lic.ppID. These are set as soon as the image download
                            // starts, before it finishes.
                            adUri = b.uri;
                            PPenabled = b.PP;
                            SalePrice = b.sale;
                            lic.ppID = b.ppID;
                        }
                    }
                    catch { dlStat = 0; }
                });
            }
            catch { dlStat = 0; }
            wx.CloseAsync();
        }
        #endregion
        /// <summary>
        /// A licensed app does nothing at launch. Without a licence and with a network, the "cil"
        /// check runs only while that setting is null. Storing either the device id or "" stops it
        /// from running again, while getAds runs on every such launch.
        /// </summary>
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            if (lic.hasLicense())
            {
                return;
            }
            else
            {
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    if (settings.getSetting("cil") == null)
                    {
                        ws.appSoapClient wx = new ws.appSoapClient();
                        try
                        {
                            wx.InnerChannel.OperationTimeout = new TimeSpan(0, 0, 20);
                            wx.cilsahAsync(lic.GetDeviceUniqueID(), 2);
                            wx.cilsahCompleted += new EventHandler<ws.cilsahCompletedEventArgs>((a, b) =>
                            {
                                try
                                {
                                    if (b.Result)
                                    {
                                        settings.setSetting("cil", lic.GetDeviceUniqueID());
                                    }
                                    else
                                    {
                                        settings.setSetting("cil", "");
                                    }
                                }
                                catch { }
                            });
                        }
                        catch
                        {
                        }
                        wx.CloseAsync();
                    }
                    getAds();
                }
            }
        }

        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // The culture is restored before anything else. As a result, the "leftAt" text that
            // Lock wrote with DateTime.ToString is parsed here under the app's own culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(CULTURE);
            if (!onChooser)
            {
                LOCKED = settings.getSetting("LOCKED") == "1";
                if (lockWhen > 0)
                {
                    if (lockWhen == 1)
                    { activated(); }
                    else if ((DateTime.Now - DateTime.Parse(settings.getSetting("leftAt"))).TotalSeconds > (lockWhen == 2 ? 30 : (lockWhen == 3 ? 60 : 300)))
                    {
                        LOCKED = true;
                        activated();
                    }
                }
            }
            onChooser = false;
        }
        /// <summary>
        /// With lockWhen 1 the app locks immediately, and activation then only raises the event.
        /// With larger values only the departure time is recorded, and the decision is left to
        /// Application_Activated.
        /// </summary>
        public static void Lock()
        {
            if (lockWhen == 1)
            {
                LOCKED = true;
                return;
            }
            if (lockWhen > 1)
            {
                settings.setSetting("leftAt", DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Skipped while onChooser is set, so leaving for a chooser neither locks the app nor
        /// reschedules notifications.
        /// </summary>
        public void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            if (!onChooser)
            {
                Lock();
                setNotifications();
            }
        }

        /// <summary>
        /// Looks at payments due within 30 days that have a reminder offset. Each payment's
        /// reminder date is its date minus remind days, and the earliest wins. For example, a
        /// payment on the 20th with remind 3 gives the 17th, which beats one on the 18th with
        /// remind 0. If the earliest date is today or earlier, the reminder fires one minute from
        /// now.
        /// </summary>
        public static void setNotifications()
        {
            DateTime start = DateTime.Today;
            List<_transac> upcoming = Global.mybud.getUpcomingPayments(start.AddDays(30));
            string cap = "";
            start = DateTime.MaxValue;
            string rems = "";
            foreach (_transac up in upcoming)
            {
                if (up.remind != -1)
                {
                    if (up.Date.AddDays(-up.remind) < start) { start = up.Date.AddDays(-up.remind); cap = up.name + " (" + up.amount.ToString(Global.longCurr) + ") on " + up.Date.ToString("dd-MMM"); }
                    // The concatenated ids act as a signature. The single "torrofen_reminder" is
                    // replaced only when this signature differs from the stored one.
                    rems += up.ID;
                }
            }
            if (rems != settings.getSetting("torrofen_reminder"))
            {
                if (ScheduledActionService.Find("torrofen_reminder") != null)
                {
                    ScheduledActionService.Remove("torrofen_reminder");
                }
                if (start != DateTime.MaxValue)
                {
                    Reminder reminder = new Reminder("torrofen_reminder");
                    reminder.BeginTime = start <= DateTime.Today ? DateTime.Now.AddMinutes(1) : start;
                    reminder.Content = cap + "\n(" + torroFen.locals.SettResources.couldbemore + ")";
                    reminder.Title = torroFen.locals.SettResources.gotreminders;
                    ScheduledActionService.Add(reminder);
                }
                settings.setSetting("torrofen_reminder", rems);
            }
            // Unless the "agent" setting is anything other than "1", the periodic task is removed
            // and added again, so each deactivation pushes its 10-day expiry forward.
            if (settings.getSetting("agent", "1") == "1")
            {
                settings.setSetting("hasWarning", warnings.ToString());
                Agent.ScheduledAgent.invoke(false);
                string agentName = "torroFen_Agent";
                PeriodicTask task = ScheduledActionService.Find(agentName) as PeriodicTask;

                // If the task exists, then remove it.
                if (task != null)
                {
                    try
                    {
                        ScheduledActionService.Remove(agentName);
                    }
                    catch { }
                }
                task = new PeriodicTask(agentName);

                // The description is required for periodic agents. This is the string that the user
                // will see in the background services Settings page on the device.
                task.Description = torroFen.locals.SettResources.agentmission;

                task.ExpirationTime = DateTime.Today.AddDays(10);
                // Place the call to Add in a try block in case the user has disabled agents.
                try
                {
                    ScheduledActionService.Add(task);
                }
                catch (InvalidOperationException exception)
                {
                    // Only the "action is disabled" case shows a message. Any other
                    // InvalidOperationException is swallowed, and other exception types propagate.
                    if (exception.Message.Contains("BNS Error: The action is disabled"))
                    {
                        MessageBox.Show(torroFen.locals.SettResources.disabledagent);
                    }
                }
            }
        }
        #region barCalc
        /// <summary>
        /// Returns 0 when total is 0. When net is larger than total, the ratio is scaled down twice
        /// by total/net. For example, cant 50, total 100, net 200 gives 50×0.5/100×130×0.5 = 16.25,
        /// which becomes 16. With net at most total, the same cant gives 65. Negative results are
        /// clamped to 0.
        /// </summary>
        private static int calcBar(double cant, double total, double net)
        {
            if (total == 0) return 0;
            double relativ = 1;
            if (net > total) relativ = total / net;

            return Math.Max(0, Convert.ToInt32(cant * relativ / total * 130 * relativ));
        }
        #endregion
        #endregion
        private void Application_Closing(object sender, ClosingEventArgs e)
        {

        }

        // Code to execute if an unhandled exception is caught.
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // A "quit" message runs the deactivation logic and returns with Handled left false, so
            // the runtime ends the app.
            if (e.ExceptionObject.Message == "quit")
            {
                Application_Deactivated(null, null);
                return;
            }
            // While load has not finished, the ".auto" copies overwrite master.xml and the current
            // year's file, and "crash" is set so the next load shows the recovery message.
            if (!loadedOK)
            {

                #region auto recover from crash at initial load
                IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();
                IsolatedStorageFileStream reader = null;
                XDocument xmlDoc = null;
                if (iso.FileExists("master.auto"))
                {
                    using (reader = new IsolatedStorageFileStream("master.auto", FileMode.Open, iso))
                        xmlDoc = System.Xml.Linq.XDocument.Load(reader);
                    reader = new IsolatedStorageFileStream("master.xml", FileMode.Create, iso);
                    xmlDoc.Save(reader);
                    reader.Close();
                }
                if (iso.FileExists("torrofen.auto"))
                {
                    using (reader = new IsolatedStorageFileStream("torrofen.auto", FileMode.Open, iso))
                        xmlDoc = System.Xml.Linq.XDocument.Load(reader);
                    reader = new IsolatedStorageFileStream("torrofen" + System.DateTime.Today.Year + ".xml", FileMode.Create, iso);
                    xmlDoc.Save(reader);
                    reader.Close();
                }
                settings.setSetting("crash", "1");
                #endregion
            }
            else
            {
                // Prevent the application from crashing.
                e.Handled = true;
            }
            // Display the details of the unhandled exception.

            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // Pressing OK opens an email draft containing the version, the message and the
                // stack trace. Because of the Handled assignment below, every path other than
                // "quit" keeps the app running, including the recovery branch.
                if (MessageBox.Show(torroFen.locals.AppResources.error, "torroFen", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    new Microsoft.Phone.Tasks.EmailComposeTask
                    {
                        Subject = "[torroFen] " + e.ExceptionObject.Message,
                        To = "support@budgetapp.example",
                        Body = "\n\n--------------------------\nIf you can remember please type above the steps that caused this error (we support English and Spanish only)\n--------------------------\n" + lic.getVersion() + "\n" + e.ExceptionObject.Message + "\n" + e.ExceptionObject.StackTrace
                    }.Show();


                }
            });
            e.Handled = true;
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // RootVisual is assigned only after the first navigation, and the handler then removes
            // itself.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame) RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
        #region

        /// <summary>
        /// Creates a new dictionary and fills it with the group icons first, then the account
        /// icons. addIcon skips ids that are already present, so an id shared by a group and an
        /// account is loaded only once.
        /// </summary>
        public static void getIcons()
        {
            groupimages = new Dictionary<int, BitmapImage>(10);
            Global.mybud.groupMaster.groups.ForEach(x => addIcon(x.icon));
            Global.mybud.accounts.ForEach(x => addIcon(x.iconID));
        }
        public static void addIcon(int id)
        {
            if (!(groupimages.ContainsKey(id)))
            {
                // The light theme uses the "w/" folder and the dark theme uses "a/". isLight is
                // checked again for every new id.
                groupimages.Add(id, new BitmapImage(new Uri("/icons/" + (isLight() ? "w/" : "a/") + id + ".png", UriKind.Relative)));
            }
        }
        public static BitmapImage getIcon(int id)
        {
            // Returns null for an id that was never added.
            return groupimages.ContainsKey(id) ? groupimages[id] : null;
        }
        #endregion
        /// <summary>
        /// If the key exists, it is overwritten with clear. If it is missing, it is added only when
        /// clear is false, so clearing an unknown file adds nothing. The settings are saved in
        /// every case.
        /// </summary>
        public static void queueSync(string filename, bool clear)
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains(filename))
            {

                IsolatedStorageSettings.ApplicationSettings[filename] = clear;
            }
            else
            {
                if (!clear)
                {
                    IsolatedStorageSettings.ApplicationSettings.Add(filename, clear);
                }
            }
            IsolatedStorageSettings.ApplicationSettings.Save();
        }
    }
}
