using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using norvinex;
using SearchNodeStandIn;
using Xunit;

// One device at a time: the in-process app below and its static session are shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace norvinex.Tests
{
    /// <summary>
    /// A phone: a device folder of its own, and the app started on it from MainActivity through
    /// the launcher, as the README's start command does. One search node serves the whole run.
    /// </summary>
    public sealed class Phone
    {
        static int FreePort()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static readonly Lazy<SearchNode> node = new Lazy<SearchNode>(() => SearchNode.Start(FreePort()));

        public static string NodeUrl => node.Value.Url.TrimEnd('/');

        /// <summary>A free loopback port's address, where no node answers.</summary>
        public static string Unreachable => "http://127.0.0.1:" + FreePort();

        /// <summary>A new, empty search node of its own.</summary>
        public static string NewNode() => SearchNode.Start(FreePort()).Url.TrimEnd('/');

        /// <summary>The node this phone's next starts reach; null: the shared one.</summary>
        public string Node { get; set; }

        public string Folder { get; } = NewFolder();

        static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "norvinex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Starts the app, types the commands, quits, and returns all it printed.</summary>
        public string Run(params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Launcher.dll"));
            start.ArgumentList.Add(Folder);
            start.Environment["NORVINEX_SEARCH_NODE"] = Node ?? NodeUrl;
            start.Environment["NORVINEX_RESET_SERVICE"] = NodeUrl;
            using (var launcher = Process.Start(start))
            {
                var errors = launcher.StandardError.ReadToEndAsync();
                foreach (string command in commands.Append("quit"))
                    launcher.StandardInput.WriteLine(command);
                launcher.StandardInput.Close();
                string output = launcher.StandardOutput.ReadToEnd();
                launcher.WaitForExit();
                Assert.True(launcher.ExitCode == 0, output + errors.Result);
                Assert.DoesNotContain("[error]", output);
                return output;
            }
        }

        /// <summary>The last screen printed, with what was printed after the last command.</summary>
        public static string Last(string output)
        {
            return output.Substring(output.LastIndexOf("\n> ", StringComparison.Ordinal) + 1);
        }

        /// <summary>Back from AppPage, through the three onboarding cards, to the login page.</summary>
        public static readonly string[] ToLogin = { "tap backButton", "tap Button", "tap Button", "tap Button" };

        /// <summary>The list row of a screen ("[n]" and its views) that shows text, or "".</summary>
        public static string Row(string screen, string text)
        {
            return screen.Split("    [").Skip(1).FirstOrDefault(row => row.Contains('"' + text + '"')) ?? "";
        }

        public static string[] LogIn(User user, string password = "secret")
        {
            return ToLogin.Concat(new[] { "type emailEntry " + user.email, "type passwordEntry " + password, "tap loginBtn" }).ToArray();
        }

        /// <summary>
        /// The app started once inside the test process, on a device folder of its own, so that
        /// tests can call its classes as its pages do.
        /// </summary>
        static readonly Lazy<bool> app = new Lazy<bool>(() =>
        {
            string folder = NewFolder();
            Environment.SetEnvironmentVariable("HOME", folder);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", folder);
            Environment.SetEnvironmentVariable("NORVINEX_SEARCH_NODE", NodeUrl);
            Environment.SetEnvironmentVariable("NORVINEX_RESET_SERVICE", NodeUrl);
            Headless.Phone.Output = TextWriter.Null;
            new Launcher.Session().Start();
            return true;
        });

        public static void StartApp()
        {
            Assert.True(app.Value);
        }

        /// <summary>Runs act with the in-process app's Personal folder pointed at this phone's folder.</summary>
        public void OnThisDevice(Action act)
        {
            StartApp();
            string home = Environment.GetEnvironmentVariable("HOME"), documents = Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR");
            Environment.SetEnvironmentVariable("HOME", Folder);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Folder);
            try { act(); }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
                Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", documents);
            }
        }

        /// <summary>The phone's reminder rows, read through the app's own App.Database on its folder.</summary>
        public List<LocalNotification> Reminders()
        {
            List<LocalNotification> rows = null;
            OnThisDevice(() =>
            {
                App.database = null;
                try { rows = App.Database.GetNotificationsAsync().Result; }
                finally { App.database = null; }
            });
            return rows;
        }

        /// <summary>A new user on the node, saved as sign-up saves one.</summary>
        public static User SavedUser(string name = "Ann", string password = "secret")
        {
            StartApp();
            var user = new User { id = Guid.NewGuid().ToString(), name = name, email = Guid.NewGuid().ToString("N") + "@example.com", password = App.Hash(password) };
            Assert.True(user.Save());
            return user;
        }

        /// <summary>A box of the owner's on the node, saved as the add form saves one.</summary>
        public static Box SavedBox(User owner, string name, Box.BoxType type = Box.BoxType.Food, DateTime? expires = null, string location = "Cellar", string content = "")
        {
            StartApp();
            App.context = new Context(owner);
            var box = new Box
            {
                id = Guid.NewGuid().ToString(),
                owner = owner,
                name = name,
                location = location,
                content = content,
                typeOfBox = type,
                expirationDate = expires ?? DateTime.Today.AddDays(10),
                lastUpdate = Constants.GetTimestamp(),
                isActive = true
            };
            Assert.True(box.Save());
            return box;
        }
    }
}
