/*
 * Each test runs the app as a separate process through Phone and types screen commands into it.
 * The user and boxes are first saved on the search node so that the app finds them at login. Each
 * test then cuts the printed transcript at the echoed commands ("> tap …") and checks what each
 * screen showed. The reminder checks match the "[notify]" and "[cancel]" lines, and the first test
 * also reads the reminder rows left in the device's own database.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace norvinex.Tests
{
    public class HomeTests
    {
        /// <summary>
        /// Builds the text that follows a reminder id on a "[notify]" line: the box's expiration
        /// day at 08:00. The spaces around it keep an id or a date from matching inside a longer
        /// token.
        /// </summary>
        static string Notify(Box box) => " " + box.expirationDate.ToString("yyyy-MM-dd") + " 08:00 ";

        [Fact]
        public void Home_lists_own_boxes_by_type_and_keeps_a_reminder_per_food_box_until_the_box_is_deleted()
        {
            var user = Phone.SavedUser();
            // Milk expires tomorrow, so it should show the yellow clock. Rice expires in 30 days,
            // so its clock should be hidden. Both are food boxes, so each should get a reminder.
            var milk = Phone.SavedBox(user, "Milk", expires: DateTime.Today.AddDays(1));
            var rice = Phone.SavedBox(user, "Rice", expires: DateTime.Today.AddDays(30));
            Phone.SavedBox(user, "Tools", Box.BoxType.Storage);
            // Bob's box must not show on this user's home list, which is why the food list expects
            // 2 items rather than 3.
            Phone.SavedBox(Phone.SavedUser("Bob"), "Beans");
            var phone = new Phone();

            // After login: switch to the storage tab, go back, open list row 0, then delete that
            // box and confirm. Row 0 is Rice, the later saved box, as the assertions on rice.id
            // below show.
            string output = phone.Run(Phone.LogIn(user).Concat(new[]
            {
                "tap otherTypeLabel", "back", "item boxList 0", "tap bottomButton", "tap findDeleteButton", "answer yes"
            }).ToArray());

            // This slice is the food screen: everything printed from the login tap up to the tab
            // switch.
            string food = output.Substring(output.IndexOf("> tap loginBtn"));
            food = food.Substring(0, food.IndexOf("> tap otherTypeLabel"));
            Assert.Contains("[screen] HomePage \"Food boxes\"", food);
            Assert.Contains("boxList ListView 2 items", food);
            Assert.Contains("clock_yellow.png\n", Phone.Row(food, "Milk"));
            Assert.Contains("clock_yellow.png hidden", Phone.Row(food, "Rice"));
            // Captures the reminder id the app printed for each box. If there is no match,
            // Groups[1].Value is "", which the next two assertions rule out.
            string milkId = Regex.Match(food, @"\[notify\] (\d+)" + Notify(milk)).Groups[1].Value;
            string riceId = Regex.Match(food, @"\[notify\] (\d+)" + Notify(rice)).Groups[1].Value;
            Assert.NotEqual("", milkId);
            Assert.NotEqual("", riceId);
            string storage = output.Substring(output.IndexOf("> tap otherTypeLabel"));
            storage = storage.Substring(0, storage.IndexOf("> back"));
            Assert.Contains("[screen] HomePage \"Storage boxes\"", storage);
            Assert.Contains("boxList ListView 1 item", storage);
            Assert.Contains("\"Tools\"", storage);
            // The last screen, printed after the deletion was confirmed.
            string deleted = Phone.Last(output);
            Assert.False(new Box { id = rice.id }.Exists());
            // The deleted box's reminder is cancelled and not scheduled again. Milk's reminder is
            // scheduled again under the same id, and the device database keeps only Milk's row.
            Assert.Contains("[cancel] " + riceId + "\n", deleted);
            Assert.DoesNotContain("[notify] " + riceId + " ", deleted);
            Assert.Contains("[notify] " + milkId + Notify(milk), deleted);
            Assert.Equal(new[] { milk.id + " " + milkId }, phone.Reminders().Select(n => n.boxID + " " + n.ID));
        }

        [Fact]
        public void A_box_past_its_day_even_last_year_shows_the_red_clock_and_gets_no_reminder()
        {
            var user = Phone.SavedUser();
            // A date a whole year back must still count as past, not just a day earlier in the
            // year.
            var old = Phone.SavedBox(user, "Jam", expires: DateTime.Today.AddYears(-1));

            string output = new Phone().Run(Phone.LogIn(user));

            Assert.Contains("clock_red.png\n", Phone.Row(Phone.Last(output), "Jam"));
            // Notify(old) must appear nowhere in the output, so no reminder was scheduled at any
            // point in the run.
            Assert.DoesNotContain(Notify(old), output);
        }

        [Fact]
        public void Search_lists_a_box_by_the_start_of_its_name_and_emptied_shows_own_boxes()
        {
            var user = Phone.SavedUser();
            Phone.SavedBox(user, "Quinceberry");
            Phone.SavedBox(user, "Oats");

            // The lowercase "quince" must match "Quinceberry", so the match ignores case. "screen"
            // prints the screen again, and "type searchEntry" with no text empties the field.
            string output = new Phone().Run(Phone.LogIn(user).Concat(new[] { "type searchEntry quince", "screen", "type searchEntry" }).ToArray());

            string found = output.Substring(output.IndexOf("> type searchEntry quince"));
            Assert.Contains("boxList ListView 1 item\n", found);
            Assert.Contains("\"Quinceberry\"", found.Substring(0, found.IndexOf("> screen")));
            Assert.Contains("boxList ListView 2 items", Phone.Last(output));
        }

        [Fact]
        public void Scanning_an_unknown_code_offers_the_add_form_and_another_users_code_is_refused()
        {
            var user = Phone.SavedUser();
            var others = Phone.SavedBox(Phone.SavedUser("Bob"), "Bobs");

            string output = new Phone().Run(Phone.LogIn(user).Concat(new[]
            {
                "tap scanButton", "scan " + Guid.NewGuid(), "answer yes", "back",
                "tap scanButton", "scan " + others.id
            }).ToArray());

            string added = output.Substring(output.IndexOf("> answer yes"));
            Assert.Contains("[screen] BoxPage", added);
            Assert.Contains("boxInfoTitle Label \"New food box\"", added);
            Assert.Contains("[alert] QR code in use", Phone.Last(output));
        }

        [Fact]
        public void The_profile_info_and_print_buttons_open_their_pages()
        {
            var user = Phone.SavedUser();

            string output = new Phone().Run(Phone.LogIn(user).Concat(new[]
            {
                "tap profileButton", "back", "tap infoButton", "back", "tap printButton"
            }).ToArray());

            // Each tap's echo must be followed directly by the new screen line, so the page opens
            // on that tap.
            Assert.Contains("> tap profileButton\n[screen] ProfilePage", output);
            Assert.Contains("> tap infoButton\n[screen] InfoPage", output);
            Assert.Contains("> tap printButton\n[screen] PrintPage", output);
        }
    }
}
