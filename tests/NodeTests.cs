/*
 * Calls the app's User, Box and SearchQuery classes inside the test process against the shared
 * search node. Phone.SavedUser and Phone.SavedBox start the in-process app first, then store the
 * data the way sign-up and the add form do.
 */
using System;
using System.Linq;
using Xunit;

namespace norvinex.Tests
{
    /// <summary>The app's own User, Box and SearchQuery calls against the search node (issue 3).</summary>
    public class NodeTests
    {
        /// <summary>
        /// Reduces boxes to their ids, so that lists can be compared without comparing whole
        /// objects.
        /// </summary>
        static string[] Ids(System.Collections.Generic.IEnumerable<Box> boxes) => boxes.Select(b => b.id).ToArray();

        [Fact]
        public void A_saved_user_is_valid_only_with_its_email_and_password_and_cannot_be_saved_twice()
        {
            var user = Phone.SavedUser(password: "secret");

            // App.Hash and User.Hash must produce a stored password that IsValid accepts. A wrong
            // password is refused, and saving an existing user again returns false.
            Assert.True(new User { email = user.email, password = App.Hash("secret") }.IsValid());
            Assert.False(new User { email = user.email, password = App.Hash("wrong") }.IsValid());
            Assert.True(new User { email = user.email, password = new User().Hash("secret") }.IsValid());
            Assert.False(user.Save());
        }

        [Fact]
        public void GetBoxes_returns_the_users_own_boxes_newest_first()
        {
            var user = Phone.SavedUser();
            var older = Phone.SavedBox(user, "Older");
            var newer = Phone.SavedBox(user, "Newer");
            Phone.SavedBox(Phone.SavedUser(), "Someone else's");

            Assert.Equal(new[] { newer.id, older.id }, Ids(user.GetBoxes()));
        }

        [Fact]
        public void SearchQuery_finds_boxes_by_a_word_start_of_each_field_and_never_a_user()
        {
            // A fresh tag per run, so that data other tests left on the shared node cannot match
            // these terms.
            string tag = "q" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var owner = Phone.SavedUser("Ann " + tag + "owner");
            var byName = Phone.SavedBox(owner, "Old " + tag + "name");
            var byLocation = Phone.SavedBox(owner, "Jar", location: "Shelf " + tag + "loc");
            var byContent = Phone.SavedBox(owner, "Tin", content: "Beans, " + tag + "content");
            Phone.SavedUser(tag + "name Jones");

            // The uppercase term still finds "…name", and only byName, even though a user named
            // "…name Jones" exists: users never appear in results.
            Finds(tag.ToUpper() + "N", byName);
            Finds(tag + "l", byLocation);
            Finds(tag + "c", byContent);
            // The term matches only the owner's name "…owner", yet all three of that owner's boxes
            // are returned.
            Finds(tag + "o", byName, byLocation, byContent);
            // Dropping the leading "q" leaves text in the middle of a word, which must match
            // nothing.
            Finds(tag.Substring(1));
        }

        static void Finds(string term, params Box[] expected)
        {
            var found = new SearchQuery { terms = new[] { term }.ToList() }.Search();
            Assert.Equal(Ids(expected).OrderBy(i => i), Ids(found).OrderBy(i => i));
        }

        [Fact]
        public void GetOwner_Update_and_Delete_act_on_the_stored_box()
        {
            var user = Phone.SavedUser();
            var box = Phone.SavedBox(user, "Jam");
            // A Box that has only its id set is enough for GetOwner to find the stored owner.
            Assert.Equal(user.id, new Box { id = box.id }.GetOwner().id);

            box.name = "Marmalade";
            box.location = "Attic";
            Assert.True(box.Update());
            var stored = user.GetBoxes().Single();
            Assert.Equal(("Marmalade", "Attic"), (stored.name, stored.location));

            Assert.True(box.Delete());
            Assert.Empty(user.GetBoxes());
            // Deleting a box that is already gone returns false.
            Assert.False(box.Delete());
        }
    }
}
