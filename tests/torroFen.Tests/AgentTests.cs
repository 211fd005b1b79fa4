using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace torroFen.Tests
{
    // The background agent as the system runs it (the phone's "agent" command), and what the app leaves for it on
    // deactivation: the payment reminder, the periodic task, the Start tiles, toasts and the auto-backup.
    [Collection("dropbox account")]
    public class AgentTests
    {
        // The agent shows its summary toast only between 08:00 and 22:59, the evening nudge from 21:00; the code reads
        // the clock itself, so what a run must show depends on the hour it ran in.
        static bool ToastHours(int h) { return h > 7 && h < 23; }

        static int Count(string text, string what) { return Regex.Matches(text, Regex.Escape(what)).Count; }

        static string[] Run(params string[] more) { return StartTests.FirstRun.Concat(more).ToArray(); }

        [Fact]
        public void DeactivatingSchedulesTheReminderAndTheAgentWhichToastsOnceAndUpdatesTheTiles()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                int hour = DateTime.Now.Hour;
                string today = DateTime.Today.ToString("dd-MMM", new CultureInfo("en-US"));
                string o = phone.Run(Run(
                    // Rent, monthly on this day, reminded the same day; Phone, not paid yet
                    "button New", "type money 120", "type title Rent", "menu Recurrence...", "pick month_day " + DateTime.Today.Day,
                    "tap lbRemind", "tap lstRemind[1]", "wait 1", "button OK", "button Save",
                    "button New", "type money 30", "type title Phone", "tap paid", "button Save",
                    // a budget tile for Food (leaving from the category page: a return to the main page may show a house ad)
                    "tap lista[1]", "menu Pin to start", "wait 1",
                    "deactivate", "activate", "deactivate", "scheduled", "activate", "agent", "agent", "tiles"));

                Assert.Equal(1, Count(o, ">> reminder add name=torrofen_reminder"));
                Assert.Contains("Reminder torrofen_reminder begin=" + DateTime.Today.ToString("yyyy-MM-dd"), o);
                Assert.Contains("title=You have reminders content=Rent ($120.00) on " + today + " / (there may be more)", o);
                Assert.Contains("PeriodicTask torroFen_Agent", o);
                Assert.Contains("agent add name=torroFen_Agent expires=" + DateTime.Today.AddDays(10).ToString("yyyy-MM-dd"), o);

                if (hour == DateTime.Now.Hour)
                    Assert.Equal(ToastHours(hour) ? 1 : 0, Count(o, ">> toast title=torroFen content=1 reminders, 1 overdue"));
                Assert.Contains("tile uri=/ title= count=2 image=isostore:/Shared/ShellContent/tile.jpg backtitle=torroFen backcontent=Take action", o);
                Match bdg = Regex.Match(o, @"  tile uri=/expense\.xaml\?tpl=(\d+) title=Food count= image=isostore:/Shared/ShellContent/(\d+)\.jpg backtitle=torroFen backcontent=Food / ");
                Assert.True(bdg.Success, o);
                Assert.Equal(bdg.Groups[1].Value, bdg.Groups[2].Value);
                Assert.Contains(">> tile update uri=/expense.xaml?tpl=" + bdg.Groups[1].Value + " title=Food", o.Substring(o.IndexOf("> agent")));
                Assert.NotNull(phone.StoreFile("Shared/ShellContent/" + bdg.Groups[1].Value + ".jpg"));

                // Gym, not paid, due in two days with no reminder: upcoming, not yet overdue, so the summary stays
                // as it was (the calendar shows 35 days from the Sunday on or before the 1st; a later day is on the next page)
                DateTime due = DateTime.Today.AddDays(2), first = DateTime.Today.AddDays(1 - DateTime.Today.Day);
                bool next = (due - first).Days + (int)first.DayOfWeek >= 35;
                if (next) first = first.AddMonths(1);
                string later = phone.Run("button New", "type money 45", "type title Gym", "tap date.hit", next ? "tap date.nextM" : "wait 0",
                    "tap date.daypad[" + (7 + (due - first).Days + (int)first.DayOfWeek) + "]", "tap date.save", "wait 1", "button Save", "wait 1", "agent");
                Assert.Contains(">> tile update uri=/ title= count=" + (due.Year == DateTime.Today.Year ? 3 : 2) + " ", later);
                Assert.DoesNotContain("2 overdue", later);
            }
        }

        // The login is made after the app has used the agent's code once (on deactivation): the agent that the
        // system starts later must read the settings as they are then.
        [Fact]
        public void WithAutoBackupOnAndDataChangedTheAgentBacksUpToDropboxOnce()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                string o = phone.Run(Run("deactivate", "activate",
                    "open /settings.xaml", "pick pivot 1", "tap opDrop", "type drop_login user@example.com", "type drop_pwd secret",
                    "button Save", "wait 2", "tap ckautobackup", "button Save", "wait 1", "agent", "agent"));

                if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                {
                    Assert.DoesNotContain("Attempting backup...", o);
                    return;
                }
                Assert.Equal(1, Count(o, ">> toast title=torroFen content=Attempting backup..."));
                Assert.Contains(">> toast title=torroFen content=Auto-backup completed!", o);
                string file = Path.Combine(PhoneSession.ServerData, "dropbox", "user@example.com", "torroFen_data", DateTime.Today.ToString("MMM_dd_yyyy", new CultureInfo("en-US")) + ".mobak");
                Assert.True(File.Exists(file), o);
                string sets = phone.StoreFile("appsettings.xml");
                Assert.Contains("name=\"dobackup\" value=\"\"", sets);
                Assert.Contains("name=\"lastBU\" value=\"" + DateTime.Today.ToString("MM-dd-yyyy"), sets);
            }
        }

        // No Dropbox login: the backup is tried and reported as not done, and stays pending. The evening nudge comes
        // once the summary toast is unchanged, and only after 21:00.
        [Fact]
        public void WithoutALoginTheAutoBackupIsNotCompletedAndStaysPending()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                int hour = DateTime.Now.Hour;
                string o = phone.Run(Run("open /settings.xaml", "pick pivot 1", "tap opDrop", "back", "tap ckautobackup", "button Save",
                    "open /agent.xaml", "tap chkRemindAdd", "agent", "agent"));

                if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                    Assert.Equal(2, Count(o, ">> toast title=torroFen content=Auto-backup not completed."));
                Assert.DoesNotContain("Auto-backup completed!", o);
                string sets = phone.StoreFile("appsettings.xml");
                Assert.Contains("name=\"dobackup\" value=\"1\"", sets);
                Assert.DoesNotContain("lastBU", sets);
                if (hour == DateTime.Now.Hour)
                    Assert.Equal(hour > 20 && hour < 23, o.Contains(">> toast title=No transactions today? content="));
            }
        }
    }
}
