// Stand-in for Simple Android Notifications (Assets.SimpleAndroidNotifications; a device service):
// scheduled notifications are recorded in a list that tests read; CancelAll empties it. Nothing is
// delivered. (NotificationCallback of this package is in the game's own sources.)
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon { Diamond }

    public enum NotificationExecuteMode { Exact }

    public class NotificationParams
    {
        public int Id;
        public TimeSpan Delay;
        public string Title, Message, Ticker;
        public bool Sound, Vibrate, Light;
        public int[] Vibration;
        public int LightOnMs, LightOffMs;
        public Color LightColor, SmallIconColor;
        public NotificationIcon SmallIcon;
        public string LargeIcon;
        public NotificationExecuteMode ExecuteMode;
        public bool Repeat;
        public TimeSpan RepeatInterval;
    }

    public static class NotificationIdHandler
    {
        static int lastId;
        static NotificationIdHandler() { EngineLoop.resetHooks.Add(() => lastId = 0); }
        public static int GetNotificationId() => ++lastId;
    }

    public static class NotificationManager
    {
        /// <summary>The notifications scheduled on the device and not cancelled.</summary>
        public static readonly List<NotificationParams> Scheduled = new List<NotificationParams>();

        static NotificationManager() { EngineLoop.resetHooks.Add(Scheduled.Clear); }

        public static void CancelAll() { Scheduled.Clear(); }

        /// <summary>
        /// Nothing reaches Android in this stub: the notification is only recorded, replacing any
        /// that has the same Id, whereas the package schedules it on the device.
        /// </summary>
        public static int SendCustom(NotificationParams notification)
        {
            Scheduled.RemoveAll(n => n.Id == notification.Id);
            Scheduled.Add(notification);
            Debug.Log("Notification " + notification.Id + " scheduled in " + notification.Delay + (notification.Repeat ? ", every " + notification.RepeatInterval : "") + ": " + notification.Title);
            return notification.Id;
        }

        public static int SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon)
        {
            return SendCustom(new NotificationParams
            {
                Id = NotificationIdHandler.GetNotificationId(),
                Delay = delay,
                Title = title,
                Message = message,
                Ticker = message,
                SmallIcon = smallIcon,
                SmallIconColor = smallIconColor,
                LargeIcon = "app_icon",
            });
        }
    }
}
