/*
 * Runs box flows through the app's command script and checks the printed screens and the user's
 * boxes as User.GetBoxes returns them. The flows are adding food and storage boxes, offline add,
 * edit and delete kept in context.txt and synced on a later start, the read-only info view and
 * editing, confirmed deletion, photos and thumbnails, and the find-box scanner. Each test starts
 * from Phone.SavedUser, often with a Phone.SavedBox, logs in with Phone.LogIn, and appends its own
 * commands.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xunit;

namespace norvinex.Tests
{
    public class BoxTests
    {
        /// <summary>
        /// Gives null when GetBoxes has no box with that id; the offline test uses this to show a
        /// box has not arrived yet or is gone.
        /// </summary>
        static Box OnNode(User user, string id) => user.GetBoxes().FirstOrDefault(b => b.id == id);

        /// <summary>
        /// Scans a new code, answers the prompt and names the box. The caller adds the other fields
        /// and the bottomButton tap that saves it.
        /// </summary>
        static string[] Add(string id, string name) => new[] { "tap scanButton", "scan " + id, "answer yes", "type boxName " + name };

        [Fact]
        public void Adding_a_food_and_a_storage_box_online_stores_them_on_the_node()
        {
            var user = Phone.SavedUser();
            string food = Guid.NewGuid().ToString(), storage = Guid.NewGuid().ToString();

            // After the food box is saved, tapping otherTypeLabel moves to the storage side, so
            // the second box is added there and the run ends on the Storage boxes home.
            string output = new Phone().Run(Phone.LogIn(user)
                .Concat(Add(food, "Soup")).Concat(new[] { "type boxLocation Shelf", "type boxContent Tomato", "date expirationDate 2031-03-02", "tap bottomButton", "tap otherTypeLabel" })
                .Concat(Add(storage, "Cables")).Append("tap bottomButton").ToArray());

            var soup = OnNode(user, food);
            Assert.Equal(("Soup", "Shelf", "Tomato", Box.BoxType.Food, new DateTime(2031, 3, 2)), (soup.name, soup.location, soup.content, soup.typeOfBox, soup.expirationDate));
            Assert.Equal(("Cables", Box.BoxType.Storage), (OnNode(user, storage).name, OnNode(user, storage).typeOfBox));
            Assert.Contains("[screen] HomePage \"Storage boxes\"", Phone.Last(output));
            Assert.Contains("\"Cables\"", Phone.Last(output));
        }

        [Fact]
        public void Offline_an_added_and_a_deleted_box_are_kept_in_context_txt_and_reach_the_node_on_the_next_start()
        {
            var user = Phone.SavedUser();
            var old = Phone.SavedBox(user, "Old");
            string id = Guid.NewGuid().ToString();
            var phone = new Phone();

            // At that point, boxList item 0 is the Old box, as the boxesToRemove check below
            // confirms. Both the offline save and the delete are confirmed with answer yes.
            string output = phone.Run(Phone.LogIn(user).Append("offline").Concat(Add(id, "Fresh"))
                .Concat(new[] { "tap bottomButton", "answer yes", "item boxList 0", "tap bottomButton", "tap findDeleteButton", "answer yes" }).ToArray());

            Assert.Contains("[alert] Saved on this phone", output);
            var context = JObject.Parse(File.ReadAllText(Path.Combine(phone.Folder, "context.txt")));
            Assert.Equal(id, (string)context["boxesToSave"].Single()["id"]);
            Assert.Equal(old.id, (string)context["boxesToRemove"].Single()["id"]);
            Assert.Null(OnNode(user, id));
            Assert.NotNull(OnNode(user, old.id));

            // A start with no commands must send both pending changes: the new box appears and the
            // old one is gone.
            phone.Run();

            Assert.Equal("Fresh", OnNode(user, id).name);
            Assert.Null(OnNode(user, old.id));
        }

        [Fact]
        public void Info_is_read_only_and_edit_changes_the_node_and_the_info_view()
        {
            var user = Phone.SavedUser();
            var box = Phone.SavedBox(user, "Milk", location: "Fridge", content: "milk");

            string output = new Phone().Run(Phone.LogIn(user).Concat(new[]
            {
                "item boxList 0", "tap bottomButton", "type boxName Cream", "type boxLocation Door",
                "type boxContent cream", "date expirationDate 2031-01-05", "tap bottomButton"
            }).ToArray());

            // The substring starts at the tap that opens the box, so the disabled Fridge and milk
            // entries come from the info view shown before editing. Phone.Last gives the view
            // after the edit is saved.
            string info = output.Substring(output.IndexOf("> item boxList 0"));
            Assert.Contains("boxLocation Entry \"Fridge\" disabled", info);
            Assert.Contains("boxContent Entry \"milk\" disabled", info);
            Assert.Contains("expirationDate DatePicker \"" + box.expirationDate.ToString("yyyy-MM-dd") + "\" disabled", info);
            string edited = Phone.Last(output);
            Assert.Contains("boxInfoTitle Label \"Cream\"", edited);
            Assert.Contains("boxLocation Entry \"Door\" disabled", edited);
            Assert.Contains("expirationDate DatePicker \"2031-01-05\" disabled", edited);
            var stored = OnNode(user, box.id);
            Assert.Equal(("Cream", "Door", "cream", new DateTime(2031, 1, 5)), (stored.name, stored.location, stored.content, stored.expirationDate));
        }

        [Fact]
        public void An_offline_edit_shows_its_new_date_on_the_list_and_reaches_the_node_once_online()
        {
            var user = Phone.SavedUser();
            var box = Phone.SavedBox(user, "Milk", expires: DateTime.Today.AddDays(1));

            string output = new Phone().Run(Phone.LogIn(user).Concat(new[]
            {
                "offline", "item boxList 0", "tap bottomButton", "date expirationDate 2031-01-05", "tap bottomButton", "answer yes", "back", "online"
            }).ToArray());

            // The box was saved to expire tomorrow. After the offline edit to 2031, its row must
            // show the new date with clock_yellow.png hidden, and the node gets the date once the
            // phone is online.
            string row = Phone.Row(Phone.Last(output), "Milk");
            Assert.Contains(new DateTime(2031, 1, 5).ToString("dd. MMM yyyy"), row);
            Assert.Contains("clock_yellow.png hidden", row);
            Assert.Equal(new DateTime(2031, 1, 5), OnNode(user, box.id).expirationDate);
        }

        [Fact]
        public void On_sync_an_offline_edit_older_than_the_nodes_copy_is_dropped()
        {
            var user = Phone.SavedUser();
            var box = Phone.SavedBox(user, "Milk");
            var phone = new Phone();
            phone.Run(Phone.LogIn(user).Concat(new[] { "offline", "item boxList 0", "tap bottomButton", "type boxName Local", "tap bottomButton" }).ToArray());
            // The offline edit is stamped first; resetting lastUpdate afterwards and writing
            // straight to the node makes the node's copy newer. The next start must then keep
            // Server and drop the local name.
            box.name = "Server";
            box.lastUpdate = Constants.GetTimestamp();
            Assert.True(box.Update());

            phone.Run();

            Assert.Equal("Server", OnNode(user, box.id).name);
        }

        [Fact]
        public void Delete_asks_then_removes_the_box_from_the_node_and_the_list()
        {
            var user = Phone.SavedUser();
            var box = Phone.SavedBox(user, "Milk");

            string output = new Phone().Run(Phone.LogIn(user).Concat(new[]
            {
                "item boxList 0", "tap bottomButton", "tap findDeleteButton", "answer no", "tap findDeleteButton", "answer yes"
            }).ToArray());

            Assert.Contains("[alert] Delete box", output);
            Assert.Contains("[screen] HomePage", Phone.Last(output));
            Assert.Contains("boxList ListView 0 items", Phone.Last(output));
            // A Box carrying only the id is enough for Exists, so this check does not depend on
            // the list the phone shows.
            Assert.False(new Box { id = box.id }.Exists());
        }

        [Fact]
        public void Photos_the_first_becomes_a_64px_jpeg_thumbnail_the_next_goes_to_images_and_one_can_be_deleted()
        {
            var user = Phone.SavedUser();
            var box = Phone.SavedBox(user, "Milk");
            var phone = new Phone();
            // One red 120 by 80 image is written as PNG and as JPEG. The thumbnail must come back
            // as a 64 by 64 JPEG even though the first photo is a PNG.
            string png = Path.Combine(phone.Folder, "a.png"), jpg = Path.Combine(phone.Folder, "b.jpg");
            using (var bitmap = new SKBitmap(120, 80))
            {
                bitmap.Erase(SKColors.Red);
                File.WriteAllBytes(png, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
                File.WriteAllBytes(jpg, bitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
            }

            string output = phone.Run(Phone.LogIn(user).Concat(new[]
            {
                "item boxList 0", "tap bottomButton", "photo " + png, "item photosList 0", "answer yes",
                "photo " + jpg, "item photosList 1", "answer yes", "tap bottomButton", "screen",
                "tap bottomButton", "item photosList 1", "answer yes", "tap bottomButton"
            }).ToArray());

            string info = output.Substring(output.IndexOf("> screen"));
            // Cutting info at its next "> tap" keeps only what the screen command printed, before
            // the second edit deletes a photo.
            Assert.Contains("photosList FlowListView 2 items", info.Substring(0, info.IndexOf("> tap")));
            Assert.Contains("[alert] Delete photo", output);
            var stored = OnNode(user, box.id);
            Assert.Empty(stored.images);
            // thumbnailSource holds the encoded image as base64; SKCodec reads its format and size
            // from that data.
            using (var codec = SKCodec.Create(new MemoryStream(Convert.FromBase64String(stored.thumbnailSource))))
                Assert.Equal((SKEncodedImageFormat.Jpeg, 64, 64), (codec.EncodedFormat, codec.Info.Width, codec.Info.Height));
            Assert.Contains("photosList FlowListView 1 item", Phone.Last(output));
        }

        [Fact]
        public void Find_box_keeps_scanning_past_another_code_and_closes_on_the_boxs_own()
        {
            var user = Phone.SavedUser();
            var box = Phone.SavedBox(user, "Milk");

            string output = new Phone().Run(Phone.LogIn(user).Concat(new[]
            {
                "item boxList 0", "tap findDeleteButton", "scan other-code", "scan " + box.id
            }).ToArray());

            // After the foreign code, the log line must be followed directly by the scanner page
            // again. Only the box's own id leads to BoxPage.
            string other = output.Substring(output.IndexOf("> scan other-code"));
            Assert.Contains("[log] not this one\n[screen] ZXingScannerPage", other);
            Assert.Contains("[screen] BoxPage", Phone.Last(output));
            Assert.Contains("boxInfoTitle Label \"Milk\"", Phone.Last(output));
        }
    }
}
