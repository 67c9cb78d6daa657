// Stands in for the device plugins the app uses: Plugin.CurrentActivity, Xam.Plugin.Connectivity,
// Xam.Plugins.Settings, Xamarin.Auth's AccountStore, Xam.Plugins.Vibrate, Xam.Plugin.Media and
// Plugin.Notifications. Settings and accounts are files in the device's Personal folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Plugin.CurrentActivity
{
    public sealed class CurrentActivity
    {
        public Android.App.Activity Activity { get; set; }
        public void Init(Android.App.Activity activity, Android.OS.Bundle bundle) => Activity = activity;
    }

    public static class CrossCurrentActivity { public static CurrentActivity Current { get; } = new CurrentActivity(); }
}

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs { public bool IsConnected { get; set; } }

    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

    public interface IConnectivity
    {
        bool IsConnected { get; }
        event ConnectivityChangedEventHandler ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    using Plugin.Connectivity.Abstractions;

    public static class CrossConnectivity
    {
        internal sealed class Switch : IConnectivity
        {
            volatile bool connected = true;
            public bool IsConnected => connected;
            public event ConnectivityChangedEventHandler ConnectivityChanged;

            internal void Set(bool value)
            {
                if (connected == value) return;
                connected = value;
                void Raise() => ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = value });
                var main = Headless.MainThread.Instance;
                if (main != null) main.Post(_ => Raise(), null); else Raise();
            }
        }

        internal static readonly Switch Device = new Switch();
        public static IConnectivity Current => Device;
    }
}

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    public static class CrossSettings
    {
        // Values live in settings.json (or FILE.json) in the Personal folder.
        sealed class FileSettings : ISettings
        {
            static string PathOf(string fileName) =>
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), (fileName ?? "settings") + ".json");

            static Dictionary<string, object> Load(string fileName) => File.Exists(PathOf(fileName))
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(PathOf(fileName)), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })
                : new Dictionary<string, object>();

            static bool Store(string key, object value, string fileName)
            {
                var values = Load(fileName);
                values[key] = value;
                File.WriteAllText(PathOf(fileName), JsonConvert.SerializeObject(values, Formatting.Indented));
                return true;
            }

            public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) =>
                Load(fileName).TryGetValue(key, out var v) && v is bool b ? b : defaultValue;

            public string GetValueOrDefault(string key, string defaultValue, string fileName = null) =>
                Load(fileName).TryGetValue(key, out var v) && v is string s ? s : defaultValue;

            public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Store(key, value, fileName);
            public bool AddOrUpdateValue(string key, string value, string fileName = null) => Store(key, value, fileName);
        }

        public static ISettings Current { get; } = new FileSettings();
    }
}

namespace Xamarin.Auth
{
    public class Account
    {
        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>Accounts kept in accounts.json in the Personal folder, by service and user name.</summary>
    public class AccountStore
    {
        sealed class Entry { public string Service { get; set; } public Account Account { get; set; } }

        AccountStore() { }

        public static AccountStore Create(Android.Content.Context context) => new AccountStore();

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "accounts.json");

        static List<Entry> Load() =>
            File.Exists(FilePath) ? JsonConvert.DeserializeObject<List<Entry>>(File.ReadAllText(FilePath)) ?? new List<Entry>() : new List<Entry>();

        static void Store(List<Entry> entries) => File.WriteAllText(FilePath, JsonConvert.SerializeObject(entries, Formatting.Indented));

        public IEnumerable<Account> FindAccountsForService(string serviceId) =>
            Load().Where(e => e.Service == serviceId).Select(e => e.Account).ToList();

        public void Save(Account account, string serviceId)
        {
            var entries = Load();
            entries.RemoveAll(e => e.Service == serviceId && e.Account.Username == account.Username);
            entries.Add(new Entry { Service = serviceId, Account = account });
            Store(entries);
        }

        public void Delete(Account account, string serviceId)
        {
            var entries = Load();
            entries.RemoveAll(e => e.Service == serviceId && e.Account.Username == account.Username);
            Store(entries);
        }
    }
}

namespace Plugin.Vibrate
{
    public sealed class Vibrator
    {
        /// <summary>
        /// Only writes a [vibrate] line to the device output; unlike the real plugin, nothing
        /// vibrates.
        /// </summary>
        public void Vibration(TimeSpan? duration = null) =>
            Headless.Phone.Line("[vibrate] " + (int)(duration ?? TimeSpan.FromMilliseconds(500)).TotalMilliseconds + " ms");
    }

    public static class CrossVibrate { public static Vibrator Current { get; } = new Vibrator(); }
}

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
        public Stream GetStream() => File.OpenRead(Path);
        // Each GetStream() is a stream of its own, which its caller closes; the photo file stays.
        public void Dispose() { }
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    public static class CrossMedia
    {
        // The camera "takes" the file the launcher's `photo FILE` gave, once; with none it is cancelled (null).
        public sealed class Camera
        {
            /// <summary>
            /// Fixed true in this stub, where the real plugin asks the device whether it has a
            /// camera and can take photos.
            /// </summary>
            public bool IsCameraAvailable => true;
            public bool IsTakePhotoSupported => true;

            /// <summary>
            /// The options are ignored here, while the real plugin uses Directory and Name to place
            /// the saved photo; the file returned is whatever Phone.NextPhoto held, and it is
            /// cleared so the next call gives null as if cancelled.
            /// </summary>
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default(CancellationToken))
            {
                var file = Headless.Phone.NextPhoto;
                Headless.Phone.NextPhoto = null;
                return Task.FromResult(file == null ? null : new MediaFile(file));
            }
        }

        public static Camera Current { get; } = new Camera();
    }
}

namespace Plugin.Notifications
{
    public class Notification
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string Sound { get; set; }
        public DateTime? Date { get; set; }
    }

    public static class CrossNotifications
    {
        public sealed class Scheduler
        {
            internal readonly System.Collections.Concurrent.ConcurrentDictionary<int, Notification> Scheduled =
                new System.Collections.Concurrent.ConcurrentDictionary<int, Notification>();

            /// <summary>
            /// Unlike the real plugin, no system notification is shown: Send only records the
            /// notification under its Id, replacing any earlier one with that Id, and prints it.
            /// </summary>
            public Task<int> Send(Notification n)
            {
                Scheduled[n.Id] = n;
                Headless.Phone.Line("[notify] " + n.Id + " " + (n.Date?.ToString("yyyy-MM-dd HH:mm") ?? "now") + " " + n.Title + ": " + n.Message);
                return Task.FromResult(n.Id);
            }

            /// <summary>
            /// The result is whether the Id was still recorded, and the [cancel] line is printed
            /// even when it was not.
            /// </summary>
            public Task<bool> Cancel(int notificationId)
            {
                Headless.Phone.Line("[cancel] " + notificationId);
                return Task.FromResult(Scheduled.TryRemove(notificationId, out _));
            }
        }

        public static Scheduler Current { get; } = new Scheduler();
    }
}
