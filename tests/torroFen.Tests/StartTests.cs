/*
 * Checks the first start and the main page: the month shown, the sample categories, accounts and
 * budgets, the month buttons and a pinned account. FirstRun is the shared setup script that the
 * other test classes put before their own commands. Each test runs commands in a PhoneSession and
 * reads the printed transcript and the stored files. A second Run on the same session restarts
 * from what the first one stored.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace torroFen.Tests
{
    /// <summary>
    /// FirstRun skips the tutorial with its first "tap back". It then enters income 2500 and
    /// recurring budgets 250 and 800 in the wizard, and finishes on the main page.
    /// </summary>
    public class StartTests
    {
        // First run: skip the tutorial, then give the setup wizard the sample income and recurring budgets and keep the
        // sample accounts and budgets.
        public static readonly string[] FirstRun = { "tap back", "tap btnstartWizard", "tap next",
            "tap lstBudgetsRecur[0]", "type budget 2500", "button 0", "tap next",
            "tap lstBudgetsRecur[1]", "type budget 250", "button 0", "tap lstBudgetsRecur[0]", "type budget 800", "button 0",
            "tap next", "tap next" };

        [Fact]
        public void TheMainPageShowsThisMonthWithTheSampleCategoriesAndASecondStartKeepsThem()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // The tutorial page is printed at the start, before FirstRun leaves it, so it
                // appears in the transcript.
                string first = phone.Run(FirstRun.Concat(new[] { "show", "menu Accounts", "show" }).ToArray());
                Assert.Contains("page /tutorial.xaml", first);
                // Month names are checked in en-US, the culture the app shows in these runs.
                Assert.Contains("monthName: " + DateTime.Today.ToString("MMMM", new CultureInfo("en-US")), first);
                Assert.Contains("[1] Food | spent | $0 | of | $400", first);
                Assert.Contains("[0] Salary | $0 | $2,500", first);
                Assert.Contains("netBud: $850.00", first);
                Assert.Contains("[0] Wallet (USD)", first);
                Assert.Contains("[0] Bank (USD)", first);
                // After the tutorial is skipped, its setting is stored empty. The sample accounts
                // are kept in master.xml.
                Assert.Contains("name=\"tutorial\" value=\"\"", phone.StoreFile("appsettings.xml") ?? "");
                Assert.Contains("Wallet", phone.StoreFile("master.xml"));

                // The second start skips the tutorial and wizard and opens straight on the main
                // page.
                string second = phone.Run("show");
                Assert.StartsWith("page /MainPage.xaml", second);
                Assert.Contains("[3] Bills | spent | $0 | of | $250", second);

                // The safe-to-spend page shown a second time (opened again over itself, then back) fills its list again.
                string safe = phone.Run("open /safetoday.xaml", "open /safetoday.xaml", "back", "show");
                Assert.DoesNotContain("Something went wrong", safe);
                Assert.Contains(">[0] Daily stuff", safe.Substring(safe.LastIndexOf("> show")));
            }
        }

        [Fact]
        public void TheMonthButtonsMoveTheMonthAndTodayComesBack()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                CultureInfo us = new CultureInfo("en-US");
                // The script moves on a month, then uses menu 0 to come back to today's month. It
                // then moves back a month and opens the deficit indicator's detail.
                string output = phone.Run(FirstRun.Concat(new[] { "button Next month", "show", "menu 0", "show",
                    "button Previous month", "tap dashb_deficit.detail[2]", "show", "back", "show" }).ToArray());
                DateTime next = DateTime.Today.AddMonths(1);
                // A month outside the current year is shown with its year. In December, for
                // example, next month's label uses "MMMM yyyy", while other months use "MMMM"
                // alone.
                string shown = next.Year == DateTime.Today.Year ? next.ToString("MMMM", us) : next.ToString("MMMM yyyy", us);
                int moved = output.IndexOf("monthName: " + shown);
                Assert.True(moved > 0, output);
                // Today's month name must appear again somewhere after the moved month.
                Assert.Contains("monthName: " + DateTime.Today.ToString("MMMM", us), output.Substring(moved));
                // The last month's result links to the balance pane; back returns to the dashboard.
                int see = output.IndexOf("> tap dashb_deficit");
                // The span ends at the back, so this pane is the one the deficit detail opened.
                Assert.Contains("pano: pane 2 of 3", output.Substring(see, output.IndexOf("> back") - see));
                Assert.Contains("pano: pane 0 of 3", output.Substring(output.IndexOf("> back")));
            }
        }

        [Fact]
        public void APinnedAccountShowsOnTheMainPagesAccountsPane()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // The accounts tab is turned on first; otherwise the main page has no accounts
                // pane to list the pinned Wallet in.
                phone.Run(FirstRun.Concat(new[] { "open /settings.xaml", "tap tabAccounts", "button save",
                    "open /funds.xaml", "hold listCash[0]", "tap pinned", "tap btnSave.btn" }).ToArray());
                Assert.Contains("listAccounts: 1 items\n       [0] Wallet (USD) | $0.00", phone.Run("show"));
            }
        }
    }
}
