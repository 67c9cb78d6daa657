/*
 * Stores one SQLite row linking a box id to its scheduled notification's id.
 */
namespace norvinex
{
    using SQLite;

    public class LocalNotification
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string boxID { get; set; }
        public bool isValid { get; set; }
    }
}
