/*
 * Schedules a single reminder per box at 8 a.m. on its expiration day, replacing whatever was
 * scheduled under the same stored notification id.
 */
namespace norvinex
{
    using Plugin.Notifications;
    using System;
    using Xamarin.Forms;

    public class LocalNotificationsHelper
    {
        public static void setNotificationForBox(Box box, LocalNotification notification)
        {
            TimeSpan offset = new TimeSpan(8, 0, 0);
            // Cancelling first means a changed or past expiration date never leaves an old
            // reminder behind.
            CrossNotifications.Current.Cancel(notification.ID); //remove existing notification
            // Date drops the time of day, so an expiration at 17:30 gives a reminder at 08:00 that
            // same day; if that moment has passed, nothing new is sent.
            DateTime notificationDate = box.expirationDate.Date + offset;
            if (notificationDate > DateTime.Now)
            {
                var notificationToSend = new Plugin.Notifications.Notification()
                {
                    Date = notificationDate,
                    Id = notification.ID,
                    Title = DependencyService.Get<ILocalization>(DependencyFetchTarget.GlobalInstance).GetTranslatedText("boxContentExpires"),
                    Message = DependencyService.Get<ILocalization>(DependencyFetchTarget.GlobalInstance).GetTranslatedText("notificationMessagePart1") + " " + box.name + " " + DependencyService.Get<ILocalization>(DependencyFetchTarget.GlobalInstance).GetTranslatedText("notificationMessagePart2"),
                    Sound = "notificationSound"
                };
                CrossNotifications.Current.Send(notificationToSend);
            }
        }
    }
}
