/*
 * Logs a saved user in through the launcher, opens the profile page and types the given commands.
 * The stored user is then read back from the node to check what was saved, and the device folder's
 * accounts.json is checked after logout.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace norvinex.Tests
{
    public class ProfileTests
    {
        /// <summary>
        /// Logs in, taps the profile button, then adds the test's own commands.
        /// </summary>
        static string[] Profile(User user, params string[] commands) =>
            Phone.LogIn(user).Append("tap profileButton").Concat(commands).ToArray();

        /// <summary>
        /// Reads the stored user back by email alone, so the checks see the node's copy, not the
        /// test's object.
        /// </summary>
        static User Stored(User user) => new User { email = user.email }.GetUserFromEmail();

        [Fact]
        public void Saving_a_new_name_and_password_stores_them_and_the_new_password_logs_in()
        {
            var user = Phone.SavedUser();

            string output = new Phone().Run(Profile(user, "type nameEntry Annie", "type passwordEntry newpass", "type repeatPasswordEntry newpass", "tap saveButton"));

            Assert.Contains("[alert] Saved", output);
            Assert.Equal(("Annie", App.Hash("newpass")), (Stored(user).name, Stored(user).password));
            // A second run on a fresh device folder must reach HomePage with the new password.
            Assert.Contains("[screen] HomePage", Phone.Last(new Phone().Run(Phone.LogIn(user, "newpass"))));
        }

        [Fact]
        public void Saving_with_the_password_fields_left_empty_changes_nothing()
        {
            var user = Phone.SavedUser();

            string output = new Phone().Run(Profile(user, "type nameEntry Annie", "tap saveButton"));

            Assert.DoesNotContain("[alert] Saved", output);
            // The name typed in the field is not stored either, so no part of the save happens
            // without a password.
            Assert.Equal(("Ann", user.password), (Stored(user).name, Stored(user).password));
        }

        [Fact]
        public void Logout_forgets_the_credentials_and_shows_login_also_at_the_next_start()
        {
            var user = Phone.SavedUser();
            var phone = new Phone();

            string output = phone.Run(Profile(user, "tap logoutButton"));

            Assert.Contains("[screen] LoginPage", Phone.Last(output));
            // accounts.json in the device folder must no longer hold the email.
            Assert.DoesNotContain(user.email, File.ReadAllText(Path.Combine(phone.Folder, "accounts.json")));
            // A second run on the same folder: back from AppPage now leads to login, whereas a new
            // device goes to onboarding.
            Assert.Contains("[screen] LoginPage", Phone.Last(phone.Run("tap backButton")));
        }

        [Fact]
        public void Deleting_the_user_removes_them_and_all_their_boxes_from_the_node_and_shows_login()
        {
            var user = Phone.SavedUser();
            Phone.SavedBox(user, "Milk");
            Phone.SavedBox(user, "Tools", Box.BoxType.Storage);

            string output = new Phone().Run(Profile(user, "tap deleteButton", "answer yes"));

            Assert.Contains("[alert] Delete account", output);
            Assert.Contains("[screen] LoginPage", Phone.Last(output));
            // The stored credentials no longer validate, and none of the user's boxes remain on
            // the node.
            Assert.False(new User { email = user.email, password = user.password }.IsValid());
            Assert.Empty(user.GetBoxes());
        }

        [Fact]
        public void The_info_page_link_opens_its_address_and_back_returns_home()
        {
            var user = Phone.SavedUser();

            string output = new Phone().Run(Phone.LogIn(user).Concat(new[] { "tap infoButton", "tap linkLabel", "tap backButton" }).ToArray());

            Assert.Contains("> tap linkLabel\n[open] https://vendor-site.example/", output);
            Assert.Contains("[screen] HomePage", Phone.Last(output));
        }

        [Fact]
        public void Print_writes_the_users_details_and_each_box_html_encoded()
        {
            // The name, location and content hold & and <, to check that each is HTML-encoded in
            // the printed file.
            var user = Phone.SavedUser("Ann & Co");
            var box = Phone.SavedBox(user, "Milk <fresh>", location: "Fridge & door", content: "a<b");

            // The first tap opens PrintPage and the second prints. Single also requires exactly
            // one "[print]" line.
            string output = new Phone().Run(Phone.LogIn(user).Concat(new[] { "tap printButton", "tap printButton" }).ToArray());

            // Substring(8) removes the "[print] " prefix, which is 8 characters, leaving the path
            // of the written file.
            string path = output.Split('\n').Single(l => l.StartsWith("[print] ")).Substring(8);
            string html = File.ReadAllText(path);
            Assert.Contains("User: Ann &amp; Co", html);
            Assert.Contains(user.email, html);
            Assert.Contains("Milk &lt;fresh&gt;", html);
            Assert.Contains(box.displayDate, html);
            Assert.Contains("Fridge &amp; door", html);
            Assert.Contains("Content: a&lt;b", html);
        }
    }
}
