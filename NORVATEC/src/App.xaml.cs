using Matcha.BackgroundService;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace NORVATEC
{
    public partial class App : Application
    {
        public static INotificationManager notificationManager;
        /// <summary>
        /// Counts notifications scheduled since the process started. It is static, so the count
        /// carries over from one poll to the next.
        /// </summary>
        public static int notificationNumber = 0;

        public App()
        {
            InitializeComponent();

            MainPage = new MainPage();

            // For getting notifications
            notificationManager = DependencyService.Get<INotificationManager>();
        }

        protected override void OnStart()
        {
            // Calls StartJob every 10 seconds
            // Adds the notification to the notification queue
            BackgroundAggregatorService.Add(() => new PeriodicCalls(10));
            // The periodic task is registered first so the service has it when it starts.
            BackgroundAggregatorService.StartBackgroundService();
        }
        protected override void OnSleep()
        {
        }
        protected override void OnResume()
        {
        }

        // Gets notification from the NORVATEC server
        public class PeriodicCalls : IPeriodicTask
        {
            /// <summary>
            /// The value is taken as seconds, so 10 gives an interval of 00:00:10.
            /// </summary>
            public PeriodicCalls(int seconds)
            {
                // How often we get the notifcation
                Interval = TimeSpan.FromSeconds(seconds);
            }
            // Calls StartJob every x seconds
            public TimeSpan Interval { get; set; }

            // Gets notification from the NORVATEC server
            public async Task<bool> StartJob()
            {
                // Client to call the server
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(Environment.GetEnvironmentVariable("NORVATEC_SERVER") ?? "https://members-portal.example");

                // Variables used to validate the member with the server
                string prcnum = Preferences.Get("prcnum", "");
                // Missing preferences default to empty strings, so the three fields are always
                // posted, possibly empty.
                string memberKey = Preferences.Get("memkey", "");
                string memberID = Preferences.Get("memid", "");

                // Data structure that abstracts the pair nature of key value pairs 
                // There can be different data members
                var values = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("prcnum", prcnum),
                    new KeyValuePair<string, string>("memkey", memberKey),
                    new KeyValuePair<string, string>("memid", memberID)
                };
                // Sends the credentials as an application/x-www-form-urlencoded body.
                FormUrlEncodedContent content = new FormUrlEncodedContent(values);

                // Any exception from calling the server, parsing, deserializing or scheduling ends this
                // run without further notifications, but the job still returns true so the service keeps
                // polling. Notifications already scheduled before a failure stay scheduled.
                try
                {
                    // calls the server to get the notification or not
                    HttpResponseMessage response = await client.PostAsync("/membership/testapp.php", content);

                    // The return string from the server can be json or something else
                    string result = await response.Content.ReadAsStringAsync();

                    // Checks if the string is valid json
                    System.Json.JsonValue.Parse(result);

                    // There are notifications
                    var notifications = JsonConvert.DeserializeObject<ObservableCollection<AppNotification>>(result);

                    // Non-blank strings are results from the server that contain new notifications
                    if (!result.Trim().Equals(""))
                    {
                        // For each of the notifications
                        foreach (var n in notifications)
                        {
                            // So each notification has a unique ID
                            notificationNumber++;

                            // defensive programming. checks if null
                            // Set empty strings if either title or message are null
                            // Null is not accepted as a string value
                            var title = n.title ?? "";
                            var message = n.message ?? "";

                            // Add the notification to the queue using a notification manger
                            notificationManager.ScheduleNotification(title, message);
                        }
                    }
                }
                catch (FormatException)
                {
                    // Json was not returned. There is no notification to display
                }
                catch (Exception)
                {
                    // Some other exception happened. Ignore this notification
                }
                finally
                {
                    // Releases the client's connections before the next poll makes a new one
                    client.Dispose();
                }

                // The service to get notifications should keep running
                return true;
            }
        }
        /// <summary>
        /// Shape of each element in the server's JSON array. Fields absent from the JSON stay null
        /// and are replaced with empty strings before scheduling.
        /// </summary>
        public class AppNotification
        {
            public string title { set; get; }
            public string message { set; get; }
        }
    }
}
