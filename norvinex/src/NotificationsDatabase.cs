/*
 * Wraps an asynchronous SQLite connection holding one LocalNotification table, with reads by box
 * id, insert-or-update, delete and a bulk mark-as-expired.
 */
namespace norvinex
{
    using SQLite;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class NotificationsDatabase
    {
        readonly SQLiteAsyncConnection database;

        public NotificationsDatabase(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath);
            // Blocks until the table exists so the async methods below can run as soon as
            // construction returns.
            database.CreateTableAsync<LocalNotification>().Wait();
        }
        public async Task<List<LocalNotification>> GetNotificationsAsync()
        {
            return await database.Table<LocalNotification>().ToListAsync();
  
        }

        public async Task<LocalNotification> GetNotificationAsync(string box_id)
        {
            return await database.Table<LocalNotification>().Where(i => i.boxID == box_id).FirstOrDefaultAsync();
        }

        public async Task<int> SaveNotificationAsync(LocalNotification localNotification)
        {

            // An ID of 0 means the row was never inserted; after an insert sqlite-net fills in the
            // auto-increment key, so a second save updates instead. Both branches return the
            // affected row count.
            if (localNotification.ID != 0)
            {
                return await database.UpdateAsync(localNotification);
            }
            else
            {
                return await database.InsertAsync(localNotification);
            }
        }

        public async Task<int> DeleteNotificationAsync(LocalNotification localNotification)
        {
            return await database.DeleteAsync(localNotification);
        }

        /// <summary>
        /// Sets all notifications to expired
        /// </summary>
        /// <returns>Count</returns>
        public async Task<int> SetAllToExpiredAsync()
        {
            // Loads every row, clears isValid in memory and writes them all back in one call,
            // returning how many rows were updated.
            List<LocalNotification> notifications = await database.Table<LocalNotification>().ToListAsync();

            notifications.ForEach(notification =>
            {
                notification.isValid = false;
            });

            return await database.UpdateAllAsync(notifications);

        }
    }

}
