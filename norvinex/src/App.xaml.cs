/*
 * Sets up the shared search client, the user model that reads and writes user and box documents
 * through it, and the application's startup. The App constructor builds an ElasticClient and
 * stores it in Constants.client, and every User method depends on that client. Logging in goes
 * through User.IsValid, which on a match stores the found user in App.context; OnStart can instead
 * restore App.context from a saved JSON file. When the device reconnects, or when a saved context
 * is restored while online, the shared ConnectivityService is asked to update its database.
 */
using System;
using System.Net.Http;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using System.Security.Cryptography;
using System.Text;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Nest;
using Elasticsearch.Net;

using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;

using Plugin.Settings;
using Plugin.Settings.Abstractions;

using Newtonsoft.Json;

using norvinex;

namespace norvinex
{
    /// <summary>
    /// Platform store for one saved user name and password pair, resolved through
    /// DependencyService; LoginPage replaces the saved pair after each successful login.
    /// </summary>
    public interface ICredentialsService
    {
        string UserName { get; }
        string Password { get; }
        void SaveCredentials(string userName, string password);
        void DeleteCredentials();
        bool DoCredentialsExist();
    }

    /// <summary>
    /// A user document in the users index; id and email are mapped as keywords, so the exact-term
    /// searches on email below compare whole values.
    /// </summary>
    [ElasticsearchType(RelationName = "users")]
    public class User
    {
        [Keyword]
        public string id { get; set; }
        public string name { get; set; }
        [Keyword]
        public string email { get; set; }
        public string password { get; set; }
        public string repeatPassword { get; set; }

        public bool Save()
        {
            // OpType Create makes indexing fail when a document with this id already exists,
            // instead of overwriting it; Refresh.True makes the new user searchable at once.
            var response = Constants.client.Index(this, p => p.OpType(OpType.Create).Index(Constants.usersIndex).Id(id).Refresh(Refresh.True));
            return response.IsValid;
        }

        public bool IsValid()
        {
            // Verbatim sends the term even for an empty email, which then matches no user
            // instead of being dropped into a search of all users.
            var searchResults = Constants.client.Search<User>(s => s
                .Index(Constants.usersIndex)
                .From(0)
                .Size(10)
                .Query(q =>
                    q.Bool(x =>
                        x.Must(y => y
                            .Term(o => o.Field("email").Value(email).Verbatim())
                        )
                    )
                )
            );
            // Returns true only when the email found at least one user and every hit among the
            // first ten has the same password hash as this object. Each matching hit replaces
            // App.context, so when several hits match, the last one stays. No hits or a failed
            // request gives false.
            if (searchResults.IsValid && searchResults.Hits.Any())
            {
                foreach (var hit in searchResults.Hits)
                {
                    if (hit.Source.password == password)
                    {
                        App.context = new Context(hit.Source);
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public ObservableCollection<Box> GetBoxes()
        {
            ObservableCollection<Box> boxes = new ObservableCollection<Box>();

            // Finds the boxes whose nested owner object has this user's id, at most 100 of them,
            // newest lastUpdate first; a failed request returns an empty collection.
            var searchResults = Constants.client.Search<Box>(s => s
                .Index(Constants.boxesIndex)
                .From(0)
                .Size(100)
                .Query(q =>
                    q.Nested(nq => nq
                        .Path(p => p.owner)
                        .Query(iq =>
                                iq.Terms(o => o
                                    .Field(f => f.owner.id)
                                    .Terms(this.id))
                               ))
                )
                .Sort(ss => ss.Descending(p => p.lastUpdate))
            );
            if (searchResults.IsValid)
            {
                foreach (var hit in searchResults.Hits)
                {
                    boxes.Add(hit.Source);
                }
            }
            return boxes;
        }

        public User GetUserFromEmail()
        {
            User user = new User();
            var searchResults = Constants.client.Search<User>(s => s
                .Index(Constants.usersIndex)
                .From(0)
                .Size(10)
                .Query(q =>
                    q.Bool(x =>
                        x.Must(y => y
                            .Term(o => o.Field("email").Value(this.email).Verbatim())
                        )
                    )
                )
            );

            // When several users share the email, the loop keeps the last hit; with no hit or a
            // failed request the caller gets a new User whose fields are all null, not null
            // itself.
            if (searchResults.IsValid && searchResults.Hits.Count() > 0)
            {
                foreach (var hit in searchResults.Hits)
                {
                    user = hit.Source;
                }
                return user;
            }

            return user;
        }

        /// <summary>
        /// Appends App.salt, encodes the text as UTF-8 and returns the SHA-512 digest as lowercase
        /// hex: 64 bytes become 128 characters once BitConverter's dashes are removed.
        /// </summary>
        public string Hash(string password)
        {
            password += App.salt;
            byte[] encodedPassword = new UTF8Encoding().GetBytes(password);

            byte[] hash;
            using (var sha = new SHA512Managed())
            {
                hash = sha.ComputeHash(encodedPassword);
            }
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }
    }

    [Android.App.Application(Debuggable = false)]
    public partial class App : Application
    {
        public static bool IsUserLoggedIn { get; set; }

        private ICredentialsService storeService;

        public static string AppName
        {
            get { return "BoxPointer"; }
        }

        static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        public const string salt = "12dhyu75etp84";

        public static bool IsFirstUse
        {
            get
            {
                // Reads true until a value has ever been written, so a fresh install counts as
                // first use.
                return AppSettings.GetValueOrDefault("IsFirstUse", true);
            }
            set
            {
                AppSettings.AddOrUpdateValue("IsFirstUse", value);
            }
        }

        [Keyword]
        public static string lastScannedBoxID { get; set; }
        public static bool isEditing = false;
        public static bool goToThirdTab = false;
        public static bool isEditingItem = false;

        /// <summary>
        /// LoginPage uses this hash, so stored password hashes must match its output. It appends
        /// the salt, encodes with Encoding.Default, hashes with SHA-512, writes two uppercase hex
        /// digits per byte and lowercases the result, giving 128 characters. A null password still
        /// hashes, because null plus the salt is just the salt.
        /// </summary>
        public static String Hash(string password)
        {
            password += salt;
            HashAlgorithm sha512 = new SHA512Managed();
            Byte[] passwordBytes = Encoding.Default.GetBytes(password);
            Byte[] hashedPassword = sha512.ComputeHash(passwordBytes);
            string encryptedPassword = String.Empty;
            for (int i = 0; i < hashedPassword.Length; i++)
            {
                encryptedPassword += hashedPassword[i].ToString("X2");
            }
            return encryptedPassword.ToLower();
        }

        public static Context context;
        public static ConnectivityService connectivityService = new ConnectivityService();

        public static NotificationsDatabase database;

        public App()
        {
            InitializeComponent();

            // The search node address comes from NORVINEX_SEARCH_NODE and falls back to a fixed
            // address when that variable is unset.
            var node = new Uri(Environment.GetEnvironmentVariable("NORVINEX_SEARCH_NODE") ?? "https://search-node.example");
            // Documents go through Newtonsoft.Json, which honours the [JsonIgnore] getters of Box.
            var nodeSettings = new ConnectionSettings(new SingleNodeConnectionPool(node), (builtin, values) => new JsonNetSourceSerializer())
            .DefaultIndex(Constants.index);
            var client = new ElasticClient(nodeSettings);

            // Every User query reads this static client, so it must be set before any page calls
            // them.
            Constants.client = client;

            // Only a change to connected triggers a database update; losing the connection does
            // nothing.
            CrossConnectivity.Current.ConnectivityChanged += (sender, args) =>
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    connectivityService.UpdateDatabase();
                }
            };           

            // The home page is built with whatever App.context holds at this moment; OnStart,
            // which can restore a saved context, runs after the constructor.
            MainPage = new NavigationPage(new AppPage(App.context));            
        }

        public static NotificationsDatabase Database
        {
            get
            {
                // Created on first access with a file path from the platform IFileHelper, then
                // reused.
                if (database == null)
                {
                    database = new NotificationsDatabase(DependencyService.Get<IFileHelper>().GetLocalFilePath("BoxPointerSQLite.db3"));
                }
                return database;
            }
        }

        protected override void OnStart()
        {
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string fileName = Path.Combine(localAppData, "context.txt");

            // A missing or empty context.txt leaves App.context unchanged; a restored context
            // triggers a database update only when online.
            if (File.Exists(fileName))
            {
                string serializedContext;
                using (var sr = new StreamReader(fileName))
                {
                    serializedContext = sr.ReadToEnd();
                }
                if (!String.IsNullOrEmpty(serializedContext))
                {
                    context = JsonConvert.DeserializeObject<Context>(serializedContext);
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        connectivityService.UpdateDatabase();
                    }
                }
            }
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
