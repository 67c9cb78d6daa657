/*
 * Holds the signed-in session's state: the user, the box in view, the user's own boxes and queues
 * of boxes awaiting upload or server deletion. Each change to the own-box list also updates the
 * matching queue and then rewrites the whole state as JSON, so pending work survives a restart.
 * After uploads succeed, the sync code swaps in the server's box list, which empties the save
 * queue.
 */
namespace norvinex
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using Xamarin.Forms;

    public class Context
    {
        /// <summary>
        /// Private fields are marked for Json.NET so they are written to and read back from the
        /// state file.
        /// </summary>
        [JsonProperty]
        private User currentUser;
        [JsonProperty]
        private Box currentBox;
        [JsonProperty]
        private ObservableCollection<Box> allOwnBoxes;
        [JsonProperty]
        private IList<Box> boxesToRemove = new List<Box>();
        [JsonProperty]
        private IList<Box> boxesToSave = new List<Box>();

        public Box.BoxType PathType;

        public Context(User user)
        {
            currentUser = user;
        }

        public User GetCurrentUser()
        {
            return currentUser;
        }

        public Box GetCurrentBox()
        {
            return currentBox;
        }

        public void SetCurrentBox(Box box)
        {
            currentBox = box;
        }

        public ObservableCollection<Box> GetAllOwnBoxes()
        {
            if (allOwnBoxes == null)
            {
                allOwnBoxes = new ObservableCollection<Box>();
            }

            return allOwnBoxes;
        }

        public void AddOwnBox(Box newBox)
        {
            if (allOwnBoxes == null)
            {
                allOwnBoxes = new ObservableCollection<Box>();
            }

            allOwnBoxes.Add(newBox);
            boxesToSave.Add(newBox);
            saveContextToFile();
        }

        /// <summary>
        /// Used after a successful sync: the new list comes from the server, so nothing is left to
        /// upload and the save queue is cleared.
        /// </summary>
        public void SetAllOwnBoxes(ObservableCollection<Box> collection)
        {
            allOwnBoxes = collection;
            boxesToSave.Clear();
            saveContextToFile();
        }

        public void UpdateOwnBox(Box box)
        {
            // Copies the edited fields onto the listed box with the same id so views bound to the
            // list see them; the box passed in is queued even when no match is found.
            Box b = allOwnBoxes.FirstOrDefault(x => (x.id == box.id));
            if (b != null)
            {
                b.content = box.content;
                b.expirationDate = box.expirationDate;
                b.lastUpdate = box.lastUpdate;
                b.location = box.location;
                b.name = box.name;
                b.owner = box.owner;
                b.thumbnailSource = box.thumbnailSource;
            }
            boxesToSave.Add(box);
            saveContextToFile();
        }

        public void RemoveOwnBox(Box box)
        {

            var current = Plugin.Connectivity.CrossConnectivity.Current;
            // Only offline removals are queued for server deletion; when connected, the box is
            // just dropped from the local lists.
            if (!current.IsConnected)
            {
                boxesToRemove.Add(box);
            }
            allOwnBoxes.Remove(box);
            boxesToSave.Remove(box);
            saveContextToFile();
        }

        public IList<Box> GetBoxesToRemove()
        {
            return boxesToRemove;
        }

        public void RemoveFromBoxesToRemove(Box box)
        {
            boxesToRemove.Remove(box);
        }

        public IList<Box> getBoxesToSave()
        {
            return boxesToSave;
        }

        public void removeFromBoxesToSave(Box box)
        {
            boxesToSave.Remove(box);
        }


        public void saveContextToFile()
        {
            var json = JsonConvert.SerializeObject(App.context);

            var personalFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var filePath = Path.Combine(personalFolder, "context.txt");
            // FileMode.Create truncates any earlier file, so the file always holds only the latest
            // snapshot.
            using (var fs = File.Open(filePath, FileMode.Create, FileAccess.ReadWrite))
            using (var sw = new StreamWriter(fs))
            {
                sw.Write(json);
            }
        }
    }
}
