namespace NORVATEC
{
    // Shows the member's notifications; each platform registers its own with DependencyService
    public interface INotificationManager
    {
        void ScheduleNotification(string title, string message);
    }
}
