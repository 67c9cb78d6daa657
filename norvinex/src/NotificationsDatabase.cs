namespace norvinex
{
    using SQLite;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// SQLite store that maps boxes to their scheduled notification ids.
    /// </summary>
    public class NotificationsDatabase
    {
        readonly SQLiteAsyncConnection database;

        public NotificationsDatabase(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath);
            // Blocks the constructor until the table exists, so later calls can rely on it.
            database.CreateTableAsync<LocalNotification>().Wait();
        }
        public async Task<List<LocalNotification>> GetNotificationsAsync()
        {
            List<LocalNotification> t = await database.Table<LocalNotification>().ToListAsync();
            return t;
  
        }

        /// <summary>
        /// Returns null when the box has no notification row.
        /// </summary>
        public async Task<LocalNotification> GetNotificationAsync(string box_id)
        {
            var notification = await database.Table<LocalNotification>().Where(i => i.boxID == box_id).FirstOrDefaultAsync();
            return notification;
        }

        /// <summary>
        /// ID 0 means the row was never inserted. After insert, AutoIncrement fills ID, which is
        /// then reused as the notification id.
        /// </summary>
        public async Task<int> SaveNotificationAsync(LocalNotification localNotification)
        {

            if (localNotification.ID != 0)
            {
                int count = await database.UpdateAsync(localNotification);
                return count;
            }
            else
            {
                int count = await database.InsertAsync(localNotification);
                return count;
            }
        }

        public async Task<int> DeleteNotificationAsync(LocalNotification localNotification)
        {
            int count = await database.DeleteAsync(localNotification);
            return count;
        }

        /// <summary>
        /// Sets all notifications to expired
        /// </summary>
        /// <returns>Count</returns>
        public async Task<int> SetAllToExpiredAsync()
        {
            List<LocalNotification> updated;


            List<LocalNotification> notifications = await database.Table<LocalNotification>().ToListAsync();
            updated = notifications;

            updated.ForEach(notification =>
            {
                notification.isValid = false;
            });

            var value = await database.UpdateAllAsync(updated);
            return value;

        }
    }

}
