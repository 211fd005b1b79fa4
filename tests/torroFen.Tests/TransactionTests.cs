/*
 * Checks the expense page and the pages around it by running scripts in a PhoneSession. The
 * results are read both from the transcript and from the store: the year file with this year's
 * transactions, master.xml with recurring series, and the settings files. Tra and A read stored
 * transactions, whose parent element's ID is the category or list they belong to. After cuts the
 * transcript down to what one command printed. StorePath finds a store file on disk so a test can
 * read or change it between runs, which lets it set up states a user cannot easily reach.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Phone;
using Xunit;

namespace torroFen.Tests
{
    // The expense page and the pages around it: add, edit, pay, copy, delete, recur, notes and receipts, send out.
    public class TransactionTests
    {
        /// <summary>
        /// Transactions are stored per year, in a file named after the current year.
        /// </summary>
        static readonly string YearFile = "torrofen" + DateTime.Today.Year + ".xml";
        // The first transaction of a fresh store: the year's last two digits, then 1.
        static readonly string FirstID = (DateTime.Today.Year - 2000) + "1";
        // The occurrence of a "last day" recurrence falls due today on a month's last day, and then opens in pay mode.
        static readonly bool LastDay = DateTime.Today.AddDays(1).Day == 1;

        /// <summary>
        /// Flattens the parts in the order given, so fixed commands and date-dependent ones can be
        /// joined into one script.
        /// </summary>
        static string[] Steps(params IEnumerable<string>[] parts) { return parts.SelectMany(p => p).ToArray(); }

        /// <summary>
        /// Trims a leading byte-order mark before parsing. Returns every tra element at any depth,
        /// in document order.
        /// </summary>
        static List<XElement> Tra(string xml) { return XDocument.Parse(xml.Trim('\uFEFF')).Descendants("tra").ToList(); }

        /// <summary>
        /// The explicit string conversion gives null when the attribute is missing.
        /// </summary>
        static string A(XElement t, string name) { return (string)t.Attribute(name); }

        // What the phone printed after the n-th (from 1) occurrence of a command.
        static string After(string output, string command, int n = 1)
        {
            // Each search starts one past the last match, so after n rounds i is the n-th echo of
            // "> command" followed by a newline. That newline stops "show" from matching "show
            // all".
            int i = -1;
            for (int k = 0; k < n; k++) i = output.IndexOf("> " + command + "\n", i + 1, StringComparison.Ordinal);
            Assert.True(i >= 0, "no '" + command + "' in the output");
            // The output ends at the next command echo, or at the end of the transcript when the
            // command was the last. For example, After(o, "show", 2) is the text from the second
            // "> show" up to the next "> ".
            int end = output.IndexOf("\n> ", i + 3, StringComparison.Ordinal);
            return end < 0 ? output.Substring(i) : output.Substring(i, end - i);
        }

        [Fact]
        public void AnExpenseIncomeAndTransferFromTheMainPageThenEditCopyAndDelete()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // The first script adds three transactions: 12.5 for Food, 100 as income, and 50
                // as a transfer chosen from the operation list. Each is followed by a wait, so it
                // is saved before the next show.
                string add = phone.Run(Steps(StartTests.FirstRun, new[] {
                    "button New", "tap 1", "tap 2", "tap dot", "tap 5", "tap group.title", "tap group.list[1]", "show", "button Save", "wait 1", "show",
                    "button New", "tap 1", "tap 0", "tap 0", "pick operation Income", "button Save", "wait 1",
                    "button New", "tap 5", "tap 0", "tap operation.title", "tap operation.list[2]", "tap group.title", "tap group.list[1]", "button Save", "wait 1", "show" }));
                string form = After(add, "show");
                Assert.Contains("money: 12.5", form);
                Assert.Contains("title: [Food]", form);
                Assert.Contains("date: " + DateTime.Today.Day + " | ", form);
                Assert.Contains("bigmonth: Transaction added", After(add, "show", 2));
                Assert.Contains("[1] Food | spent | $12 | of | $400 | available | $388", After(add, "show", 2));
                Assert.Contains("[0] Salary | $100 | $2,500", After(add, "show", 3));
                List<XElement> tra = Tra(phone.StoreFile(YearFile));
                XElement food = tra.Single(t => A(t, "nam") == "Food");
                // Food is stored with amount 12.5, accounts 1 and 0, com true, and sits under the
                // element with ID 2.
                Assert.Equal(new[] { "12.5", "1", "0", "true", "2" }, new[] { A(food, "amt"), A(food, "acc"), A(food, "acf"), A(food, "com"), A(food.Parent, "ID") });
                Assert.Equal(DateTime.Today, DateTime.Parse(A(food, "dat"), new System.Globalization.CultureInfo("en-US")).Date);
                Assert.Equal("5", A(tra.Single(t => A(t, "amt") == "100").Parent, "ID"));
                XElement transfer = tra.Single(t => A(t, "amt") == "50");
                // The transfer sits under ID 0 and moves from acc 1 to acf 2.
                Assert.Equal(new[] { "0", "1", "2" }, new[] { A(transfer.Parent, "ID"), A(transfer, "acc"), A(transfer, "acf") });

                // Edit it, copy it, then delete one of the two.
                string edit = phone.Run("tap lista[1]", "tap latest[0]", "show", "tap C", "tap 2", "tap 0", "type title Dinner", "button Save", "wait 1",
                    "tap latest[0]", "menu Copy record", "show", "button Save", "wait 1", "show", "tap latest[0]", "menu Delete record", "wait 1", "show");
                Assert.Contains("lbtitle: Edit", After(edit, "show"));
                Assert.Contains("money: 12.50", After(edit, "show"));
                Assert.Contains("title: [Dinner (copy)]", After(edit, "show", 2));
                Assert.Contains("line1: $40", After(edit, "show", 3));
                Assert.Contains("bigmonth: Transaction deleted", After(edit, "show", 4));
                Assert.Contains("line1: $20", After(edit, "show", 4));
                XElement left = Tra(phone.StoreFile(YearFile)).Single(t => A(t, "nam").StartsWith("Dinner"));
                Assert.Equal("20", A(left, "amt"));

                // An unpaid transfer made an expense of another month, and Dinner made income: each is stored once, in its new list.
                string[] otherMonth = DateTime.Today.Month == 1 ? new[] { "tap date.hit", "tap date.nextM", "tap date.1", "tap date.save" }
                    : new[] { "tap date.hit", "tap date.prevM", "tap date.1" };
                phone.Run(Steps(new[] { "button New", "tap 7", "pick operation 2", "pick group 1", "tap paid", "button Save", "wait 1",
                    "open /expense.xaml?ID=" + (DateTime.Today.Year - 2000) + "5", "tap btnEdit", "pick operation 0" }, otherMonth,
                    new[] { "wait 1", "button Save", "wait 1", "tap lista[1]", "tap latest[0]", "pick operation Income", "button Save", "wait 1" }));
                tra = Tra(phone.StoreFile(YearFile));
                Assert.Equal("1", A(tra.Single(t => A(t, "amt") == "7").Parent, "ID"));
                Assert.Equal("5", A(tra.Single(t => A(t, "nam").StartsWith("Dinner")).Parent, "ID"));

                // A second decimal point in one number is ignored, so an operator after it still calculates.
                string dots = phone.Run("button New", "tap 1", "tap dot", "tap 5", "tap dot", "tap +", "tap 2", "tap =", "show");
                Assert.DoesNotContain("Something went wrong", dots);
                Assert.Contains("money: 3.5\n", After(dots, "show"));
            }
        }

        [Fact]
        public void ADueItemOpensInPayModeAndOneTapPaysIt()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // Unpaid, due on the 1st of this month (on the 1st itself the calendar asks for a reminder first).
                string output = phone.Run(Steps(StartTests.FirstRun, new[] { "button New", "tap 9", "tap paid", "tap date.hit", "tap date.1" },
                    DateTime.Today.Day == 1 ? new[] { "tap date.save" } : new string[0],
                    new[] { "wait 1", "show", "button Save", "wait 1", "cat " + YearFile, "tap lista[0]", "tap latest[0]", "show", "tap btnPay", "wait 1", "show",
                        "button New", "tap 7", "tap paid", "button Save", "wait 1", "open /expense.xaml?ID=" + (DateTime.Today.Year - 2000) + "2", "show" }));
                Assert.Contains("paid: [ ] Paid", After(output, "show"));
                // An unpaid transaction is stored with com="false".
                Assert.Matches("amt=\"9\"[^>]*com=\"false\"", After(output, "cat " + YearFile));
                string pay = After(output, "show", 2);
                Assert.Contains("btnPay: (Pay)", pay);
                Assert.Contains("paid: [x] Paid", pay);
                Assert.Contains("bigmonth: Transaction edited", After(output, "show", 3));
                // Unpaid and due today (stored with the time of day): pay mode too.
                Assert.Contains("btnPay: (Pay)", After(output, "show", 4));
                XElement t = Tra(phone.StoreFile(YearFile)).Single(x => A(x, "amt") == "9");
                Assert.Equal("true", A(t, "com"));
                // The stored date parses to midnight on the 1st of this month.
                Assert.Equal(new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1), DateTime.Parse(A(t, "dat"), new System.Globalization.CultureInfo("en-US")));

                // The calendar of the next month whose last days fall in a sixth week offers its last day. Then a reminder
                // is chosen for next month, a past date is taken without one, and a future date shows "No reminder" again.
                DateTime six = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                int k = 0;
                // DayOfWeek counts from Sunday as 0, so the weekday of the 1st plus the month's
                // length above 35 means the last day falls in a sixth row. For example, a 31-day
                // month starting on a Saturday gives 6 + 31 = 37. k counts how many times nextM
                // must be tapped to reach that month.
                while ((int)six.DayOfWeek + DateTime.DaysInMonth(six.Year, six.Month) <= 35) { six = six.AddMonths(1); k++; }
                int last = DateTime.DaysInMonth(six.Year, six.Month);
                // The day's index is 7 plus the 1st's weekday plus the day minus 1. In the example
                // above, the 31st is 7 + 6 + 31 - 1 = 43.
                string cal = phone.Run(Steps(new[] { "button New", "tap date.hit" }, Enumerable.Repeat("tap date.nextM", k),
                    new[] { "tap date.daypad[" + (7 + (int)six.DayOfWeek + last - 1) + "]", "tap date.save", "show" }));
                Assert.Contains("date: " + last + " | " + six.ToString("MMM", new System.Globalization.CultureInfo("en-US")) + " | " + six.Year + "\n", After(cal, "show"));
                // A reminder three entries down is picked for day pad 14 of next month. The picker
                // then moves two months back to a past date and two months forward to a future
                // one, and the last show reads "No reminder".
                string remind = phone.Run("button New", "tap date.hit", "tap date.nextM", "tap date.daypad[14]", "tap date.lbRemind", "tap date.lstRemind[3]", "wait 1", "tap date.save",
                    "tap date.hit", "tap date.prevM", "tap date.prevM", "tap date.daypad[14]", "wait 2",
                    "tap date.hit", "tap date.nextM", "tap date.nextM", "tap date.daypad[14]", "show");
                Assert.Contains("| reminder | No reminder | save |", After(remind, "show"));
            }
        }

        [Fact]
        public void AMonthlyBillWithAReminderThenEditTheSeriesAndOneOccurrenceThenRemoveTheRecurrence()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // Bills, 30, on the last day of every month, a reminder two days before.
                string make = phone.Run(Steps(StartTests.FirstRun, new[] {
                    "button New", "tap 3", "tap 0", "tap group.title", "tap group.list[3]", "menu Recurrence...", "tap lbRemind", "tap lstRemind[3]", "wait 1",
                    "show", "button OK", "show", "button Save", "wait 1", "deactivate", "scheduled", "activate", "button Next month", "show" }));
                Assert.Contains("lbRemind: 2 days before", After(make, "show"));
                Assert.Contains("btnRec: (Last day of every 1 month)", After(make, "show", 2));
                Assert.Contains("Reminder torrofen_reminder", After(make, "scheduled"));
                Assert.Contains("Bills ($30.00)", After(make, "scheduled"));
                Assert.Contains("[3] Bills | spent | $0 | of | $250 | $30 | to be spent / available | $220", After(make, "show", 3));
                XElement rec = Tra(phone.StoreFile("master.xml")).Single();
                // Exactly one series is stored in master.xml, with these name, ptn, par, amount,
                // group and reminder attributes.
                Assert.Equal(new[] { "Bills", "1", "100", "30", "4", "2" }, new[] { A(rec, "nam"), A(rec, "ptn"), A(rec, "par"), A(rec, "amt"), A(rec, "grp"), A(rec, "rem") });

                // On a month's last day the occurrence opens in pay mode, so btnEdit is needed to
                // reach the edit form.
                string[] open = LastDay ? new[] { "tap latest[0]", "tap btnEdit" } : new[] { "tap latest[0]" };
                // The whole series is set to 35, then one occurrence alone to 36. The series is
                // then opened again, its recurrence removed, and it is saved as a single
                // transaction.
                string edit = phone.Run(Steps(new[] { "tap lista[3]" }, open, new[] { "show", "tap btnseries", "tap C", "tap 3", "tap 5", "button Save", "wait 1", "cat master.xml" },
                    open, new[] { "tap btntrans", "tap C", "tap 3", "tap 6", "button Save", "wait 1", "cat " + YearFile },
                    open, new[] { "tap btnseries", "tap =", "show all", "menu Recurrence...", "show", "tap btnRemRecur", "back", "show", "button Save", "wait 1", "show" }));
                Assert.Contains("trName: Bills", After(edit, "show"));
                Assert.Contains("btnseries: (the whole series)", After(edit, "show"));
                Assert.Contains("Timeline", After(edit, "button Save"));
                // The series edit changes the amount kept in master.xml.
                Assert.Contains("amt=\"35\"", After(edit, "cat master.xml"));
                // The occurrence edit is stored in the year file, still marked rec="1", with its
                // own amount.
                Assert.Matches("rec=\"1\"[^>]*nam=\"Bills\"[^>]*amt=\"36\"", After(edit, "cat " + YearFile));
                // The keypad holds the series' amount, not the occurrence's.
                Assert.Contains("money: 35", After(edit, "show all"));
                Assert.Contains("btnRemRecur: ()", After(edit, "show", 2));
                Assert.Contains("paid: [ ] Paid", After(edit, "show", 3));
                Assert.Contains("bigmonth: Transaction added", After(edit, "show", 4));
                // Once the recurrence is removed, master.xml has no series left, and the year file
                // keeps one plain unpaid Bills for 35.
                Assert.Empty(Tra(phone.StoreFile("master.xml")));
                XElement single = Tra(phone.StoreFile(YearFile)).Single(t => A(t, "nam") == "Bills");
                Assert.Equal(new[] { "0", "35", "false" }, new[] { A(single, "rec"), A(single, "amt"), A(single, "com") });

                // A transfer on the 1st of every month, its first occurrence paid: removing the series asks about the paid one.
                phone.Run("button New", "type money 50", "pick operation 2", "pick group 1", "menu Recurrence...", "tap recStart.hit", "tap recStart.1", "wait 1",
                    "pick month_day 1", "button OK", "button Save", "wait 1");
                string year = phone.StoreFile(YearFile);
                // The first occurrence of the transfer series is the first stored tra with acf 2
                // whose rec is not 0.
                string paidID = A(Tra(year).First(t => A(t, "acf") == "2" && A(t, "rec") != "0"), "ID");
                // Marks that occurrence as paid by editing the file directly. The regex captures
                // everything from its ID to `com="` in the same element, and ${1} writes that part
                // back in front of true.
                File.WriteAllText(StorePath(phone, YearFile), new Regex("(ID=\"" + paidID + "\"[^>]*com=\")false").Replace(year, "${1}true"));
                // An expense every month from last year to next year: last December and next January are not this year's months, so
                // this year's balance chart opens.
                string remove = phone.Run(Steps(new[] { "open /expense.xaml?ID=" + paidID, "tap btnseries", "menu Delete record", "wait 1",
                    "button New", "type money 9", "menu Recurrence...", "tap recStart.hit" }, Enumerable.Repeat("tap recStart.prevM", 12),
                    new[] { "tap recStart.1", "wait 1", "tap recEnd.hit" }, Enumerable.Repeat("tap recEnd.nextM", 6),
                    new[] { "tap recEnd.1", "wait 1", "button OK", "button Save", "wait 1", "pick pano 2", "rotate landscape" }));
                Assert.Contains("message [Some transactions of this series are already paid]", remove);
                Assert.Contains(">> browser area.htm", remove);
                Assert.DoesNotContain("Something went wrong", remove);
            }
        }

        [Fact]
        public void ANoteAndAPhotographedReceiptCroppedAndTurnedAreSavedDownloadedFromDropboxAndDeleted()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // The photo is read from the data folder next to the test assembly.
                string photo = Path.Combine(AppContext.BaseDirectory, "data", "receipt.jpg");
                // Scanning opens the crop page, whose app bar is checked on the first show. The
                // receipt is saved, reopened and turned, then saved again. Last, a Dropbox login
                // is given on the settings page.
                string scan = phone.Run(Steps(StartTests.FirstRun, new[] {
                    "button New", "tap 8", "type title Receipt test", "menu Notes...", "type note Team lunch", "camera " + photo, "tap btnScan.btn", "wait 1", "show",
                    "button Save", "wait 1", "show", "button Save", "wait 1", "tap btnrotate.btn", "show", "button Save", "button Save", "wait 1",
                    "cat __ApplicationSettings", "open /settings.xaml", "pick pivot 1", "tap opDrop", "type drop_login user@example.com", "type drop_pwd secret",
                    "button Save", "wait 2" }));
                Assert.Contains("camera photo bytes=978", scan);
                Assert.Contains("app bar: [0] Save  [1] rect  [2] perspective  [3] Cancel", After(scan, "show"));
                Assert.Contains("pick2: [x]", After(scan, "show", 2));
                Assert.Contains("btnrotate:", After(scan, "show", 3));
                XElement t = Tra(phone.StoreFile(YearFile)).Single();
                Assert.Equal("Team lunch", A(t, "dsc"));
                // The receipt's file name is the date as yyyy-M-d, the title, and the transaction
                // ID in parentheses, kept in the receipts folder.
                string file = DateTime.Today.ToString("yyyy-M-d") + " Receipt test (" + A(t, "ID") + ").jpg", name = "receipts\\" + file;
                string queued = "<Key>" + name + "</Key><Value i:type=\"a:boolean\" xmlns:a=\"http://www.w3.org/2001/XMLSchema\">";
                // Right after the scan, the __ApplicationSettings entry keyed by the receipt's
                // name is false. The later steps check that it becomes true.
                Assert.Contains(queued + "false</Value>", After(scan, "cat __ApplicationSettings"));
                // The 64 x 48 photo, cropped by the frame's default insets at the fitted zoom (7.5), then turned: 38 x 54.
                string local = StorePath(phone, name);
                Assert.Equal((38, 54), JpegSize(File.ReadAllBytes(local)));
                // Logging in stores a dropkey made of word characters.
                Assert.Matches("name=\"dropkey\" value=\"\\w+\"", phone.StoreFile("appsettings.xml"));

                // As a restore leaves it on another phone: the receipt only in the Dropbox folder, an empty file here. Download it, keep it, delete it.
                string cloud = Path.Combine(PhoneSession.ServerData, "dropbox", "user@example.com", "My receipts");
                Directory.CreateDirectory(cloud);
                File.Copy(local, Path.Combine(cloud, file), true);
                File.WriteAllBytes(local, new byte[0]);
                string del = phone.Run("tap lista[0]", "tap latest[0]", "menu Notes...", "show", "tap getfile", "wait 2", "show", "button Save", "wait 1",
                    "menu Notes...", "show", "tap btnTrash.btn", "button Save", "wait 1", "button Save", "wait 1");
                // The first show is made before getfile, while the receipt here is still empty, so
                // the image shows as none. After the download it shows as a picture.
                Assert.Contains("note: [Team lunch]", After(del, "show"));
                Assert.Contains("img: image (none)", After(del, "show"));
                Assert.Contains("img: image (picture)", After(del, "show", 2));
                Assert.Contains("img: image (picture)", After(del, "show", 3));
                // The trash button removes the receipt's store file.
                Assert.Null(StorePath(phone, name));
                Assert.Contains(queued + "true</Value>", phone.StoreFile("__ApplicationSettings"));

                // A receipt again, its upload still queued: deleting the record deletes it and queues the deletion.
                File.WriteAllBytes(local, new byte[0]);
                string settings = StorePath(phone, "__ApplicationSettings");
                // The entry is set back to false, so the record delete finds the receipt's upload
                // still queued.
                File.WriteAllText(settings, File.ReadAllText(settings).Replace(queued + "true", queued + "false"));
                phone.Run("tap lista[0]", "tap latest[0]", "menu Delete record", "wait 1");
                Assert.Null(StorePath(phone, name));
                Assert.Contains(queued + "true</Value>", phone.StoreFile("__ApplicationSettings"));

                // A photo black on its left, white on its right, cropped in perspective: the edge stays straight, every row
                // alike. The title's < > | * are left out of the receipt's file name.
                string edge = Path.Combine(phone.Home, "edge.jpg");
                WriteableBitmap half = new WriteableBitmap(64, 48);
                // In every 64-pixel row, columns 0 to 32 are opaque black and 33 to 63 are -1,
                // which is opaque white in ARGB.
                for (int i = 0; i < half.Pixels.Length; i++) half.Pixels[i] = i % 64 < 33 ? unchecked((int)0xFF000000) : -1;
                using (FileStream f = File.Create(edge)) half.SaveJpeg(f, 64, 48, 0, 100);
                phone.Run("button New", "tap 8", "type title Taxi <airport>|*", "menu Notes...", "camera " + edge, "tap btnScan.btn", "wait 1",
                    "button perspective", "button Save", "wait 1", "button Save", "wait 1", "button Save", "wait 1", "button Save", "wait 1");
                XElement taxi = Tra(phone.StoreFile(YearFile)).Single(x => A(x, "nam") == "Taxi <airport>|*");
                // Leaving out <, >, | and * turns the title "Taxi <airport>|*" into "Taxi airport"
                // in the file name.
                string cropped = StorePath(phone, "receipts\\" + DateTime.Today.ToString("yyyy-M-d") + " Taxi airport (" + A(taxi, "ID") + ").jpg");
                Assert.NotNull(cropped);
                WriteableBitmap wb;
                using (FileStream f = File.OpenRead(cropped)) wb = PictureDecoder.DecodeJpeg(f);
                for (int x = 0; x < wb.PixelWidth; x++)
                {
                    // & 255 keeps each pixel's blue channel. A spread of at most 16 down every
                    // column means each column is all dark or all light, so the edge runs straight
                    // down.
                    int[] column = Enumerable.Range(0, wb.PixelHeight).Select(y => wb.Pixels[x + y * wb.PixelWidth] & 255).ToArray();
                    Assert.InRange(column.Max() - column.Min(), 0, 16);
                }
            }
        }

        [Fact]
        public void ATileLinkPrefillsANewTransactionAndATransactionIsSentByEmailAndSmsAndPinned()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // Lunch is saved as an ordinary expense and Internet as a recurring one. tpl=1 is
                // then opened and saved, and the saved Lunch is sent by e-mail and SMS and pinned
                // twice.
                string output = phone.Run(Steps(StartTests.FirstRun, new[] {
                    "button New", "tap 1", "tap 2", "tap dot", "tap 5", "tap group.title", "tap group.list[1]", "type title Lunch", "button Save", "wait 1",
                    "button New", "tap 4", "tap 5", "type title Internet", "menu Recurrence...", "button OK", "button Save", "wait 1",
                    "open /expense.xaml?tpl=1", "show", "button Save", "wait 1",
                    "tap lista[1]", "tap latest[0]", "menu Pin to start / E-mail", "show", "tap btnEmail", "tap btnSms", "tap btnPin", "tap btnPin", "tiles",
                    "open /expense.xaml?ID=" + FirstID, "show" }));
                string tpl = After(output, "show");
                Assert.Contains("lbtitle: Add new", tpl);
                Assert.Contains("money: 45.00", tpl);
                Assert.Contains("title: [Internet]", tpl);
                // Saving from the link stores one plain, paid Internet transaction, apart from the
                // series.
                Assert.Single(Tra(phone.StoreFile(YearFile)), t => A(t, "nam") == "Internet" && A(t, "rec") == "0" && A(t, "amt") == "45" && A(t, "com") == "true");

                Assert.Contains("lb: LUNCH (12.50)", After(output, "show", 2));
                // The e-mail body lists item, amount, category and today's date in M/d/yyyy.
                Assert.Contains(">> email to= subject=Lunch: $12.50 body=ITEM: Lunch / AMOUNT: $12.50 / CATEGORY: Food / DATE: " + DateTime.Today.ToString("M/d/yyyy"), output);
                Assert.Contains(">> sms to= body=Lunch: $12.50 / ITEM: Lunch / AMOUNT: $12.50 / CATEGORY: Food", output);
                Assert.Contains("tile uri=/expense.xaml?ID=" + FirstID + " title=$12.50 count=1", After(output, "tiles"));
                // Pinned a second time: no error.
                Assert.DoesNotContain("Something went wrong", After(output, "tap btnPin", 2));
                Assert.Contains("title: [Lunch]", After(output, "show", 3));
            }
        }

        [Fact]
        public void ATransferToItsOwnAccountAZeroAmountAndASaveAfterTheTrialAreRefused()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // First a transfer left with the same source and destination is refused. Then C
                // clears the amount and the zero amount is refused too, so the page stays open.
                // Cancel leaves without storing anything.
                string output = phone.Run(Steps(StartTests.FirstRun, new[] {
                    "button New", "tap 5", "tap operation.title", "tap operation.list[2]", "button Save", "show", "tap C", "button Save", "show", "button Cancel" }));
                Assert.Contains("message [Pick a destination account other than the source.]", output);
                Assert.Contains("page /expense.xaml", After(output, "show", 2));
                Assert.Empty(Tra(phone.StoreFile(YearFile)));

                // Day 20 of an unlicensed trial.
                string settings = StorePath(phone, "appsettings.xml");
                // The ticks from that fixed date to 20 days before today are written over the
                // stored sdy value, which ages the trial without waiting.
                long ticks = (DateTime.Today.AddDays(-20) - new DateTime(2009, 1, 1)).Ticks;
                File.WriteAllText(settings, Regex.Replace(File.ReadAllText(settings), "name=\"sdy\" value=\"\\d+\"", "name=\"sdy\" value=\"" + ticks + "\""));
                string late = phone.Run("button New", "tap 4", "button Save", "wait 1", "show");
                Assert.Contains("message [:(]: The trial period is over.", late);
                // After the trial-over message the expense page is not open, and no transaction is
                // stored.
                Assert.DoesNotContain("page /expense.xaml", After(late, "show"));
                Assert.Empty(Tra(phone.StoreFile(YearFile)));
            }
        }

        // The store file the phone knows by that name ("receipts\x.jpg" is x.jpg in the receipts folder), or null.
        static string StorePath(PhoneSession phone, string name)
        {
            // The leading slash makes the match cover a whole name, so "1.jpg" does not match
            // "11.jpg". The first matching file anywhere under the session's home is returned.
            string tail = "/" + name.Replace('\\', '/');
            return Directory.GetFiles(phone.Home, "*", SearchOption.AllDirectories).FirstOrDefault(f => f.EndsWith(tail));
        }

        // Width and height from a JPEG's start-of-frame.
        static (int, int) JpegSize(byte[] d)
        {
            // Starts after the two start-of-image bytes and jumps from segment to segment, adding
            // each one's big-endian length plus its 2 marker bytes. For a C0 or C2 frame header,
            // the height is at i+5 and i+6 and the width at i+7 and i+8, and the result is
            // returned as (width, height).
            for (int i = 2; i + 8 < d.Length; i += 2 + (d[i + 2] << 8 | d[i + 3]))
                if (d[i + 1] == 0xC0 || d[i + 1] == 0xC2) return (d[i + 7] << 8 | d[i + 8], d[i + 5] << 8 | d[i + 6]);
            // (0, 0) when no such frame header is found before the data runs out.
            return (0, 0);
        }
    }
}
