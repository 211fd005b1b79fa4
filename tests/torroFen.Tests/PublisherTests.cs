/*
 * Runs the app against the publisher's service as the test session provides it, and checks the
 * licence setting, the house ad and trial page, the about page's other-apps list and the poll.
 * Most tests give a PhoneSession a command script and search the printed transcript for markers
 * such as "> show" and "page /...". The last test runs the app on its own thread in this process
 * instead, so it can drive the browser and the poll controls directly. The cil setting in the
 * stored appsettings.xml is empty after a refused licence check and absent when the service cannot
 * be reached.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using WindowsPhone;
using Xunit;

namespace torroFen.Tests
{
    // The publisher's service (the stand-in: licence always refused, one blank ad, PayPal offered but never paid, no
    // other apps, poll answers logged).
    public class PublisherTests
    {
        // Back on the main page from a transaction page, n times: each time the code shows an ad or the trial page 3 times
        // in 10 (20 times: all but one run in a thousand).
        static string[] Returns(int n)
        {
            // Each return is a pair of commands, open the expense page and then back, so
            // Returns(3) yields six commands in order and ends on the main page.
            return Enumerable.Range(0, n).SelectMany(i => new[] { "open /expense.xaml", "back" }).ToArray();
        }

        [Fact]
        public void AnUnlicensedLaunchIsRefusedThenTheHouseAdLeadsToATrialPageOfferingMarketplaceAndPayPalThatNeverPays()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // Twenty returns give the ad or the trial page twenty chances to come up, so the
                // "show" after them finds one of the two. The taps on install, link, btnMkt and
                // btnPaypal then run on whichever page is open.
                string o = phone.Run(StartTests.FirstRun.Concat(new[] { "wait 1" }).Concat(Returns(20)).Concat(new[] {
                    "show", "tap install", "tap link", "show", "tap btnMkt", "tap btnPaypal", "wait 1", "show", "back", "show" }).ToArray());
                // The licence check has already been refused by this point, so cil is stored but
                // empty. The same check at the end shows that the PayPal flow changed nothing.
                Assert.Contains("<setting name=\"cil\" value=\"\" />", phone.StoreFile("appsettings.xml"));
                // first starts at the first page line after the first "> show", so it begins with
                // the page the returns left open.
                string first = o.Substring(o.IndexOf("page /", o.IndexOf("> show")));
                Assert.True(first.StartsWith("page /ad.xaml") || first.StartsWith("page /trial.xaml"), first);
                // The ad only comes up on some runs. When it does, its image is shown and a tap on
                // it asks the marketplace for the advertised app's detail page.
                if (first.StartsWith("page /ad.xaml"))
                {
                    Assert.Contains("adsrc: image (picture)", first);
                    Assert.Contains(">> marketplace detail id=00000000-0000-0000-0000-000000000002 type=Applications", o);
                }
                string trial = o.Substring(o.IndexOf("page /trial.xaml"));
                Assert.Contains("btnMkt: (buy in marketplace)", trial);
                Assert.Contains("btnPaypal: (buy with PayPal)", trial);
                // The trial page's marketplace button passes an empty id, so the echoed tap is
                // followed directly by "id= type=Applications".
                Assert.Contains("> tap btnMkt\n  >> marketplace detail id= type=Applications", o);
                Assert.Contains(">> browser https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=STANDIN", o);
                // The PayPal page never says paid: no success panel; back closes the browser panel.
                Assert.DoesNotContain("txtresult", o);
                // last covers only the final show, taken after back has left the browser.
                string last = o.Substring(o.LastIndexOf("> show"));
                Assert.Contains("page /trial.xaml", last);
                Assert.DoesNotContain("browser:", last);
                Assert.Contains("<setting name=\"cil\" value=\"\" />", phone.StoreFile("appsettings.xml"));
            }
        }

        [Fact]
        public void TheAboutPageOfATrialListsTheServicesOtherAppsNoneAndShowsNoPoll()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // The about page is pivot item 2 of the settings page. "show all" also prints
                // hidden panels, which is how pnPoll can be seen with its "(hidden)" mark.
                string o = phone.Run(StartTests.FirstRun.Concat(new[] { "menu •••", "pick pivot 2", "wait 1", "show all" }).ToArray());
                string about = o.Substring(o.IndexOf("page /about.xaml"));
                Assert.Contains("lbedition: Trial version", about);
                // The newline right after the type shows that pnGetFull is printed without the
                // hidden mark, so a trial shows the get-full panel.
                Assert.Contains("pnGetFull (StackPanel)\n", about);
                Assert.Contains("pnPoll (StackPanel) (hidden)", about);
                Assert.Contains("applist: 0 items", about);
                Assert.DoesNotContain("Something went wrong", o);
            }
        }

        [Fact]
        public void WithTheServiceUnreachableTheLaunchLeavesTheLicenceUncheckedNoAdComesAndTheAboutPageListsNoOtherApps()
        {
            using (PhoneSession phone = new PhoneSession())
            {
                // Binding port 0 lets the system pick a free loopback port. Stopping the listener
                // straight away leaves a port that refuses connections, so every call through that
                // proxy fails quickly.
                TcpListener l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                phone.Proxy = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                string o = phone.Run(StartTests.FirstRun.Concat(new[] { "wait 1" }).Concat(Returns(6)).Concat(new[] {
                    "show", "menu •••", "pick pivot 2", "wait 1", "show" }).ToArray());
                // With the service unreachable, no licence answer ever arrives, so no cil setting
                // is written. In the refused case it is written empty instead.
                Assert.DoesNotContain("name=\"cil\"", phone.StoreFile("appsettings.xml"));
                // The six returns still leave the main page open: without the service, neither the
                // ad nor the trial page is opened.
                Assert.Contains("> show\npage /MainPage.xaml", o);
                Assert.DoesNotContain("page /ad.xaml", o);
                Assert.DoesNotContain("page /trial.xaml", o);
                // The other-apps call fails: the about page lists none, and nothing goes wrong.
                Assert.DoesNotContain("Something went wrong", o);
                // LastIndexOf("> show") limits these two checks to the about page shown at the
                // end.
                Assert.Contains("page /about.xaml", o.Substring(o.LastIndexOf("> show")));
                Assert.Contains("applist: 0 items", o.Substring(o.LastIndexOf("> show")));
            }
        }
    }

    /// <summary>
    /// Tests in this collection never run at the same time as other test classes, because they
    /// change the process-wide proxy, culture and environment.
    /// </summary>
    [CollectionDefinition("in-process phone", DisableParallelization = true)]
    public class InProcessPhone { }

    // The phone in this test process, where the test itself may do what no user can: make the trial page's browser
    // arrive at PayPal's "Done" page, and answer the poll a trial user is not shown. It runs alone (the proxy and
    // the culture are the process's), and only once per run (one App per process).
    [Collection("in-process phone")]
    public class PublisherInProcessTests
    {
        [Fact]
        public void APurchaseRegistrationRefusedByTheServiceLeavesTheAppUnlicensedAndAPollAnswerIsSentToTheService()
        {
            using (PhoneSession session = new PhoneSession())
            {
                // o collects everything the in-process phone prints. It is read only after the
                // thread has joined.
                StringWriter o = new StringWriter();
                Exception failed = null;
                // The default proxy and XDG_DATA_HOME belong to the whole process. They are saved
                // here and put back after the thread ends, so later tests see the values they had.
                IWebProxy proxy = HttpClient.DefaultProxy;
                string home = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
                // The phone runs on its own thread. Any exception is kept in failed and reported
                // by the assertion after Join, so it is not lost on that thread.
                Thread t = new Thread(() =>
                {
                    try
                    {
                        // Pointing XDG_DATA_HOME at the session's home makes the in-process phone
                        // keep its store where session.StoreFile reads it.
                        Environment.SetEnvironmentVariable("XDG_DATA_HOME", session.Home);
                        phone.Phone.SetProxy(session.Proxy);
                        phone.Phone p = new phone.Phone(o);
                        p.Start();
                        foreach (string c in StartTests.FirstRun.Concat(new[] { "wait 1", "open /trial.xaml", "tap btnPaypal" }))
                            p.Execute(c);
                        WebBrowser browser = (WebBrowser)Page().FindName("browser");
                        // PhoneHost.Run does the work on the app's side. Arrive hands the browser
                        // a page whose body holds PayPal's Done address, a step a user cannot
                        // reach from the trial page.
                        PhoneHost.Run(() => browser.Arrive(new Uri("https://www.paypal.com/cgi-bin/webscr?cmd=_flow"), "<html>https://www.paypal.com/xpt/Checkout/wps/Done</html>"));
                        // The wait gives the app time to register the purchase with the service.
                        // The service refuses it, so cil stays empty and pnSuccess stays hidden.
                        p.Execute("wait 1");
                        p.Execute("show all");
                        p.Execute("open /about.xaml");
                        StackPanel poll = (StackPanel)Page().FindName("pnPoll");
                        // Checking the second radio button answers the poll with option 1. That
                        // answer later shows up as poll=1 in the settings and as "op=1" in the
                        // service's survey.log.
                        PhoneHost.Run(() => ((RadioButton)poll.Children[1]).IsChecked = true);
                        p.Execute("wait 2");
                        p.Execute("show all");
                        p.Execute("quit");
                    }
                    catch (Exception ex) { failed = ex; }
                });
                t.Start();
                t.Join();
                // The restores run before any assertion can throw, so they happen even when the
                // phone thread failed. Both HttpClient and WebRequest get the saved proxy back.
                HttpClient.DefaultProxy = proxy;
                WebRequest.DefaultWebProxy = proxy;
                CultureInfo.DefaultThreadCurrentCulture = null;
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
                string s = o.ToString();
                // The message joins the exception with the transcript, so a failure inside the
                // thread shows both.
                Assert.True(failed == null, failed + "\n" + s);
                Assert.DoesNotContain("Something went wrong", s);
                Assert.DoesNotContain("app closed", s);
                string trial = s.Substring(s.IndexOf("page /trial.xaml"));
                Assert.Contains("pnSuccess (StackPanel) (hidden)", trial);
                Assert.Contains("lbedition: Trial version", s.Substring(s.IndexOf("page /about.xaml")));
                Assert.Contains("<setting name=\"cil\" value=\"\" />", session.StoreFile("appsettings.xml"));
                Assert.Contains("<setting name=\"poll\" value=\"1\" />", session.StoreFile("appsettings.xml"));
                Assert.Contains("app=2 op=1", File.ReadAllText(Path.Combine(PhoneSession.ServerData, "survey.log")));
            }
        }

        static PhoneApplicationPage Page()
        {
            // Reads the page shown in the root frame of the App that phone.Phone created, so it
            // only works while that App is running in this process.
            return (PhoneApplicationPage)((torroFen.App)Application.Current).RootFrame.Content;
        }
    }
}
