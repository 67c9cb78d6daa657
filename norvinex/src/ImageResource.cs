/*
 * Holds the display data for one image: its source, width, height and whether it may be removed.
 * It offers a PropertyChanged event for data binding.
 */
using System.ComponentModel;
using Plugin.Notifications;
using Xamarin.Forms;

namespace norvinex
{
    public class ImageResource : INotifyPropertyChanged
    {
        public bool Removeable { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public ImageSource Source { get; set; }

        // Basic INotifyProperty impl for properties that can change
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string info)
        {
            // The null-conditional call skips raising the event when no handler is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }
}
