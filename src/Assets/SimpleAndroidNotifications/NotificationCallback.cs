/*
 * Carries a notification's integer id and its string data as plain public fields.
 */
namespace Assets.SimpleAndroidNotifications
{
    public class NotificationCallback
    {
        public int Id;
        public string Data;
    }
}
