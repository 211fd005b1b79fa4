/*
 * Runs whole phone sessions from scripted commands and checks three things: the text each session
 * prints, the files in the phone's store, and the server's data folder. The tests cover backup,
 * restore, CSV export and crash recovery. Each test joins small command arrays with Run, passes
 * them to PhoneSession.Run, and searches the returned text, often only the part after one command,
 * cut out with Between or Substring. Dropbox and Backup map names onto the server's copy of the
 * Dropbox account, so a test can open the uploaded zip, CSV and receipt files directly. A backup
 * made today is found by today's date in a fixed en-US format.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Media.Imaging;
using Xunit;

namespace torroFen.Tests
{
    // Backups to the stand-in server's Dropbox account and e-mail relay, the CSV export, receipts in the cloud, and the
    // crash recovery of the start. The tests of this class run one after another, so each restore takes its own backup.
    [Collection("dropbox account")]
    public class BackupTests
    {
        // From the main page: log in to Dropbox in the settings, back to the main page.
        static readonly string[] DropLogin = { "open /settings.xaml", "tap opDrop", "type drop_login user@example.com", "type drop_pwd secret", "button 0", "wait 1", "back" };

        /// <summary>
        /// Builds the server-side path of a file inside the account folder. The path argument is
        /// passed as written, so a caller can give a nested name such as
        /// torroFen_data/torroFen_Report.csv.
        /// </summary>
        static string Dropbox(string path)
        {
            return Path.Combine(PhoneSession.ServerData, "dropbox", "user@example.com", path);
        }

        /// <summary>
        /// Today's backup name, as a month abbreviation, a two-digit day and a four-digit year
        /// joined by underscores. The en-US culture keeps the month abbreviation the same whatever
        /// the machine's own culture is.
        /// </summary>
        static string Backup()
        {
            return Dropbox("torroFen_data/" + DateTime.Today.ToString("MMM_dd_yyyy", new CultureInfo("en-US")) + ".mobak");
        }

        /// <summary>
        /// Returns the text from the first occurrence of from up to, but not including, the first
        /// occurrence of to after it, so the result starts with from itself. Both markers must
        /// occur, with to after from; otherwise Substring throws.
        /// </summary>
        static string Between(string s, string from, string to)
        {
            int i = s.IndexOf(from);
            return s.Substring(i, s.IndexOf(to, i) - i);
        }

        /// <summary>
        /// Joins the command arrays into one, in order, so a test can mix shared sequences such as
        /// StartTests.FirstRun or DropLogin with its own steps.
        /// </summary>
        static string[] Run(params string[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        // An expense of AMOUNT (one keypad digit) named NAME, saved from the main page.
        static string[] Expense(string amount, string name)
        {
            return new[] { "button 1", "tap " + amount, "type title " + name, "button 0" };
        }

        // The same with a photographed receipt.
        static string[] ExpenseWithReceipt(string amount, string name)
        {
            // The photo is created only when it is missing, so later calls reuse the same file.
            // The lock on the type keeps two callers from creating it at the same moment. A blank
            // 16 by 16 bitmap saved as a JPEG at quality 90 is enough to give the camera command a
            // real image file.
            string photo = Path.Combine(PhoneSession.ServerData, "receipt.jpg");
            lock (typeof(BackupTests))
                if (!File.Exists(photo))
                    using (FileStream f = File.Create(photo))
                        new WriteableBitmap(16, 16).SaveJpeg(f, 16, 16, 0, 90);
            // The receipt is attached through the expense's Notes... page. The second phone later
            // opens that same page to fetch it.
            return new[] { "button 1", "tap " + amount, "type title " + name, "menu Notes...", "camera " + photo, "tap btnScan.btn", "wait 1",
                           "button 0", "button 0", "button 0", "button 0" };
        }

        /// <summary>
        /// The first session tries a wrong Dropbox password, then logs in, adds Book with a
        /// receipt, backs up, exports the log, adds Dinner and restores. A second, fresh session
        /// logs in to the same account, restores the backup and downloads Book's receipt by the
        /// expense ID.
        /// </summary>
        [Fact]
        public void DropboxBackupSendsDataAndReceiptsRestoresThemAndAnotherPhoneDownloadsTheReceipt()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // Dinner is added after both uploads. Its absence from the year file after the
                // restore shows that the restore replaced the year file with the backup's copy.
                string a = phone.Run(Run(StartTests.FirstRun,
                    new[] { "open /settings.xaml", "tap opDrop", "type drop_login user@example.com", "type drop_pwd wrong", "button 0", "wait 1" },
                    new[] { "type drop_pwd secret", "button 0", "wait 1", "back" },
                    ExpenseWithReceipt("3", "Book"),
                    new[] { "open /settings.xaml", "pick pivot 1", "tap opDrop", "show", "tap btnBackup", "wait 2", "back" },
                    new[] { "open /log.xaml?f=3", "menu Export", "wait 2", "back" },
                    Expense("5", "Dinner"),
                    new[] { "open /settings.xaml", "tap opDrop", "tap btnRestore", "wait 3", "show" }));
                Assert.Contains("message [Dropbox]: Could not reach Dropbox", a);
                Assert.Contains("lbreceipts: 1 receipts to back up", a);
                // Between gives each upload message its own span of output. The first span runs
                // from the backup tap to the opening of the log. The second runs from the export
                // menu to the Dinner expense's button 1. So a single upload message cannot satisfy
                // both checks.
                Assert.Contains("message [Dropbox]: Uploaded to Dropbox.", Between(a, "> tap btnBackup", "> open /log.xaml?f=3"));
                Assert.Contains("message [Dropbox]: Uploaded to Dropbox.", Between(a, "> menu Export", "> button 1"));
                Assert.Contains("message [Backup restored]", a);
                // Only the output after the restore is searched. $3 there means the restored data
                // shows Book alone, without Dinner's 5.
                Assert.Contains("actualOut: $3", a.Substring(a.IndexOf("> tap btnRestore")));
                Assert.DoesNotContain("Dinner", phone.StoreFile("torrofen" + DateTime.Today.Year + ".xml"));
                // The backup is a zip archive. With no password, its entry for the current year
                // holds the titles as plain text.
                using (ZipArchive zip = ZipFile.OpenRead(Backup()))
                    Assert.Contains("Book", new StreamReader(zip.GetEntry("torrofen" + DateTime.Today.Year + ".xml").Open()).ReadToEnd());
                Assert.Contains("\"Book\"", File.ReadAllText(Dropbox("torroFen_data/torroFen_Report.csv")));
                // Receipt files are named with the title and an ID in parentheses. The newest
                // matching file is taken, because the shared account folder may hold several.
                string receipt = Directory.GetFiles(Dropbox("My receipts"), "* Book (*).jpg").OrderBy(File.GetLastWriteTimeUtc).Last();
                // The ID is the text between the last '(' and the next ')'; for example 'x Book
                // (42).jpg' gives 42.
                string id = receipt.Substring(receipt.LastIndexOf('(') + 1).Split(')')[0];
                // StoreFile can give null here, so the empty string stands in before the check
                // that no receipts key remains in the settings after the upload.
                Assert.DoesNotContain("<Key>receipts", phone.StoreFile("__ApplicationSettings") ?? "");

                using (PhoneSession other = new PhoneSession())
                {
                    // The second phone starts from a clean first run, so the expense and its notes
                    // can only come from the restored backup.
                    string b = other.Run(Run(StartTests.FirstRun, DropLogin,
                        new[] { "open /settings.xaml", "tap opDrop", "tap btnRestore", "wait 3", "open /expense.xaml?ID=" + id, "menu Notes...", "show all", "tap getfile", "wait 2", "show" }));
                    Assert.Contains("message [Backup restored]", b);
                    Assert.Contains("lbtitle: Notes: Book", b);
                    // The output is split at the getfile tap, so the image state before and after
                    // the download can be checked separately.
                    string before = b.Substring(0, b.IndexOf("> tap getfile")), after = b.Substring(b.IndexOf("> tap getfile"));
                    // Restored, the receipt is an empty file: the page offers to get it from Dropbox.
                    Assert.Contains("img: image (none)", before);
                    Assert.Contains("getfile (Grid)", before);
                    Assert.DoesNotContain("getfile (Grid) (hidden)", before);
                    Assert.Contains("img: image (picture)", after);
                }
            }
        }

        /// <summary>
        /// Once an app lock password is set, a backup made with it holds only encrypted .sxml
        /// entries with no readable titles. A restore then succeeds only with that same password.
        /// </summary>
        [Fact]
        public void APasswordBackupHoldsOnlyEncryptedFilesAndRestoresWithThatPasswordOnly()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // No receipt: the receipts folder is not on Dropbox. Two backups in one run.
                string dir = "receipts-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                string first = phone.Run(Run(StartTests.FirstRun,
                    new[] { "open /settings.xaml", "tap opDrop", "type drop_login user@example.com", "type drop_pwd secret", "type drop_dir " + dir, "button 0", "wait 1", "back" },
                    Expense("4", "Tea"),
                    new[] { "open /settings.xaml", "tap uselock", "type pwd abc", "type pwd2 abc", "button 0" },
                    new[] { "open /settings.xaml", "pick pivot 1", "tap opDrop", "type pwdBackup abc", "tap btnBackup", "wait 2", "back" },
                    new[] { "open /settings.xaml", "pick pivot 1", "tap opDrop", "type pwdBackup abc", "tap btnBackup", "wait 2", "back" },
                    Expense("5", "Dinner"),
                    new[] { "open /settings.xaml", "pick pivot 1", "tap opDrop", "type pwdRestore abc", "tap btnRestore", "wait 3" }));
                // Splitting on the message gives one more piece than there are matches, so 2 means
                // exactly two uploads, one for each backup.
                Assert.Equal(2, first.Split("message [Dropbox]: Uploaded to Dropbox.").Length - 1);
                Assert.DoesNotContain("Something went wrong", first);
                Assert.False(Directory.Exists(Dropbox(dir)));
                Assert.Contains("message [Backup restored]", first);
                // Both backups carry today's name, so only one backup file is read here.
                using (ZipArchive zip = ZipFile.OpenRead(Backup()))
                {
                    // The entry names are sorted before the comparison, so the order inside the
                    // zip does not matter.
                    Assert.Equal(new[] { "appsettings.sxml", "master.sxml", "torrofen" + DateTime.Today.Year + ".sxml" }, zip.Entries.Select(e => e.Name).OrderBy(n => n));
                    // The contents of every entry are read, and the plain attribute text of the
                    // Tea record must not appear in any of them.
                    Assert.DoesNotContain("nam=\"Tea\"", string.Concat(zip.Entries.Select(e => new StreamReader(e.Open()).ReadToEnd())));
                }
                string year = phone.StoreFile("torrofen" + DateTime.Today.Year + ".xml");
                // Tea present and Dinner absent show that the restore put back the year file as it
                // was backed up.
                Assert.Contains("nam=\"Tea\"", year);
                Assert.DoesNotContain("Dinner", year);

                // A wrong restore password, then none: refused, and the data stays.
                string second = phone.Run("open /settings.xaml", "pick pivot 1", "tap opDrop", "type pwdRestore abd", "tap btnRestore", "wait 3", "show all",
                    "back", "open /settings.xaml", "pick pivot 1", "tap opDrop", "tap btnRestore", "wait 3", "show all");
                // Both the wrong password abd and the empty one each produce the decryption
                // message exactly once.
                Assert.Equal(2, second.Split("message: The backup could not be decrypted. Check the password.").Length - 1);
                // The wait panel is hidden again after each refused restore.
                Assert.Equal(2, second.Split("pnWait (Grid) (hidden)").Length - 1);
                Assert.DoesNotContain("Backup restored", second);
                // The year file, the master file with its Wallet account, and the lock password
                // setting all survive both refused restores.
                Assert.Contains("nam=\"Tea\"", phone.StoreFile("torrofen" + DateTime.Today.Year + ".xml"));
                Assert.Contains("Wallet", phone.StoreFile("master.xml"));
                Assert.Contains("name=\"pwd\"", phone.StoreFile("appsettings.xml"));
            }
        }

        /// <summary>
        /// Mails a backup through the relay to a new address. The relay writes the mail to its
        /// outbox with the attachment name and a token, and entering that token on the phone
        /// restores the backup.
        /// </summary>
        [Fact]
        public void AnEMailBackupReachesTheRelaysOutboxAndItsTokenRestoresIt()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // A unique address lets Single find this test's mail among everything else in the
                // shared outbox.
                string to = "backup-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.org";
                string first = phone.Run(Run(StartTests.FirstRun, Expense("7", "Taxi"),
                    new[] { "open /settings.xaml", "pick pivot 1", "type email " + to, "tap btnBackup", "wait 2" }));
                Assert.Contains("message [Sent to]: " + to, first);
                // Single throws if no outbox mail, or more than one, is addressed to this
                // recipient.
                string mail = Directory.GetFiles(Path.Combine(PhoneSession.ServerData, "outbox")).Select(File.ReadAllText).Single(m => m.Contains("To: " + to));
                Assert.Contains("Attachment: " + DateTime.Today.ToString("MMM_dd_yyyy", new CultureInfo("en-US")) + ".mobak", mail);
                // The token is everything after the seven characters of 'Token: ' up to the end of
                // the mail, trimmed. This works only while the token line comes last in the mail.
                string token = mail.Substring(mail.IndexOf("Token: ") + 7).Trim();

                // The same session continues, adding Cab after the backup. Cab's absence after the
                // restore, with $7 shown, shows that the data came from the mailed backup.
                string second = phone.Run(Run(Expense("9", "Cab"), new[] { "open /settings.xaml", "pick pivot 1", "type token " + token, "tap btnRestore", "wait 3", "show" }));
                Assert.Contains("message [Backup restored]", second);
                Assert.Contains("actualOut: $7", second.Substring(second.IndexOf("> tap btnRestore")));
                Assert.DoesNotContain("Cab", phone.StoreFile("torrofen" + DateTime.Today.Year + ".xml"));
            }
        }

        /// <summary>
        /// When a damaged store file breaks loading, the app puts the file back from its .auto
        /// copy, offers an error report, and on the next start says it closed unexpectedly. When
        /// the .auto copy is damaged as well, the app ends.
        /// </summary>
        [Fact]
        public void ACrashBeforeLoadFinishesPutsBackTheAutoCopiesOffersAReportAndTellsOnTheNextStart()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // Saving the settings loads the app again: the .auto copies follow 3 s later.
                phone.Run(Run(StartTests.FirstRun, Expense("4", "Tea"), new[] { "open /settings.xaml", "button 0", "wait 4" }));
                Assert.Contains("nam=\"Tea\"", phone.StoreFile("torrofen.auto"));
                Assert.Contains("Wallet", phone.StoreFile("master.auto"));

                // The year file is damaged: an amount that is no number.
                string year = Directory.GetFiles(phone.Home, "torrofen" + DateTime.Today.Year + ".xml", SearchOption.AllDirectories).Single();
                // Turning the amount 4 into a word makes number parsing fail the next time the
                // file is loaded.
                File.WriteAllText(year, File.ReadAllText(year).Replace("amt=\"4\"", "amt=\"four\""));
                // A run of just show starts the app again, on the damaged file.
                string crash = phone.Run("show");
                Assert.Contains("message [torroFen]: Something went wrong. Send an error report?", crash);
                // The report mail's subject carries the parse error's message.
                Assert.Contains("email to=support@budgetapp.example subject=[torroFen] The input string 'four' was not in a correct format.", crash);
                // The year file is already back to amt 4 before any new start, so it was put back
                // while the crash was being handled.
                Assert.Contains("amt=\"4\"", phone.StoreFile("torrofen" + DateTime.Today.Year + ".xml"));

                string next = phone.Run("wait 4", "show");
                Assert.Contains("message [Auto recover]: torroFen closed unexpectedly last time.", next);
                Assert.Contains("actualOut: $4", next);
                // Once the next start has reported the crash, the crash setting is cleared to an
                // empty value.
                Assert.Contains("name=\"crash\" value=\"\"", phone.StoreFile("appsettings.xml"));

                // A master.xml cut short, which does not load as XML: put back from master.auto as well.
                string master = Directory.GetFiles(phone.Home, "master.xml", SearchOption.AllDirectories).Single();
                // Keeping only the first 200 characters leaves the XML unclosed.
                File.WriteAllText(master, File.ReadAllText(master).Substring(0, 200));
                Assert.Contains("message [torroFen]: Something went wrong. Send an error report?", phone.Run("show"));
                // The file ending in </master> shows that the full master file came back from
                // master.auto.
                Assert.EndsWith("</master>", phone.StoreFile("master.xml").Trim());

                // Both master.xml and its .auto copy cut short: the crash handler itself fails, and the phone ends the app.
                foreach (string f in new[] { "master.xml", "master.auto" })
                    File.WriteAllText(Path.Combine(Path.GetDirectoryName(master), f), phone.StoreFile(f).Substring(0, 100));
                Assert.Contains("app ended: XmlException", phone.Run("show"));
                // A non-zero exit code confirms that the session ended abnormally.
                Assert.NotEqual(0, phone.ExitCode);
            }
        }

        /// <summary>
        /// Without a Dropbox login, without a lock password, or with an unknown token, no upload,
        /// mail or restore happens. Every refusal shows a message instead.
        /// </summary>
        [Fact]
        public void WithoutLoginOrLockPasswordOrAKnownTokenNothingIsSentOrRestored()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // In one run: an export and a Dropbox backup with no login, an e-mail backup with
                // a password while no lock password exists, and a restore with a token the relay
                // never issued.
                string o = phone.Run(Run(StartTests.FirstRun,
                    new[] { "answer cancel", "open /log.xaml?f=3", "menu Export", "answer ok", "back" },
                    new[] { "open /settings.xaml", "pick pivot 1", "tap opDrop", "button 1", "tap btnBackup", "show", "button 1" },
                    new[] { "tap opEmail", "type pwdBackup abc", "tap btnBackup" },
                    new[] { "type token NOSUCHTOKEN", "tap btnRestore", "wait 3" }));
                Assert.Contains("message [Cloud settings]: Edit settings?", o);
                // The Dropbox login field is still empty after the backup tap, so the backup
                // stopped at asking to edit the settings.
                Assert.Contains("drop_login: []", o.Substring(o.IndexOf("> tap btnBackup")));
                Assert.Contains("message [Encrypt]: Wrong password. The backup password must be the app lock password.", o);
                Assert.Contains("message [Restore]: The backup could not be decrypted.", o);
                Assert.DoesNotContain("Sent to", o);
                Assert.DoesNotContain("Uploaded", o);

                // Logged in to Dropbox with no backup there: torroFen_data missing, then holding only the export, then a
                // folder named like a backup, which does not download; then Dropbox out of reach. Each ends the wait.
                string data = Dropbox("torroFen_data"), aside = data + "-aside";
                if (Directory.Exists(data)) Directory.Move(data, aside);
                try
                {
                    string[] restore = { "open /settings.xaml", "tap opDrop", "tap btnRestore", "wait 3", "show all" };
                    string none = phone.Run(Run(DropLogin, restore));
                    Directory.CreateDirectory(data);
                    // Here the folder holds only a CSV export and no backup file.
                    File.WriteAllText(Path.Combine(data, "torroFen_Report.csv"), "\"Date\"");
                    string export = phone.Run(restore);
                    // This is a directory named like a backup file, which the app cannot download
                    // as a file.
                    Directory.CreateDirectory(Path.Combine(data, "Jan_01_2000.mobak"));
                    string folder = phone.Run(restore);
                    string proxy = phone.Proxy;
                    // Pointing the proxy at port 1 on the local host cuts this one run off from
                    // the server. The previous proxy is restored right after.
                    phone.Proxy = "http://127.0.0.1:1";
                    string offline = phone.Run(restore);
                    phone.Proxy = proxy;
                    // All four failures must still close the wait panel, with no crash and no
                    // restore.
                    foreach (string r in new[] { none, export, folder, offline })
                    {
                        Assert.Contains("pnWait (Grid) (hidden)", r);
                        Assert.DoesNotContain("Something went wrong", r);
                        Assert.DoesNotContain("Backup restored", r);
                    }
                    Assert.Contains("message [Restore]: The backup could not be decrypted.", none);
                    Assert.Contains("message [Restore]: The backup could not be decrypted.", export);
                    Assert.Contains("message [Dropbox]: Could not reach Dropbox.", folder);
                    Assert.Contains("message [Dropbox]: Could not reach Dropbox.", offline);
                }
                finally
                {
                    // The test's own folder is deleted first and the saved one is moved back
                    // afterwards. If no folder existed at the start, aside is absent and nothing
                    // is moved.
                    if (Directory.Exists(data)) Directory.Delete(data, true);
                    if (Directory.Exists(aside)) Directory.Move(aside, data);
                }
            }
        }
    }
}
