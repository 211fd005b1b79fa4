/*
 * Runs as a phone background agent that counts upcoming, reminder and overdue payments, shows
 * toasts, refreshes pinned budget tiles and the main tile, then may upload a backup to Dropbox.
 * OnInvoke calls invoke first and only then decides on a backup. invoke reads its settings into
 * static fields and the shared Global state before it counts payments, because the tile and toast
 * text depends on those counts. backUp reports its outcome through a callback, and OnInvoke calls
 * NotifyComplete only from that callback or when no backup is attempted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Scheduler;
using System.IO.IsolatedStorage;
using Salient.SharpZipLib.Zip;
using System.IO;
using System.Globalization;
using System.Threading;
using torroFen;
using Microsoft.Phone.Shell;
using System.Xml.Linq;

namespace Agent
{
    public class ScheduledAgent : ScheduledTaskAgent
    {
        /// <summary>
        /// Tile colours, loaded by invoke from settings c1 to c4, with built-in defaults when a
        /// setting is missing.
        /// </summary>
        public static string colorred;
        public static string colorblue;
        public static string colorgreen;
        public static string colorrose;
        /// <summary>
        /// Shared settings store for the static invoke and OnInvoke; backUp creates its own
        /// instance.
        /// </summary>
        private static torroFen.settings setts = new torroFen.settings();
        public ScheduledAgent()
        {}

        /// <summary>
        /// Recomputes the counts, then updates toasts and tiles. The dispatch flag allows toasts
        /// and is passed on to both tile builders.
        /// </summary>
        public static void invoke(bool dispatch)
        {
            int warns = Convert.ToInt16(setts.getSetting("hasWarning", "0"));
            Global.daysUpcom = Convert.ToInt16(setts.getSetting("daysUpcom", "5"));
            colorblue = setts.getSetting("c1", "#6699FF");
            colorrose = setts.getSetting("c2", "#CD98A6");
            colorgreen = setts.getSetting("c3", "#66CC66");
            colorred = setts.getSetting("c4", "#CC0000");
            
            DateTime date = DateTime.Today;
            Global.setMain(date.Year);
            // The culture comes from a saved setting or, failing that, the current thread culture;
            // every currency string below is formatted with it.
            Global.mybud.CULTURE = setts.getSetting("CULTURE", null);
            if (Global.mybud.CULTURE == null)
            Global.mybud.CULTURE = Thread.CurrentThread.CurrentCulture.Name;

            List<_transac> upcom = Global.mybud.getUpcomingPayments(date);
            int upcoming = 0, reminder = 0, overdue = 0;
            foreach (_transac trans in upcom)
            {
                // A payment counts once it falls inside its own reminder window or the general
                // window of daysUpcom days. Example: daysUpcom 5, remind 2, due tomorrow: it
                // qualifies, and since today plus 2 is not before the due date, it is a reminder.
                if (trans.Date < date.AddDays(trans.remind) || trans.Date < date.AddDays(Global.daysUpcom))
                {
                    // Outside its own reminder window (or with remind -1) it is overdue only once
                    // its day has come; before that it only counts as upcoming.
                    if (trans.remind == -1 || date.AddDays(trans.remind) < trans.Date)
                    {
                        // Before tomorrow means due today or earlier.
                        if (trans.Date < date.AddDays(1))
                            overdue++;
                    }
                    else
                        reminder++;
                    upcoming++;
                }
            }

            string ToastSign = null; 
            if (dispatch)
            {
                // Toasts are shown only from 08:00 through 22:59.
                if (DateTime.Now.Hour > 7 && DateTime.Now.Hour < 23)
                {
                    ToastSign = (reminder > 0 ? (reminder + " " + setts.getSetting("loc_reminders", "") + ", ") : "") +
                    (overdue > 0 ? (overdue + " " + setts.getSetting("loc_overdue", "") + ", ") : "") +
                    (warns > 0 ? (warns + " " + setts.getSetting("loc_alerts", "") + ",") : "");

                    // The last toast text is stored so that the same toast does not repeat until
                    // the counts change.
                    if (ToastSign.Length > 0 && setts.getSetting("toast_sign", "") != ToastSign)
                    {
                        setts.setSetting("toast_sign", ToastSign);
                        ToastSign = ToastSign.Substring(0, ToastSign.Length - 1);
                        new ShellToast { Title = "torroFen", Content = ToastSign }.Show();
                    }
                    else if (DateTime.Now.Hour > 20)
                    {                        
                        string notrans = setts.getSetting("loc_notransacs", "");
                        // lasttrans is parsed with the invariant culture; the default makes the
                        // prompt fire when the setting is absent.
                        if (notrans.Length > 0 && DateTime.Today != DateTime.Parse(setts.getSetting("lasttrans", "1/1/2011"), System.Globalization.CultureInfo.InvariantCulture))
                        {
                            new ShellToast
                            {
                                Title = notrans,
                                Content = ""
                            }.Show();
                        }
                    }
                }
            }

            TileHelper.Tile tile = new TileHelper.Tile();
            // Recurrent entries carrying this descrip are handled as pinned budgets. Each one is
            // matched to an active tile whose navigation URI ends with its ID.
            foreach (_recurrent pinned in Global.mybud.recurrents.Where(t => t.descrip == "_PN_BDG"))
            {
                ShellTile shelly = ShellTile.ActiveTiles.FirstOrDefault(u => u.NavigationUri.ToString() == "/expense.xaml?tpl=" + pinned.ID);
                _groupMaster._group gp = Global.mybud.groupMaster.getGroupByID(pinned.groupID);
                if (gp != null)
                {
                    double cant = 0, spent = 0, ns = 0;
                    int bar1 = 0, bar2 = 0, bar3 = 0;
                    bool over = false;
                    string pezq = "", expl2 = "", expl3 = "";
                    string bdg_expens = setts.getSetting(gp.outc ? "loc_expense" : "loc_income", "");
                    // cant is the target amount, spent the spent part and ns the not-spent part.
                    // pezq holds the remainder or overshoot text, and expl2 and expl3 hold the
                    // spent and not-spent texts.
                    cant = gp.totalBudget; //sum of expenses
                    spent = gp.spent;
                    ns = gp.notspent;
                    if (ns > 0)
                        expl3 = ns.ToString(Global.shortCurr, new CultureInfo(Global.mybud.CULTURE));
                    // A nonzero yearly total is replaced by the group's budget figure.
                    if (gp.yearly && cant != 0) //no annual for income, cant==0
                        cant = gp.budget; //annual for month
                    if (cant > 0) //sum of expenses >0
                    {
                        if (gp.yearly)
                        {
                            ns = 0;
                            // For yearly groups, both spent and ns are recomputed by
                            // getAnualSpent, which fills ns through ref.
                            spent = Global.mybud.getAnualSpent(gp.ID, ref ns);
                        }
                        else if (!gp.Fixed)
                        {
                            // The safe-to-spend prediction replaces the label only for outgoing
                            // groups when no warnings remain after one is discounted for overdue
                            // payments.
                            if ((warns - (overdue > 0 ? 1 : 0) == 0 && gp.outc))
                            {
                                string Err = "";
                                double prediction = Global.mybud.safeToday(DateTime.Today, gp.ID, out Err);
                                if (prediction > 0)
                                    bdg_expens = (setts.getSetting("loc_saveSpend", "") + ": " + prediction.ToString(Global.shortCurr, new CultureInfo(Global.mybud.CULTURE)));
                            }
                        }
                        // The bars share 130 units. Example: cant 100, spent 80, ns 40 gives bar1
                        // 72, bar2 36 and, from the overshoot branch, bar3 22, which add up to
                        // 130.
                        bar1 = calcBar(spent, cant, spent + ns);
                        bar2 = calcBar(ns, cant, spent + ns);
                        expl2 = spent.ToString(Global.shortCurr, new CultureInfo(Global.mybud.CULTURE));

                        if (cant - spent - ns > 0)
                        {
                            pezq = (cant - spent - ns).ToString(Global.shortCurr, new CultureInfo(Global.mybud.CULTURE));
                            bar3 = calcBar(cant - spent - ns, cant, 0);
                            // A remainder flags "over" only for income groups, meaning income has
                            // fallen short of target.
                            over = !gp.outc;
                        }
                        else if (cant - spent - ns < 0)
                        {
                            pezq = (-cant + spent + ns).ToString(Global.shortCurr, new CultureInfo(Global.mybud.CULTURE));
                            // An overshoot bar is scaled against spent plus not spent, so it fills
                            // the part of the 130 units that the shrunken bars leave free.
                            bar3 = calcBar(-cant + spent + ns, spent + ns, 0);
                            over = gp.outc;
                            if (over)
                                bdg_expens = setts.getSetting("loc_overspending", ""); //over
                        }
                    }
                    else if (!gp.yearly)
                    {
                        // With no positive target and no yearly flag, the bars just split spent
                        // against not spent.
                        bar1 = calcBar(spent, spent + ns, spent + ns);
                        bar2 = calcBar(ns, spent + ns, spent + ns);
                        expl2 = spent.ToString(Global.shortCurr, new CultureInfo(Global.mybud.CULTURE));
                    }
                    ShellTileData bdgTile = tile.createBdgTile(pinned.ID, gp.icon, gp.name, expl2, expl3, pezq, bar1, bar2, bar3, over, bdg_expens, dispatch);
                    if (shelly != null) //to avoid clicking pinned budget when removed
                        shelly.Update(bdgTile);
                }
            }
            string mainStatus = "";
            // Reminders or warnings take priority over the plain upcoming count in the main tile
            // status.
            if (reminder > 0 || warns > 0)
                mainStatus = setts.getSetting("loc_takeaction", "");
            else if (upcoming > 0)
                mainStatus = upcoming + " " + setts.getSetting("loc_upcoming", "");

            tile.createMainTile(upcoming, reminder, warns > 0, mainStatus, dispatch);
        }

        protected override void OnInvoke(ScheduledTask task)
        {
            invoke(true);
            // A backup runs only if autoBU is set and either a full backup is flagged (dobackup)
            // or some application setting holds false. Those false entries are the files still
            // waiting for upload.
            bool doit = setts.getSetting("autoBU", "").Length > 0 && (setts.getSetting("dobackup", "").Length > 0 || IsolatedStorageSettings.ApplicationSettings.Count(pkg => (bool)pkg.Value == false) > 0);
            if (doit) doit = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
            // With wifiBU set, only Wi-Fi or Ethernet connections qualify.
            if (doit && setts.getSetting("wifiBU", "").Length > 0)
                doit = Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType == Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType.Wireless80211 ||
                    Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType == Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType.Ethernet;
            if (doit)
            {
                ShellToast t = new ShellToast();
                t.Title = "torroFen";
                t.Content = "Attempting backup...";
                t.Show();
                // The upload is asynchronous, so the outcome toast and NotifyComplete run in the
                // callback instead of after backUp returns.
                backUp((bool res) =>
                {
                    if (res)
                    {
                        // After a successful backup the dobackup flag is cleared, so the next run
                        // only uploads pending files.
                        setts.setSetting("dobackup", "");
                        // lastBU uses 24-hour HH and the invariant culture, as the settings page
                        // writes and reads it.
                        setts.setSetting("lastBU", DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture));
                    }

                    ShellToast s = new ShellToast();
                    s.Title = "torroFen";
                    s.Content = (res ? "Auto-backup completed!" : "Auto-backup not completed.");
                    s.Show();
                    NotifyComplete();
                });
            }
            else
                NotifyComplete();
        }

        /// <summary>
        /// Converts an amount into a bar length out of 130 units. When net exceeds total, the
        /// factor total/net is applied twice, once to the share and once to the length. Example:
        /// cant 100, total 100, net 200 gives 100·0.5/100·130·0.5 = 32.5, which Convert.ToInt32
        /// rounds to 32.
        /// </summary>
        private static int calcBar(double cant, double total, double net)
        {
            // A zero total yields an empty bar instead of a division by zero.
            if (total == 0) return 0;
            double incremental = 1;
            if (net > total)
                incremental = total / net;
            return Math.Max(0, Convert.ToInt32((cant * incremental / total) * 130 * incremental));
        }

        private delegate void backUpEventHandler(bool success);
        private void backUp(backUpEventHandler finished)
        {
            try
            {
                settings setts = new settings();
                // The archive name is built from today's date with the .mobak extension.
                string filename = DateTime.Today.ToString("MMM_dd_yyyy") + ".mobak";
                IsolatedStorageFile store = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication();
                bool format_simple = false;

                string key = setts.getSetting("dropkey", "");
                string secret = setts.getSetting("dropsec", "");

                // Without a stored user token, failure is reported right away.
                if (key == "")
                {
                    finished.Invoke(false);
                    return;
                }

                Dropbox.WP7Dropbox box = new Dropbox.WP7Dropbox("YOUR_DROPBOX_APP_KEY", "YOUR_DROPBOX_APP_SECRET");
                box.userToken = new Dropbox.Token() { token = key, secret = secret };

                List<string> queue = new List<string>();
                Stream memstr = null;

                if (setts.getSetting("dobackup", "").Length > 0)
                {
                    IsolatedFastZip izip = new IsolatedFastZip();
                    // format_simple is false here, so the filter is the regular expression
                    // .*\.xml, which zips every .xml file in isolated storage.
                    izip.CreateZip(filename, "", false, ".*\\." + (format_simple ? "s" : "") + "xml");
                    queue.Add(filename);
                    // The handler closes the archive stream before it reports the upload result.
                    box.fileUploadedGeneric += (bool res) => { memstr.Close(); finished.Invoke(res); };
                    memstr = store.OpenFile(filename, FileMode.Open);
                    box.postFile(memstr, "torroFen_data", filename);
                }
                else
                {
                    // Each settings key whose value is false is queued as an isolated-storage file
                    // path to upload.
                    IsolatedStorageSettings.ApplicationSettings.Where(pkg => (bool)pkg.Value == false).ToList().ForEach(f =>
                    {
                        queue.Add(f.Key);
                    });

                    string dir = setts.getSetting("dropdir", "My receipts");
                    int index = 0;
                    // Uploads run one at a time. Each completion advances index, closes the
                    // current stream and starts the next upload until the queue is exhausted.
                    box.fileUploadedGeneric += (bool res) =>
                    {
                        if (res)
                        {
                            // The key is removed and saved before the next upload starts, and
                            // blanked in the queue, so only failed entries stay non-empty.
                            string toRemove = queue[index];
                            IsolatedStorageSettings.ApplicationSettings.Remove(toRemove);
                            IsolatedStorageSettings.ApplicationSettings.Save();
                            queue[index] = "";
                        }
                        index++;
                        // The file just sent is closed before the next one is opened or the backup ends.
                        memstr.Close();
                        if (index >= queue.Count)
                        {
                            string output = "";
                            foreach (string s in queue)
                                if (s.Length > 0)
                                    output += "x";
                            // Success means every queue entry was blanked, that is, every upload
                            // succeeded.
                            finished.Invoke(output.Length == 0);
                            return;
                        }
                        memstr = store.OpenFile(queue[index], FileMode.Open);
                        // The receipts\ prefix is removed, so files land directly in the chosen
                        // Dropbox folder.
                        box.postFile(memstr, dir, queue[index].Replace("receipts\\", ""));
                    };
                    memstr = store.OpenFile(queue[index], FileMode.Open);
                    box.postFile(memstr, dir, queue[index].Replace("receipts\\", ""));
                }
            }
            catch
            {
                // Any exception while preparing or starting an upload is reported as a failed
                // backup.
                finished.Invoke(false);
            }
        }
    }
}
