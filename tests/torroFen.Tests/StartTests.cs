using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace torroFen.Tests
{
    public class StartTests
    {
        // First run: skip the tutorial, then let the setup wizard keep the sample accounts and budgets.
        public static readonly string[] FirstRun = { "tap back", "tap next", "tap next", "tap next", "tap next", "tap next" };

        [Fact]
        public void TheMainPageShowsThisMonthWithTheSampleCategoriesAndASecondStartKeepsThem()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                string first = phone.Run(FirstRun.Concat(new[] { "show", "menu Accounts", "show" }).ToArray());
                Assert.Contains("page /tutorial.xaml", first);
                Assert.Contains("monthName: " + DateTime.Today.ToString("MMMM", new CultureInfo("en-US")), first);
                Assert.Contains("[1] Food | spent | $0 | of | $400", first);
                Assert.Contains("[0] Salary | $0 | $2,500", first);
                Assert.Contains("[0] Wallet (USD)", first);
                Assert.Contains("[0] Bank (USD)", first);
                Assert.Contains("name=\"tutorial\" value=\"\"", phone.StoreFile("appsettings.xml") ?? "");
                Assert.Contains("Wallet", phone.StoreFile("master.xml"));

                string second = phone.Run("show");
                Assert.StartsWith("page /MainPage.xaml", second);
                Assert.Contains("[3] Bills | spent | $0 | of | $250", second);
            }
        }
    }
}
