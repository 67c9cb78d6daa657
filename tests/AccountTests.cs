/*
 * Drives the app through scripted commands on a Phone and checks the printed screens, the stored
 * users and the files in the phone's folder for the account flows: session restore at start, the
 * store link page, onboarding, log in, forgot password, sign up with its validation and terms, and
 * the settings helper. Each test builds a command list, usually from Phone.ToLogin or Phone.LogIn
 * extended with Then, and runs it. Steps then splits the output so that index i holds what the
 * i-th command printed. Expected texts come from Text, so they follow the app's translations
 * rather than fixed words.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;
using GeneralSettings = norvinex.PCL.Helpers.Settings;

namespace norvinex.Tests
{
    /// <summary>Start, AppPage, onboarding, log in, forgot password, sign up and terms, each
    /// through the launcher (issue 6, jobs 1-7), and the settings helper (job 21).</summary>
    public class AccountTests
    {
        /// <summary>
        /// Starts the app before every lookup and reads the key's translation through
        /// DependencyService, so each expected string matches whatever language the started app
        /// uses.
        /// </summary>
        static string Text(string key)
        {
            Phone.StartApp();
            return DependencyService.Get<ILocalization>().GetTranslatedText(key);
        }

        /// <summary>
        /// The line the home screen prints with its translated FoodBoxes title; tests search for it
        /// to show that a flow ended on HomePage.
        /// </summary>
        static string Home => "[screen] HomePage \"" + Text("FoodBoxes") + "\"";

        /// <summary>What each command printed: [0] the start, [i] the i-th command.</summary>
        static string[] Steps(string output) => output.Split("\n> ");

        /// <summary>
        /// Returns a new array, so the prepared list is left unchanged: Then(Phone.ToLogin, "back")
        /// gives ToLogin's commands followed by back.
        /// </summary>
        static string[] Then(string[] first, params string[] more) => first.Concat(more).ToArray();

        /// <summary>
        /// Commands that go from the login screen into sign up with a valid name, email and
        /// four-character password. They end with the openProfile tap whose output shows TermsPage,
        /// as the terms test checks at its last index.
        /// </summary>
        static string[] ToTerms(string email) => Then(Phone.ToLogin, "tap registerBtn", "type nameEntry Bob",
            "type emailEntry " + email, "type passwordEntry abcd", "type repeatPasswordEntry abcd", "tap openProfile");

        /// <summary>
        /// A new GUID in the local part gives an address that no stored user has, so sign-up checks
        /// and the unknown-address reset do not depend on earlier runs.
        /// </summary>
        static string NewEmail() => Guid.NewGuid().ToString("N") + "@example.com";

        /// <summary>
        /// Asks User.IsValid whether the email, together with App.Hash of the plain password, is
        /// accepted as stored credentials.
        /// </summary>
        static bool Stored(string email, string password) => new User { email = email, password = App.Hash(password) }.IsValid();

        [Fact]
        public void A_saved_session_comes_back_at_start_and_its_pending_box_is_stored_once_the_node_is_reached()
        {
            var user = Phone.SavedUser();
            var box = new Box { id = Guid.NewGuid().ToString(), owner = user, name = "Kept", typeOfBox = Box.BoxType.Food,
                expirationDate = DateTime.Today.AddDays(3), lastUpdate = Constants.GetTimestamp(), isActive = true };
            var session = new Context(user);
            session.getBoxesToSave().Add(box);
            var phone = new Phone();
            string file = Path.Combine(phone.Folder, "context.txt");
            File.WriteAllText(file, JsonConvert.SerializeObject(session));

            // The first start cannot reach the node, so the pending box must stay in context.txt.
            // With Node null again, the second start stores it, and the file then keeps the same
            // user with boxesToSave empty and the box among its own boxes.
            phone.Node = Phone.Unreachable;
            phone.Run();
            phone.Node = null;
            phone.Run();

            Assert.Equal(new[] { box.id }, user.GetBoxes().Select(b => b.id));
            var kept = JsonConvert.DeserializeObject<Context>(File.ReadAllText(file));
            Assert.Equal(user.id, kept.GetCurrentUser().id);
            Assert.Empty(kept.getBoxesToSave());
            Assert.Equal(box.id, kept.GetAllOwnBoxes().Single().id);
        }

        [Fact]
        public void AppPage_opens_the_store_link_and_goes_home_with_stored_credentials_even_when_the_node_is_unreachable()
        {
            var user = Phone.SavedUser();
            var phone = new Phone();
            phone.Run(Phone.LogIn(user));

            var steps = Steps(phone.Run("tap downloadNewApp", "tap backButton"));

            // steps[1] is the output of the downloadNewApp tap, which must open a store details
            // URL carrying an app id.
            Assert.Matches(@"\[open\] https://\S+/store/apps/details\?id=\S+", steps[1]);
            Assert.Contains(Home, steps[2]);
            phone.Node = Phone.Unreachable;
            Assert.Contains(Home, Phone.Last(phone.Run("tap backButton")));
        }

        [Fact]
        public void Onboarding_steps_through_three_cards_to_login_and_is_not_shown_again()
        {
            var phone = new Phone();
            var steps = Steps(phone.Run(Then(Phone.ToLogin, "back")));

            // These indexes only hold while ToLogin has four commands. Steps 1 to 3 are then the
            // three cards, step 4 is LoginPage, and step 5 is the appended back.
            for (int card = 0; card < 3; card++)
            {
                Assert.Contains("card " + card + " of 3", steps[card + 1]);
                Assert.Contains("Button Button \"" + Text(card < 2 ? "onboardingButton1" : "onboardingButton2") + "\"", steps[card + 1]);
            }
            Assert.Contains("[screen] LoginPage", steps[4]);
            Assert.Contains("[back] nothing to go back to", steps[5]);
            // A second run on the same phone no longer shows the cards: its first command already
            // gives LoginPage.
            var again = Steps(phone.Run("tap backButton", "back"));
            Assert.Contains("[screen] LoginPage", again[1]);
            Assert.Contains("[screen] AppPage", again[2]);
        }

        [Fact]
        public void Log_in_refuses_a_wrong_password_no_network_and_an_empty_email_then_goes_home()
        {
            var user = Phone.SavedUser();
            var login = Phone.LogIn(user, "wrong");
            var steps = Steps(new Phone().Run(Then(login, "answer yes", "offline", "type passwordEntry secret", "tap loginBtn",
                "answer yes", "online", "type passwordEntry secret", "tap loginBtn")));

            // n indexes the last login command, the wrong-password tap. So n+1 is the answer to
            // its alert, n+2 offline, n+4 the offline login tap, and n+8 the final online login
            // tap that must end at home.
            int n = login.Length;
            Assert.Contains("[vibrate]", steps[n]);
            Assert.Contains("[alert] " + Text("wrongCredentialsAlertTitle") + ": " + Text("wrongCredentialsAlertMessage"), steps[n]);
            Assert.Contains("passwordEntry Entry \"\"", steps[n + 1]);
            Assert.Contains("[vibrate]", steps[n + 4]);
            Assert.Contains("[alert] " + Text("noInternetAlertTitle"), steps[n + 4]);
            Assert.Contains(Home, steps[n + 8]);
            // On a node of its own, the one user's password with no email at all.
            var alone = new Phone { Node = Phone.NewNode() };
            string output = alone.Run(Then(ToTerms(NewEmail()), "tap checkbox", "tap openProfile", "tap profileButton", "tap logoutButton", "type passwordEntry abcd", "tap loginBtn"));
            Assert.Contains("[alert] " + Text("wrongCredentialsAlertTitle"), Phone.Last(output));
        }

        [Fact]
        public void Forgot_password_succeeds_for_a_stored_address_and_fails_for_an_unknown_one()
        {
            var user = Phone.SavedUser();
            var commands = Then(Phone.ToLogin, "tap forgotBtn", "type emailEntry " + user.email, "tap sendPasswordButton", "answer yes",
                "tap forgotBtn", "type emailEntry " + NewEmail(), "tap sendPasswordButton");
            var steps = Steps(new Phone().Run(commands));

            // n indexes the last ToLogin command. So n+3 is the send tap for the stored address,
            // n+4 the answer to its alert, and n+7 the send tap for the new address.
            int n = Phone.ToLogin.Length;
            Assert.Contains("[alert] " + Text("loginPageResetPasswordSuccessAlertTitle"), steps[n + 3]);
            Assert.Contains("[screen] LoginPage", steps[n + 4]);
            Assert.Contains("[alert] " + Text("loginPageResetPasswordFailedAlertTitle"), steps[n + 7]);
        }

        [Fact]
        public void Sign_up_shows_each_validation_message_then_terms_then_stores_the_user_and_goes_home()
        {
            var taken = Phone.SavedUser();
            string email = NewEmail();
            // Each command, the message label it concerns, and the text it shows (null: hidden again).
            var walk = new (string command, string label, string key)[]
            {
                ("tap openProfile", "validateName", "validateName"), ("type nameEntry Bob", "validateName", null),
                ("tap openProfile", "validateEmail", "validateEmail"), ("type emailEntry bad@", "validateEmail", null),
                ("tap openProfile", "validateEmail", "validateEmailProper"), ("type emailEntry " + taken.email, "validateEmail", null),
                ("tap openProfile", "validateEmail", "validateEmailExists"), ("type emailEntry " + email, "validateEmail", null),
                ("tap openProfile", "validatePassword", "validatePassword"), ("type passwordEntry ab", "validatePassword", null),
                ("tap openProfile", "validatePassword", "validatePasswordShort"), ("type passwordEntry abcd", "validatePassword", null),
                ("tap openProfile", "validateRepeatPassword", "validateRepeatPassword"), ("type repeatPasswordEntry abcd", "validateRepeatPassword", null),
            };
            var start = Then(Phone.ToLogin, "tap registerBtn");
            var phone = new Phone();
            var steps = Steps(phone.Run(start.Concat(walk.Select(w => w.command)).Concat(new[] { "tap openProfile", "tap checkbox", "tap openProfile" }).ToArray()));

            // steps[start.Length] is the registerBtn tap, so steps[start.Length + 1 + i] is walk's
            // i-th command. For example, i = 0 is the first openProfile tap, which must show the
            // validateName text.
            for (int i = 0; i < walk.Length; i++)
            {
                string step = steps[start.Length + 1 + i];
                if (walk[i].key == null) Assert.Matches("\n  " + walk[i].label + " Label \"[^\"]*\" hidden\n", step);
                else Assert.Contains("\n  " + walk[i].label + " Label \"" + Text(walk[i].key) + "\"\n", step);
            }
            // After the walk, one more openProfile tap with all fields valid gives TermsPage. The
            // checkbox and a second openProfile tap then finish sign-up, which is checked on the
            // last step, through the stored credentials and in accounts.json.
            Assert.Contains("[screen] TermsPage", steps[start.Length + walk.Length + 1]);
            Assert.Contains(Home, steps.Last());
            Assert.True(Stored(email, "abcd"));
            Assert.Contains(email, File.ReadAllText(Path.Combine(phone.Folder, "accounts.json")));
        }

        [Fact]
        public void Terms_checkbox_enables_then_disables_the_button_and_back_leaves_sign_up_unaccepted()
        {
            string email = NewEmail();
            var toTerms = ToTerms(email);
            var steps = Steps(new Phone().Run(Then(toTerms, "tap checkbox", "tap checkbox", "tap backButton")));

            // steps[n] opens TermsPage with openProfile disabled. The two checkbox taps at n+1 and
            // n+2 enable and then disable it, and backButton at n+3 returns to SignUpPage without
            // storing the user.
            int n = toTerms.Length;
            Assert.Contains("[screen] TermsPage", steps[n]);
            Assert.Matches("openProfile Button \"[^\"]*\" disabled\n", steps[n]);
            Assert.Matches("openProfile Button \"[^\"]*\"\n", steps[n + 1]);
            Assert.Matches("openProfile Button \"[^\"]*\" disabled\n", steps[n + 2]);
            Assert.Contains("[screen] SignUpPage", steps[n + 3]);
            Assert.False(Stored(email, "abcd"));
        }

        [Fact]
        public void GeneralSettings_is_empty_until_set_then_keeps_its_value_across_a_new_start()
        {
            var phone = new Phone();

            // The first check shows the empty value before any write on this device; the one after
            // the run shows that the written value survived a new start.
            phone.OnThisDevice(() => { Assert.Equal("", GeneralSettings.GeneralSettings); GeneralSettings.GeneralSettings = "large text"; });
            phone.Run(Phone.ToLogin);   // a new start on that device, which stores its own settings too
            phone.OnThisDevice(() => Assert.Equal("large text", GeneralSettings.GeneralSettings));
        }
    }
}
