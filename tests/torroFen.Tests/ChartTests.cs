/*
 * Checks the charts the app opens when a page is turned to landscape: which HTML page the browser
 * loads, and the data the app writes to charts\vars.js for it, printed with cat. Start puts the
 * first-run setup and three fixed expenses in front of each test's commands. After cuts the output
 * down to one command's span and skips cat and show, so their printout counts as part of the
 * command before them. Expected values follow from those expenses; for example, Food is 70 because
 * Groceries 40 and Dinner 30 both belong to it.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace torroFen.Tests
{
    public class ChartTests
    {
        /// <summary>
        /// en-US month names, matching the month titles the app shows in these tests.
        /// </summary>
        static readonly CultureInfo us = new CultureInfo("en-US");
        /// <summary>
        /// Printing the data file after each chart change lets the tests read SERIES, LABELS,
        /// CUSTOM and the other variables.
        /// </summary>
        const string Vars = "cat charts\\vars.js";

        // Two paid expenses today: Lunch 25 in Daily stuff, Groceries 40 in Food; and Dinner 30 in Food, not paid yet.
        static readonly string[] Expenses =
        {
            "button New", "type money 25", "type title Lunch", "button Save",
            "button New", "type money 40", "pick group Food", "type title Groceries", "button Save",
            "button New", "type money 30", "pick group Food", "type title Dinner", "tap paid", "button Save"
        };

        /// <summary>
        /// Each test starts from the same three expenses and then runs its own commands.
        /// </summary>
        static string[] Start(params string[] more) { return StartTests.FirstRun.Concat(Expenses).Concat(more).ToArray(); }

        // What the phone printed from one command up to the next one other than cat or show.
        static string After(string output, string command)
        {
            // An ordinal search for the command's own prompt line. A missing command fails with
            // the whole output in the message.
            int i = output.IndexOf("> " + command + "\n", StringComparison.Ordinal);
            Assert.True(i >= 0, "no '" + command + "' in: " + output);
            int j = i;
            // Steps from prompt to prompt while the next command starts with cat or show. For
            // example, after 'rotate landscape', 'show' and 'cat ...', the span ends at the 'menu
            // Bar chart' prompt.
            do j = output.IndexOf("\n> ", j + 1, StringComparison.Ordinal); while (j >= 0 && (output.Substring(j + 3).StartsWith("cat ") || output.Substring(j + 3).StartsWith("show")));
            // When there is no later prompt, the span runs to the end of the output.
            return j < 0 ? output.Substring(i) : output.Substring(i, j - i);
        }

        /// <summary>
        /// Months in JavaScript's Date.UTC count from 0, hence Month - 1; a day in March is written
        /// with month 2.
        /// </summary>
        static string Today { get { return "Date.UTC(" + DateTime.Today.Year + "," + (DateTime.Today.Month - 1) + "," + DateTime.Today.Day + ")"; } }

        [Fact]
        public void TurningTheMainPageShowsTheBudgetPieBarAndBalanceWithThisMonthsExpenses()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // Carriage returns are removed so that After's search for '\n' matches whatever
                // line endings the output uses.
                string o = phone.Run(Start("pick pano 1", "rotate landscape", "show", Vars, "menu Bar chart", Vars, "menu Previous month", "show", "menu Next month", "show",
                    "deactivate", "activate", "show"))
                    .Replace("\r", "");
                string pie = After(o, "rotate landscape");
                Assert.Contains(">> browser budgetPie.htm base=charts", pie);
                Assert.Contains("page /charts/chart.xaml?t=budgetPie&op=0 (chart) landscape", o);
                // Food's slice is 70 because paid Groceries 40 and unpaid Dinner 30 both count;
                // Daily stuff is 25.
                Assert.Contains("SERIES=[{type:'pie',name:'Expenses share',data:[['Daily stuff',25],['Food',70],['Household',0],['Bills',0]]}];", o);
                Assert.Contains(">> browser budgetBar.htm base=charts", After(o, "menu Bar chart"));
                // A long name is shortened on the bar chart, so 'Daily stuff' appears as 'Daily
                // s...'.
                Assert.Contains("LABELS=['Daily s...','Food','Household','Bills'];", o);
                // The app's theme colours go to the page as #RRGGBB.
                Assert.Contains("{name:'Spent',data:[25,40,0,0],color:'#6699FF'", o);
                // Spent and To be spent split Food's 70 into the 40 already paid and the 30 not
                // paid yet.
                Assert.Contains("{name:'To be spent',data:[0,30,0,0],color:'#CD98A6'", o);
                string month = DateTime.Today.ToString("MMMM", us);
                Assert.Contains("title: Expenses " + DateTime.Today.AddMonths(-1).ToString("MMMM", us), After(o, "menu Previous month"));
                string next = After(o, "menu Next month");
                Assert.Contains("title: Expenses " + month, next);
                Assert.Contains("menu: [0] Previous month  [1] Next month  [2] Pie chart", next);
                // Leaving the app from the chart (Start) and coming back finds the chart as it was.
                Assert.DoesNotContain("Something went wrong", After(o, "deactivate"));
                Assert.Contains("page /charts/chart.xaml?t=budgetPie&op=0 (chart) landscape", After(o, "activate"));

                // The pages were copied into the store with the words filled in.
                Assert.Contains("var AMOUNT = 'amount', DATE = 'date', COMMIT = 'Paid';", phone.StoreFile("dots.htm"));
                Assert.Contains("<script src=\"highcharts.js\"></script>", phone.StoreFile("budgetPie.htm"));
                Assert.Contains("Highcharts", phone.StoreFile("highcharts.js"));
                Assert.Contains("jQuery", phone.StoreFile("jquery.js"));

                // With no pinned account, the accounts pane has no chart to open.
                o = phone.Run("menu •••", "tap tabAccounts", "button save", "pick pano 3", "rotate landscape", "show", "pick pano 2", "rotate landscape", Vars).Replace("\r", "");
                Assert.Contains("page /MainPage.xaml (MainPage) landscape", After(o, "rotate landscape"));
                Assert.Contains("pano: pane 3 of 4", After(o, "rotate landscape"));
                Assert.DoesNotContain("Something went wrong", o);
                Assert.Contains(">> browser area.htm base=charts", o);
                Assert.Contains("'" + month + "'", o);
                // Skips the 22 characters of "{name:'Expense',data:[" to reach the first month's
                // value.
                string expense = o.Substring(o.IndexOf("{name:'Expense',data:[", StringComparison.Ordinal) + 22);
                // The area chart has one value per month. This month's value, at index Month - 1,
                // is 95 = 25 + 40 + 30.
                Assert.Equal("95", expense.Substring(0, expense.IndexOf(']')).Split(',')[DateTime.Today.Month - 1]);

                // Daily stuff made yearly with no budget has no bar and so no label; a quote in a name reaches the page as one.
                o = phone.Run("hold lista[0]", "type budget 0", "tap yearly", "button Save", "hold lista[0]", "type name Mom's food", "button Save",
                    "pick pano 1", "rotate landscape", Vars, "menu Bar chart", Vars).Replace("\r", "");
                // The pie still lists Daily stuff at 25, and the quote in the renamed Food
                // category reaches the page escaped as \'.
                Assert.Contains("['Daily stuff',25],['Mom\\'s food',70],", After(o, "rotate landscape"));
                Assert.Contains("LABELS=['Mom\\'s food','Household','Bills'];", After(o, "menu Bar chart"));
                // Daily stuff has no bar now, so Spent has three values, starting with the renamed
                // category's 40.
                Assert.Contains("{name:'Spent',data:[40,0,0],", After(o, "menu Bar chart"));

                // With no expense category left, the pie and the bars are drawn empty.
                o = phone.Run("answer ok", "hold bal_outcome[0]", "button Delete", "hold lista[0]", "button Delete", "hold lista[0]", "button Delete",
                    "hold lista[0]", "button Delete", "pick pano 1", "rotate landscape", Vars, "menu Bar chart", Vars).Replace("\r", "");
                Assert.DoesNotContain("Something went wrong", o);
                // Once every expense category is deleted, both charts get an empty SERIES and no
                // error.
                Assert.Contains("SERIES=[];", After(o, "rotate landscape"));
                Assert.Contains("SERIES=[];", After(o, "menu Bar chart"));
            }
        }

        [Fact]
        public void TurningTheFundsAndAnAccountShowsTheirPieAndDotsAndPagesThroughMonths()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                string o = phone.Run(Start("menu Accounts", "rotate landscape", Vars, "menu Scatter chart", Vars, "back",
                    "tap listCash[0]", "rotate landscape", Vars, "menu Previous month", Vars, "menu Next month", Vars, "rotate portrait", "show"))
                    .Replace("\r", "");
                Assert.Contains(">> browser budgetPie.htm base=charts", After(o, "rotate landscape"));
                // Wallet's share is -65, that is, the 25 and 40 paid from it.
                Assert.Contains("SERIES=[{type:'pie',name:'Accounts share',data:[['Wallet',-65]]}];", o);
                // All cash accounts: unpaid items are squares; today is the line; 0 is the red line.
                string dots = After(o, "menu Scatter chart");
                Assert.Contains(">> browser dots.htm base=charts", dots);
                // On the account charts, expenses are plotted as negative y values.
                Assert.Contains("{x:" + Today + ",y:-25,name:'Lunch'}", dots);
                Assert.Contains("{x:" + Today + ",y:-30,name:'Dinner',marker:{symbol:'square',radius:8}}", dots);
                // CUSTOM is today's Date.UTC value, where the today line is drawn.
                Assert.Contains("CUSTOM=" + Today + ";", dots);
                Assert.Contains("REDLINE=[{color: '#FF0000',width: 2,", dots);

                // One account: its colour, unpaid items in the second colour; a month back is empty, and forward again.
                string one = o.Substring(o.IndexOf("> tap listCash[0]", StringComparison.Ordinal));
                Assert.Contains(">> browser dots.htm base=charts", After(one, "rotate landscape"));
                Assert.Contains("SERIES=[{name:'Wallet',color:'#6699FF',data:[", one);
                Assert.Contains("{x:" + Today + ",y:-30,name:'Dinner',marker:{fillColor:'#CD98A6'}}", one);
                // A month with no transactions gives an empty SERIES.
                Assert.Contains("SERIES=[];", After(one, "menu Previous month"));
                Assert.Contains("name:'Groceries'", After(one, "menu Next month"));
                Assert.Contains("page /account.xaml (account)", After(one, "show"));
            }
        }

        [Fact]
        public void TurningACategoryAndTheLogShowsTheirTransactionsAsDots()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                string o = phone.Run(Start("tap lista[1]", "rotate landscape", "show", Vars, "menu Previous month", Vars, "menu Next month", Vars)).Replace("\r", "");
                Assert.Contains("page /charts/chart.xaml?t=dots&op=0&bdg=2 (chart) landscape", o);
                Assert.Contains(">> browser dots.htm base=charts", After(o, "rotate landscape"));
                // The chart for the tapped category holds only Food's transactions, drawn in the
                // first theme colour.
                Assert.Contains("SERIES=[{name:'Food',color:'#6699FF',data:[{x:", o);
                Assert.Contains("{x:" + Today + ",y:40,name:'Groceries'}", o);
                Assert.Contains("{x:" + Today + ",y:30,name:'Dinner',marker:{fillColor:'#CD98A6'}}", o);
                // Lunch is absent because it belongs to Daily stuff, not Food.
                Assert.DoesNotContain("Lunch", After(o, "rotate landscape"));
                // The arrows page the category's month.
                Assert.Contains("SERIES=[];", After(o, "menu Previous month"));
                Assert.Contains("name:'Groceries'", After(o, "menu Next month"));

                // A transfer of 50 from Wallet to Bank today, charted on the log's transfers.
                o = phone.Run("button New", "pick operation 2", "type money 50", "type title Savings", "pick group 1", "button Save",
                    "menu Transactions", "rotate landscape", "show", Vars, "rotate portrait", "pick operation 2", "rotate landscape", Vars).Replace("\r", "");
                // After operation 2 is picked, the log's chart shows only the transfer of 50, as a
                // series of its own.
                Assert.Contains("SERIES=[{name:'Transfer',data:[{x:" + Today + ",y:50,name:'Savings'}]}];", o);
                Assert.Contains(">> browser dots.htm base=charts", After(o, "rotate landscape"));
                Assert.Contains("SERIES=[{name:'Daily stuff',data:[{x:" + Today + ",y:25,name:'Lunch'}]},{name:'Food',data:[", o);
                Assert.Contains("{x:" + Today + ",y:30,name:'Dinner',marker:{symbol:'square',radius:8}}", o);
                // The log's chart has no month-paging menu.
                Assert.DoesNotContain("menu: [0] Previous month", After(o, "show"));

                // A quote in a record's name reaches the page as one.
                o = phone.Run("button New", "type money 12", "pick group Food", "type title Joe's", "button Save", "tap lista[1]", "rotate landscape", Vars).Replace("\r", "");
                // An apostrophe in a title is escaped as \' inside the JavaScript string.
                Assert.Contains("{x:" + Today + ",y:12,name:'Joe\\'s'}", o);

                // An income category's chart shows its income.
                o = phone.Run("button New", "type money 100", "type title Pay", "pick operation Income", "button Save", "pick pano 2", "tap bal_income[0]", "rotate landscape", Vars);
                // The new income, Pay at 100, appears under the income category tapped in pane 2.
                Assert.Contains("SERIES=[{name:'Salary',color:'#6699FF',data:[{x:" + Today + ",y:100,name:'Pay'}]}];", o);
            }
        }

        [Fact]
        public void AThemeColourStartingWithFFReachesTheBarChartWhole()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // Preset 4: #0FAD00, #FF6600, #FFFFFF, #C5007C.
                string o = phone.Run(Start("menu •••", "tap c1", "pick collist 4", "button Save", "pick pano 1", "rotate landscape", "menu Bar chart", Vars));
                // Colours that begin with FF keep all six hex digits on the page.
                Assert.Contains("{name:'To be spent',data:[0,30,0,0],color:'#FF6600'", o);
                // These figures match each budget minus what is spent and still to be spent: 175
                // for Daily stuff after 25, and 330 for Food after 40 and 30.
                Assert.Contains("{name:'Not spent',data:[175,330,800,250],color:'#FFFFFF'", o);
                Assert.Contains("{name:'Spent',data:[25,40,0,0],color:'#0FAD00'", o);
            }
        }
    }
}
