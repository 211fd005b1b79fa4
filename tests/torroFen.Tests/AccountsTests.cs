/*
 * Drives a PhoneSession with scripted commands and checks both the text the phone prints and the
 * XML files it stores. Each test first runs the first-run script from StartTests, then its own
 * command list, through AfterFirstRun. A later Run in the same session starts from the state the
 * earlier one left behind. After cuts the output at the last echo of a command, so each assertion
 * sees only what followed it. Store finds the store directory, so a test can write or alter year
 * files between runs. Expected dates are built from today with the en-US culture, the format the
 * assertions compare against.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace torroFen.Tests
{
    // Accounts, categories, currency rates, the log, safe-to-spend and savings (jobs 31-47, 52, 53).
    public class AccountsTests
    {
        /// <summary>
        /// Returns a new array: the first-run commands, then the given ones. Every test therefore
        /// starts from the accounts and categories that script leaves.
        /// </summary>
        static string[] AfterFirstRun(params string[] commands) { return StartTests.FirstRun.Concat(commands).ToArray(); }

        /// <summary>
        /// Searches everything under phone.Home for master.xml and returns its folder. First()
        /// throws when no such file exists yet, so a Run must have stored data before this is
        /// called.
        /// </summary>
        static string Store(PhoneSession phone) { return Path.GetDirectoryName(Directory.GetFiles(phone.Home, "master.xml", SearchOption.AllDirectories).First()); }

        // The text the phone printed after the last "> command" line that starts with the given command.
        static string After(string output, string command) { return output.Substring(output.LastIndexOf("> " + command, StringComparison.Ordinal)); }

        /// <summary>
        /// After the first-run script, listSavings[0] is the existing Bank account, which is
        /// renamed Bank2 and kept as ID 2. Piggy and Visa are new and get IDs 3 and 4 in the order
        /// they are created. The second hold on listSavings[0] reaches Piggy, because new accounts
        /// are placed first.
        /// </summary>
        [Fact]
        public void AccountsAreListedByTypeAndASavingsAccountAndACardAreAddedAndEdited()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                string o = phone.Run(AfterFirstRun("menu Accounts", "show",
                    "pick pivot 2", "hold listSavings[0]", "type name Bank2", "type balance 99", "tap btnSave.btn",
                    "button 0", "type name Piggy", "type balance 150.5", "tap btnSave.btn",
                    "pick pivot 1", "button 0", "type name Visa", "type cutoff 20", "tap btnSave.btn", "show",
                    "pick pivot 2", "hold listSavings[0]", "tap ordDown", "tap btnSave.btn"));
                // There is only one "menu Accounts", so this is the account list before any edit.
                // The After comment notes that a command which was never echoed makes Substring
                // throw.
                string first = After(o, "menu Accounts");
                Assert.Contains("[0] Wallet (USD) | $0.00", first);
                Assert.Contains("[0] Bank (USD) | $0.00", first);
                // The last "show" follows the Visa save, so this text runs from there to the end
                // of the output. The later Piggy reorder is covered by the file check below.
                string last = After(o, "show");
                Assert.Contains("[0] Visa (USD) | $0.00", last);
                Assert.Contains("Piggy (USD) | $150.50", last);
                Assert.Contains("Bank2 (USD) | $99.00", last);
                // 150.50 + 99.00 = 249.50: both savings accounts, with no rate conversion since
                // both are USD.
                Assert.Contains("Total Savings: | $249.50", last);
                string master = phone.StoreFile("master.xml");
                // The balance is stored as typed ("150.5"), while the list prints it with two
                // decimals.
                Assert.Matches("<acc ID=\"3\" typ=\"2\" cur=\"\" nam=\"Piggy\" bal=\"150.5\"", master);
                Assert.Matches("<acc ID=\"4\" typ=\"1\" cur=\"\" nam=\"Visa\" [^>]*ctf=\"20\"", master);
                Assert.Matches("<acc ID=\"2\" typ=\"2\" cur=\"\" nam=\"Bank2\" bal=\"99\"", master);
                // New accounts go first (the place offered); then Piggy one place down.
                Assert.Matches("nam=\"Visa\"[\\s\\S]*nam=\"Wallet\"[\\s\\S]*nam=\"Piggy\"[\\s\\S]*nam=\"Bank2\"", master);
            }
        }

        /// <summary>
        /// Account 2's transactions live in two year files here: one written by the app this year,
        /// one planted by hand for next year. The delete must rewrite both.
        /// </summary>
        [Fact]
        public void DeletingAnAccountMovesItsTransactionsToAccount1InEveryYearFile()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // A goal: saves read its transactions from the year files of its year on. Left first in the accounts, it
                // is not a new record's account: that is the first account the expense page lists.
                phone.Run(AfterFirstRun("open /expense.xaml?ac=2", "type money 30", "button 0", "menu Accounts", "pick pivot 3", "button 0", "type name Trip", "tap btnSave.btn",
                    "open /expense.xaml", "type money 5", "button 0", "quit"));
                // The Run above has already written the store, so Store can find master.xml.
                string dir = Store(phone);
                int year = DateTime.Today.Year;
                string thisYear = File.ReadAllText(Path.Combine(dir, "torrofen" + year + ".xml"));
                // Confirms the expense opened without ?ac= landed in account 1, so afterwards
                // acc="1" holds before the delete and only acc="2" must change.
                Assert.Matches("<tra [^>]*acc=\"1\" [^>]*amt=\"5\"", thisYear);
                // A year file of next year holding one expense of account 2, in March.
                string y = Regex.Replace(thisYear, "<tra [^>]*/>", "").Replace("yrr=\"" + year + "\"", "yrr=\"" + (year + 1) + "\"");
                // Lazily skips from month 3 to its first empty group 2 element and swaps in an
                // open group holding one expense of account 2. "$1" keeps the skipped text, and
                // the count of 1 limits the change to that one match.
                y = new Regex("(num=\"3\"[\\s\\S]*?)<grp ID=\"2\" bdg=\"400\" />").Replace(y, "$1<grp ID=\"2\" bdg=\"400\"><tra ID=\"9901\" rec=\"0\" acc=\"2\" nam=\"Next\" dsc=\"\" dat=\"3/3/" + (year + 1) + " 12:00:00 PM\" amt=\"12\" com=\"true\" /></grp>", 1);
                File.WriteAllText(Path.Combine(dir, "torrofen" + (year + 1) + ".xml"), y);

                // "answer ok" is queued before the delete, to reply to the confirmation it raises.
                // Two transactions are reported: the 30 spent on account 2 this year and the
                // planted one next year.
                string o = phone.Run("menu Accounts", "pick pivot 2", "hold listSavings[0]", "answer ok", "tap btnDelete.btn", "show");
                Assert.Contains("message [2 transactions involved]", o);
                Assert.DoesNotContain("Something went wrong", o);
                Assert.Contains("listSavings: 1 items", After(o, "show"));
                Assert.DoesNotContain("ID=\"2\"", phone.StoreFile("master.xml"));
                // Both year files must now name account 1 and never account 2.
                foreach (int n in new[] { year, year + 1 })
                {
                    string f = phone.StoreFile("torrofen" + n + ".xml");
                    Assert.Contains("acc=\"1\"", f);
                    Assert.DoesNotContain("acc=\"2\"", f);
                }
            }
        }

        /// <summary>
        /// "answer cancel" is queued before opening Accounts, and "answer ok" before the reconcile
        /// menu, so each question the app raises meets a reply.
        /// </summary>
        [Fact]
        public void AnAccountShowsItsMonthAndForecastAddsTransactionsAndIsReconciled()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // "menu 3" opens reconcile, "tap sumall" ticks every item, and "tap btnRecons"
                // saves. The balance then becomes the sum of the ticked items.
                string o = phone.Run(AfterFirstRun("open /expense.xaml?ac=1", "type money 40", "button 0",
                    "menu Accounts", "answer cancel", "tap listCash[0]", "show", "pick pivot 1", "show",
                    "button 1", "show", "back",
                    "answer ok", "menu 3", "tap sumall", "tap btnRecons", "show"));
                Assert.Contains("message [Balance as of Jan 01]", o);
                Assert.Contains("monthpage: " + DateTime.Today.ToString("dd MMM", new CultureInfo("en-US")) + " | Daily stuff | -$40.00", After(o, "tap listCash[0]"));
                string detail = After(o, "pick pivot 1");
                // Before reconciling, the balance was last set at the first of January at zero.
                // The forecast subtracts the 40 spent today.
                Assert.Contains("Updated on | 01 JAN | $0.00", detail);
                Assert.Contains("After paying: | TODAY | -$40.00", detail);
                // The account page's second button opens the expense page already set to this
                // account.
                Assert.Contains("page /expense.xaml?ac=1", After(o, "button 1"));
                Assert.Contains("Wallet: Balance as of " + DateTime.Today.ToString("M/d/yyyy", new CultureInfo("en-US")), o);
                Assert.Contains("Updated on | " + DateTime.Today.ToString("dd MMM", new CultureInfo("en-US")).ToUpper() + " | -$40.00", After(o, "tap btnRecons"));
                // In the regex the "." before PM matches any character, including the space in
                // "11:59:59 PM". The stored balance is -40, 0 minus the reconciled 40.
                Assert.Matches("<acc ID=\"1\" [^>]*bal=\"-40\" [^>]*upd=\"" + DateTime.Today.ToString("M/d/yyyy", new CultureInfo("en-US")) + " 11:59:59.PM\"", phone.StoreFile("master.xml"));
                // The ticked item is kept as reconciled.
                Assert.Matches("<tra [^>]*acc=\"1\" [^>]*amt=\"40\" [^>]*rcn=\"true\"", phone.StoreFile("torrofen" + DateTime.Today.Year + ".xml"));
            }
        }

        /// <summary>
        /// Rates are changed while an account editor is open. Returning from the rates page must
        /// hand the new currency back to the editor.
        /// </summary>
        [Fact]
        public void ACurrencyIsAddedARateChangedAndTheNewCurrencyIsUsedInAnAccount()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // "chf" is typed in lower case and is listed as CHF. "tap list[0]" reopens the EUR
                // row to change its rate from 0.75 to 0.8.
                string o = phone.Run(AfterFirstRun("menu Accounts", "button 0", "type name Swiss cash",
                    "open /rates.xaml", "show", "type curr chf", "type rate 0.9", "button 0",
                    "tap list[0]", "type rate 0.8", "button 0", "show",
                    "back", "show", "type balance 90", "tap btnSave.btn", "show"));
                Assert.Contains("[0] EUR  0.75", After(o, "open /rates.xaml"));
                string rates = After(o, "tap list[0]");
                Assert.Contains("[0] EUR  0.8", rates);
                // CHF is third in the list, after EUR and one more entry.
                Assert.Contains("[2] CHF  0.9", rates);
                Assert.Contains("curr: CHF", After(o, "back"));
                string list = After(o, "tap btnSave.btn");
                Assert.Contains("Swiss cash (CHF) | 90.00CHF", list);
                // 90 CHF at rate 0.9 gives 90 / 0.9 = 100 dollars, plus the Wallet's $0. A rate is
                // therefore units of that currency per dollar.
                Assert.Contains("Total Cash: | $100.00", list);
                string master = phone.StoreFile("master.xml");
                // Editing EUR leaves the CHF rate as first entered.
                Assert.Contains("<cur ID=\"CHF\" rte=\"0.9\"", master);
                Assert.Contains("<cur ID=\"EUR\" rte=\"0.8\"", master);
                Assert.Matches("<acc ID=\"3\" typ=\"0\" cur=\"CHF\" nam=\"Swiss cash\" bal=\"90\"", master);
            }
        }

        [Fact]
        public void ACardWithSpendingAndNoPaymentPlannedBeforeItsCutoffShowsTheDashboardWarning()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // The cutoff is today: a payment planned for today still counts. The card goes second, so the Wallet stays the first (paying) account.
                string day = DateTime.Today.Day.ToString();
                // The card is given today's day as its cutoff. The second expense page uses
                // operation 2 with "paid" to plan the card payment of 40.
                string o = phone.Run(AfterFirstRun("menu Accounts", "pick pivot 1", "button 0", "type name Visa", "type cutoff " + day, "tap ordDown", "tap btnSave.btn",
                    "open /expense.xaml?ac=3", "type money 40", "button 0", "open /MainPage.xaml", "show",
                    "menu Accounts", "pick pivot 1", "tap listCredit[0]", "pick pivot 1", "show",
                    "open /expense.xaml?ac=3", "pick operation 2", "tap paid", "type money 40", "button 0", "open /MainPage.xaml", "show"));
                // Splitting at each main-page visit gives main[1], the dashboard before the
                // payment was planned, and main[2], the dashboard after it.
                string[] main = o.Split(new[] { "> open /MainPage.xaml" }, StringSplitOptions.None);
                // The warning appears only while the card has spending and no planned payment on
                // or before its cutoff.
                Assert.Contains("dashb_CC: ▸ | Cards without a planned payment | Visa / cutoff day " + day, main[1]);
                Assert.DoesNotContain("dashb_CC", main[2]);
                string card = After(o, "tap listCredit[0]");
                Assert.Contains(DateTime.Today.ToString("dd MMM", new CultureInfo("en-US")) + " | ‣ Cutoff", card);
                Assert.Contains("| Daily stuff | -$40.00", card);
                Assert.Matches("<tra [^>]*acc=\"3\" [^>]*amt=\"40\" [^>]*com=\"false\" acf=\"1\"", phone.StoreFile("torrofen" + DateTime.Today.Year + ".xml"));

                // Forty card expenses of a month before the card's 30 days (none in January): today's still shows under today.
                // Its items are reconciled, and opening reconcile again and leaving keeps them so.
                string file = Path.Combine(Store(phone), "torrofen" + DateTime.Today.Year + ".xml");
                // Thirty-one days back may fall in last year (in January). The old items are only
                // added when that month is in this year's file.
                DateTime old = DateTime.Today.AddDays(-31);
                if (old.Year == DateTime.Today.Year)
                {
                    // The date is written in the same M/d/yyyy h:mm:ss tt form the app stores, for
                    // example "2/3/2025 12:00:00 PM".
                    string d = old.ToString("M/d/yyyy", new CultureInfo("en-US")) + " 12:00:00 PM";
                    // Builds forty transactions with IDs 9000 to 9039, each spending 2 on the card
                    // (account 3).
                    string tras = string.Concat(Enumerable.Range(9000, 40).Select(id => "<tra ID=\"" + id + "\" rec=\"0\" acc=\"3\" nam=\"Old\" dsc=\"\" dat=\"" + d + "\" amt=\"2\" com=\"true\" acf=\"0\" cdt=\"" + d + "\" />"));
                    // Puts them into group 1 of that month, in place of its first empty
                    // self-closed group tag. If that month's group 1 already holds items, the
                    // pattern finds nothing and the file stays as it was.
                    File.WriteAllText(file, new Regex("(<mth num=\"" + old.Month + "\"[\\s\\S]*?)<grp ID=\"1\" bdg=\"200\" />").Replace(File.ReadAllText(file), "$1<grp ID=\"1\" bdg=\"200\">" + tras + "</grp>", 1));
                }
                // Reconcile is opened twice: once with all ticked, then again and left at once.
                // The second visit must keep the ticks.
                o = phone.Run("menu Accounts", "pick pivot 1", "tap listCredit[0]", "pick pivot 1", "show",
                    "menu 3", "tap sumall", "back", "tap listCredit[0]", "menu 3", "back", "quit");
                // The month of old items must not push today's 40 out of the card's detail list.
                Assert.Matches("detailPage: [^\n]*" + DateTime.Today.ToString("dd MMM", new CultureInfo("en-US")) + " \\| Daily stuff \\| -\\$40\\.00", After(o, "pick pivot 1"));
                Assert.Matches("<tra [^>]*acc=\"3\" nam=\"Daily stuff\" [^>]*rcn=\"true\"", File.ReadAllText(file));
            }
        }

        [Fact]
        public void ACategoryIsAddedEditedAndDeletedAndTheMonthBudgetsFollow()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // The new category is saved, Food is edited from 400 to 450, an expense with a
                // recurrence is added to category 6, and category 6 (lista[4]) is deleted.
                string o = phone.Run(AfterFirstRun("menu Add category", "show", "type name Pets", "type budget 120", "tap img", "pick icons 7", "button 0", "show",
                    "hold lista[1]", "show", "type budget 450", "button 0", "show",
                    "open /expense.xaml?gr=6", "type money 5", "menu Recurrence...", "button OK", "button 0",
                    "hold lista[4]", "answer ok", "button 1", "show"));
                Assert.Contains("app bar: [0] Save  [1] Delete (disabled)", After(o, "menu Add category"));
                string added = After(o, "pick icons 7");
                Assert.Contains("[4] Pets | spent | $0 | of | $120 | available | $120", added);
                // Holds Pets' 120 and Food's old 400. The other categories therefore total 1,250.
                Assert.Contains("budgetOut: $1,770", added);
                string edit = After(o, "hold lista[1]");
                Assert.Contains("name: [Food]", edit);
                Assert.Contains("budget: [400]", edit);
                Assert.Contains("[1] Food | spent | $0 | of | $450", After(o, "type budget 450"));
                string deleted = After(o, "button 1");
                Assert.Contains("message [Are you sure?]", deleted);
                Assert.DoesNotContain("Pets", deleted);
                // 1,250 plus Food's new 450 gives 1,700, once Pets' 120 is gone.
                Assert.Contains("budgetOut: $1,700", deleted);
                string y = phone.StoreFile("torrofen" + DateTime.Today.Year + ".xml");
                Assert.Contains("nam=\"Food\" dsc=\"Groceries and eating out\" bdg=\"450\"", y);
                Assert.DoesNotContain("Pets", y);
                // The category counter in master.xml still reads 6 after Pets is deleted.
                Assert.Contains("<grnum>6</grnum>", phone.StoreFile("master.xml"));
                // Its monthly payment went with it.
                Assert.Contains("<recur />", phone.StoreFile("master.xml"));
            }
        }

        [Fact]
        public void ACategoryShowsItsMonthAddsATransactionAndPinsABudgetTile()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                string today = DateTime.Today.ToString("dd MMM", new CultureInfo("en-US"));
                // On Food's page, button 1 adds a transaction in that category, menu 1 opens the
                // editor, and menu 3 pins a tile. "tiles" then lets the test tap the tile's latest
                // item.
                string o = phone.Run(AfterFirstRun("open /expense.xaml?gr=2", "type money 40", "button 0", "tap lista[1]", "show",
                    "button 1", "show", "type money 7", "button 0", "show", "menu 1", "show", "back", "menu 3", "tiles", "tap pano.latest[0]", "show"));
                string month = After(o, "tap lista[1]");
                Assert.Contains("groupName: Food", month);
                // 360 is Food's budget of 400 minus the 40 just spent.
                Assert.Contains("line2b: $360", month);
                Assert.Contains("[0] " + today + " | Food | $40.00", month);
                Assert.Contains("page /expense.xaml?gr=2", After(o, "button 1"));
                // The category page's list holds both Food expenses: 40 and 7.
                Assert.Contains("latest: 2 items", After(o, "type money 7"));
                Assert.Contains("page /groupedit.xaml?ID=2", After(o, "menu 1"));
                Assert.Contains("tile create uri=/expense.xaml?tpl=1", o);
                Assert.Contains("page /expense.xaml?ID=", After(o, "tap pano.latest[0]"));
                Assert.Contains("dsc=\"_PN_BDG\"", phone.StoreFile("master.xml"));

                // A category added from the last category's page is its next pane on the way back.
                o = phone.Run("tap lista[3]", "menu 2", "type name Pets", "type budget 120", "button 0", "wait 1", "show");
                Assert.Contains("groupName: Pets", After(o, "show"));
            }
        }

        [Fact]
        public void TheLogFindsTransactionsByDatesAndText()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // The third entry is a transfer from account 2, dated today by tapping today's day
                // in the picker. It is due at midnight.
                string o = phone.Run(AfterFirstRun("open /expense.xaml?gr=2", "type money 40", "button 0",
                    "open /expense.xaml?gr=1", "type title Coffee", "type money 3", "button 0",
                    "open /expense.xaml?ac=2", "pick operation 2", "type money 5", "tap paid", "tap date.hit", "tap date." + DateTime.Today.Day, "tap date.save", "button 0",
                    "menu Transactions", "show", "type search cof", "show", "tap listTrans[0]", "show", "back", "type search ", "show", "open /log.xaml?f=2", "show", "pick operation 2", "show"));
                string week = After(o, "menu Transactions");
                Assert.Contains("from: " + DateTime.Today.AddDays(-7).ToString("d | MMM | yyyy", new CultureInfo("en-US")), week);
                // 40 + 3 = 43: the transfer is listed nowhere in the week and adds nothing to the
                // total.
                Assert.Contains("lbtotal: Total $43.00", week);
                Assert.Contains("listTrans: 2 items", week);
                string found = After(o, "type search cof");
                // "cof" matches "Coffee" whatever the case.
                Assert.Contains("listTrans: 1 items", found);
                Assert.Contains("Coffee | $3.00", found);
                Assert.Contains("lbtotal: Total $3.00", found);
                Assert.Contains("title: [Coffee]", After(o, "tap listTrans[0]"));
                string cleared = After(o, "type search ");
                // Stops at the next page, so only the list shown after the search is cleared is
                // counted.
                Assert.Contains("listTrans: 2 items", cleared.Substring(0, cleared.IndexOf("> open /log.xaml?f=2")));
                // Yesterday: no expense, and not today's transfer due at midnight either.
                Assert.Equal(2, Regex.Matches(After(o, "open /log.xaml?f=2"), "listTrans: 0 items").Count);
                Assert.Contains("operation: transfer", After(o, "pick operation 2"));

                // Exported without a Dropbox login: 15 December of last year, then back to the main page, on this month.
                Func<DateTime, string, string[]> december = (d, picker) => Enumerable.Repeat("tap " + picker + ".prevM", d.Year * 12 + d.Month - DateTime.Today.Year * 12)
                    .Prepend("tap " + picker + ".hit").Append("tap " + picker + ".15").Append("wait 1").ToArray();
                // f=3 opens the log with an Export menu. "from" starts a week back and "to" starts
                // today, hence the different starting dates. "answer ok" is queued for the
                // question the export raises.
                o = phone.Run(new[] { "open /log.xaml?f=3" }.Concat(december(DateTime.Today.AddDays(-7), "from")).Concat(december(DateTime.Today, "to"))
                    .Concat(new[] { "answer ok", "menu Export", "wait 1", "back", "back", "show" }).ToArray());
                Assert.Contains("message [Cloud settings]", o);
                // The line must end after the month name, so the main page shows this month and
                // not the exported December.
                Assert.Matches("monthName: " + DateTime.Today.ToString("MMMM", new CultureInfo("en-US")) + "\r?\n", After(o, "show"));
            }
        }

        /// <summary>
        /// Category 5 takes the income of 1000, and Food (category 2) takes the expense of 300.
        /// save.xaml?ID= is given the current month.
        /// </summary>
        [Fact]
        public void TheSafeToSpendCategoryIsChosenAndAMonthSurplusMovesToSavings()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                int month = DateTime.Today.Month;
                string o = phone.Run(AfterFirstRun("open /expense.xaml?gr=5", "type money 1000", "button 0", "open /expense.xaml?gr=2", "type money 300", "button 0",
                    "open /safetoday.xaml", "show", "tap list[1]", "show",
                    "open /save.xaml?ID=" + month, "show", "pick accFrom 0", "pick accTo 0", "type amount 500", "button 0", "show"));
                string safe = After(o, "open /safetoday.xaml");
                Assert.Contains(">[0] Daily stuff", safe);
                Assert.Contains("[1] Food", safe);
                // Choosing a safe-to-spend category returns to the main page, and the choice is
                // stored as Food's ID, 2.
                Assert.Contains("page /MainPage.xaml", After(o, "tap list[1]"));
                Assert.Contains("<setting name=\"safetoday\" value=\"2\" />", phone.StoreFile("appsettings.xml"));
                string save = After(o, "open /save.xaml");
                Assert.Contains("lbIncome: $1,000.00", save);
                Assert.Contains("lbspent: $300.00", save);
                Assert.Contains("lbnet: $700.00", save);
                // The amount offered is the net: 1,000 - 300 = 700. The test then saves only 500
                // of it.
                Assert.Contains("amount: [700]", save);
                string y = phone.StoreFile("torrofen" + DateTime.Today.Year + ".xml");
                // The year 2000 only serves to print the month's name, so the transaction is named
                // after the month, for example "March Savings".
                Assert.Matches("<tra [^>]*acc=\"2\" nam=\"" + new DateTime(2000, month, 1).ToString("MMMM", new CultureInfo("en-US")) + " Savings\" [^>]*amt=\"500\" [^>]*acf=\"1\"", y);
                Assert.Contains("<mth num=\"" + month + "\" saved=\"500\">", y);
            }
        }

        [Fact]
        public void FormsRefuseAnEmptyNameOrAnAmountThatIsNotANumber()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // A name is left empty, a balance of "abc" is typed, currencies "usd" and "XYZ"
                // are entered with rates 2, -1 and "x", and a category is given no name and then a
                // budget of "ten".
                string o = phone.Run(AfterFirstRun("menu Accounts", "button 0", "type balance 5", "tap btnSave.btn", "show",
                    "type name Jar", "type balance abc", "tap btnSave.btn", "show",
                    "open /rates.xaml", "type curr usd", "type rate 2", "button 0", "type curr XYZ", "type rate -1", "button 0", "type rate x", "button 0", "show",
                    "open /groupedit.xaml?ID=-1", "type budget 10", "button 0", "type name Toys", "type budget ten", "button 0", "show"));
                // The account editor stays open: nothing was added.
                Assert.Contains("btnSave:", After(o, "type balance 5"));
                // The editor keeps the name typed, so the bad balance was refused rather than
                // cleared.
                Assert.Contains("name: [Jar]", After(o, "type balance abc"));
                // The rate list keeps its two entries: none of the three tries added a row.
                Assert.Contains("list: 2 items", After(o, "type rate x"));
                // The category editor is still open after the bad budget.
                Assert.Contains("page /groupedit.xaml?ID=-1", After(o, "type budget ten"));
                string master = phone.StoreFile("master.xml");
                Assert.DoesNotContain("Jar", master);
                Assert.DoesNotContain("USD", master);
                Assert.DoesNotContain("XYZ", master);
                Assert.DoesNotContain("Toys", phone.StoreFile("torrofen" + DateTime.Today.Year + ".xml"));
            }
        }
    }
}
