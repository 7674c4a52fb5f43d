/*
 * Schedules two local Android notifications through NotificationManager on each start: a weekly
 * repeat on Saturday at 18:55 and a single one some configured days ahead at 18:55. Start cancels
 * pending notifications first, then schedules both again. Times become delays from DateTime.Now,
 * and title and text come from LocalizationManager.
 */
using Assets.SimpleAndroidNotifications;
using System;
using UnityEngine;

public class LocalNotificationController : SingletonBehaviour<LocalNotificationController>
{
    // Use this for initialization
    void Start()
    {
        // The cancel must come before the two sends, or it would remove them as well.
        NotificationManager.CancelAll();
        SetRepeatNotification();
        SetNextDayNotification();
    }

    public void SetRepeatNotification()
    {
        DateTime saturday = GetClosestSaturday();

        // The delay is always positive, because GetClosestSaturday moves past today once 18:55 is
        // reached.
        TimeSpan delay = saturday - DateTime.Now;

        // After the first delivery at the Saturday delay, this notification repeats every 7 days,
        // with sound, vibration and light.
        NotificationParams notificationParams = new NotificationParams
        {
            Id = NotificationIdHandler.GetNotificationId(),
            Delay = delay,
            Title = LocalizationManager.Instance.GetText("LOCAL_NOTIF_TITLE"),
            Message = LocalizationManager.Instance.GetText("LOCAL_NOTIF_TEXT"),
            Ticker = LocalizationManager.Instance.GetText("LOCAL_NOTIF_TEXT"),
            Sound = true,
            Vibrate = true,
            Vibration = new int[] { 500, 500, 500 },
            Light = true,
            LightOnMs = 1000,
            LightOffMs = 1000,
            LightColor = Color.magenta,
            SmallIcon = NotificationIcon.Diamond,
            SmallIconColor = new Color32(0xE8, 0x4E, 0x2E, 255),
            LargeIcon = "app_icon",
            ExecuteMode = NotificationExecuteMode.Exact,

            Repeat = true,
            RepeatInterval = TimeSpan.FromDays(7),
        };
        NotificationManager.SendCustom(notificationParams);
    }

    public void SetNextDayNotification()
    {
        DateTime closestTime = GetNextNotificationTime();

        TimeSpan delay = closestTime - DateTime.Now;

        // One-off notification with the app icon, using the same localized texts.
        NotificationManager.SendWithAppIcon(delay, LocalizationManager.Instance.GetText("LOCAL_NOTIF_TITLE"), LocalizationManager.Instance.GetText("LOCAL_NOTIF_TEXT"), new Color32(0xE8, 0x4E, 0x2E, 255), NotificationIcon.Diamond);
    }

    /// <summary>
    /// From 18:55 on the search starts tomorrow. Example: Wednesday 10:00 gives Saturday 18:55, a
    /// delay of 3 days 8 h 55 min. Saturday at 18:57 gives the next Saturday.
    /// </summary>
    private DateTime GetClosestSaturday()
    {
        DateTime closestTime = DateTime.Today;
        if (DateTime.Now >= closestTime.AddHours(18).AddMinutes(55))
        {
            closestTime = closestTime.AddDays(1);
        }

        while (closestTime.DayOfWeek != DayOfWeek.Saturday)
        {
            closestTime = closestTime.AddDays(1);
        }

        closestTime = closestTime.AddHours(18).AddMinutes(55);

        return closestTime;
    }

    /// <summary>
    /// Example with a day count of 2: Monday gives Wednesday 18:55, while Thursday gets one extra
    /// day and gives Sunday 18:55 rather than Saturday, the day of the weekly notification. The
    /// hour is fixed at 18:55 whatever the current time.
    /// </summary>
    private DateTime GetNextNotificationTime()
    {
        DateTime today = DateTime.Today;
        DateTime closestTime;

        DateTime now = DateTime.Now;
        // The day offset comes from remote config, defaulting to 2.
        int days = SingletonBehaviour<FirebaseController>.instance.GetLocalNotifAfterDaysValue(1);
        if (now.DayOfWeek == DayOfWeek.Thursday)
        {
            closestTime = today.AddDays(days + 1).AddHours(18).AddMinutes(55);
        }
        else
        {
            closestTime = today.AddDays(days).AddHours(18).AddMinutes(55);
        }

        return closestTime;
    }
}
