/*
 * Checks the settings page and the pages it opens. Each test runs a script in a PhoneSession, then
 * reads the printed transcript and the stored appsettings.xml or master.xml. Every test starts
 * from StartTests.FirstRun through Steps, except the tutorial test, which walks the tutorial
 * itself. Setting pulls one stored value out by text search, so assertions can compare what a page
 * showed with what was kept. A later phone.Run on the same session starts again from the stored
 * state, which is how some tests check that a choice survives.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace torroFen.Tests
{
    // The settings page and the pages reached from it: tabs, indicators, lock, culture, colours, tutorial and wizard,
    // quick tiles, agent, about.
    public class SettingsTests
    {
        /// <summary>
        /// Appends the test's own commands after FirstRun, so each test begins on the main page of
        /// an app that has been set up.
        /// </summary>
        static string[] Steps(params string[] more) { return StartTests.FirstRun.Concat(more).ToArray(); }

        /// <summary>
        /// Finds the first `name="x" value="` in appsettings.xml and returns the text up to the
        /// next quote. It returns null when the file is missing (read as "") or the name is absent,
        /// and "" when the stored value is empty. For example, `&lt;setting name="lockWhen"
        /// value="1" /&gt;` gives "1".
        /// </summary>
        static string Setting(PhoneSession phone, string name)
        {
            string s = phone.StoreFile("appsettings.xml") ?? "";
            int i = s.IndexOf("name=\"" + name + "\" value=\"");
            if (i < 0) return null;
            // Adding 7, the length of `value="`, moves i to the value's first character.
            i = s.IndexOf("value=\"", i) + 7;
            return s.Substring(i, s.IndexOf('"', i) - i);
        }

        [Fact]
        public void TabsAndDashboardIndicatorsAreChosenAndKept()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // The first save shows the main page with its chosen panes. The indicators page is
                // then opened from settings, dashb_nocash is unpinned, and a second save shows the
                // dashboard without it.
                string o = phone.Run(Steps("menu •••", "tap tabAccounts", "tap tabPipe", "tap tabBalance", "button save", "show",
                    "menu •••", "tap indicators", "show", "tap dashb_nocash.pin.btn", "tap btnDone", "button save", "show"));
                // tabs runs from the first save onward, so it includes the main page shown right
                // after it.
                string tabs = o.Substring(o.IndexOf("> button save"));
                Assert.Contains("pano: pane 0 of 4", tabs);
                Assert.Contains("[2] Balance  [3] Transactions", tabs);
                Assert.Contains("bigmonth: Choose indicators", o);
                // after starts at the second save, where the dashboard lists safe-to-spend but not
                // the unpinned indicator.
                string after = o.Substring(o.LastIndexOf("> button save"));
                Assert.Contains("dashb_safeToday", after);
                Assert.DoesNotContain("dashb_nocash", after);
                // Booleans are stored as the text "True" or "False".
                Assert.Equal("False", Setting(phone, "dashb_nocash"));
                Assert.Equal("True", Setting(phone, "tabAccounts"));
                Assert.Equal("False", Setting(phone, "tabBalance"));
            }
        }

        [Fact]
        public void TheLockPasswordIsTypedTwiceAndTheAppOpensLockedUntilItIsGiven()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // The first save has pwd abc and pwd2 abd, so it fails. Three Backs then clear
                // pwd2 and abc is typed again, so the second save keeps the lock. With lockWhen
                // set to immediately, deactivate followed by activate opens the lock page. The
                // lock page is tried first with abd and then, after clearing, with abc.
                string o = phone.Run(Steps("menu •••", "tap uselock", "pick lockWhen immediately", "pick protectmode lock the app",
                    "key pwd Shift", "type pwd abc", "type pwd2 abd", "button save", "show", "deactivate", "activate", "cat appsettings.xml",
                    "key pwd2 Back", "key pwd2 Back", "key pwd2 Back", "type pwd2 abc", "button save",
                    "deactivate", "activate", "show", "type PWD abd", "tap button1", "show",
                    "key PWD Back", "key PWD Back", "key PWD Back", "key PWD Shift", "type PWD abc", "tap button1", "show", "back"));
                Assert.True(o.Contains("message: The passwords do not match."), o);
                Assert.Contains("page /settings.xaml", o.Substring(o.IndexOf("The passwords do not match.")));
                // The passwords differ: the lock is not kept, leaving and coming back does not turn it on.
                string left = o.Substring(o.IndexOf("> deactivate"), o.IndexOf("> key pwd2 Back") - o.IndexOf("> deactivate"));
                Assert.DoesNotContain("Something went wrong", left);
                Assert.DoesNotContain("name=\"lockWhen\" value=\"1\"", left);
                // After the final activate, the first page printed is the lock page.
                string locked = o.Substring(o.LastIndexOf("> activate"));
                Assert.StartsWith("page /lock.xaml", locked.Substring(locked.IndexOf("page ")));
                // wrong starts at the first tap of button1, made with the wrong password abd.
                string wrong = o.Substring(o.IndexOf("> tap button1"));
                Assert.StartsWith("page /lock.xaml", wrong.Substring(wrong.IndexOf("page ")));
                // right starts at the last tap, made after the field was cleared and abc typed,
                // and the first page after it is the main page.
                string right = o.Substring(o.LastIndexOf("> tap button1"));
                Assert.StartsWith("page /mainpage.xaml", right.Substring(right.IndexOf("page ")));
                // The final back on the main page asks whether to exit, and the app quits.
                Assert.Contains("Exit torroFen?", o);
                Assert.Contains("app closed: quit", o);
                Assert.Equal("1", Setting(phone, "lockWhen"));
                string pwd = Setting(phone, "pwd");
                Assert.False(string.IsNullOrEmpty(pwd));
                // The stored password is not kept as the text that was typed.
                Assert.DoesNotContain("abc", pwd);

                // A new Run on the same store starts the app again, and with the lock kept it
                // opens on the lock page.
                string again = phone.Run("show");
                Assert.StartsWith("page /lock.xaml", again.Substring(again.IndexOf("page ")));
            }
        }

        [Fact]
        public void HiddenAmountsShowAgainOnlyWithThePasswordAndATimedLockWaitsItsTime()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // "after 30 seconds" is stored as lockWhen 2. The menu's Lock hides the amounts on
                // the main page, and Unlock asks for the password before showing them again.
                string o = phone.Run(Steps("menu •••", "tap uselock", "pick lockWhen after 30 seconds", "type pwd abc", "type pwd2 abc",
                    "button save", "menu Lock", "show", "menu Unlock", "show", "type PWD abc", "tap button1", "show",
                    "deactivate", "activate", "show"));
                string hidden = o.Substring(o.IndexOf("> menu Lock"));
                // The check is cut off before "menu Unlock", so it only looks at the main page
                // while it is locked.
                Assert.Contains("actualOut: ●●●", hidden.Substring(0, hidden.IndexOf("> menu Unlock")));
                string unlock = o.Substring(o.IndexOf("> menu Unlock"));
                Assert.StartsWith("page /lock.xaml", unlock.Substring(unlock.IndexOf("page ")));
                string back = o.Substring(o.IndexOf("> tap button1"));
                // Once the right password is given, the real budget figure is shown again.
                Assert.Contains("budgetOut: $1,650", back);
                // Back after less than the 30 seconds: still open.
                string again = o.Substring(o.IndexOf("> activate"));
                Assert.DoesNotContain("page /lock.xaml", again);
                Assert.Contains("budgetOut: $1,650", again);
                Assert.Equal("2", Setting(phone, "lockWhen"));
            }
        }

        [Fact]
        public void CultureColoursNonWorkingDaysAndUpcomingWindowAreStoredAndUsed()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // xx-QQ is refused with a message, and de-DE is then accepted. It switches the
                // currency to EUR and the number format to "1.650 €". d1 is a non-working-day box,
                // and colour list entry 1 sets c1.
                string o = phone.Run(Steps("menu •••", "tap curr", "type culture xx-QQ", "tap okculture", "type culture de-DE",
                    "tap okculture", "tap d1", "type daysUpcom 20", "tap colorpane", "pick collist 1", "show", "button save", "show"));
                Assert.Contains("message: This region is not supported on this phone.", o);
                Assert.Contains("curr: EUR", o);
                Assert.Contains("c1: shape #FF7A5B3E", o);
                string main = o.Substring(o.LastIndexOf("> button save"));
                Assert.Contains("budgetOut: 1.650 €", main);
                Assert.Contains("spent_: shape #FF7A5B3E", main);
                Assert.Contains("notspent_: shape #FFFAFAFA", main);
                // The chosen culture is stored under the upper-case name CULTURE.
                Assert.Equal("de-DE", Setting(phone, "CULTURE"));
                Assert.Equal("#7A5B3E", Setting(phone, "c1"));
                Assert.Equal("#FA4B00", Setting(phone, "c4"));
                Assert.Equal("016", Setting(phone, "notwork"));
                // daysUpcom was typed as 20 but is stored as 15, and the page shows 15 again
                // later.
                Assert.Equal("15", Setting(phone, "daysUpcom"));

                // A fresh run reopens the settings page from the store to check that the box, the
                // window and the colour were kept.
                string again = phone.Run("menu •••", "show");
                Assert.Contains("d1: [x]", again);
                Assert.Contains("daysUpcom: [15]", again);
                Assert.Contains("c4: shape #FFFA4B00", again);
            }
        }

        [Fact]
        public void TheTutorialLeadsToTheSetupWizardWhichKeepsAMonthlyBill()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // The tutorial pages are walked by hand here instead of with FirstRun. The wizard
                // is then opened, left with back after a bank balance is entered, and opened
                // again. Budget row 0 is set to 80 and then to 0, and a bill Internet for 45 is
                // added under row 1. Last, the tutorial is replayed from the settings page.
                string o = phone.Run("tap next", "tap next", "tap next", "tap next", "tap next", "tap next", "show",
                    "tap btnstartWizard", "show", "tap lstAccounts[1]", "type balance 100", "tap btnSave.btn", "tap back", "tap btnstartWizard", "show",
                    "tap next", "tap next", "tap next",
                    "tap lstBudgetsRecur[0]", "type budget 80", "button 0", "tap lstBudgetsRecur[0]", "show", "type budget 0", "button 0",
                    "tap lstBudgetsRecur[1].addRec", "type title Internet", "type money 45", "button save", "show",
                    "tap next", "tap next", "show", "menu •••", "tap tut", "show", "tap next", "tap next", "tap next", "tap next",
                    "tap next", "tap next", "tap next", "show");
                Assert.Contains("p1: Welcome | torroFen helps you plan your month", o);
                Assert.Contains("p7: Set a monthly budget for each category. | Add your transactions", o);
                Assert.Contains("finaltxt: That's it!", o);
                // This message is shown when the wizard reaches its recurring-bills page.
                Assert.Contains("message [Recurring]: Add your recurring bills", o);
                // A row just edited opens again: its list was refilled, so the selection was cleared.
                Assert.Contains("> tap lstBudgetsRecur[0]\n> show\npage /groupedit.xaml?ID=3", o);
                Assert.Contains("[0] Wallet | $0", o);
                // Back from the accounts to the wizard's first page and on again keeps the balance just entered.
                Assert.Contains("[1] Bank | $100", o);
                Assert.Contains("[1] Bills | $45 | Internet | $45 | +", o);
                Assert.Contains("page /MainPage.xaml", o);
                Assert.Contains("[2] Bills | spent | $0 | of | $45 |", o);
                // tut starts at the tap on the settings page's tutorial entry. The last page
                // printed after it is the settings page again.
                string tut = o.Substring(o.IndexOf("> tap tut"));
                Assert.Contains("page /tutorial.xaml", tut);
                Assert.StartsWith("page /settings.xaml", tut.Substring(tut.LastIndexOf("page ")));
                // The tutorial setting is stored as an empty string, not left out.
                Assert.Equal("", Setting(phone, "tutorial"));
                // The recurring bill added in the wizard is kept in master.xml with its name and
                // amount.
                string master = phone.StoreFile("master.xml");
                Assert.Contains("nam=\"Internet\"", master);
                Assert.Contains("amt=\"45\"", master);
            }
        }

        [Fact]
        public void QuickTilesArePinnedEditedUnpinnedAndPinnedAgain()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // Two quick tiles are added and one of them is renamed Tea. tpl=1 is then unpinned
                // from outside the app, and the tile list's pin buttons pin it again and unpin
                // tpl=3.
                string o = phone.Run(Steps("menu •••", "tap btnTiles", "button 0", "tap btnAdd1", "wait 1", "button 0", "tap btnAdd2",
                    "tiles", "show", "tap tilelist[0]", "show", "type title Tea", "button save", "back",
                    "unpin /expense.xaml?tpl=1", "tap btnTiles", "tap tilelist[0].pin.btn", "tap tilelist[1].pin.btn", "tiles"));
                string tiles = o.Substring(o.IndexOf("> tiles"));
                // The tile's image is kept in the shared shell-content folder, and its back text
                // reads "Add " plus the template's title.
                Assert.Contains("tile uri=/expense.xaml?tpl=1 title= count= image=isostore:/Shared/ShellContent/1.jpg backtitle=torroFen backcontent=Add Coke", tiles);
                Assert.Contains("tile uri=/expense.xaml?tpl=3", tiles);
                Assert.Contains("[0] $2 | Coke | Daily stuff | Wallet", tiles);
                Assert.Contains("page /expense.xaml?tpl=1&edit=1", o);
                Assert.Contains("tile update uri=/expense.xaml?tpl=1 title= count= image=isostore:/Shared/ShellContent/1.jpg backtitle=torroFen backcontent=Add Tea", o);
                // The search starts at unpin, so this create is the re-pin from the tile list, not
                // the first pin.
                Assert.Contains("tile create uri=/expense.xaml?tpl=1", o.Substring(o.IndexOf("> unpin")));
                Assert.Contains("tile delete uri=/expense.xaml?tpl=3", o);
                string last = o.Substring(o.LastIndexOf("> tiles"));
                Assert.Contains("uri=/expense.xaml?tpl=1", last);
                Assert.DoesNotContain("tpl=3", last);
                string master = phone.StoreFile("master.xml");
                Assert.Contains("nam=\"Tea\"", master);
                // master.xml keeps the renamed template and holds no _PN_BDG entry.
                Assert.DoesNotContain("_PN_BDG", master);
                // Single fails if the image is missing or stored twice. FF D8 is the JPEG
                // start-of-image marker.
                byte[] jpg = File.ReadAllBytes(Directory.GetFiles(phone.Home, "1.jpg", SearchOption.AllDirectories).Single());
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpg.Take(2).ToArray());
            }
        }

        [Fact]
        public void TheAgentAndTheEveningReminderAreSwitched()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // deactivate and activate come before the agent page is opened. Unchecking
                // chkAgent removes the scheduled agent and adds none, and chkRemindAdd switches
                // the evening reminder.
                string o = phone.Run(Steps("deactivate", "activate", "menu •••", "tap btnAgent", "show", "tap chkAgent",
                    "tap chkRemindAdd", "scheduled", "deactivate"));
                Assert.Contains("chkAgent: [x] background agent", o);
                Assert.Contains("scheduled remove name=torroFen_Agent", o);
                Assert.DoesNotContain("agent add", o.Substring(o.IndexOf("> tap chkAgent")));
                // After unchecking, the agent setting is stored as an empty string.
                Assert.Equal("", Setting(phone, "agent"));
                // The reminder's text is stored in the settings under loc_notransacs.
                Assert.Equal("No transactions today?", Setting(phone, "loc_notransacs"));
            }
        }

        [Fact]
        public void AboutShowsVersionAndTrialAndOpensRatingSharingContactAndTheMarketplace()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // The about page is pivot 2. Rate, share, contact and get-full each hand off to
                // the phone's task, shown by a ">>" line, and back returns to the app.
                string o = phone.Run(Steps("menu •••", "pick pivot 2", "show", "tap lnkRate", "tap share", "wait 1.5", "show",
                    "back", "tap contact", "tap getfull", "back", "show"));
                Assert.Contains("version: version 3.9.0.0", o);
                Assert.Contains("lbedition: Trial version", o);
                Assert.Contains("getfull: Get the full version", o);
                Assert.Contains(">> marketplace review", o);
                Assert.Contains(">> share title=torroFen for Windows Phone 7 link=http://torrofen.appmaker.example", o);
                Assert.Contains("fblike: like torroFen", o);
                Assert.Contains(">> email to=mail@appmaker.example subject=About torroFen version 3.9.0.0", o);
                Assert.Contains(">> marketplace detail id= type=Applications", o);
                // back covers only the last back, which reopens the settings page on its first
                // pivot item.
                string back = o.Substring(o.LastIndexOf("> back"));
                Assert.Contains("page /settings.xaml", back);
                Assert.Contains("pivot: pane 0 of 3", back);
            }
        }
    }
}
