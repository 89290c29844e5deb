// Stand-in for the Android phone: it runs the real NORVATEC.App, plays the web view's browser and the
// notification tray, and takes the user's commands from standard input, one a line: a URL (the web view
// goes there, as when the user follows a link or sends a form), back, offline or online.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(NORVATEC.Phone.Tray))]

namespace NORVATEC.Phone
{
    public class Tray : INotificationManager
    {
        public void ScheduleNotification(string title, string message) =>
            Console.WriteLine($"notification {App.notificationNumber}: {title}: {message}");
    }

    public class AndroidPhone
    {
        public readonly App App;
        private readonly ContentPage page;
        private readonly WebView webView;
        // Loads wait here until the handler that asked for them has returned, as on a phone
        private readonly Queue<Action> loads = new Queue<Action>();
        private readonly List<string> history = new List<string>();
        private string url = "";

        public AndroidPhone()
        {
            Device.PlatformServices = new AndroidPlatform();
            App = new App();
            page = (ContentPage)App.MainPage;
            webView = page.FindByName<WebView>("WebViewNorvatec");
            webView.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName)
                    Go(((UrlWebViewSource)webView.Source).Url);
            };
            webView.ReloadRequested += (sender, e) => loads.Enqueue(() => Load(url, WebNavigationEvent.Refresh));
            webView.GoBackRequested += (sender, e) => loads.Enqueue(() =>
            {
                history.RemoveAt(history.Count - 1);
                Load(history.Last(), WebNavigationEvent.Back);
            });
            Go(((UrlWebViewSource)webView.Source).Url);
        }

        private void Go(string address) => loads.Enqueue(() => Load(address, WebNavigationEvent.NewPage));

        private void Load(string address, WebNavigationEvent navigationEvent)
        {
            var source = new UrlWebViewSource { Url = address };
            var navigating = new WebNavigatingEventArgs(navigationEvent, source, address);
            webView.SendNavigating(navigating);
            if (navigating.Cancel)
                return;
            if (navigationEvent == WebNavigationEvent.NewPage)
                history.Add(address);
            url = address;
            ((IWebViewController)webView).CanGoBack = history.Count > 1;
            var result = Connectivity.NetworkAccess == NetworkAccess.Internet
                ? WebNavigationResult.Success : WebNavigationResult.Failure;
            webView.SendNavigated(new WebNavigatedEventArgs(navigationEvent, source, address, result));
        }

        // Runs the waiting loads and tells what the screen shows then
        public string Run()
        {
            while (loads.Count > 0)
                loads.Dequeue()();
            return Screen();
        }

        public string Type(string command)
        {
            if (command == "back")
            {
                if (!page.SendBackButtonPressed())
                    Console.WriteLine("back: the app would close");
            }
            else if (command == "offline" || command == "online")
                Connectivity.NetworkAccess = command == "online" ? NetworkAccess.Internet : NetworkAccess.None;
            else
                Go(command);
            return Run();
        }

        // MainPage's visible views, in order
        public string Screen() => "screen: " + string.Join(" | ",
            ((StackLayout)page.Content).Children.Where(view => view.IsVisible).Select(view =>
                view is WebView ? "web view " + url : view is Image ? "logo"
                : view is ActivityIndicator ? "spinner" : ((Label)view).Text));

        public static void Main()
        {
            var phone = new AndroidPhone();
            Console.WriteLine(phone.Screen());
            phone.App.SendStart();
            Console.WriteLine(phone.Run());
            for (string command; (command = Console.ReadLine()) != null;)
                if (command.Trim() != "")
                    Console.WriteLine(phone.Type(command.Trim()));
        }
    }
}
