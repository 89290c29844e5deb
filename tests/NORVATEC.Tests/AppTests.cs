using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using NORVATEC.Phone;
using Portal;
using Xamarin.Essentials;
using Xunit;

namespace NORVATEC.Tests
{
    // The app's state is static (Preferences, Application.Current): these tests run one at a time
    public class AppTests
    {
        /// <summary>
        /// Screens must start with this address, so it has to match the portal the app opens.
        /// </summary>
        private const string Portal = "https://portal-host.example/membership/";
        /// <summary>
        /// Screen text when only the web view is visible; the page path follows it.
        /// </summary>
        private const string WebView = "screen: web view " + Portal;
        /// <summary>
        /// Gathers the Tray's notifications and the Launcher's and back button's messages so that
        /// tests can search them.
        /// </summary>
        private readonly StringWriter printed = new StringWriter();

        public AppTests()
        {
            // xUnit makes a new instance for each test, so each test sees only its own output.
            Console.SetOut(printed);
            // Preferences are static, so these five values are reset before every test, including
            // after a logout empties them.
            Preferences.Set("prcnum", "0012345");
            Preferences.Set("birthday", "1990-05-17");
            Preferences.Set("code", "K7Q2X");
            Preferences.Set("memkey", "KEY1");
            Preferences.Set("memid", "1042");
        }

        [Fact]
        public void Start_ShowsLogoAndSpinner_ThenThePortal()
        {
            var phone = new AndroidPhone();

            // No load has run yet, so only the splash views show.
            Assert.Equal("screen: logo | spinner", phone.Screen());
            Assert.StartsWith(WebView + "mobile-activation-page.php", phone.Run());
        }

        [Fact]
        public void NoInternet_ShowsTheMessages_AndReloadsWhenBackOnline()
        {
            var phone = new AndroidPhone();
            phone.Run();

            // Setting offline fires ConnectivityChanged, and the web view gives way to the two
            // messages.
            Assert.Equal("screen: logo | Internet Connection is required to access the NORVATEC Membership Portal."
                + " | Your device appears to have no internet connectivity. Please check your connection settings.",
                phone.Type("offline"));
            Assert.StartsWith(WebView + "mobile-activation-page.php", phone.Type("online"));
        }

        [Fact]
        public void Activation_FillsTheBarePageFromStoredValues_AndStoresThoseOfAnActivationUrl()
        {
            var phone = new AndroidPhone();

            // The bare activation page gets the three stored values added as prcnum, birthday and
            // code.
            Assert.Equal(WebView + "mobile-activation-page.php?prcnum=0012345&birthday=1990-05-17&code=K7Q2X", phone.Run());

            // An activation URL that carries its own values replaces the stored ones.
            phone.Type(Portal + "mobile-activation-page.php?prcnum=0099999&birthday=1985-01-02&code=ZZ9");
            Assert.Equal("0099999", Preferences.Get("prcnum", ""));
            Assert.Equal("1985-01-02", Preferences.Get("birthday", ""));
            Assert.Equal("ZZ9", Preferences.Get("code", ""));
        }

        [Fact]
        public void Login_FillsTheBarePageFromStoredValues_ProfileStoresThem_LogoutClearsThem()
        {
            var phone = new AndroidPhone();
            phone.Run();

            // Bare index.php gets memkey as a, memid as b, c=app-login and prcnum.
            Assert.Equal(WebView + "index.php?a=KEY1&b=1042&c=app-login&prcnum=0012345", phone.Type(Portal + "index.php"));

            phone.Type(Portal + "profile.php?a=KEY2&b=2048");
            Assert.Equal("KEY2", Preferences.Get("memkey", ""));
            Assert.Equal("2048", Preferences.Get("memid", ""));

            // A null default shows the keys stay present with "" rather than being removed.
            Assert.Equal(WebView + "index.php?logout=1", phone.Type(Portal + "index.php?logout=1"));
            Assert.Equal("", Preferences.Get("memkey", null));
            Assert.Equal("", Preferences.Get("memid", null));
        }

        [Fact]
        public void OutsideLink_IsCancelledAndOpenedOutsideTheApp()
        {
            var phone = new AndroidPhone();
            string portal = phone.Run();

            // The tel: link is cancelled, so the screen stays on the portal page and the Launcher
            // prints it.
            Assert.Equal(portal, phone.Type("tel:+15550100"));
            Assert.Contains("opened outside the app: tel:+15550100", printed.ToString());
        }

        [Fact]
        public void BackButton_GoesBackInTheWebView_ButNotOnTheActivationPage()
        {
            var phone = new AndroidPhone();
            string activation = phone.Run();
            // History is now activation, then events.
            phone.Type(Portal + "events.php");

            // The first back press returns through GoBackRequested.
            Assert.Equal(activation, phone.Type("back"));
            // On the activation page the press is not handled, so AndroidPhone prints the close
            // message.
            Assert.Equal(activation, phone.Type("back"));
            Assert.Contains("back: the app would close", printed.ToString());
        }

        // Points the app at a members server stand-in on a free loopback port
        private static void StartPortal(string members)
        {
            // Port 0 lets the OS choose a free port; the probe is stopped so that the server can
            // bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string membersFile = Path.GetTempFileName();
            // The test strings use single quotes, which become JSON double quotes here.
            File.WriteAllText(membersFile, members.Replace('\'', '"'));
            MembersServer.Start(port, membersFile);
            // The variable is process-wide and stays for later tests until one sets it again.
            Environment.SetEnvironmentVariable("NORVATEC_SERVER", "http://127.0.0.1:" + port);
        }

        /// <summary>
        /// Records each call with the notification number at that moment.
        /// </summary>
        private class Recorder : List<(int, string, string)>, INotificationManager
        {
            public void ScheduleNotification(string title, string message) => Add((App.notificationNumber, title, message));
        }

        [Fact]
        public async Task StartJob_SchedulesEachNotificationOfTheAnswer_AndNoneForAnAnswerThatIsNotJsonOrForNoAnswer()
        {
            new AndroidPhone();
            var recorder = new Recorder();
            // Sends notifications to the recorder instead of the Tray.
            App.notificationManager = recorder;
            StartPortal("[{'prcnum': '0012345', 'memkey': 'KEY1', 'memid': '1042', 'notifications': "
                + "[{'title': 'Dues', 'message': 'Pay by Friday'}, {'title': 'Seminar'}, {'message': 'Welcome'}]}]");
            // Numbers carry over from earlier tests, so expectations count from here.
            int count = App.notificationNumber;

            // The member matches, so the server answers three notifications and empties that
            // member's list.
            Assert.True(await new App.PeriodicCalls(10).StartJob());
            Preferences.Set("memkey", "OTHER");
            // With memkey OTHER the server answers "No such member" as plain text, which gives no
            // notification.
            Assert.True(await new App.PeriodicCalls(10).StartJob());

            // A missing title or message arrives as "", and each notification adds one to the
            // number: count+1 to count+3.
            Assert.Equal(new[] { (count + 1, "Dues", "Pay by Friday"), (count + 2, "Seminar", ""), (count + 3, "", "Welcome") },
                recorder);
            // Nothing listens on port 1, so the request fails, yet the job must still return true
            // to keep polling.
            Environment.SetEnvironmentVariable("NORVATEC_SERVER", "http://127.0.0.1:1");
            Assert.True(await new App.PeriodicCalls(10).StartJob());
        }

        [Fact]
        public async Task Start_PollsTheServer_AndShowsTheMembersNotification()
        {
            var phone = new AndroidPhone();
            StartPortal("[{'prcnum': '0012345', 'memkey': 'KEY1', 'memid': '1042', 'notifications': "
                + "[{'title': 'Meeting', 'message': 'Friday at 6'}]}]");

            phone.App.SendStart();
            // Checks once a second, up to 15 times, for the Tray's line for the member's
            // notification.
            for (int second = 0; second < 15 && !printed.ToString().Contains(": Meeting: Friday at 6"); second++)
                await Task.Delay(1000);
            Assert.Contains(": Meeting: Friday at 6", printed.ToString());
        }
    }
}
