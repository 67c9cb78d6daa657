namespace norvinex
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public class ConnectivityService
    {
        /// <summary>
        /// Order matters: deletions go first so a later refresh does not bring back removed boxes.
        /// The final refresh clears the save queue, so it runs only when every upload succeeded;
        /// otherwise the failed boxes stay queued and the local boxes as they are, for the next
        /// sync. Returns false when there is no session.
        /// </summary>
        public bool UpdateDatabase()
        {
            if (App.context != null)
            {
                RemoveDeletedBoxes();
                Task.Delay(75).Wait();
                if (UpdateBoxes())
                    UpToDate();
                App.context.saveContextToFile();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false when a box's upload failed.
        /// </summary>
        public bool UpdateBoxes()
        {
            bool allSaved = true;
            // Iterates a copy, since saving can change the context's queue during the loop.
            List<Box> boxesList = App.context.getBoxesToSave().ToList();

            foreach (Box box in boxesList)
            {
                DateTime onlineDate = new DateTime();
                DateTime offlineDate = new DateTime();
                if (box.Exists())
                {
                    // Exists() has just made the node's copy of this box the current box, so this
                    // checks who owns the box on the node.
                    if (App.context.GetCurrentBox().IsAccessible())
                    {
                        //Compare the time of last action on this box on database with the current time of last update
                        Box boxOnline = App.context.GetCurrentUser().GetBoxes().FirstOrDefault(x => (x.id == box.id));
                        if(boxOnline != null)
                        {
                            // Timestamps are 18 digits, for example 201905141230150000. If no
                            // server copy exists, both dates stay at their defaults and the
                            // compare below is 0, so nothing is uploaded.
                            onlineDate = DateTime.ParseExact(boxOnline.lastUpdate, "yyyyMMddHHmmssffff", CultureInfo.InvariantCulture);
                            offlineDate = DateTime.ParseExact(box.lastUpdate, "yyyyMMddHHmmssffff", CultureInfo.InvariantCulture);
                        }

                        // Uploads only when the local edit is newer than the server copy.
                        if (DateTime.Compare(onlineDate, offlineDate) < 0)
                        {
                            box.isSaved = box.Update();
                            allSaved &= box.isSaved;
                        }
                    }
                    else
                    {
                        string usedQRTitle= DependencyService.Get<ILocalization>(DependencyFetchTarget.GlobalInstance).GetTranslatedText("usedQRTitle");
                        string usedQRMessage = DependencyService.Get<ILocalization>(DependencyFetchTarget.GlobalInstance).GetTranslatedText("usedQRMessage");
                        string yes = DependencyService.Get<ILocalization>(DependencyFetchTarget.GlobalInstance).GetTranslatedText("yes");
                        string no = DependencyService.Get<ILocalization>(DependencyFetchTarget.GlobalInstance).GetTranslatedText("no");
                        Application.Current.MainPage.DisplayAlert(usedQRTitle, usedQRMessage, yes, no).ContinueWith((arg) =>
                        {
                            if (arg.Result)
                            {
                                Console.WriteLine("Not created");
                            }
                            else
                            {
                                Console.WriteLine("Not created");
                            }
                        });
                    }
                }
                else
                {
                    // A box the server does not know yet is created instead of updated.
                    box.isSaved = box.Save();
                    allSaved &= box.isSaved;
                    Console.WriteLine(box.name + " is saved now " + box.isSaved);
                }

            }
            return allSaved;
        }

        public void RemoveDeletedBoxes()
        {
            IList<Box> boxesToRemove = App.context.GetBoxesToRemove();
            // Iterates a snapshot because each pass removes the item from the underlying list.
            foreach (Box box in boxesToRemove.ToList())
            {
                box.Delete();
                App.context.RemoveFromBoxesToRemove(box);
            }
        }

        /// <summary>
        /// Overwrites local boxes with the user's server boxes and clears pending saves.
        /// </summary>
        public void UpToDate()
        {
            App.context.SetAllOwnBoxes(App.context.GetCurrentUser().GetBoxes());
        }
    }
}
