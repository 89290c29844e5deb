/*
 * Posts a local Android notification for the shared app, which finds this class through the
 * Xamarin.Forms DependencyService attribute below. Each call gets the system notification service,
 * makes sure the channel exists, builds the notification with the app logo and posts it at once.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using Xamarin.Forms;

[assembly: Dependency(typeof(NORVATEC.Droid.AndroidNotificationManager))]

namespace NORVATEC.Droid
{
    // Shows each notification at once, as a new one: its id is App.notificationNumber
    public class AndroidNotificationManager : INotificationManager
    {
        private const string channelId = "notifications";

        public void ScheduleNotification(string title, string message)
        {
            Context context = Android.App.Application.Context;
            var manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            // Android 8 and later drop notifications that have no channel. Creating a channel
            // whose id already exists adds no second one, so this runs on every call.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                manager.CreateNotificationChannel(new NotificationChannel(channelId, "Notifications", NotificationImportance.Default));

            Notification notification = new NotificationCompat.Builder(context, channelId)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetSmallIcon(Resource.Drawable.NORVATECLogo)
                .Build();
            // Posting with an id that is already shown replaces that notification, so
            // App.notificationNumber must change between calls for each to stay apart.
            manager.Notify(App.notificationNumber, notification);
        }
    }
}
