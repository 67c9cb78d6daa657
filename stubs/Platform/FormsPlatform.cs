// Stands in for Xamarin.Forms.Platform.Android (Forms.Init, Forms.Context, FormsAppCompatActivity)
// with a headless platform: the app's main thread, the platform services Xamarin.Forms needs,
// Appearing/Disappearing as the page on top changes, and alerts kept open until answered.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Headless
{
    /// <summary>The app's main thread: a queue of work run by one thread, which is also the
    /// SynchronizationContext there, so awaits and BeginInvokeOnMainThread come back to it.</summary>
    public sealed class MainThread : SynchronizationContext
    {
        public static MainThread Instance { get; private set; }

        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        int outstanding;

        public Thread Thread { get; }
        /// <summary>async void operations started and not yet finished.</summary>
        public int Outstanding => Volatile.Read(ref outstanding);
        /// <summary>Runs after each work item (the platform's renderer step).</summary>
        public event Action AfterWork;

        /// <summary>Makes the calling thread the main thread.</summary>
        public static MainThread Start()
        {
            Instance = new MainThread();
            SetSynchronizationContext(Instance);
            return Instance;
        }

        MainThread() { Thread = Thread.CurrentThread; }

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void OperationStarted() => Interlocked.Increment(ref outstanding);
        public override void OperationCompleted() => Interlocked.Decrement(ref outstanding);
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs one queued item, waiting up to `wait` for one; false if none came.</summary>
        public bool RunOne(TimeSpan wait)
        {
            if (!queue.TryTake(out var item, wait)) return false;
            Run(() => item.Item1(item.Item2));
            return true;
        }

        /// <summary>Runs an action as main-thread work: errors are printed, then the renderer step.</summary>
        public void Run(Action action)
        {
            try { action(); }
            catch (Exception e) { Phone.Error(e); }
            try { AfterWork?.Invoke(); }
            catch (Exception e) { Phone.Error(e); }
        }

        /// <summary>Lets queued and awaited work finish: runs the queue until it is empty and either
        /// no async void operation is outstanding or an alert waits for an answer, then until
        /// `quiet` passes with nothing new (thread-pool continuations), at most `cap` in all.</summary>
        public void Settle(TimeSpan quiet, TimeSpan cap)
        {
            var end = DateTime.UtcNow + cap;
            while (true)
            {
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero) break;
                bool waiting = Outstanding > 0 && Phone.OpenAlert == null;
                if (!RunOne(waiting ? left : (quiet < left ? quiet : left))) break;
            }
        }
    }

    /// <summary>The headless device: where its lines go, and the switches the launcher turns.</summary>
    public static class Phone
    {
        static readonly object gate = new object();
        static readonly List<AlertArguments> alerts = new List<AlertArguments>();

        /// <summary>Where the device's lines ([alert], [open], ...) are written; stdout by default.</summary>
        public static TextWriter Output { get; set; } = Console.Out;

        public static void Line(string text) { lock (gate) { Output.WriteLine(text.Replace("\r", "").Replace("\n", "\\n")); Output.Flush(); } }

        public static void Error(Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null) e = e.InnerException;
            Line("[error] " + e.GetType().Name + ": " + e.Message);
        }

        /// <summary>The alert on top (the newest one still open), or null.</summary>
        public static AlertArguments OpenAlert { get { lock (gate) return alerts.LastOrDefault(); } }

        internal static void ShowAlert(AlertArguments a)
        {
            lock (gate) alerts.Add(a);
            Line("[alert] " + DescribeAlert(a));
        }

        public static string DescribeAlert(AlertArguments a) =>
            a.Title + ": " + a.Message + " [" + (a.Accept == null ? a.Cancel : a.Accept + "/" + a.Cancel) + "]";

        /// <summary>Answers the open alert (yes = accept); false if none is open.</summary>
        public static bool Answer(bool yes)
        {
            AlertArguments a;
            lock (gate) { a = alerts.LastOrDefault(); if (a != null) alerts.Remove(a); }
            if (a == null) return false;
            a.SetResult(yes && a.Accept != null);
            return true;
        }

        /// <summary>Switches the network; ConnectivityChanged is raised on the main thread.</summary>
        public static void SetOnline(bool online) => Plugin.Connectivity.CrossConnectivity.Device.Set(online);

        /// <summary>The file the camera returns for its next photo (once).</summary>
        public static string NextPhoto { get; set; }

        /// <summary>The scanner page on screen, if any.</summary>
        public static ZXing.Net.Mobile.Forms.ZXingScannerPage Scanner { get; internal set; }

        /// <summary>The scanner's camera sees a QR code holding text; false if no scanner analyzes.</summary>
        public static bool Scan(string text)
        {
            var page = Scanner;
            if (page == null || !page.IsAnalyzing) return false;
            page.Raise(new ZXing.Result(text, Encoding.UTF8.GetBytes(text), null, ZXing.BarcodeFormat.QR_CODE));
            return true;
        }

        /// <summary>Reminders scheduled and not cancelled, by id.</summary>
        public static IReadOnlyDictionary<int, Plugin.Notifications.Notification> Notifications =>
            Plugin.Notifications.CrossNotifications.Current.Scheduled;
    }

    /// <summary>What a phone's renderers do for the pages: enable them, and send Appearing and
    /// Disappearing when the page on top changes.</summary>
    public static class Screen
    {
        static Page root, top;

        /// <summary>The page on top: the newest modal page, else the navigation page's current page, else MainPage.</summary>
        public static Page Top
        {
            get { var main = Application.Current?.MainPage; return main == null ? null : Leaf(main.Navigation.ModalStack.LastOrDefault() ?? main); }
        }

        static Page Leaf(Page p) => p is IPageContainer<Page> c && c.CurrentPage != null ? Leaf(c.CurrentPage) : p;

        /// <summary>Enables the pages in the app (so their alerts show), compares the page on top with
        /// the last one shown and sends Disappearing/Appearing.</summary>
        public static void Update()
        {
            var main = Application.Current?.MainPage;
            if (main != null)
                foreach (var p in new Element[] { main }.Concat(main.Descendants()).Concat(main.Navigation.ModalStack).OfType<Page>())
                    p.IsPlatformEnabled = true;
            var now = Top;
            if (main != root)
            {
                top?.SendDisappearing();
                root?.SendDisappearing();
                root = main; top = now;
                main?.SendAppearing();
                now?.SendAppearing();
            }
            else if (now != top)
            {
                top?.SendDisappearing();
                top = now;
                now?.SendAppearing();
            }
            if (now != null) SyncCarousels(now);
            // A page's Appearing may itself push or pop a page.
            if (Top != top) Update();
        }

        // A carousel's renderer shows the card at Position and reports it as CurrentItem.
        static void SyncCarousels(Page page)
        {
            foreach (var c in page.Descendants().OfType<CarouselView>())
            {
                var items = c.ItemsSource?.Cast<object>().ToList();
                if (items == null || items.Count == 0) continue;
                var pos = Math.Max(0, Math.Min(c.Position, items.Count - 1));
                if (!Equals(c.CurrentItem, items[pos])) c.CurrentItem = items[pos];
            }
        }
    }

    sealed class Services : IPlatformServices
    {
        public bool IsInvokeRequired => Thread.CurrentThread != MainThread.Instance?.Thread;
        public string RuntimePlatform => Xamarin.Forms.Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainThread.Instance.Post(_ => action(), null);
        public Ticker CreateTicker() => new HeadlessTicker();
        public void OpenUriAction(Uri uri) => Phone.Line("[open] " + uri);
        public void QuitApplication() { }

        public Assembly[] GetAssemblies()
        {
            var found = AppDomain.CurrentDomain.GetAssemblies().ToList();
            var app = Xamarin.Forms.Forms.Context?.GetType().Assembly;
            if (app != null)
                foreach (var name in app.GetReferencedAssemblies())
                    try { var a = Assembly.Load(name); if (!found.Contains(a)) found.Add(a); } catch (Exception) { }
            return found.ToArray();
        }

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            new double[] { 14, 10, 12, 16, 22, 14, 24, 22, 16, 12 }[(int)size];

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri);

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage on this device");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainThread.Instance.Post(__ => { if (!callback()) timer.Dispose(); }, null), null, interval, interval);
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
    }

    sealed class HeadlessTicker : Ticker
    {
        Timer timer;
        protected override void EnableTimer() =>
            timer = new Timer(_ => MainThread.Instance.Post(__ => SendSignals(), null), null, 16, 16);
        protected override void DisableTimer() { timer?.Dispose(); timer = null; }
    }

    sealed class Info : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(411, 731);
        public override double ScalingFactor => 2.625;
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        static readonly object alertSubscriber = new object();
        static bool initialized;

        public static Android.Content.Context Context { get; private set; }

        /// <summary>Installs the headless platform; the calling thread becomes the main thread
        /// unless the launcher already made one.</summary>
        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            Context = activity;
            if (initialized) return;
            initialized = true;
            var main = Headless.MainThread.Instance ?? Headless.MainThread.Start();
            main.AfterWork += Headless.Screen.Update;
            Device.PlatformServices = new Headless.Services();
            Device.Info = new Headless.Info();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Headless.SystemResources>();
            MessagingCenter.Subscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName, (page, args) => Headless.Phone.ShowAlert(args));
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        /// <summary>Makes the app current, shows its MainPage and starts it.</summary>
        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            Headless.Screen.Update();
            application.SendStart();
        }
    }
}
